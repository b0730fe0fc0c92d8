/*
 * Edits a group: the constructor fills a checked list with the contacts, the Group setter ticks
 * the current members, and after OK the getters read the choices back. _contacts and the list
 * items are added together, so list index i always names _contacts[i].
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ContactProvider.UI
{
	/// <summary>
	/// Names a group and picks its members among the contacts, or by email addresses. Group holds
	/// the name (in FirstName) and the chosen members after OK.
	/// </summary>
	public class GroupForm : Valdazo.Skins.SkinForm
	{
		private List<User> _contacts = new List<User>();
		private Guid _groupID;
		private TextBox nameTextBox;
		private CheckedListBox membersListBox;
		private TextBox emailsTextBox;
		private Valdazo.Skins.SkinButton okButton;
		private Valdazo.Skins.SkinButton cancelButton;

		public GroupForm(User[] contacts, Guid myUID)
		{
			this.InitializeComponent();
			foreach (User contact in contacts)
			{
				// Groups and the signed-in user (myUID) are left out, so neither can be picked as
				// a member.
				if (!(contact is Group) && contact.UID != myUID)
				{
					_contacts.Add(contact);
					membersListBox.Items.Add(contact.ToString());
				}
			}
		}

		public Group Group
		{
			get
			{
				Group group = new Group();
				group.UID = _groupID;
				group.FirstName = nameTextBox.Text;
				List<User> users = new List<User>();
				foreach (int index in membersListBox.CheckedIndices)
					users.Add(_contacts[index]);
				group.Users = users.ToArray();
				return group;
			}
			set
			{
				_groupID = value.UID;
				nameTextBox.Text = value.FirstName;
				// Members are matched through Array.IndexOf, so by the User type's Equals; a
				// member not among _contacts has no row to tick.
				for (int i = 0; i < _contacts.Count; i++)
					membersListBox.SetItemChecked(i, value.Users != null && Array.IndexOf(value.Users, _contacts[i]) >= 0);
			}
		}

		public Guid[] MemberIDs
		{
			get { return Array.ConvertAll(Group.Users, user => user.UID); }
		}

		public string[] Emails
		{
			get { return emailsTextBox.Text.Split(new char[] { ';', ',', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries); }
		}

		private void InitializeComponent()
		{
			Label nameLabel = new Label();
			Label membersLabel = new Label();
			Label emailsLabel = new Label();
			this.nameTextBox = new TextBox();
			this.membersListBox = new CheckedListBox();
			this.emailsTextBox = new TextBox();
			this.okButton = new Valdazo.Skins.SkinButton();
			this.cancelButton = new Valdazo.Skins.SkinButton();
			this.SuspendLayout();
			nameLabel.Location = new Point(12, 15);
			nameLabel.Size = new Size(80, 20);
			nameLabel.Text = "Group name:";
			this.nameTextBox.Location = new Point(96, 12);
			this.nameTextBox.Size = new Size(276, 20);
			membersLabel.Location = new Point(12, 44);
			membersLabel.Size = new Size(360, 20);
			membersLabel.Text = "Members:";
			this.membersListBox.CheckOnClick = true;
			this.membersListBox.Location = new Point(12, 64);
			this.membersListBox.Size = new Size(360, 150);
			emailsLabel.Location = new Point(12, 222);
			emailsLabel.Size = new Size(360, 20);
			emailsLabel.Text = "Other members' email addresses (separated by semicolons):";
			this.emailsTextBox.Location = new Point(12, 242);
			this.emailsTextBox.Size = new Size(360, 20);
			// 
			// okButton
			// 
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(216, 274);
			this.okButton.Size = new Size(75, 23);
			this.okButton.Text = "&OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(297, 274);
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.Text = "&Cancel";
			// 
			// GroupForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(384, 309);
			this.Controls.AddRange(new Control[] { nameLabel, this.nameTextBox, membersLabel, this.membersListBox,
				emailsLabel, this.emailsTextBox, this.okButton, this.cancelButton });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Group of Contacts";
			this.ResumeLayout(false);
		}
	}
}
