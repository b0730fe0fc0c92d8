/*
 * A WinForms control that collects an email, a password and a save-login choice, and exposes them
 * as read-only properties for the hosting form to read. It also drives its parent LoginForm: the
 * sign-up link switches that dialog's function to SIGNUP, and pressing Enter in the password box
 * calls the dialog's OK. The forgotten-password link opens a URL taken from the resources. Both
 * dialog actions do nothing unless the control sits on a LoginForm.
 */
using System.Windows.Forms;

using PicMeFramework;

namespace ContactProvider.UI
{
  public class LogInPanel : UserControl
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.LinkLabel linkLabel1;
    private System.Windows.Forms.LinkLabel linkNewAccount;
    private Valdazo.Skins.SkinCheckBox saveLoginCheckbox;
    private System.Windows.Forms.TextBox passwordTextBox;
    private System.Windows.Forms.TextBox emailTextBox;
    private System.Windows.Forms.Label passwordLabel;
    private System.Windows.Forms.Label emailLabel;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.linkLabel1 = new System.Windows.Forms.LinkLabel();
      this.linkNewAccount = new System.Windows.Forms.LinkLabel();
      this.saveLoginCheckbox = new Valdazo.Skins.SkinCheckBox();
      this.passwordTextBox = new System.Windows.Forms.TextBox();
      this.emailTextBox = new System.Windows.Forms.TextBox();
      this.passwordLabel = new System.Windows.Forms.Label();
      this.emailLabel = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // linkLabel1
      // 
      this.linkLabel1.ActiveLinkColor = System.Drawing.Color.White;
      this.linkLabel1.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.linkLabel1.LinkColor = System.Drawing.Color.White;
      this.linkLabel1.Location = new System.Drawing.Point(249, 134);
      this.linkLabel1.Name = "linkLabel1";
      this.linkLabel1.Size = new System.Drawing.Size(139, 16);
      this.linkLabel1.TabIndex = 35;
      this.linkLabel1.TabStop = true;
      this.linkLabel1.Text = "Forget your password?";
      this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
      // 
      // linkNewAccount
      // 
      this.linkNewAccount.ActiveLinkColor = System.Drawing.Color.White;
      this.linkNewAccount.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.linkNewAccount.ForeColor = System.Drawing.Color.White;
      this.linkNewAccount.LinkArea = new System.Windows.Forms.LinkArea(83, 16);
      this.linkNewAccount.LinkColor = System.Drawing.Color.White;
      this.linkNewAccount.Location = new System.Drawing.Point(23, 22);
      this.linkNewAccount.Name = "linkNewAccount";
      this.linkNewAccount.Size = new System.Drawing.Size(365, 38);
      this.linkNewAccount.TabIndex = 34;
      this.linkNewAccount.TabStop = true;
      this.linkNewAccount.Text = "Enter your login information for your PicMe account. If you don't have an account, create one here.";
      this.linkNewAccount.UseCompatibleTextRendering = true;
      this.linkNewAccount.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkNewAccount_LinkClicked);
      // 
      // saveLoginCheckbox
      // 
      this.saveLoginCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.saveLoginCheckbox.BackColor = System.Drawing.Color.Transparent;
      this.saveLoginCheckbox.Checked = true;
      this.saveLoginCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
      this.saveLoginCheckbox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.saveLoginCheckbox.ForeColor = System.Drawing.Color.White;
      this.saveLoginCheckbox.Location = new System.Drawing.Point(105, 129);
      this.saveLoginCheckbox.Name = "saveLoginCheckbox";
      this.saveLoginCheckbox.Size = new System.Drawing.Size(144, 24);
      this.saveLoginCheckbox.TabIndex = 33;
      this.saveLoginCheckbox.Text = "Save my login information";
      this.saveLoginCheckbox.UseVisualStyleBackColor = false;
      // 
      // passwordTextBox
      // 
      this.passwordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.passwordTextBox.Location = new System.Drawing.Point(105, 103);
      this.passwordTextBox.Name = "passwordTextBox";
      this.passwordTextBox.PasswordChar = '*';
      this.passwordTextBox.Size = new System.Drawing.Size(283, 20);
      this.passwordTextBox.TabIndex = 30;
      this.passwordTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.passwordTextBox_KeyPress);
      // 
      // emailTextBox
      // 
      this.emailTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.emailTextBox.Location = new System.Drawing.Point(105, 71);
      this.emailTextBox.Name = "emailTextBox";
      this.emailTextBox.Size = new System.Drawing.Size(283, 20);
      this.emailTextBox.TabIndex = 29;
      // 
      // passwordLabel
      // 
      this.passwordLabel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.passwordLabel.ForeColor = System.Drawing.Color.White;
      this.passwordLabel.Location = new System.Drawing.Point(23, 102);
      this.passwordLabel.Name = "passwordLabel";
      this.passwordLabel.Size = new System.Drawing.Size(72, 20);
      this.passwordLabel.TabIndex = 32;
      this.passwordLabel.Text = "Password:";
      this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // emailLabel
      // 
      this.emailLabel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.emailLabel.ForeColor = System.Drawing.Color.White;
      this.emailLabel.Location = new System.Drawing.Point(23, 69);
      this.emailLabel.Name = "emailLabel";
      this.emailLabel.Size = new System.Drawing.Size(72, 21);
      this.emailLabel.TabIndex = 31;
      this.emailLabel.Text = "Email:";
      this.emailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // LogInPanel
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.Controls.Add(this.linkLabel1);
      this.Controls.Add(this.linkNewAccount);
      this.Controls.Add(this.saveLoginCheckbox);
      this.Controls.Add(this.passwordTextBox);
      this.Controls.Add(this.emailTextBox);
      this.Controls.Add(this.passwordLabel);
      this.Controls.Add(this.emailLabel);
      this.Name = "LogInPanel";
      this.Size = new System.Drawing.Size(407, 163);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    public LogInPanel()
    {
            InitializeComponent();
    }

    private void linkNewAccount_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // ParentForm is null until the control is placed on a form, and the cast gives null for any
      // other form type, so the click is then ignored.
      LoginForm dlg = this.ParentForm as LoginForm;
      if( dlg != null )
      {
        dlg.DialogFunction = LoginForm.LoginFunction.SIGNUP;
      }
    }

    public string Email
    {
      get { return emailTextBox.Text; }
    }

    public string Password
    {
      get { return passwordTextBox.Text; }
    }

    public bool SaveLogin
    {
      // The checkbox starts checked, so this is true unless the user clears it.
      get { return saveLoginCheckbox.Checked; }
    }

    private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      string url = Resource1.ResetPWURL;        
      // Process.Start hands the URL to the shell, which opens it with the default handler for that
      // kind of address.
      System.Diagnostics.Process.Start(url);       
    }

    private void passwordTextBox_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Only Enter ('\r') submits the dialog; every other key is left for the text box to handle
      // as usual.
      if(e.KeyChar == '\r')
      {
        // we pressed enter so handle it
        LoginForm dlg = this.ParentForm as LoginForm;
        if( dlg != null )
        {
          dlg.OK();
        }
      }
    }
  }
}
