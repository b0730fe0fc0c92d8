/*
 * Shows a PicMe AccountInfo as five lines of text in one label, with a Close button that both
 * Enter and Esc press.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ContactProvider.UI
{
	/// <summary>
	/// Shows the PicMe account: its owner, its type and how many of its files are shared.
	/// </summary>
	public class AccountInfoDlg : Valdazo.Skins.SkinForm
	{
		private Label infoLabel;
		private Valdazo.Skins.SkinButton closeButton;

		public AccountInfoDlg(AccountInfo info)
		{
			this.InitializeComponent();
			// Trimming drops the joining space when one name part is empty or null, so firstName
			// "" and lastName "Ann" give "Name: Ann".
			infoLabel.Text = "Name: " + (info.firstName + " " + info.lastName).Trim() + "\n" +
				"Email: " + info.email + "\n" +
				"Account: " + info.accountDescription + "\n" +
				"Files shared: " + info.filesShared + " of " + info.fileLimit + "\n" +
				"Share quality: " + info.shareQuality;
		}

		private void InitializeComponent()
		{
			this.infoLabel = new Label();
			this.closeButton = new Valdazo.Skins.SkinButton();
			this.SuspendLayout();
			// 
			// infoLabel
			// 
			this.infoLabel.Location = new Point(12, 12);
			this.infoLabel.Size = new Size(300, 90);
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = DialogResult.OK;
			this.closeButton.Location = new Point(237, 108);
			this.closeButton.Size = new Size(75, 23);
			this.closeButton.Text = "&Close";
			// 
			// AccountInfoDlg
			// 
			this.AcceptButton = this.closeButton;
			this.CancelButton = this.closeButton;
			this.ClientSize = new Size(324, 143);
			this.Controls.Add(this.infoLabel);
			this.Controls.Add(this.closeButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "PicMe Account Info";
			this.ResumeLayout(false);
		}
	}
}
