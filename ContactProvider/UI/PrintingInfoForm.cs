/*
 * A fixed information dialog built entirely in its constructor, holding one label with the print
 * text and a Close button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ContactProvider.UI
{
	/// <summary>
	/// Tells how prints are made and what the quality guarantee covers.
	/// </summary>
	public class PrintingInfoForm : Valdazo.Skins.SkinForm
	{
		public PrintingInfoForm()
		{
			Label label = new Label();
			Valdazo.Skins.SkinButton closeButton = new Valdazo.Skins.SkinButton();
			label.Location = new Point(12, 12);
			label.Size = new Size(300, 80);
			label.Text = "Your prints are made on photo paper from the original files you shared. " +
				"If a print is not as good as it should be, tell us and we will print it again or refund it.";
			closeButton.DialogResult = DialogResult.OK;
			closeButton.Location = new Point(237, 98);
			closeButton.Size = new Size(75, 23);
			closeButton.Text = "&Close";
			// Close is the AcceptButton and carries DialogResult OK, so pressing Enter or clicking
			// it ends the dialog when it is shown with ShowDialog.
			this.AcceptButton = closeButton;
			this.ClientSize = new Size(324, 133);
			this.Controls.Add(label);
			this.Controls.Add(closeButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "About Our Prints";
		}
	}
}
