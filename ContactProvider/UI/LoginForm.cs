/*
 * Switches between two modes through DialogFunction, which shows either the LogInPanel or the
 * sign-up fields and relabels the button and title. The OK button has no DialogResult, so a click
 * only runs OK(), which signs in through ContactProvider.Login or first creates the account
 * through the provider's WebService.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContactProvider.UI
{
	/// <summary>
	/// Signs in to PicMe through the LogInPanel, or, after "create one here", creates an account and
	/// signs in with it. The provider closes the form once the sign-in succeeds.
	/// </summary>
	public class LoginForm : Valdazo.Skins.SkinForm
	{
		public enum LoginFunction { LOGIN, SIGNUP }

		private ContactProvider _provider;
		private LoginFunction _function = LoginFunction.LOGIN;
		private LogInPanel logInPanel1;
		private Panel signUpPanel;
		private TextBox firstNameTextBox;
		private TextBox lastNameTextBox;
		private TextBox emailTextBox;
		private TextBox passwordTextBox;
		private TextBox password2TextBox;
		private Valdazo.Skins.SkinButton okButton;
		private Valdazo.Skins.SkinButton cancelButton;

		public LoginForm(ContactProvider provider)
		{
			_provider = provider;
			this.InitializeComponent();
		}

		/// <summary>
		/// Setting this property is what switches modes; assigning _function alone would leave the
		/// panels and texts unchanged.
		/// </summary>
		public LoginFunction DialogFunction
		{
			get { return _function; }
			set
			{
				_function = value;
				logInPanel1.Visible = value == LoginFunction.LOGIN;
				signUpPanel.Visible = value == LoginFunction.SIGNUP;
				okButton.Text = value == LoginFunction.LOGIN ? "&Login" : "&Sign Up";
				this.Text = value == LoginFunction.LOGIN ? "Login to PicMe" : "Create a PicMe Account";
			}
		}

		public void OK()
		{
			if (_function == LoginFunction.LOGIN)
			{
				// The LogInPanel's SaveLogin choice is passed on, while the sign-up path below
				// always passes true.
				_provider.Login(logInPanel1.Email, logInPanel1.Password, logInPanel1.SaveLogin);
				return;
			}
			CreateAccountResult result = _provider.WebService.CreateAccount(firstNameTextBox.Text, lastNameTextBox.Text,
				emailTextBox.Text, passwordTextBox.Text, password2TextBox.Text, "");
			// On failure the service's error text is shown and the form stays open with the fields
			// intact, so the user can correct them and try again.
			if (!result.bSuccess)
				MessageBox.Show(this, result.error, "Problem Creating Account", MessageBoxButtons.OK);
			else
				_provider.Login(emailTextBox.Text, passwordTextBox.Text, true);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			OK();
		}

		/// <summary>
		/// Adds a white label and a text box to signUpPanel at row y, the label 3 pixels lower to
		/// line up with the box text.
		/// </summary>
		private TextBox AddField(string label, int y, bool password)
		{
			Label l = new Label();
			l.ForeColor = Color.White;
			l.Location = new Point(23, y + 3);
			l.Size = new Size(110, 20);
			l.Text = label;
			TextBox box = new TextBox();
			box.Location = new Point(140, y);
			box.Size = new Size(248, 20);
			if (password)
				box.PasswordChar = '*';
			signUpPanel.Controls.Add(l);
			signUpPanel.Controls.Add(box);
			return box;
		}

		private void InitializeComponent()
		{
			this.logInPanel1 = new LogInPanel();
			this.signUpPanel = new Panel();
			this.okButton = new Valdazo.Skins.SkinButton();
			this.cancelButton = new Valdazo.Skins.SkinButton();
			this.SuspendLayout();
			// 
			// logInPanel1
			// 
			this.logInPanel1.Location = new Point(0, 0);
			this.logInPanel1.Name = "logInPanel1";
			// 
			// signUpPanel
			// 
			this.signUpPanel.Location = new Point(0, 0);
			this.signUpPanel.Size = new Size(407, 163);
			this.signUpPanel.Visible = false;
			this.firstNameTextBox = AddField("First name:", 10, false);
			this.lastNameTextBox = AddField("Last name:", 40, false);
			this.emailTextBox = AddField("Email:", 70, false);
			this.passwordTextBox = AddField("Password:", 100, true);
			this.password2TextBox = AddField("Password again:", 130, true);
			// 
			// okButton
			// 
			this.okButton.Location = new Point(232, 170);
			this.okButton.Size = new Size(75, 23);
			this.okButton.Text = "&Login";
			this.okButton.Click += new EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(313, 170);
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.Text = "&Cancel";
			// 
			// LoginForm
			// 
			this.CancelButton = this.cancelButton;
			this.BackColor = Color.FromArgb(45, 62, 90);
			this.ClientSize = new Size(407, 205);
			this.Controls.Add(this.logInPanel1);
			this.Controls.Add(this.signUpPanel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Login to PicMe";
			this.ResumeLayout(false);
		}
	}
}
