/*
 * Collects a Google account name and password; OK and Cancel just close the dialog with their
 * DialogResult, and the caller reads Username and Password afterwards, so no checking or signing
 * in happens here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Valdazo.Skins;

namespace GoogleProvider.UI
{
    /// <summary>
    /// Asks for the Google account name and password.
    /// </summary>
    public class Login : SkinForm
    {
        private TextBox _username = new TextBox();
        private TextBox _password = new TextBox();

        /// <summary>
        /// Sets up the whole form in code: a fixed size, centred on the owner, no taskbar entry,
        /// then two labelled boxes and two buttons.
        /// </summary>
        public Login()
        {
            Text = "Sign in to Google Picasa";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 120);

            Label userLabel = new Label();
            userLabel.Text = "Username:";
            userLabel.SetBounds(12, 15, 80, 20);
            _username.Name = "username";
            _username.SetBounds(95, 12, 190, 20);

            Label passwordLabel = new Label();
            passwordLabel.Text = "Password:";
            passwordLabel.SetBounds(12, 45, 80, 20);
            _password.Name = "password";
            _password.UseSystemPasswordChar = true;
            _password.SetBounds(95, 42, 190, 20);

            SkinButton ok = new SkinButton();
            ok.Text = "Sign In";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(129, 82, 75, 25);

            SkinButton cancel = new SkinButton();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(210, 82, 75, 25);

            Controls.AddRange(new Control[] { userLabel, _username, passwordLabel, _password, ok, cancel });
            // Enter presses Sign In and Esc presses Cancel, even while the caret is in a box.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Returns the text as typed, untrimmed, and it may be empty, since OK closes without
        /// checking.
        /// </summary>
        public string Username
        {
            get { return _username.Text; }
        }

        public string Password
        {
            get { return _password.Text; }
        }
    }
}
