/*
 * The OK click does all the work: it builds a FacebookRestClient from the resource key and secret,
 * logs in, and sets DialogResult, which closes the dialog, only once every step has succeeded. Any
 * exception shows a single message and leaves the dialog open for another try.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PicMeFramework;
using FacebookClient;

namespace FacebookProvider.UI
{
    /// <summary>
    /// Signs in to Facebook. On OK the session is saved in the config and the friends list is
    /// fetched, so the provider need not fetch it again.
    /// </summary>
    public class FacebookAuthorize : Form
    {
        IFramework _framework;
        FacebookConfig _config;
        FacebookProvider _provider;
        /// <summary>
        /// Null until a sign-in succeeds; the caller reads it through SortedFriends after OK.
        /// </summary>
        SortedList<string, FacebookRestClient.FacebookProfile> _sortedFriends;

        private TextBox emailTextBox;
        private TextBox passwordTextBox;
        private Button okButton;
        private Button cancelButton;

        public FacebookAuthorize(IFramework framework, FacebookConfig config, FacebookProvider provider)
        {
            _framework = framework;
            _config = config;
            _provider = provider;
            this.InitializeComponent();
        }

        public SortedList<string, FacebookRestClient.FacebookProfile> SortedFriends
        {
            get { return _sortedFriends; }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                FacebookRestClient client = new FacebookRestClient(Resource1.APIKey, Resource1.Secret);
                FacebookRestClient.SessionInformation session = client.authLogin(emailTextBox.Text, passwordTextBox.Text);

                // The config is saved before the friends are fetched, so an exception in that
                // fetch still leaves the new session saved, while the dialog stays open.
                _config.SessionKey = session.SessionKey;
                _config.Secret = session.Secret;
                _config.Token = session.AuthToken;
                _config.Save();

                _sortedFriends = FacebookProvider.RetrieveSortedFriends(client);

                // Setting DialogResult on a modal form closes it; the OK button has none of its
                // own, so a failed sign-in never closes the form.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception)
            {
                MessageBox.Show(this, "Could not sign in to Facebook. Please try again.");
            }
        }

        /// <summary>
        /// Adds a label and a 200-pixel text box at row y on the form, the label 3 pixels lower to
        /// line up with the text.
        /// </summary>
        private TextBox AddField(string label, int y)
        {
            Label fieldLabel = new Label();
            fieldLabel.Location = new Point(12, y + 3);
            fieldLabel.Size = new Size(80, 20);
            fieldLabel.Text = label;
            TextBox box = new TextBox();
            box.Location = new Point(96, y);
            box.Size = new Size(200, 20);
            this.Controls.Add(fieldLabel);
            this.Controls.Add(box);
            return box;
        }

        private void InitializeComponent()
        {
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            this.emailTextBox = AddField("Email:", 12);
            this.passwordTextBox = AddField("Password:", 42);
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.okButton.Location = new Point(140, 76);
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(okButton_Click);
            this.cancelButton.Location = new Point(221, 76);
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.Text = "Cancel";
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(308, 111);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Sign in to Facebook";
            this.ResumeLayout(false);
        }
    }
}
