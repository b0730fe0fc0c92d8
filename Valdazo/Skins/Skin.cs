/*
 * Holds a skin's name and its ButtonDimensions as plain read-write properties with no checks; both
 * stay null until set.
 */
namespace Valdazo.Skins
{
	public class Skin
	{
		private string _name;
		private ButtonDimensions _buttonDimensions;

		public Skin()
		{ }

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public ButtonDimensions ButtonDimensions
		{
			get
			{
				return _buttonDimensions;
			}
			set
			{
				_buttonDimensions = value;
			}
		}
	}
}
