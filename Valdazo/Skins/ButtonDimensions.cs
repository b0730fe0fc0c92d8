namespace Valdazo.Skins
{
	/// <summary>
	/// Values start at 1, because controls cast them to image indices. A focused button is drawn
	/// with the Default image.
	/// </summary>
	public enum State
	{
		Normal = 1,
		MouseOver,
		MouseDown,
		Disable,
		Default
	}

	public class ButtonDimensions
	{
		#region Private Class Members

		private int _left;
		private int _right;
		private int _top;
		private int _bottom;

		#endregion

		#region Public Class Members

		public int Left
		{
			get
			{
				return _left;
			}
			set
			{
				_left = value;
			}
		}

		public int Right
		{
			get
			{
				return _right;
			}
			set
			{
				_right = value;
			}
		}


		public int Top
		{
			get
			{
				return _top;
			}
			set
			{
				_top = value;
			}
		}

		public int Bottom
		{
			get
			{
				return _bottom;
			}
			set
			{
				_bottom = value;
			}
		}

		#endregion
	}
}
