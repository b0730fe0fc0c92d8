/*
 * Asks for a folder name, prefilled with "New Folder"; Enter accepts and Esc cancels.
 */
using System.Windows.Forms;

namespace LocalFileProvider
{
	/// <summary>
	/// Asks for the name of a new subfolder; OK closes it with the name in FolderName.
	/// </summary>
	public class NewFolderForm : Valdazo.Skins.SkinForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private Valdazo.Skins.SkinButton okButton;
		private Valdazo.Skins.SkinButton cancelButton;

		public NewFolderForm()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Returns the box text untrimmed and unchecked, so it may be empty.
		/// </summary>
		public string FolderName
		{
			get { return textBox1.Text; }
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.okButton = new Valdazo.Skins.SkinButton();
			this.cancelButton = new Valdazo.Skins.SkinButton();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Size = new System.Drawing.Size(260, 16);
			this.label1.Text = "Folder name:";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(12, 32);
			this.textBox1.Size = new System.Drawing.Size(260, 20);
			this.textBox1.Text = "New Folder";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(116, 64);
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.Text = "&OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(197, 64);
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.Text = "&Cancel";
			// 
			// NewFolderForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(284, 99);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Folder";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
