/*
 * Puts the signed-in account's contacts and groups into the framework's tree, lets the user share
 * photos with them, browse what was shared in each direction, and order prints. Initialize adds
 * menus and default icons on the UI thread, then starts a background thread. That thread loads
 * binary-serialized state from the config path, logs in and merges the server's contacts into
 * _contacts and the tree. ShareItem queues shares, and one worker thread drains the queue,
 * registering each item with the web service and uploading its renditions. Worker threads send UI
 * changes back through Invoke with small delegate types, and one mutex keeps the state files from
 * being read and written at once.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net;

using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using PicMeFramework;
using ContactProvider.UI;
using PicMeUtils;

namespace ContactProvider
{
	/// <summary>
	/// Serves as content, status, share-target, command and order provider at once. The framework
	/// must call Initialize before the tree, menu or sharing members are used, because they rely on
	/// _framework, _rootNode and _mainWindow being set there.
	/// </summary>
	public class ContactProvider : IContentProvider, IStatusProvider, IShareTargetProvider, ICommandProvider, IOrderProvider
	{
		[Serializable]
		private class CollectionList : List<SharedCollection>
		{

		}
		[Serializable]
		private class SharedItemsList : SortedList<Guid, CollectionList>
		{


		}

		/// <summary>
		/// Pairs a tree node with a downloaded icon. RetrieveIconThread can then collect every
		/// change off the UI thread and apply them all in one UpdateNodeIcons call.
		/// </summary>
		private struct NodeUpdate
		{
			public TreeNode Node;
			public Image Image;

			public NodeUpdate(TreeNode node, Image image)
			{
				this.Node = node;
				this.Image = image;
			}
		}

		private Icon _iconLarge = null;
		private Icon _iconSmall = null;
		private string _configFilename = null;
		private ContactProviderConfig _config = null;
		private Control _mainWindow = null;
		/// <summary>
		/// Null until InitializationThread creates the service, so callers that can run earlier
		/// must check for null.
		/// </summary>
		internal RestService WebService { get { return _webService; } }
		/// <summary>
		/// Holds both plain users and Group objects, since Group is stored here as a User. It is
		/// loaded from disk at start, merged with the server list at login, cleared on logoff and
		/// written back by SaveContacts.
		/// </summary>
		private List<User> _contacts = null;
		private RestService _webService = null;
		private IFramework _framework = null;
		private LoginForm _loginForm = null;
		private TreeNode _rootNode = null;
		private MenuStrip _menuStrip = null;
		private ToolStripSeparator _seperator1 = new ToolStripSeparator();
		private ToolStripMenuItem _loginMenuItem = null;
		private ToolStripMenuItem _addContactMenuItem = null;
		private ToolStripMenuItem _addGroupMenuItem = null;
		/// <summary>
		/// Folder under the config path where downloaded shared images are cached. GetCacheFilename
		/// names each file by item ID plus a size suffix.
		/// </summary>
		private string _receivedCache = null;
		private string _text = "Friends and Groups";
		/// <summary>
		/// Fixed identity returned by ProviderID. NodeSelected also stamps it on the collections it
		/// builds.
		/// </summary>
		private Guid _providerID = new Guid("44AAE757-5D74-4d8a-B4CA-B8D4FD1ECCF8");
		/// <summary>
		/// Unnamed, so it only orders threads inside this process. It keeps SaveContacts, LoadFiles
		/// and LoadContacts from running at the same time on the shared state files.
		/// </summary>
		private Mutex _fileAccessMutex = new Mutex();

		/// <summary>
		/// Set by Closing and polled by the worker loops. It is also passed by ref into uploads, so
		/// a post in flight can see the shutdown.
		/// </summary>
		bool _isClosing = false;

		/// <summary>
		/// Stay at -1 until Initialize adds the default person and group icons to the tree's image
		/// list.
		/// </summary>
		int _defaultIconIdx = -1;
		int _defaultGroupIconIdx = -1;

		/// <summary>
		/// Created in GetCommands and hidden there. Login makes it visible only for Basic accounts,
		/// and only touches it when it is not null.
		/// </summary>
		private PicMeCommand _upgradeButton;

		/// <summary>
		/// Filled at login. _sortedProducts holds the same products keyed by ProductID for the
		/// order UI.
		/// </summary>
		private PrintProduct[] _defaultProducts = null;
		SortedList<string, PrintProduct> _sortedProducts = null;

		/// <summary>
		/// Status key used by AddStatusItems, ActionsCompleted and CancelAction. All three calls
		/// must pass the same text to refer to the same status entry.
		/// </summary>
		string SendingPhotosString = "Sending Photos";

		/// <summary>
		/// New IDs are made for each instance. ExecuteCommand matches against them, so only
		/// commands built by this instance's GetCommands are recognised.
		/// </summary>
		Guid _accountInfoCommand = Guid.NewGuid();
		Guid _newContactCommand = Guid.NewGuid();
		Guid _newGroupCommand = Guid.NewGuid();
		Guid _orderPrintsCommand = Guid.NewGuid();

		/// <summary>
		/// Order amounts are shown with US culture and a dollar pattern, exposed through
		/// IOrderProvider.
		/// </summary>
		CultureInfo _culture = new CultureInfo("en-US");
		string _strDollarFormat = "$0.00";

		/// <summary>
		/// Keyed by contact UID, holding the last view opened for each contact. RequestUserContents
		/// and unshare_Click look it up to refresh or edit that view.
		/// </summary>
		SortedList<Guid, PicMeView> _views = new SortedList<Guid, PicMeView>();
		/// <summary>
		/// Maps the hash code of an external item, boxed as the key, to the SharedCollectionItem
		/// registered for it. Sharing the same photo again therefore reuses its ItemID.
		/// GenerateOrderXML also uses this map to tag order items.
		/// </summary>
		SortedList<object, SharedCollectionItem> _sharedItems = new SortedList<object, SharedCollectionItem>();
		/// <summary>
		/// Shared collections by their own ItemID. The next list indexes the same collections by
		/// the hash code of their source collection.
		/// </summary>
		SortedList<Guid, SharedCollection> _sharedCollections = new SortedList<Guid, SharedCollection>();
		SortedList<object, SharedCollection> _sharedCollectionsByExternalID = new SortedList<object, SharedCollection>();

		/// <summary>
		/// File names under the framework's ConfigPath. SaveContacts writes all four, LoadFiles
		/// reads the last three and LoadContacts reads the first.
		/// </summary>
		string _contactsFilename = "contacts";
		string _sharedItemsFilename = "contacts_items";
		string _sharedCollectionsFilename = "contacts_collections";
		string _sharedCollectionsExternalFilename = "contacts_collections_extern";

		/// <summary>
		/// Shares that failed to register or upload. SharingThread offers to retry them after it
		/// drains the main queue.
		/// </summary>
		Queue<Share> _itemsToShareFailed = new Queue<Share>();

		/// <summary>
		/// One item and its recipients. As a struct it is copied on every assignment or unboxing,
		/// so changing a copy never alters the queued value.
		/// </summary>
		private struct Share
		{
			public ViewCollectionItem item;
			public User[] users;

			public Share(ViewCollectionItem item, User[] users)
			{
				this.item = item;
				this.users = users;
			}
		}

		/// <summary>
		/// ShareItem enqueues and SharingThread dequeues. Both take a lock on this queue for each
		/// Enqueue and Dequeue.
		/// </summary>
		Queue<Share> _sharesToProcess = new Queue<Share>();

		/// <summary>
		/// ShareItem starts a new worker only when this one is null or has ended, so at most one
		/// drains the queue at a time.
		/// </summary>
		private Thread _sharingThread = null;

		public ContactProvider()
		{
			// Both icons come from the embedded group icon resource, so the large and small icons
			// are the same object.
			_iconLarge = new Icon(typeof(ContactProvider), "UI.Group.ico");
			_iconSmall = _iconLarge;
		}

		/// <summary>
		/// Overwrites each of the four state files, because FileMode.Create truncates. One
		/// BinaryFormatter is reused for all of them. A serialization error on one file is only
		/// logged, and the following files are still written.
		/// </summary>
		private void SaveContacts()
		{
			// Blocks until no other thread is loading or saving the state files.
			_fileAccessMutex.WaitOne();
			string filename = _framework.ConfigPath + Path.DirectorySeparatorChar + _contactsFilename;
			FileStream stream = new FileStream(filename, FileMode.Create);
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

			try
			{
				bf.Serialize(stream, _contacts);
			}
			catch (System.Runtime.Serialization.SerializationException e)
			{
				Console.WriteLine("Failed to serialize. Reason: " + e.Message);
			}
			finally
			{
				stream.Close();
			}

			filename = _framework.ConfigPath + Path.DirectorySeparatorChar + _sharedItemsFilename;
			stream = new FileStream(filename, FileMode.Create);
			try
			{
				bf.Serialize(stream, _sharedItems);
			}
			catch (System.Runtime.Serialization.SerializationException e)
			{
				Console.WriteLine("Failed to serialize. Reason: " + e.Message);
			}
			finally
			{
				stream.Close();
			}

			filename = _framework.ConfigPath + Path.DirectorySeparatorChar + _sharedCollectionsFilename;
			stream = new FileStream(filename, FileMode.Create);
			try
			{
				bf.Serialize(stream, _sharedCollections);
			}
			catch (System.Runtime.Serialization.SerializationException e)
			{
				Console.WriteLine("Failed to serialize. Reason: " + e.Message);
			}
			finally
			{
				stream.Close();
			}

			filename = _framework.ConfigPath + Path.DirectorySeparatorChar + _sharedCollectionsExternalFilename;
			stream = new FileStream(filename, FileMode.Create);
			try
			{
				bf.Serialize(stream, _sharedCollectionsByExternalID);
			}
			catch (System.Runtime.Serialization.SerializationException e)
			{
				Console.WriteLine("Failed to serialize. Reason: " + e.Message);
			}
			finally
			{
				stream.Close();
			}
			_fileAccessMutex.ReleaseMutex();
		}

		/// <summary>
		/// Restores the shared item and collection stores. Any exception, including a missing file
		/// on first run, is logged and that store starts empty, so the provider always ends with
		/// three non-null lists.
		/// </summary>
		private void LoadFiles()
		{
			_fileAccessMutex.WaitOne();
			FileStream stream = null;
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter(); ;
			string filename = _framework.ConfigPath + Path.DirectorySeparatorChar + _sharedItemsFilename;

			try
			{
				stream = new FileStream(filename, FileMode.Open);
				_sharedItems = (SortedList<object, SharedCollectionItem>)bf.Deserialize(stream);
				// Clears the requested flag on every restored item so this session treats them as
				// not yet fetched.
				lock (_sharedItems)
				{
					foreach (SharedCollectionItem item in _sharedItems.Values)
					{
						item.SetRequested(false);
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Failed to serialize. Reason: " + e.Message);
				_sharedItems = new SortedList<object, SharedCollectionItem>();
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
					stream = null;
				}
			}

			filename = _framework.ConfigPath + Path.DirectorySeparatorChar + _sharedCollectionsFilename;
			try
			{
				stream = new FileStream(filename, FileMode.Open);
				_sharedCollections = (SortedList<Guid, SharedCollection>)bf.Deserialize(stream);
			}
			catch (Exception e)
			{
				Console.WriteLine("Failed to serialize. Reason: " + e.Message);
				_sharedCollections = new SortedList<Guid, SharedCollection>();
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
					stream = null;
				}
			}

			filename = _framework.ConfigPath + Path.DirectorySeparatorChar + _sharedCollectionsExternalFilename;
			try
			{
				stream = new FileStream(filename, FileMode.Open);
				_sharedCollectionsByExternalID = (SortedList<object, SharedCollection>)bf.Deserialize(stream);
			}
			catch (Exception e)
			{
				Console.WriteLine("Failed to serialize. Reason: " + e.Message);
				_sharedCollectionsByExternalID = new SortedList<object, SharedCollection>();
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
					stream = null;
				}
			}

			_fileAccessMutex.ReleaseMutex();
		}

		/// <summary>
		/// Always returns a non-null list, empty when the file is missing or unreadable. The mutex
		/// is released before the requested flags are reset, because that loop touches only the
		/// returned objects.
		/// </summary>
		private List<User> LoadContacts()
		{
			_fileAccessMutex.WaitOne();
			List<User> contacts = null;
			string filename = _framework.ConfigPath + Path.DirectorySeparatorChar + _contactsFilename;
			FileStream stream = null;
			try
			{
				stream = new FileStream(filename, FileMode.Open);
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				contacts = (List<User>)bf.Deserialize(stream);
			}
			catch (Exception e)
			{
				Console.WriteLine("Failed to serialize. Reason: " + e.Message);
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}

			if (contacts == null)
			{
				contacts = new List<User>();
			}
			_fileAccessMutex.ReleaseMutex();

			//mark all shared items as not yet requested
			foreach (User contact in contacts)
			{
				foreach (SharedCollectionItem item in contact.SharedTo)
				{
					item.SetRequested(false);
				}
				foreach (SharedCollectionItem item in contact.SharedFrom)
				{
					item.SetRequested(false);
				}
			}

			return contacts;
		}

		/// <summary>
		/// Runs once per Initialize, off the UI thread. Saved state and contacts load first, so
		/// earlier contacts show in the tree before the network is used. Config, service and login
		/// follow. If the saved credentials fail, the login dialog is shown as a fallback.
		/// </summary>
		private void InitializationThread()
		{
			LoadFiles();
			_contacts = LoadContacts();
			AddSavedContacts();

			_configFilename = _framework.ConfigPath + Path.DirectorySeparatorChar + "contactProviderConfig.xml";
			_config = ContactProviderConfig.OpenFrom(_configFilename);

			if (_webService == null)
			{
				_webService = new RestService(_framework);
			}

			// An empty UID is treated like having no user, so a half-initialized session still
			// leads to a login.
			if (_webService.CurrentUser == null || _webService.CurrentUser.UID.Equals(Guid.Empty))
			{
				//Automatically login
				if (_config.PW != null && _config.Email != null)
				{
					if (!Login(_config.Email, _config.PW, true))
						Login();
				}
				else
				{
					//Prompt for login level information
					Login();
				}
			}
		}

		private delegate void AddMenuItemsDelegate();
		/// <summary>
		/// Re-runs itself on the UI thread when called from elsewhere. It expects the menu strip to
		/// contain an item keyed "fileMenuItem", and the cast fails otherwise.
		/// </summary>
		private void AddMenuItems()
		{
			if (_mainWindow.InvokeRequired)
			{
				_mainWindow.Invoke(new AddMenuItemsDelegate(AddMenuItems));
				return;
			}

			ToolStripMenuItem fileMenuItems = (ToolStripMenuItem)_menuStrip.Items["fileMenuItem"];

			_loginMenuItem = new ToolStripMenuItem("Login");
			_loginMenuItem.Click += new EventHandler(login_Click);

			_addContactMenuItem = new ToolStripMenuItem("Add a new Contact");
			_addContactMenuItem.Click += new EventHandler(_addContactMenuItem_Click);

			_addGroupMenuItem = new ToolStripMenuItem("Create a new group of contacts");
			_addGroupMenuItem.Click += new EventHandler(_addGroupMenuItem_Click);

			fileMenuItems.DropDownItems.Add(_addContactMenuItem);
			fileMenuItems.DropDownItems.Add(_addGroupMenuItem);
			fileMenuItems.DropDownItems.Add(_seperator1);
			fileMenuItems.DropDownItems.Add(_loginMenuItem);

			ContextMenuStrip contextMenu = _framework.SecondaryMenu;
			// Each Insert at 0 pushes earlier items down. Inserting group then contact therefore
			// leaves the order contact, group at the top of the secondary menu.
			contextMenu.Items.Insert(0, _addGroupMenuItem);
			contextMenu.Items.Insert(0, _addContactMenuItem);
		}

		void _addGroupMenuItem_Click(object sender, EventArgs e)
		{
			AddGroup(null);
		}

		private delegate Group AddGroupDelegate(GroupForm form);
		/// <summary>
		/// Shows the group dialog and creates the group on the server under a fresh Guid.
		/// UpdateGroup serves both creation and ModifyGroup. When a form is passed in, it is shown
		/// again with the user's earlier entries. Returns null if no one is logged in or the dialog
		/// is cancelled.
		/// </summary>
		public Group AddGroup(GroupForm form)
		{
			if (_mainWindow.InvokeRequired)
			{
				return (Group)_mainWindow.Invoke(new AddGroupDelegate(AddGroup), new object[] { form });
			}

			if (_webService.CurrentUser == null)
			{
				MessageBox.Show(Control.FromHandle(_framework.MainWindowHandle), "You must be logged in to create a new group.");
				return null;
			}

			if (form == null)
			{
				form = new GroupForm(_contacts.ToArray(), _webService.CurrentUser.UID);
			}

			if (DialogResult.OK == form.ShowDialog(_mainWindow))
			{
				Group newGroup = _webService.UpdateGroup(Guid.NewGuid(), form.Group.FirstName, form.MemberIDs, form.Emails);

				if (newGroup == null)
				{
					MessageBox.Show("There was an error creating the new group. Please try again");
					// Retries with the same form after a server failure. This repeats until
					// creation succeeds or the user cancels the dialog.
					return AddGroup(form);
				}
				else
				{
					_contacts.Add(newGroup);
					AddContactNode(newGroup);
					return newGroup;
				}
			}
			return null;
		}

		void _addContactMenuItem_Click(object sender, EventArgs e)
		{
			AddContact();
		}

		/// <summary>
		/// Asks the server to create a contact from the dialog's name, email and message. The
		/// result is added to the list and tree only when _contacts.Contains does not already find
		/// an equal user.
		/// </summary>
		public User AddContact()
		{
			if (_mainWindow.InvokeRequired)
			{
				return (User)_mainWindow.Invoke(new AddContactDelegate(AddContact));
			}

			if (_webService.CurrentUser == null)
			{
				MessageBox.Show(Control.FromHandle(_framework.MainWindowHandle), "You must be logged in to add a new contact.");
				return null;
			}

			NewContactForm ncForm = new NewContactForm();
			if (DialogResult.OK == ncForm.ShowDialog(_mainWindow))
			{
				User newUser = _webService.AddContact(ncForm.FirstName, ncForm.EmailTo, ncForm.Message);

				if (newUser != null)
				{
					if (!_contacts.Contains(newUser))
					{
						_contacts.Add(newUser);
						AddContactNode(newUser);
					}
					return newUser;
				}
			}
			return null;
		}

		private delegate User AddContactDelegate();

		/// <summary>
		/// Toggles between logging in and logging off, based on whether the service has a current
		/// user.
		/// </summary>
		void login_Click(object sender, EventArgs e)
		{
			if (_webService.CurrentUser == null)
			{
				Login();
			}
			else
			{
				Logoff();
			}
		}

		/// <summary>
		/// Empties the in-memory list and the tree, ends the service session and forgets stored
		/// credentials. The next start then shows the login dialog instead of logging in
		/// automatically.
		/// </summary>
		private void Logoff()
		{
			_contacts.Clear();
			_webService.Logoff();
			_rootNode.Nodes.Clear();

			//remove the stored email and password
			_config.Email = null;
			_config.PW = null;
			_config.Save();

			LoggedIn(false);
		}

		private delegate void LoginDelegate();
		/// <summary>
		/// Shows the modal login dialog on the UI thread. The dialog is kept in _loginForm so a
		/// later successful Login can close it.
		/// </summary>
		internal void Login()
		{
			if (_mainWindow.InvokeRequired)
			{
				_mainWindow.Invoke(new LoginDelegate(Login));
			}
			else
			{
				_loginForm = new LoginForm(this);
				_loginForm.ShowDialog(Control.FromHandle(_framework.MainWindowHandle));
			}
		}

		/// <summary>
		/// Adds a tree node for every contact loaded from disk. AddContactNode skips UIDs already
		/// in the tree.
		/// </summary>
		private void AddSavedContacts()
		{
			foreach (User user in _contacts)
			{
				AddContactNode(user);
			}
		}

		private delegate void GenericDelegate();
		/// <summary>
		/// On success, rebuilds the product lists, merges the server's contacts and groups, starts
		/// icon downloads, closes the dialog, stores or clears credentials, persists state and
		/// updates the menu. Server entries replace local ones with an equal hash code at the same
		/// index, and others are appended. Example: local [A, B] and server [B', C] give [A, B',
		/// C]. AddContactNode then only refreshes B's existing node.
		/// </summary>
		internal bool Login(string email, string password, bool saveLogin)
		{
			LoginReturn loggedInRet = _webService.Login(email, password);

			if (loggedInRet != null && loggedInRet.loginSuccessful)
			{
				if (loggedInRet.defaultProducts != null)
				{
					_defaultProducts = loggedInRet.defaultProducts;

					// we want to sort the products by id
					_sortedProducts = new SortedList<string, PrintProduct>(loggedInRet.defaultProducts.Length);

					foreach (PrintProduct product in _defaultProducts)
						_sortedProducts.Add(product.ProductID, product);
				}
				else
				{
					// Gives an empty array and list rather than null, so order code can always
					// enumerate the products.
					_defaultProducts = new PrintProduct[0];
					_sortedProducts = new SortedList<string, PrintProduct>();
				}

				if (_upgradeButton != null && loggedInRet.accountType == AccountType.Basic)
				{
					_upgradeButton.IsVisible = true;
				}

				int matchIdx;
				int idx;
				foreach (User user in loggedInRet.Contacts)
				{
					matchIdx = -1;
					for(idx = 0; idx < _contacts.Count; idx++)
					{
						User contact = _contacts[idx];
						if (contact.GetHashCode() == user.GetHashCode())
						{
							matchIdx = idx;
							break;
						}
					}

					if (matchIdx >= 0)
					{
						_contacts[matchIdx] = user;
					}
					else
					{
						_contacts.Add(user);
					}
					AddContactNode(user);
				}

				int matchIndex;
				int index;

				foreach (Group group in loggedInRet.Groups)
				{
					matchIndex = -1;
					for (index = 0; index < _contacts.Count; index++)
					{
						User contact = _contacts[index];
						if (contact.GetHashCode() == group.GetHashCode())
						{
							matchIndex = index;
							break;
						}
					}

					if (matchIndex >= 0)
					{
						_contacts[matchIndex] = group;
					}
					else
					{
						_contacts.Add(group);
					}

					AddContactNode(group);
				}
				// Started after all nodes are added, so the icon thread walks the complete set of
				// contact nodes.
				Thread t = new Thread(new ThreadStart(RetrieveIconThread));
				t.Name = "Icon Retrieval Thread";
				t.Start();

				if (_loginForm != null && _loginForm.Visible)
				{
					// Login can run on the initialization thread, so the dialog is closed through
					// its own Invoke.
					_loginForm.Invoke(new GenericDelegate(_loginForm.Close));
					_loginForm = null;
				}

				if (saveLogin)
				{
					_config.Email = email;
					_config.PW = password;
				}
				else
				{
					_config.Email = null;
					_config.PW = null;
				}
				_config.Save();
				SaveContacts();
				LoggedIn(true);

				return true;
			}
			else
			{
				MessageBox.Show(loggedInRet.error, "Problem Logging In", MessageBoxButtons.OK);
				LoggedIn(false);
				return false;
			}
		}

		private delegate void LoggedInDelegate(bool bLoggedIn);
		/// <summary>
		/// Switches the login item's text and shows or hides the add-contact, add-group and
		/// separator items. It re-runs on the UI thread when needed.
		/// </summary>
		private void LoggedIn(bool bLoggedIn)
		{
			if (_mainWindow.InvokeRequired)
			{
				_mainWindow.Invoke(new LoggedInDelegate(LoggedIn), bLoggedIn);
			}
			else
			{
				if (bLoggedIn)
				{
					_loginMenuItem.Text = "Logout";
					_addGroupMenuItem.Visible = true;
					_addContactMenuItem.Visible = true;
					_seperator1.Visible = true;

				}
				else
				{
					_loginMenuItem.Text = "Login";
					_addGroupMenuItem.Visible = false;
					_addContactMenuItem.Visible = false;
					_seperator1.Visible = false;

				}
			}
		}

		/// <summary>
		/// Downloads the current user's icon for the root node and each contact's icon for its
		/// node, keeping the bytes on the User objects. SaveContacts then persists those bytes. All
		/// image changes are applied in one batch at the end. Each contact's failure is swallowed
		/// so the others continue, and a shutdown in progress returns before anything is saved.
		/// </summary>
		private void RetrieveIconThread()
		{
			List<NodeUpdate> updates = new List<NodeUpdate>();
			if (_webService.LoggedIn() && _webService.CurrentUser.GetIconURL() != null)
			{
				_webService.CurrentUser.Icon = PicMeUtils.WebUtils.GetBytesFromUrl(_webService.CurrentUser.GetIconURL());
				if (_webService.CurrentUser.Icon != null)
				{
					Image img = ImageUtils.ConvertToImage(_webService.CurrentUser.Icon);
					if (img != null)
					{
						updates.Add(new NodeUpdate(_rootNode, img));
					}
				}
			}
			foreach (TreeNode node in _rootNode.Nodes)
			{
				if (_isClosing)
					return;

				try
				{
					User contact = node.Tag as User;
					if (contact != null && contact.GetIconURL() != null)
					{
						contact.Icon = PicMeUtils.WebUtils.GetBytesFromUrl(contact.GetIconURL());
						if (contact.Icon != null)
						{
							Image img = ImageUtils.ConvertToImage(contact.Icon);
							if (img != null)
							{			
								updates.Add(new NodeUpdate(node, img));
							}
						}
					}
				}
				catch (Exception e) { }
			}
			SaveContacts();
			UpdateNodeIcons(updates.ToArray());
		}

		private delegate void AddContactNodeDelegate(User user);
		/// <summary>
		/// Adds one contact node on the tree's thread. If a node with the same UID exists, only its
		/// tagged user's icon URL and NewContent flag are updated, and the Tag keeps the older
		/// object. Otherwise the node uses the person or group default image, or the stored icon
		/// appended to the image list. Example: with the defaults at 0 and 1, the first stored icon
		/// gets index 2.
		/// </summary>
		private void AddContactNode(User user)
		{
			if (_isClosing)
				return;

			try
			{
				if (_rootNode.TreeView.InvokeRequired)
				{
					_rootNode.TreeView.Invoke(new AddContactNodeDelegate(AddContactNode), new object[] { user });
					return;
				}
			}
			catch (Exception) { return; }
			foreach (TreeNode rtn in _rootNode.Nodes)
			{
				User replaceResult = rtn.Tag as User;
				if (replaceResult != null)
				{
					if (replaceResult.UID == user.UID)
					{
						replaceResult.SetIconURL(user.GetIconURL());
						replaceResult.NewContent = user.NewContent;
						return;
					}
				}
			}

			int idx = _defaultIconIdx;
			if (user is Group)
			{
				idx = _defaultGroupIconIdx;
			}

			if (user.Icon != null && user.Icon.Length > 0)
			{
				Image img = ImageUtils.ConvertToImage(user.Icon);

				_rootNode.TreeView.ImageList.Images.Add(img);
				idx = _rootNode.TreeView.ImageList.Images.Count - 1;
			}

			TreeNode tn = new ContactNode(user.ToString(), idx, idx);
			tn.Tag = user;
			_rootNode.Nodes.Add(tn);
			_rootNode.Expand();
		}

		private delegate void UpdateNodeIconsDelegate(NodeUpdate[] updates);
		/// <summary>
		/// Appends each image and points its node at the new last index. BeginUpdate and EndUpdate
		/// stop the tree from redrawing after every node.
		/// </summary>
		private void UpdateNodeIcons(NodeUpdate[] updates)
		{
			if (_rootNode.TreeView.InvokeRequired)
			{
				_rootNode.TreeView.Invoke(new UpdateNodeIconsDelegate(UpdateNodeIcons), new object[] { updates });
				return;
			}
			_rootNode.TreeView.BeginUpdate();
			foreach (NodeUpdate update in updates)
			{
				_rootNode.TreeView.ImageList.Images.Add(update.Image);
				update.Node.ImageIndex = _rootNode.TreeView.ImageList.Images.Count - 1;

			}
			_rootNode.TreeView.EndUpdate();
		}

		private delegate void UpdateNodeIconDelegate(TreeNode node, Image img);
		/// <summary>
		/// Single-node form of UpdateNodeIcons, used after the user picks a new icon. It does
		/// nothing once closing has started.
		/// </summary>
		private void UpdateNodeIcon(TreeNode node, Image img)
		{
			if(_isClosing)
				return;

			if (_rootNode.TreeView.InvokeRequired)
			{
				_rootNode.TreeView.Invoke(new UpdateNodeIconDelegate(UpdateNodeIcon), new object[] { node, img });
				return;
			}
			_rootNode.TreeView.ImageList.Images.Add(img);
			node.ImageIndex = _rootNode.TreeView.ImageList.Images.Count - 1;
		}

		/// <summary>
		/// "Unshare Stack" is offered only when the item's parent collection holds more than one
		/// item. Each unshare entry's Tag carries the target and the current view's Tag, which
		/// unshare_Click expects to be the contact. "Set as My Icon" is added for every item.
		/// </summary>
		public ToolStripMenuItem[] GetMenuItems(ViewCollectionItem item)
		{
			List<ToolStripMenuItem> mi = new List<ToolStripMenuItem>();

			SharedCollectionItem sharedItem = item as SharedCollectionItem;
			if (sharedItem != null)
			{
				if (sharedItem.ParentCollection != null && sharedItem.ParentCollection.Items.Length > 1)
				{
					ToolStripMenuItem unshareStackItem = new ToolStripMenuItem("Unshare Stack");
					unshareStackItem.Click += new EventHandler(unshare_Click);
					unshareStackItem.Tag = new Object[] { sharedItem.ParentCollection, _framework.Viewer.CurrentView.Tag };
					mi.Add(unshareStackItem);
				}

				ToolStripMenuItem unshareItem = new ToolStripMenuItem("Unshare Photo");
				unshareItem.Click += new EventHandler(unshare_Click);
				unshareItem.Tag = new object[] {sharedItem, _framework.Viewer.CurrentView.Tag };
				mi.Add(unshareItem);
			}

			ToolStripMenuItem mItem = new ToolStripMenuItem("Set as My Icon");
			mItem.Click += new EventHandler(setAsMyIcon_Click);
			mItem.Tag = item;
			mi.Add(mItem);              	

			return mi.ToArray();
		}

		/// <summary>
		/// Asks the item's own provider for the full image, fits it into 32 by 32 and encodes it as
		/// GIF. It uploads the bytes asynchronously and stores them in the config. Any failure
		/// along the way returns silently, leaving the icon unchanged.
		/// </summary>
		void setAsMyIcon_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem mItem = sender as ToolStripMenuItem;
			if (mItem == null || mItem.Tag == null)
			{
				return;
			}

			ViewCollectionItem item = mItem.Tag as ViewCollectionItem;
			if (item == null)
			{
				return;
			}

			try
			{
				IContentProvider contentProvider = _framework.GetContentProvider(item.ProviderID);

				if (contentProvider == null)
				{
					return;
				}

				Image img = contentProvider.GetImage(item);
				if (img == null)
				{
					return;
				}

				RectangleF size = new RectangleF(0, 0, 32, 32);
				ImageUtils.ScaleImage(ref img, ref size);

				byte[] bytes = null;
				MemoryStream strm = new MemoryStream();
				img.Save(strm, System.Drawing.Imaging.ImageFormat.Gif);
				strm.Seek(0, SeekOrigin.Begin);
				bytes = new byte[strm.Length];
				strm.Read(bytes, 0, (int)strm.Length);
				strm.Close();

				SetUserIconDelegate invoker = _webService.SetUserIcon;
				// BeginInvoke on the delegate runs SetUserIcon on a thread pool thread, so the
				// click handler does not wait for the network.
				invoker.BeginInvoke(bytes, new AsyncCallback(SetUserIconCallback), null);

				//persist the icon selection
				_config.UserIcon = bytes;
				_config.Save();
				
			}
			catch (Exception ex)
			{
				return;
			}
		}

		private delegate DateTime SetUserIconDelegate(byte[] bytes);
		/// <summary>
		/// Recovers the delegate from the AsyncResult so EndInvoke can finish the call and surface
		/// any exception. The root node icon is then rebuilt from the bytes kept in
		/// _config.UserIcon.
		/// </summary>
		private void SetUserIconCallback(IAsyncResult ar)
		{
			try
			{
				System.Runtime.Remoting.Messaging.AsyncResult invokerResult = (System.Runtime.Remoting.Messaging.AsyncResult)ar;
				SetUserIconDelegate invoker = (SetUserIconDelegate)invokerResult.AsyncDelegate;
				DateTime updated = invoker.EndInvoke(invokerResult);

				Image img = ImageUtils.ConvertToImage(_config.UserIcon);
				UpdateNodeIcon(_rootNode, img);
			}
			catch (Exception ex) { }
		}

		/// <summary>
		/// data[0] is a single shared item or a whole shared collection, and data[1] is the contact
		/// whose view was showing. The server unshares all affected item IDs from that one contact.
		/// Only after it succeeds are the items removed from each group of that contact's view.
		/// </summary>
		private void unshare_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem mItem = sender as ToolStripMenuItem;
			if (mItem == null)
			{
				return;
			}

			object[] data = mItem.Tag as object[];

			if (data == null || data.Length != 2)
			{
				return;
			}

			SharedCollectionItem item = data[0] as SharedCollectionItem;
			SharedCollection coll = data[0] as SharedCollection;

			User user = data[1] as User;

			if (user == null || (item == null && coll == null))
			{
				return;
			}

			if (_webService.LoggedIn())
			{
				PicMeView view = null;
				Guid[] sharedItemIDs = null;

				if (item != null)
					sharedItemIDs = new Guid[] {item.ItemID};
				else
				{
					sharedItemIDs = new Guid[coll.SharedItems.Count];
					for (int count = 0; count < coll.SharedItems.Count; count++)
					{
						sharedItemIDs[count] = coll.SharedItems[count].ItemID;
					}
				}
				if (_webService.UnshareFiles(sharedItemIDs, new Guid[] { user.UID }) &&
					_views.TryGetValue(user.UID, out view))
				{
					foreach (ContactViewGroup group in view.Groups)
					{
						if (item != null)
						{
							group.RemoveSharedItem(item);
						}
						if (coll != null)
						{
							// Walking backwards keeps the indexes valid should a removal shrink
							// coll.SharedItems.
							for (int count = (coll.SharedItems.Count - 1); count >= 0; count--)
							{
								group.RemoveSharedItem(coll.SharedItems[count]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// An empty parent ID marks this as a top-level provider.
		/// </summary>
		public Guid ParentProviderID
		{
			get { return Guid.Empty; }
		}

		public string Name
		{
			get { return _text; }
		}

		public Icon LargeIcon
		{
			get { return _iconLarge; }
		}

		public Icon SmallIcon
		{
			get { return _iconSmall; }
		}

		/// <summary>
		/// Must run on the UI thread with a tree that already has an ImageList, because icons are
		/// added to it directly. The default icon indexes are recorded before the initialization
		/// thread starts adding nodes that use them. The cache folder for received images is
		/// created here if missing.
		/// </summary>
		public void Initialize(IFramework framework, TreeNode rootNode, MenuStrip menuStrip)
		{
			_framework = framework;
			_menuStrip = menuStrip;
			

			_receivedCache = _framework.ConfigPath + Path.DirectorySeparatorChar + "Received";
			if (!Directory.Exists(_receivedCache))
			{
				Directory.CreateDirectory(_receivedCache);
			}

			_mainWindow = Control.FromHandle(_framework.MainWindowHandle);

			AddMenuItems();

			_rootNode = rootNode;
			_rootNode.Expand();

			Icon personIcon = new Icon(typeof(ContactProvider), "UI.Person.ico");
			Icon groupIcon = new Icon(typeof(ContactProvider), "UI.Group.ico");

			_rootNode.TreeView.ImageList.Images.Add(personIcon);
			_defaultIconIdx = _rootNode.TreeView.ImageList.Images.Count - 1;

			_rootNode.TreeView.ImageList.Images.Add(groupIcon);
			_defaultGroupIconIdx = _rootNode.TreeView.ImageList.Images.Count - 1;

			Thread initializationThread = new Thread(new ThreadStart(InitializationThread));
			initializationThread.Name = "Contact Provider Initialization Thread";
			initializationThread.Start();
		}

		/// <summary>
		/// Shows a view at once from the contact's cached share lists, then starts a thread to
		/// fetch fresh lists. Items are grouped by ParentID into new SharedCollections, and items
		/// with an empty ParentID are added loose. Example: ParentIDs P, P and Empty give one
		/// collection of two plus one loose item. Group 0 is shared-to-me and group 1 is
		/// shared-from-me, and RequestUserContents relies on that order.
		/// </summary>
		public void NodeSelected(TreeNode node)
		{
			User user = node.Tag as User;
			if (user == null)
			{
				return;
			}

			PicMeView view = new PicMeView(_framework.Viewer, ViewMode.CollectionBrowse, node);
			view.Tag = user;
			user.NewContent = false;
			view.Tag = user;

			// Replaces any earlier view for this UID, so later refreshes target the newest view.
			lock (_views)
			{
				if (_views.ContainsKey(user.UID))
				{
					_views[user.UID] = view;
				}
				else
				{
					_views.Add(user.UID, view);
				}
			}

			ContactViewGroup sharedFrom = new ContactViewGroup();
			sharedFrom.GroupText = "Shared to me:";

			SortedList<Guid, SharedCollection> sortedList = new SortedList<Guid, SharedCollection>();
			foreach (SharedCollectionItem item in user.SharedFrom)
			{
				SharedCollection coll = null;

				if (!sortedList.TryGetValue(item.ParentID, out coll))
				{
					if (item.ParentID == Guid.Empty)
					{
						sharedFrom.AddSharedCollectionItem(item);
						continue;
					}
					coll = new SharedCollection();
					coll.ItemID = item.ParentID;
					coll.ProviderID = this.ProviderID;
					coll.OwnerID = item.OwnerID;
					sortedList.Add(coll.ItemID, coll);
				}

				coll.SharedItems.Add(item);
			}

			foreach (SharedCollection coll in sortedList.Values)
			{
				sharedFrom.AddSharedCollection(coll);
			}


			view.AddGroup(sharedFrom);

			ContactViewGroup sharedTo = new ContactViewGroup();
			sharedTo.GroupText = "Shared from me:";

			sortedList = new SortedList<Guid, SharedCollection>();
			foreach (SharedCollectionItem item in user.SharedTo)
			{
				SharedCollection coll = null;
				if (!sortedList.TryGetValue(item.ParentID, out coll))
				{
					if (item.ParentID == Guid.Empty)
					{
						sharedTo.AddSharedCollectionItem(item);
						continue;
					}
					coll = new SharedCollection();
					coll.ItemID = item.ParentID;
					coll.ProviderID = this.ProviderID;
					coll.OwnerID = item.OwnerID;
					sortedList.Add(coll.ItemID, coll);
				}

				coll.SharedItems.Add(item);
			}

			foreach (SharedCollection coll in sortedList.Values)
			{
				sharedTo.AddSharedCollection(coll);
			}

			view.AddGroup(sharedTo);

			_framework.Viewer.ShowView(view);

			Thread requestThread = new Thread(new ParameterizedThreadStart(RequestUserContents));
			requestThread.Name = "Request User Contents: " + user.ToString() + " " + user.UID.ToString();
			requestThread.Start(user);
		}

		/// <summary>
		/// Runs on its own thread and stops quietly when not logged in, on a failed fetch or when
		/// no view exists. It refills the view's two groups by position, then rebuilds the user's
		/// SharedTo and SharedFrom lists from collection contents plus loose items, so the next
		/// selection shows current data without waiting.
		/// </summary>
		void RequestUserContents(object userObj)
		{
			User user = userObj as User;
			if (user == null)
			{
				return;
			}

			if (!_webService.LoggedIn())
			{
				return;
			}

			SharedItems items = _webService.GetFiles(user.UID);
			if (items == null)
			{
				return;
			}

			PicMeView view = null;

			_views.TryGetValue(user.UID, out view);

			if (view == null)
				return;

			ContactViewGroup fromGrp = (ContactViewGroup)view.Groups[0];
			fromGrp.SetData(items.CollectionsFrom, items.ItemsFrom);

			ContactViewGroup toGrp = (ContactViewGroup)view.Groups[1];
			toGrp.SetData(items.CollectionsTo, items.ItemsTo);

			user.SharedTo = Flatten(items.CollectionsTo);
			user.SharedTo.AddRange(items.ItemsTo);
			user.SharedFrom = Flatten(items.CollectionsFrom);
			user.SharedFrom.AddRange(items.ItemsFrom);
		}

		/// <summary>
		/// Concatenates the items of all collections in collection order and returns a new list. It
		/// never returns null.
		/// </summary>
		List<SharedCollectionItem> Flatten(List<SharedCollection> collections)
		{
			List<SharedCollectionItem> items = new List<SharedCollectionItem>();

			foreach (SharedCollection coll in collections)
			{
				foreach (SharedCollectionItem item in coll.SharedItems)
				{
					items.Add(item);
				}
			}
			return items;
		}


		/// <summary>
		/// All nodes are added up front, so the framework should never call AddChildrenToNode.
		/// </summary>
		public bool VirtualizedNodes
		{
			get { return false; }
		}

		public int AddChildrenToNode(TreeNode node)
		{
			throw new NotImplementedException("The Contact Provider does is not virtualized");
		}

		/// <summary>
		/// Group is tested before User because a Group also passes the User check. Only groups get
		/// the Modify entry.
		/// </summary>
		public void ShowContextMenu(TreeNode item, Point point)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			if (item.Tag is Group)
			{
				ToolStripMenuItem removeContact = new ToolStripMenuItem("Delete Group");
				removeContact.Tag = item;
				removeContact.Click += new EventHandler(removeContact_Click);

				ToolStripMenuItem modifyGroup = new ToolStripMenuItem("Modify Group");
				modifyGroup.Tag = item;
				modifyGroup.Click += new EventHandler(modifyGroup_Click);

				menu.Items.Add(removeContact);
				menu.Items.Add(modifyGroup);
			}
			else if (item.Tag is User)
			{
				ToolStripMenuItem removeContact = new ToolStripMenuItem("Delete Contact");
				removeContact.Tag = item;
				removeContact.Click += new EventHandler(removeContact_Click);
				menu.Items.Add(removeContact);
			}
			menu.Items.Add(new ToolStripSeparator());
			// The Cancel item has no handler, so clicking it just closes the menu.
			menu.Items.Add("Cancel");
			menu.Show(_rootNode.TreeView, point);
		}

		void modifyGroup_Click(object sender, EventArgs e)
		{
			if (!(sender is ToolStripMenuItem))
			{
				return;
			}

			ToolStripMenuItem mi = (ToolStripMenuItem)sender;
			TreeNode node = mi.Tag as TreeNode;
			if (node == null)
			{
				return;
			}

			Group group = node.Tag as Group;
			if (group == null)
			{
				return;
			}

			ModifyGroup(null, group, node);
		}

		private delegate void ModifyGroupDelegate(GroupForm form, Group group, TreeNode node);
		/// <summary>
		/// Returns early when no one is logged in, then re-runs on the UI thread. The group keeps
		/// its UID on the server. A failed update re-shows the same form. On success every
		/// _contacts entry with that UID is replaced and the node's tag and text are refreshed.
		/// </summary>
		private void ModifyGroup(GroupForm form, Group group, TreeNode node)
		{
			if (_webService.CurrentUser == null)
			{
				return;
			}

			if (_mainWindow.InvokeRequired)
			{
				_mainWindow.Invoke(new ModifyGroupDelegate(ModifyGroup), 
					new object[] { form, group, node });
				return;
			}

			if (form == null)
			{
				form = new GroupForm(_contacts.ToArray(), _webService.CurrentUser.UID);
				form.Group = group;
			}

			if (DialogResult.OK == form.ShowDialog(_mainWindow))
			{
				Group updatedGroup = _webService.UpdateGroup(group.UID, form.Group.FirstName, form.MemberIDs, form.Emails);

				if (updatedGroup == null)
				{
					MessageBox.Show("There was an error updating the group. Please try again");
					ModifyGroup(form, group, node);
				}
				else
				{
					for (int idx = 0; idx < _contacts.Count; idx++)
					{
						if (_contacts[idx].UID == updatedGroup.UID)
						{
							_contacts[idx] = updatedGroup;
						}
					}
					if (node != null)
					{
						node.Tag = updatedGroup;
						node.Text = updatedGroup.ToString();
					}
				}
			}
		}

		void removeContact_Click(object sender, EventArgs e)
		{
			if (sender is ToolStripMenuItem)
			{
				ToolStripMenuItem mi = (ToolStripMenuItem)sender;
				if (mi.Tag is TreeNode)
					RemoveContact((TreeNode)mi.Tag);
			}
		}

		private delegate void RemoveNodeDelegate(TreeNode node);
		private void RemoveNode(TreeNode node)
		{
			if (_rootNode.TreeView.InvokeRequired)
			{
				_rootNode.TreeView.Invoke(new RemoveNodeDelegate(RemoveNode), new object[] { node });
			}
			else
			{
				_rootNode.Nodes.Remove(node);
			}
		}

		/// <summary>
		/// The server deletion happens first. The local entry and tree node are removed only when
		/// the server reports success, so a failed call leaves everything as it was.
		/// </summary>
		private void RemoveContact(TreeNode node)
		{
			if (node.Tag is Group)
			{
				Group group = (Group)node.Tag;
				if (_webService.DeleteGroup(group.UID))
				{
					if (_contacts.Contains(group))
						_contacts.Remove(group);
					RemoveNode(node);
				}
			}
			else if (node.Tag is User)
			{
				User user = (User)node.Tag;
				if (_webService.DeleteContact(user.UID))
				{
					if (_contacts.Contains(user))
						_contacts.Remove(user);
					RemoveNode(node);
				}
			}
		}

		public Guid ProviderID
		{
			get { return _providerID; }
		}

		public string GetCaption(ViewCollectionItem item)
		{
			SharedCollectionItem contactItem = item as SharedCollectionItem;
			if (contactItem != null)
			{
				return contactItem.Caption;
			}
			return null;
		}

		/// <summary>
		/// isCacheable starts true, and the owning provider may overwrite it. Items this user
		/// shared (ExternalItem set) get the thumbnail from their original provider. Otherwise the
		/// thumbnail URL is downloaded on every call, because no thumbnail is written to the disk
		/// cache.
		/// </summary>
		public Image GetThumbnailImage(ViewCollectionItem item, out bool isCacheable)
		{
			isCacheable = true;
			SharedCollectionItem contactItem = item as SharedCollectionItem;

			if (contactItem == null)
				return null;

			Image thumbImg = null;

			if (contactItem.ExternalItem != null)
			{
				IContentProvider cp = _framework.GetContentProvider(contactItem.ExternalItem.ProviderID);
				if (cp != null)
				{
					thumbImg = cp.GetThumbnailImage(contactItem.ExternalItem, out isCacheable);
					if (thumbImg != null)
						return thumbImg;
				}
			}

			RemoteURL URL = contactItem.GetURL(ImageSize.THUMBNAIL);
			if (URL == null)
			{
				return null;
			}

			byte[] imageData = WebUtils.GetBytesFromUrl(URL.URL);

			if (imageData == null)
			{
				return null;
			}
			thumbImg = ImageUtils.ConvertToImage(imageData);

			return thumbImg;
		}

		/// <summary>
		/// Tries, in order: the original provider, a cached original, a cached screen-size file,
		/// then a screen-size download. The download may fall back to the original. Image.FromFile
		/// keeps the cache file open while the returned image is alive. Load errors are swallowed
		/// and the next source is tried.
		/// </summary>
		public Image GetImage(ViewCollectionItem item)
		{
			SharedCollectionItem contactItem = item as SharedCollectionItem;

			if (contactItem == null)
				return null;

			Image returnImg = null;

			if (contactItem.ExternalItem != null)
			{
				IContentProvider cp = _framework.GetContentProvider(contactItem.ExternalItem.ProviderID);
				if (cp != null)
				{
					returnImg = cp.GetImage(contactItem.ExternalItem);
					if (returnImg != null)
						return returnImg;
				}
			}

			string filename = GetCacheFilename(contactItem, PicMeFramework.ImageSize.ORIGINAL);
			if (!File.Exists(filename))
			{
				filename = GetCacheFilename(contactItem, PicMeFramework.ImageSize.SCREEN);
			}

			if (File.Exists(filename))
			{
				try
				{
					returnImg = Image.FromFile(filename);
				}
				catch (Exception ex) { }

				if (returnImg != null)
				{
					return returnImg;
				}
			}

			//Download the image
			filename = DownloadFile(contactItem, PicMeFramework.ImageSize.SCREEN);
			if (filename != null)
			{
				try
				{
					returnImg = Image.FromFile(filename);
				}
				catch (Exception ex) { }
			}
			return returnImg;
		}

		/// <summary>
		/// Prefers the cached original. Otherwise it downloads, and the download may fall back to
		/// the screen size, so the returned path can be the "-s" file.
		/// </summary>
		public string GetFile(ViewCollectionItem item)
		{
			SharedCollectionItem contactItem = item as SharedCollectionItem;

			if (contactItem == null)
				return null;

			string returnFile = GetCacheFilename(contactItem, PicMeFramework.ImageSize.ORIGINAL);
			if (File.Exists(returnFile))
				return returnFile;

			return DownloadFile(contactItem, PicMeFramework.ImageSize.ORIGINAL);
		}

		public DataObject GetDataObject(ViewCollectionItem item)
		{
			DataObject dob = null;
			SharedCollectionItem contactItem = item as SharedCollectionItem;
			if (contactItem != null)
			{
				dob = new DataObject(contactItem);
			}
			return dob;
		}

		/// <summary>
		/// A dropped item that stands alone, or has no parent collection, is shared at once. When
		/// its collection holds more than one item, a menu at the drop point asks whether to share
		/// one image or the whole stack.
		/// </summary>
		public void Drop(DataObject data, Point point, TreeNode node)
		{
			Type type = typeof(ViewCollectionItem);
			User user = node.Tag as User;
			if (data.GetDataPresent(type) && user != null)
			{
				ViewCollectionItem item = (ViewCollectionItem)data.GetData(type);

				bool bShareDirect = true;
				if (item.ParentCollection != null &&
					item.ParentCollection.Items.Length > 1)
				{
					bShareDirect = false;
				}
				if (bShareDirect)
				{
					User[] users = new User[] { user };
					ShareItem(new Share(item, users));
				}
				else
				{
					User[] users = new User[] {user};
					AskShare(item, users, point);
				}
			}
		}

		public bool IsEditable(EditableField[] fields, ViewCollectionItem item)
		{
			return false;
		}

		public void Edit(EditableField field, ViewCollectionItem item, Object updatedData, System.Drawing.Imaging.EncoderParameters encParm)
		{
			//do nothing
		}

		/// <summary>
		/// The flag is set before saving so worker loops stop while state is written.
		/// </summary>
		public void Closing()
		{
			_isClosing = true;

			SaveContacts();
		}

		/// <summary>
		/// Reads the whole file that GetFile returns, which may trigger a download first. Any read
		/// failure yields null.
		/// </summary>
		public byte[] GetBytes(ViewCollectionItem item)
		{
			string filename = GetFile(item);
			byte[] bytes = null;

			if (filename != null)
			{
				BinaryReader reader = null;
				FileStream stream = null;
				try
				{
					stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
					reader = new BinaryReader(stream);
					bytes = reader.ReadBytes((int)reader.BaseStream.Length);
				}
				catch (Exception e)
				{
					bytes = null;
				}
				finally
				{
					if (reader != null)
						reader.Close();
					if (stream != null)
						stream.Close();
				}
			}
			return bytes;
		}

		public bool Delete(ViewCollectionItem item)
		{
			return false;
		}

		/// <summary>
		/// Button and menu commands share one command ID per action, so ExecuteCommand handles both
		/// the same way. The upgrade command gets a fresh ID each call, starts hidden and is kept
		/// in _upgradeButton so Login can reveal it.
		/// </summary>
		public PicMeCommand[] GetCommands()
		{
			PicMeCommand helpAccountInfo = new PicMeCommand(_providerID, _accountInfoCommand, null, ViewMode.All, null, null, "&Help~&Account Info");
			PicMeCommand newContactButton = new PicMeCommand(this.ProviderID, _newContactCommand, "New Contact", ViewMode.CollectionBrowse, null, null, null);
			PicMeCommand newContactMenu = new PicMeCommand(this.ProviderID, _newContactCommand, null, ViewMode.All, null, null, "&File~New Contact");
			PicMeCommand newGroupButton = new PicMeCommand(this.ProviderID, _newGroupCommand, "New Group", ViewMode.CollectionBrowse, null, null, null);
			PicMeCommand upgradeAccount = new PicMeCommand(this.ProviderID, Guid.NewGuid(), "Upgrade", ViewMode.CollectionBrowse, null, 
				new Bitmap(typeof(ContactProvider), "UI.Upgrade.png"), null);
			upgradeAccount.IsVisible = false;

			_upgradeButton = upgradeAccount;

			PicMeCommand newGroupMenu = new PicMeCommand(this.ProviderID, _newGroupCommand, null, ViewMode.All, null, null, "&File~New Group");
			PicMeCommand orderPrints = new PicMeCommand(this.ProviderID, _orderPrintsCommand, "Order Prints", ViewMode.ItemBrowse,
				null, new Bitmap(typeof(ContactProvider), "UI.Print.png"), "&File~Order Prints");

			return new PicMeCommand[] { 
				helpAccountInfo, 
				newContactButton, 
				newContactMenu, 
				newGroupButton, 
				upgradeAccount, 
				newGroupMenu,
				orderPrints
			};

		}

		/// <summary>
		/// Matches the command against this instance's IDs. Account info is fetched synchronously
		/// under a wait cursor. Upgrade and print ordering first require a login and show the
		/// dialog if needed. Upgrade opens the returned URL with Process.Start, and ordering hands
		/// this provider to the viewer's order mode.
		/// </summary>
		public void ExecuteCommand(PicMeCommand command, ViewCollectionItem selectedItem)
		{
			if (command.CommandID == _accountInfoCommand)
			{
	 			Cursor curCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
				AccountInfo accountInfo = _webService.GetAccountInfo();
				Cursor.Current = curCursor;

				if (accountInfo != null)
				{
					AccountInfoDlg frm = new AccountInfoDlg(accountInfo);
					frm.ShowDialog(Control.FromHandle(_framework.MainWindowHandle));
				}
				else
				{
					MessageBox.Show(Control.FromHandle(_framework.MainWindowHandle), "There was an error displaying your PicMe Account information. Please try again later.");
				}
				return;

			}
			if (command.CommandID == _newContactCommand)
			{
				AddContact();
				return;
			}
			else if (command.CommandID == _newGroupCommand)
			{
				AddGroup(null);
				return;
			}
			else if (command.CommandID == _upgradeButton.CommandID)
			{
				if (this._webService.CurrentUser == null)
				{
					MessageBox.Show(Control.FromHandle(_framework.MainWindowHandle), "You must login before upgrading your account.",
						"Login Required",
						MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

					Login();
					return;
				}

				AccountInfo accountInfo = _webService.GetAccountInfo();
				if (accountInfo != null)
				{
					if (accountInfo.upgradeURL != null)
					{
						Process.Start(accountInfo.upgradeURL);
						return;
					}
				}

				MessageBox.Show(Control.FromHandle(_framework.MainWindowHandle), "There was an error retrieving your account information");
				return;
			}
			else if (command.CommandID == _orderPrintsCommand)
			{
				if (this._webService.CurrentUser == null)
				{
					MessageBox.Show(Control.FromHandle(_framework.MainWindowHandle), "You must login before ordering prints.",
						"Login Required",
						MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

					Login();
					return;
				}
				_framework.Viewer.OrderMode(this);
			}
		}

		public IFramework Framework
		{
			set { _framework = value; }
		}

		/// <summary>
		/// Both menu entries carry the same boxed Share. The handler picks whether to use the item
		/// itself or its parent collection.
		/// </summary>
		private void AskShare(ViewCollectionItem item, User[] users, Point point)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			Share shareItem = new Share(item, users);

			ToolStripMenuItem shareOne = new ToolStripMenuItem("Share One Image");
			shareOne.Tag = shareItem;
			shareOne.Click += new EventHandler(shareOne_Click);

			ToolStripMenuItem shareStack = new ToolStripMenuItem("Share Entire Stack");
			shareStack.Tag = shareItem;
			shareStack.Click += new EventHandler(shareStack_Click);

			menu.Items.Add(shareOne);
			menu.Items.Add(shareStack);
			menu.Items.Add(new ToolStripSeparator());
			menu.Items.Add("Cancel");
			menu.Show(_rootNode.TreeView, point);
		}

		/// <summary>
		/// Unboxing yields a copy, so swapping in the parent collection leaves the Tag unchanged.
		/// ShareItem then expands the collection into one share per photo.
		/// </summary>
		void shareStack_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem mi = sender as ToolStripMenuItem;
			Share shareItem = (Share)mi.Tag;
			shareItem.item = shareItem.item.ParentCollection;
			ShareItem(shareItem);
		}

		void shareOne_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem mi = sender as ToolStripMenuItem;
			Share shareItem = (Share)mi.Tag;
			ShareItem(shareItem);
		}

		/// <summary>
		/// Prompts for login if needed and gives up with a message if still logged out. Collections
		/// become one queued share per item. The status total is files times 100 because each
		/// upload reports a percentage. Example: a stack of 3 registers 300 units. A worker is
		/// started only when none is running.
		/// </summary>
		private void ShareItem(Share share)
		{
			if (!_webService.LoggedIn())
			{
				//prompt For Login
				Login();
			}

			if (!_webService.LoggedIn())
			{
				MessageBox.Show("You will not be able to share photos until you log in to PicMe");
				return;
			}
			int totalfiles = 0;

			
			lock(_sharesToProcess)
			{
				if (share.item is ViewCollection)
				{
					ViewCollection collection = (ViewCollection)share.item;
					foreach (ViewCollectionItem item in collection.Items)
					{
						_sharesToProcess.Enqueue(new Share(item, share.users));
						totalfiles++;
					}
				}
				else
				{
					_sharesToProcess.Enqueue(share);
					totalfiles++;
				}
			}

			_framework.StatusManager.AddStatusItems(this, SendingPhotosString, totalfiles * 100);

			if (_sharingThread == null || !_sharingThread.IsAlive)
			{
				_sharingThread = new Thread(new ThreadStart(SharingThread));
				_sharingThread.Name = "Sharing Thread";
				_sharingThread.Start();
			}
		}

		/// <summary>
		/// Null until InitializationThread creates the web service.
		/// </summary>
		public User CurrentUser
		{
			get
			{
				if (_webService == null)
					return null;

				return _webService.CurrentUser;
			}
		}

		public PrintProduct[] DefaultProducts
		{
			get { return _defaultProducts; }
			set { _defaultProducts = value; }
		}

		/// <summary>
		/// Linear search by UID. Returns null when the ID is not a known contact.
		/// </summary>
		private User GetUserByID(Guid id)
		{
			foreach (User contact in _contacts)
			{
				if (contact.UID == id)
					return contact;			
			}
			return null;
		}

		/// <summary>
		/// The percentage comes from bytesSent over totalBytesToTransfer for the current file.
		/// Example: 250,000 of 1,000,000 bytes reports 25.
		/// </summary>
		private void UploaderStatusUpdate(int totalBytesToTransfer, int totalBytesCompleted, int totalBytesInCurrentTransfer,
				int completeBytesInCurrentTransfer, int bytesSent)
		{
			float pct = (float)(bytesSent) / (float)(totalBytesToTransfer) * 100.0f;
			_framework.StatusManager.ActionsCompleted(this, SendingPhotosString, pct);
		}

		/// <summary>
		/// Loops while either queue has work and closing has not started. Each share resolves its
		/// SharedCollectionItem and asks the server to register it. Up to three upload attempts
		/// follow, and successes are recorded on each recipient. After the queue drains, failures
		/// lead to a Yes/No prompt. Yes re-queues them and loops. No, or having no failures, clears
		/// the status entry and ends the thread.
		/// </summary>
		private void SharingThread()
		{
			AccountInfoDlg infoDlg = null;
		
			while (!_isClosing && (_sharesToProcess.Count > 0 || _itemsToShareFailed.Count > 0))
			{
				while (_sharesToProcess.Count > 0)
				{
					Share shareItem;
					lock (_sharesToProcess)
					{
						shareItem = _sharesToProcess.Dequeue();
					}
					Guid[] userIDs = new Guid[shareItem.users.Length];
					for (int count = 0; count < shareItem.users.Length; count++)
					{
						userIDs[count] = shareItem.users[count].UID;
					}

					SharedCollectionItem contactItem = null;

					// Collections were already expanded by ShareItem, so any that remain here are
					// skipped.
					if (!(shareItem.item is ViewCollection))
					{
						if (shareItem.item is SharedCollectionItem)
						{
							// An item received from someone else is shared again as it is. Other
							// items reuse their earlier registration or get a new one from
							// GetCollectionItem.
							contactItem = (SharedCollectionItem)shareItem.item;
						}
						else if (! _sharedItems.TryGetValue(shareItem.item.GetHashCode(), out contactItem))
						{
							contactItem = GetCollectionItem(shareItem.item);
						}

						SharedFile[] files = _webService.ShareFiles(userIDs, new SharedCollectionItem[] { contactItem });

						// A failed registration checks the account limits once per run. At the
						// limit the account dialog is shown. Otherwise the share is queued for the
						// retry prompt. Once the dialog has been shown, later failures in this run
						// skip this block.
						if (files == null || files.Length != 1)
						{
							if (infoDlg == null)
							{
								AccountInfo acctInfo = _webService.GetAccountInfo();
								if (acctInfo != null && acctInfo.filesShared >= acctInfo.fileLimit)
								{
									infoDlg = new AccountInfoDlg(acctInfo);
									infoDlg.ShowInTaskbar = false;
									_framework.ShowDialog(infoDlg);
								}
								else
								{
									_itemsToShareFailed.Enqueue(shareItem);
									continue;
								}
							}
						}

						if (files != null && files.Length == 1)
						{
							SharedFile sharedFile = files[0];
							while (sharedFile.attempts < 3)
							{
								sharedFile.attempts++;
								if (contactItem.ExternalItem == null)
								{
									//We have been asked to re-share a file we already have.
									_framework.StatusManager.ActionsCompleted(this, SendingPhotosString, 100);
									break;
								}

								bool bUploaded = true;
								bool bWasUploaded = UploadSharedItem(sharedFile, contactItem, out bUploaded,
									new WebUtils.WebStatusUpdate(UploaderStatusUpdate), ref _isClosing);
								// After the third failed attempt the share goes to the retry
								// queue. Earlier failures loop and try again.
								if (bWasUploaded == false && sharedFile.attempts >= 3)
								{
									_itemsToShareFailed.Enqueue(shareItem);
								}
								else if (bWasUploaded)
								{
									foreach (Guid userID in sharedFile.UserIDs)
									{
										//add the sharing information to the User object for future reference
										User user = GetUserByID(userID);
										if (user != null)
										{
											user.SharedTo.Add(contactItem);
										}
									}
									break;
								}
							}
						}
					}
				}

				// Failures are offered for retry only after the main queue is empty, so the user
				// is asked once per pass.
				if (_itemsToShareFailed.Count > 0)
				{
				    DialogResult result = MessageBox.Show("There was a problem sharing one or more of your files. " + 
						    "Would you like us to try again?", "Problem Sharing", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

				    if (DialogResult.Yes == result)
				    {
					    while (_itemsToShareFailed.Count > 0)
					    {
						    lock (_sharesToProcess)
						    {
							    _sharesToProcess.Enqueue(_itemsToShareFailed.Dequeue());
						    }
					    }
				    }
				    else
				    {
					    _framework.StatusManager.CancelAction(this, SendingPhotosString);
					    return;
				    }
				}
				else
				{
					_framework.StatusManager.CancelAction(this, SendingPhotosString);
					return;
				}
			}
		}

		/// <summary>
		/// The server's SharedFile lists which renditions to upload, and only those are built and
		/// posted. Progress spans all three posts. Example: a 10,000 byte thumbnail, 200,000 byte
		/// screen and 2,000,000 byte original give a total of 2,210,000, with offsets 0, 10,000 and
		/// 210,000. Success is the AND of every post, and ConfirmUpload runs only when all
		/// succeeded.
		/// </summary>
		internal bool UploadSharedItem(SharedFile sharedFile, SharedCollectionItem sharedCollectionItem, out bool bUploaded,
			WebUtils.WebStatusUpdate statusDelegate, ref bool cancel)
		{
			bool bSuccess = true;
			bUploaded = true;

			if (sharedFile.thumbnailURL == null && sharedFile.screenURL == null && sharedFile.originalURL == null)
			{
				// With no URLs at all nothing is posted. The method still confirms and returns
				// true, but reports bUploaded as false.
				bUploaded = false;
			}

			IContentProvider cp = _framework.GetContentProvider(sharedCollectionItem.ExternalItem.ProviderID);

			byte[] thumbBytes = new byte[0];
			byte[] screenBytes = new byte[0];
			byte[] originalBytes = new byte[0];

			int totalBytes = 0;

			if (sharedFile.thumbnailURL != null)
			{
				Image img = _framework.ThumbnailCache.GetThumbnail(sharedCollectionItem.ExternalItem, false);
				thumbBytes = ImageUtils.ConvertToBytes(img);
				img.Dispose();
			}

			if (sharedFile.screenURL != null)
			{
				Image img = _framework.ThumbnailCache.GetImage(sharedCollectionItem.ExternalItem, false);

				//Limit this to 1024x768
				System.Drawing.Rectangle r = new System.Drawing.Rectangle(0, 0, 1024, 768);
				ImageUtils.ScaleImage(ref img, ref r);

				screenBytes = ImageUtils.ConvertToBytes(img);
				img.Dispose();
			}

			if (sharedFile.originalURL != null)
			{
				originalBytes = _framework.ThumbnailCache.GetBytes(sharedCollectionItem.ExternalItem);
			}

			totalBytes = thumbBytes.Length + screenBytes.Length + originalBytes.Length;

			int countNow = 0;

			if (sharedFile.thumbnailURL != null)
			{
				bSuccess &= WebUtils.PostBytesToURL(thumbBytes, sharedFile.thumbnailURL, totalBytes, countNow, statusDelegate, ref cancel);
				countNow += thumbBytes.Length;
			}

			if (sharedFile.screenURL != null)
			{
				bSuccess &= WebUtils.PostBytesToURL(screenBytes, sharedFile.screenURL, totalBytes, countNow, statusDelegate, ref cancel);
				countNow += screenBytes.Length;
			}

			if (sharedFile.originalURL != null)
			{
				bSuccess &= WebUtils.PostBytesToURL(originalBytes, sharedFile.originalURL, totalBytes, countNow, statusDelegate, ref cancel);
				countNow += originalBytes.Length;
			}

			if (bSuccess)
			{
				_webService.ConfirmUpload(sharedFile.fileID);
			}

			return bSuccess;
		}

		/// <summary>
		/// Returns the registration for an external item, or creates one with a new ItemID, the
		/// provider's caption and the current user as owner. Items from the same source collection
		/// share one SharedCollection, found by the collection's hash code, so they get the same
		/// ParentID. New entries go into the maps that SaveContacts persists.
		/// </summary>
		internal SharedCollectionItem GetCollectionItem(ViewCollectionItem externalItem)
		{
			SharedCollectionItem item;
			if (_sharedItems.TryGetValue(externalItem.GetHashCode(), out item))
			{
				return item;
			}

			item = new SharedCollectionItem();

			IContentProvider provider = _framework.GetContentProvider(externalItem.ProviderID);

			item.ExternalItem = externalItem;
			item.Caption = provider.GetCaption(externalItem);
			item.ItemID = Guid.NewGuid();
			item.Name = externalItem.Name;
			item.OwnerID = _webService.CurrentUser.UID;
			_sharedItems.Add(externalItem.GetHashCode(), item);

			if (externalItem.ParentCollection != null)
			{
				ViewCollection collection = externalItem.ParentCollection;
				SharedCollection shColl = null;
				if (!_sharedCollectionsByExternalID.TryGetValue(collection.GetHashCode(), out shColl))
				{
					shColl = new SharedCollection();
					shColl.Name = collection.Name;
					shColl.ItemID = Guid.NewGuid();
					shColl.OwnerID = _webService.CurrentUser.UID;
					item.ParentID = shColl.ItemID;

					_sharedCollections.Add(shColl.ItemID, shColl);
					_sharedCollectionsByExternalID.Add(collection.GetHashCode(), shColl);
				}
				item.ParentCollection = shColl;
				item.ParentID = shColl.ItemID;
				shColl.SharedItems.Add(item);
			}

			return item;
		}

		/// <summary>
		/// Example: for ItemID g, ORIGINAL gives "&lt;Received&gt;/g-o", SCREEN gives "g-s", and
		/// any other size gives "g" with no suffix.
		/// </summary>
		private string GetCacheFilename(SharedCollectionItem sharedItem, ImageSize size)
		{
			string file = _receivedCache + Path.DirectorySeparatorChar + sharedItem.ItemID.ToString();
			if (ImageSize.ORIGINAL == size)
				file += "-o";
			else if (ImageSize.SCREEN == size)
				file += "-s";

			return file;
		}

		public void CancelAction(string action)
		{

		}

		/// <summary>
		/// Defaults to allowing a fallback to the other size.
		/// </summary>
		private string DownloadFile(SharedCollectionItem sharedItem, ImageSize size)
		{
			return DownloadFile(sharedItem, size, true);
		}

		/// <summary>
		/// Uses the URL for the requested size. When it is missing and optimize is set, the other
		/// of ORIGINAL and SCREEN is tried. The cache name follows the size actually obtained, so
		/// an existing file is returned without downloading. Example: ORIGINAL requested with only
		/// a screen URL gives the "-s" file. A failed original download retries the screen size
		/// once, with optimize off so it cannot bounce back.
		/// </summary>
		private string DownloadFile(SharedCollectionItem sharedItem, ImageSize size, bool optimize)
		{
			RemoteURL remoteUrl = null;
			try
			{
				remoteUrl = sharedItem.GetURL(size);
				if (remoteUrl == null)
				{
					if (optimize)
					{
						if (size == ImageSize.ORIGINAL)
						{
							remoteUrl = sharedItem.GetURL(ImageSize.SCREEN);
						}
						else if (size == ImageSize.SCREEN)
						{
							remoteUrl = sharedItem.GetURL(ImageSize.ORIGINAL);
						}

						if (remoteUrl == null)
						{
							return null;
						}
					}
				}


				string filename = GetCacheFilename(sharedItem, remoteUrl.size);
				if (File.Exists(filename))
				{
					return filename;
				}

				WebClient webClient = new WebClient();
				webClient.DownloadFile(remoteUrl.URL, filename);

				if (File.Exists(filename))
				{
					return filename;
				}
			}
			catch (Exception e)
			{
				if (remoteUrl != null && remoteUrl.size == ImageSize.ORIGINAL)
				{
					if (optimize)
					{
						return DownloadFile(sharedItem, ImageSize.SCREEN, false);
					}
				}
				return null;
			}

			return null;
		}

		/// <summary>
		/// Every contact and group can be a share target.
		/// </summary>
		IShareTarget[] IShareTargetProvider.ShareTargets
		{
			get
			{
				return _contacts.ToArray();
			}
		}

		IShareTarget IShareTargetProvider.GetShareTarget(TreeNode node)
		{
			if (node != null && node.Tag is User)
			{
				return node.Tag as User;
			}
			return null;
		}

		/// <summary>
		/// Targets are cast to User one by one, so the array keeps the same length and order as
		/// targets.
		/// </summary>
		void IShareTargetProvider.Share(ViewCollectionItem item, IShareTarget[] targets, string message)
		{
			User[] users = new User[targets.Length];
			for (int i = 0; i < targets.Length; i++)
			{
				users[i] = (targets[i]) as User;
			}
			Share share = new Share(item, users);

			ShareItem(share);
		}

		PrintProduct[] IOrderProvider.DefaultProducts
		{
			get { return _defaultProducts; }
		}

		SortedList<string, PrintProduct> IOrderProvider.SortedProducts
		{
			get
			{
				return _sortedProducts;
			}
		}

		string IOrderProvider.CurrencyFormat
		{
			get { return _strDollarFormat; }
		}

		System.Globalization.CultureInfo IOrderProvider.Culture
		{
			get { return _culture; }
		}

		/// <summary>
		/// Builds order XML with only the shipping address and lets the server compute shipping,
		/// tax and total.
		/// </summary>
		bool IOrderProvider.Totals(OrderItem[] orderItems, AddressInfo shippingAddress, out decimal shipping, out decimal tax, out decimal total, out string shippingCode)
		{
			string xml = GenerateOrderXML(orderItems, shippingAddress);

			return _webService.GetTotals(xml, out shipping, out tax, out total, out shippingCode);
		}

		/// <summary>
		/// Returns true only when the order dialog closes with OK.
		/// </summary>
		public bool PlaceOrder(OrderItem[] orderItems)
		{
			OrderForm frm = new OrderForm(_framework, this, orderItems);
			frm.ImageIcon = new Bitmap(typeof(ContactProvider), "UI.lock_icon.gif");

			if (DialogResult.OK == frm.ShowDialog())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Validation and completion send the full order: billing and shipping addresses, shipping
		/// option and card.
		/// </summary>
		bool IOrderProvider.ValidateOrder(OrderItem[] orderItems, AddressInfo billing, AddressInfo shipping, string shippingOption, CreditCard card, out string response)
		{
			string xml = GenerateOrderXML(orderItems, shipping, billing, shippingOption, card, null);

			return _webService.ValidateOrder(xml, out response);
		}

		bool IOrderProvider.CompleteOrder(string transactionID, OrderItem[] orderItems, AddressInfo billing, AddressInfo shipping, string shippingOption, CreditCard card, out string response)
		{
			string xml = GenerateOrderXML(orderItems, shipping, billing, shippingOption, card, null);

			return _webService.CompleteOrder(transactionID, xml, out response);
		}

		private string GenerateOrderXML(OrderItem[] orderItems, AddressInfo shippingAddress)
		{
			return GenerateOrderXML(orderItems, shippingAddress, null, null, null, null);
		}

		/// <summary>
		/// Builds the Order element in a fixed order: other XML, shipping option, shipping address,
		/// optional billing address, card, then each item. An item carries ItemID and OwnerID
		/// attributes only when it was shared by this user and found in _sharedItems. Appending to
		/// the initially null string works because C# treats null as empty in concatenation. Any
		/// exception is swallowed, and whatever was built so far is returned.
		/// </summary>
		private string GenerateOrderXML(OrderItem[] orderItems, 
			AddressInfo shippingAddress, AddressInfo billingAddress, string shippingOption, CreditCard card, string otherXML)
		{
			string returnXML = null;
			try
			{
				string addressXML = "<ShippingAddress>" + PicMeUtils.XMLUtil.GetXML(shippingAddress, shippingAddress.GetType(), true) + "</ShippingAddress>";
				if (billingAddress != null)
				{
					addressXML += "<BillingAddress>" + PicMeUtils.XMLUtil.GetXML(billingAddress, billingAddress.GetType(), true) + "</BillingAddress>";
				}

				returnXML += "<Order>";

				if (otherXML != null)
				{
					returnXML += otherXML;
				}

				if (shippingOption != null)
				{
					returnXML += "<ShippingOption>" + shippingOption + "</ShippingOption>";
				}

				returnXML += addressXML;

				if (card != null)
				{
					returnXML += PicMeUtils.XMLUtil.GetXML(card, card.GetType(), false, false);
				}

				returnXML += "<OrderItems>";

				foreach (OrderItem orderItem in orderItems)
				{
					string itemIDString = null;
					SharedCollectionItem item = null;
					if (_sharedItems.TryGetValue(orderItem.Item.GetHashCode(), out item))
					{
						itemIDString = "ItemID='" + item.ItemID.ToString() + "' OwnerID='" + item.OwnerID.ToString() + "'";
					}
					returnXML += orderItem.GetXML(itemIDString);
				}

				returnXML += "</OrderItems>";

				returnXML += "</Order>";
			}
			catch (Exception ex) { }
			return returnXML;
		}
    }
}
