/*
 * A caption text box that reports Enter to the owning viewer as a commit and Escape as a cancel
 * through FinishCaptionEdit, then lets normal key handling go on.
 */
#region using

using System.Windows.Forms;

#endregion

namespace PicMeViewer.UI
{
	internal class CaptionEditBox : System.Windows.Forms.TextBox
	{
		private PicMeViewerControl _viewer;

		public CaptionEditBox(PicMeViewerControl viewer)
		{
			_viewer = viewer;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			switch ((int)e.KeyChar)
			{
				case (int)Keys.Enter:  //enter
					_viewer.FinishCaptionEdit(true);
					break;

				case (int)Keys.Escape:  //esc
					_viewer.FinishCaptionEdit(false);
					break;

				default:
					break;
			}
			base.OnKeyPress (e);
		}
	
	}
}
