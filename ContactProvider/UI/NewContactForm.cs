/*
 * Collects a name, an email address and an invitation message; after the Add button closes the
 * dialog with OK, the caller reads them through FirstName, EmailTo and Message.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ContactProvider.UI
{
	/// <summary>
	/// Asks for the name and email address of a new contact and a message to send with the
	/// invitation.
	/// </summary>
	public class NewContactForm : Valdazo.Skins.SkinForm
	{
		private TextBox firstNameTextBox;
		private TextBox emailTextBox;
		private TextBox messageTextBox;
		private Valdazo.Skins.SkinButton okButton;
		private Valdazo.Skins.SkinButton cancelButton;

		public NewContactForm()
		{
			this.InitializeComponent();
		}

		public string FirstName
		{
			get { return firstNameTextBox.Text; }
		}

		public string EmailTo
		{
			get { return emailTextBox.Text; }
		}

		public string Message
		{
			get { return messageTextBox.Text; }
		}

		/// <summary>
		/// Places a label and a box at row y directly on the form; any height above 20 makes the
		/// box multiline, so only the 80-pixel Message box wraps.
		/// </summary>
		private TextBox AddField(string label, int y, int height)
		{
			Label l = new Label();
			l.Location = new Point(12, y + 3);
			l.Size = new Size(80, 20);
			l.Text = label;
			TextBox box = new TextBox();
			box.Location = new Point(96, y);
			box.Size = new Size(276, height);
			box.Multiline = height > 20;
			this.Controls.Add(l);
			this.Controls.Add(box);
			return box;
		}

		private void InitializeComponent()
		{
			this.okButton = new Valdazo.Skins.SkinButton();
			this.cancelButton = new Valdazo.Skins.SkinButton();
			this.SuspendLayout();
			this.firstNameTextBox = AddField("Name:", 12, 20);
			this.emailTextBox = AddField("Email:", 42, 20);
			this.messageTextBox = AddField("Message:", 72, 80);
			// 
			// okButton
			// 
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(216, 164);
			this.okButton.Size = new Size(75, 23);
			this.okButton.Text = "&Add";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(297, 164);
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.Text = "&Cancel";
			// 
			// NewContactForm
			// 
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(384, 199);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "New Contact";
			this.ResumeLayout(false);
		}
	}
}
