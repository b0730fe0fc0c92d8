/*
 * A sign-in dialog built in its constructor: the Sign In click asks FlickrNet for a token with the
 * typed name and password and, once it has one, closes with OK so the caller can read Token.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Valdazo.Skins;

namespace FlickrProvider.UI
{
	/// <summary>
	/// Signs in to Flickr with a name and password and hands back the token the service gives.
	/// </summary>
	public class FlickrAuthorization : SkinForm
	{
		private TextBox _username = new TextBox();
		private TextBox _password = new TextBox();
		/// <summary>
		/// Null until Sign In succeeds.
		/// </summary>
		private string _token;

		public FlickrAuthorization(FlickrConfig config)
		{
			Text = "Sign in to Flickr";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(300, 120);

			Label userLabel = new Label();
			userLabel.Text = "User name:";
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
			ok.SetBounds(129, 82, 75, 25);
			// Sign In has no DialogResult of its own, so the form closes only when ok_Click sets
			// one.
			ok.Click += new EventHandler(ok_Click);

			SkinButton cancel = new SkinButton();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(210, 82, 75, 25);

			Controls.AddRange(new Control[] { userLabel, _username, passwordLabel, _password, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		private void ok_Click(object sender, EventArgs e)
		{
			// An empty user name does nothing and keeps the dialog open; the password may be
			// empty.
			if(_username.Text.Length > 0)
			{
				// A new Flickr client is built for every attempt, from the resource key and shared
				// secret.
				FlickrNet.Flickr flickr = new FlickrNet.Flickr(Resource1.FlickrApiKey, Resource1.FlickrSharedSecret, null);
				_token = flickr.AuthGetToken(_username.Text, _password.Text);
				DialogResult = DialogResult.OK;
			}
		}

		public string Token
		{
			get { return _token; }
		}
	}
}
