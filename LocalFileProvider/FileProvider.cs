/*
 * Shows folders on the local disk as a lazily filled tree under a root node the host supplies,
 * opens views of their photos, and serves data, thumbnails, edits and deletes for the items it
 * owns. Initialize must run first: it loads the XML configuration, starts the file index, and adds
 * a node for each configured folder that exists. Every folder node carries its path in Tag, and
 * _sortedNodes maps each path to its node, so index callbacks such as DirectoryAdded and
 * DirectoryRemoved can find where to attach or drop nodes. Work that touches the tree is sent to
 * the tree view's thread through Invoke, and the views opened by NodeSelected are kept so later
 * folder changes reach their groups.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PicMeFramework;
using PicMeUtils;
using System.Diagnostics;

namespace LocalFileProvider
{
	/// <summary>
	/// This class implements a connection to local disks
	/// </summary>
	public class FileProvider : IContentProvider, IFileConsumer, ICommandProvider
	{
		private Icon _iconLarge = null;
		private Icon _iconSmall = null;

		/// <summary>
		/// Static so the static ImageUtil getter can reach the main window handle; setting
		/// Framework on any instance replaces it for every instance.
		/// </summary>
		private static IFramework _framework = null;
		private string _text = "Files on this PC";
		/// <summary>
		/// Fixed id; GetThumbnailImage, GetBytes and GetImage return null for items whose
		/// ProviderID differs from it.
		/// </summary>
		private Guid _providerID = new Guid("B37D76AF-40CF-496b-B907-C989FBEDAFDE");

		/// <summary>
		/// NodeSelected appends each view it opens here, and DirectoryAdded and DirectoryRemoved
		/// walk the list to keep the views' groups in step with the disk.
		/// </summary>
		private List<PicMeView> _views = new List<PicMeView>();

		private TreeNode _rootNode = null;
		private MenuStrip _menuStrip = null;

		private FileProviderConfig _config = null;
		private Control _mainWindow = null;

		/// <summary>
		/// A fresh Guid per instance, so ExecuteCommand only matches the command that this
		/// instance's GetCommands produced.
		/// </summary>
		private Guid _addPicturesCommand = Guid.NewGuid();

		private FileIndex _index = null;

		// sorted list of the nodes keyed by path; allows for fast lookup
		private SortedList<string, TreeNode> _sortedNodes = new SortedList<string, TreeNode>();

		/// <summary>
		/// Set by Closing before the index is closed, so that DirectoryAdded ignores callbacks
		/// arriving during shutdown.
		/// </summary>
		private bool _isClosing = false;

		public FileProvider()
		{
			// Loaded from the embedded resource named icon.png, looked up relative to
			// FileProvider's namespace.
			Bitmap bmpIcon = new Bitmap(typeof(FileProvider), "icon.png");
			_iconLarge = Icon.FromHandle(bmpIcon.GetHicon());
			// Both icon properties return this same Icon object.
			_iconSmall = _iconLarge;
		}

		#region Framework

		public IFramework Framework { get { return _framework; } set { _framework = value; } }

		#endregion

		#region Extra Properties

		private delegate ImageUtil CreateImageUtilDelegate();

		internal static ImageUtil _util = null;
		/// <summary>
		/// Creates the helper lazily on the main window's thread: from another thread the creation
		/// goes through Invoke, otherwise it runs directly. The framework must already be set,
		/// because its window handle is read on the first call.
		/// </summary>
		internal static ImageUtil ImageUtil
		{
			get
			{
				if (_util == null)
				{
					Control main = Control.FromHandle(_framework.MainWindowHandle);
					if (main.InvokeRequired)
					{
						return (ImageUtil)main.Invoke(new CreateImageUtilDelegate(CreateImageUtil));
					}
					else
					{
						return CreateImageUtil();
					}
				}
				return _util;
			}
		}

		/// <summary>
		/// Returns a copy, so callers can't change the configuration through it, and an empty list
		/// before Initialize has loaded the configuration.
		/// </summary>
		public List<string> IncludedPaths
		{
			get
			{
				if (_config == null)
				{
					return new List<string>();
				}
				else
				{
					return new List<string>(_config.IncludedPaths);
				}
			}
		}

		/// <summary>
		/// Stores the new helper in the cached field as well as returning it, so the Invoke path in
		/// the ImageUtil getter also fills the cache.
		/// </summary>
		internal static ImageUtil CreateImageUtil()
		{
			_util = new ImageUtil();
			return _util;
		}

		#endregion

		#region Menu/Commands

		/// <summary>
		/// Runs from ExecuteCommand. The dialog starts in the user's Pictures folder; AddPath
		/// refuses a folder that is already included or lies inside an included or excluded folder,
		/// and a refusal shows the message box.
		/// </summary>
		private void addFolder_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			if (DialogResult.OK == fbd.ShowDialog(_mainWindow))
			{
				string path = fbd.SelectedPath;
				if (_config.AddPath(path))
				{
					_config.Save();
					// With a null root, AddNode asks the index for the parent folder and falls
					// back to the top-level root node when there is none.
					AddNode(null, path);
				}
				else
				{
					MessageBox.Show(_mainWindow, "The folder could not be added.", "Problem adding folder", MessageBoxButtons.OK);
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Finds the node for a path through its parent. For "C:\A\B", the parent entry "C:\A"
		/// comes from the index and its node from _sortedNodes; if that node was never expanded,
		/// its children are loaded and the search runs again from it, otherwise its direct children
		/// are compared by Tag. When no parent node is known, only the top-level nodes are
		/// searched.
		/// </summary>
		public TreeNode FindNode(string path, TreeNode startNode)
		{
			TreeNode parent = GetParentNode(path, startNode);
			if (parent != null)
			{
				if (parent.Tag as string == path)
				{
					return parent;
				}
				DirectoryTreeNode dirNode = parent as DirectoryTreeNode;
				if (dirNode != null)
				{
					if (!dirNode.VirtualExpanded)
					{
						// add children and check again
						int added = AddChildrenToNode(dirNode);
						if (added > 0)
						{
							// After AddChildrenToNode the node is marked expanded, so this second
							// pass scans the children instead of loading them again; if nothing
							// was added, the search returns null.
							return FindNode(path, dirNode);
						}
					}
					else
					{
						foreach (TreeNode node in dirNode.Nodes)
						{
							if (node.Tag as string == path)
							{
								return node;
							}
						}
					}
				}
				else
				{
					foreach (TreeNode node in parent.Nodes)
					{
						if (node.Tag as string == path)
						{
							return node;
						}
					}
				}
			}
			else
			{
				foreach (TreeNode node in _rootNode.Nodes)
				{
					if (node.Tag as string == path)
					{
						return node;
					}
				}
			}
			return null;
		}

		private delegate TreeNode AddNodeDelegate(TreeNode root, string path);

		/// <summary>
		/// Builds one folder node, running on the tree view's thread, and registers it in the path
		/// lookup.
		/// </summary>
		private TreeNode AddNode(TreeNode root, string path)
		{
			if (_rootNode.TreeView.InvokeRequired)
			{
				return (TreeNode)_rootNode.TreeView.Invoke(new AddNodeDelegate(AddNode), root, path);
			}
			if (root == null)
			{
				DirectoryEntry parent = _index.GetParentDirectoryEntry(path);
				if (parent == null)
				{
					root = _rootNode;
				}
				else
				{
					if (!_sortedNodes.TryGetValue(parent.Path, out root))
					{
						root = _rootNode;
					}
				}
			}
			Icon icon = ShellIcon.GetSmallIcon(path);

			// Each call appends a new image, so right after the add the new icon's index is Count
			// - 1.
			root.TreeView.ImageList.Images.Add(icon);
			int imageIndex = root.TreeView.ImageList.Images.Count - 1;

			DirectoryInfo dInfo = new DirectoryInfo(path);
			TreeNode newNode = new DirectoryTreeNode(dInfo.Name, imageIndex, imageIndex);
			newNode.Tag = path;
			// The placeholder child lets the node show as expandable until AddChildrenToNode
			// replaces it with the real subfolders.
			newNode.Nodes.Add(new VirtualTreeNode());

			root.Nodes.Add(newNode);

			// make sure the directory entry exists
			DirectoryEntry dirEntry = _index.GetDirectoryEntry(path);

			// The first node registered for a path stays in the lookup; a later node for the same
			// path is added to the tree but does not replace the mapping.
			if (!_sortedNodes.ContainsKey(path))
			{
				_sortedNodes.Add(path, newNode);
			}
			return newNode;
		}

		private TreeNode GetParentNode(string path)
		{
			return GetParentNode(path, null);
		}

		/// <summary>
		/// The result depends only on the index's parent entry and the _sortedNodes lookup; it is
		/// null when the index knows no parent or no node is registered for it.
		/// </summary>
		private TreeNode GetParentNode(string path, TreeNode root)
		{
			if (root == null)
			{
				root = _rootNode;
			}
			TreeNode parent = null;
			DirectoryEntry dirEntry = _index.GetParentDirectoryEntry(path);
			if (dirEntry != null)
			{
				_sortedNodes.TryGetValue(dirEntry.Path, out parent);
			}
			return parent;
		}

		#endregion

		#region ICommandProvider Members

		public PicMeCommand[] GetCommands()
		{
			// The button image is loaded from the embedded resource AddPictures.png, and the
			// command is tied to this provider's id and to the per-instance command id.
			PicMeCommand command = new PicMeCommand(ProviderID, _addPicturesCommand,
				null, ViewMode.All, null, new Bitmap(typeof(FileProvider), "AddPictures.png"),
				"&File~Add an existing folder of photos");
			return new PicMeCommand[] { command };
		}

		public void ExecuteCommand(PicMeCommand command, ViewCollectionItem selectedItem)
		{
			// Only the add-folder command is handled; its handler doesn't read the null sender and
			// arguments it is given here.
			if (command.CommandID == _addPicturesCommand)
			{
				addFolder_Click(null, null);
			}
		}
		#endregion

		#region IContentProvider Members

		public Guid ParentProviderID
		{
			get { return Guid.Empty; }
		}

		public string Name
		{
			get
			{
				return _text;
			}
		}

		public Icon LargeIcon
		{
			get
			{
				return _iconLarge;
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return _iconSmall;
			}
		}

		/// <summary>
		/// The order matters: the index is built from the configuration, and AddNode queries the
		/// index, so the configuration has to be loaded first and the index second.
		/// </summary>
		public void Initialize(IFramework framework, TreeNode rootNode, MenuStrip menuStrip)
		{
			_framework = framework;
			_rootNode = rootNode;
			_menuStrip = menuStrip;
			_mainWindow = Control.FromHandle(_framework.MainWindowHandle);

			// load configuration file
			_config = FileProviderConfig.OpenFrom(_framework.ConfigPath + Path.DirectorySeparatorChar + "fileProviderConfig.xml");
			// intialize index
			_index = new FileIndex(_config, _framework, this);
			_index.RegisterConsumer(this);
			_index.Initialize();

			foreach (string path in _config.IncludedPaths)
			{
				// Configured folders that don't exist on disk get no node but stay in the
				// configuration.
				if (Directory.Exists(path))
				{
					AddNode(null, path);
				}
			}
		}

		/// <summary>
		/// A folder node gets a view holding one group with that folder's entry. The provider's own
		/// root node gets one group holding every top-level folder, and its placeholder child is
		/// removed. Nothing is shown before Initialize has created the index.
		/// </summary>
		public void NodeSelected(TreeNode node)
		{
			if (_index == null)
			{
				return;
			}
			PicMeView view = new PicMeView(_framework.Viewer, ViewMode.CollectionBrowse, node);
			if (node.Tag is string)
			{
				DirectoryEntry dirEntry = _index.GetDirectoryEntry(node.Tag as string);
				if (dirEntry != null)
				{
					FileGroup group = new FileGroup();
					group.AddDirectory(dirEntry);
					view.AddGroup(group);
				}
			}
			else
			{
				// A Tag that is neither a path nor this provider produces a view with no groups.
				if (node.Tag == this)
				{
					// root node selected
					FileGroup group = new FileGroup();
					VirtualTreeNode virtualTreeNode = null;
					foreach (TreeNode dirNode in _rootNode.Nodes)
					{
						if (dirNode is VirtualTreeNode)
						{
							virtualTreeNode = (VirtualTreeNode)dirNode;
						}
						else
						{
							if (dirNode.Tag != null)
							{
								DirectoryEntry dirEntry = _index.GetDirectoryEntry(dirNode.Tag as string);
								group.AddDirectory(dirEntry);
							}
						}
					}
					if (virtualTreeNode != null)
					{
						_rootNode.Nodes.Remove(virtualTreeNode);
					}

					view.AddGroup(group);
				}
			}
			// remember the view
			view.Tag = node.Tag;
			_views.Add(view);

			_framework.Viewer.ShowView(view);
		}

		public bool VirtualizedNodes
		{
			get { return true; }
		}

		public void ShowContextMenu(TreeNode node, Point point)
		{
			// this provider doesn't support context menus on its own root node
			if (node.Tag == this)
			{
				return;
			}

			// show a context menu with additional options that don't clutter up the main menu
			// in this case, remove folder, new folder
			ContextMenuStrip menu = new ContextMenuStrip();
			ToolStripMenuItem remove = new ToolStripMenuItem("Remove Folder");
			remove.Click += new EventHandler(removeFolder_Click);
			remove.Tag = node;
			ToolStripMenuItem addFolder = new ToolStripMenuItem("New Folder");
			addFolder.Click += new EventHandler(newFolder_Click);
			addFolder.Tag = node;
			// Both items are inserted at position 0, so "New Folder" ends up above "Remove
			// Folder", followed by the separator and Cancel.
			menu.Items.Insert(0, remove);
			menu.Items.Insert(0, addFolder);
			menu.Items.Add(new ToolStripSeparator());
			menu.Items.Add("Cancel");
			menu.Show(_rootNode.TreeView, point);
		}

		/// <summary>
		/// Creates a subfolder under the clicked node's folder; the tree itself isn't changed here.
		/// </summary>
		private void newFolder_Click(object sender, EventArgs e)
		{
			if (sender is ToolStripMenuItem)
			{
				ToolStripMenuItem mi = (ToolStripMenuItem)sender;
				TreeNode node = mi.Tag as TreeNode;
				if (node == null)
				{
					return;
				}
				DirectoryEntry dirEntry = _index.GetDirectoryEntry(node.Tag as string);
				if (dirEntry == null)
				{
					return;
				}

				NewFolderForm nff = new NewFolderForm();
				if (DialogResult.OK == nff.ShowDialog(Control.FromHandle(_framework.MainWindowHandle)))
				{
					try
					{
						// For example, "C:\Pics" and the name "Trip" give "C:\Pics\Trip".
						string dirPath = dirEntry.Path + Path.DirectorySeparatorChar + nff.FolderName;
						if (Directory.Exists(dirPath))
						{
							// Raising an exception for an existing folder sends that case through
							// the same error message as a failed create.
							throw new Exception("Folder already exists");
						}
						Directory.CreateDirectory(dirPath);
					}
					catch (Exception x)
					{
						MessageBox.Show("There was a problem creating the new folder\n" + x.Message,
							"Could not create folder", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}

				}
			}
		}

		private void removeFolder_Click(object sender, EventArgs e)
		{
			if (sender is ToolStripMenuItem)
			{
				ToolStripMenuItem mi = (ToolStripMenuItem)sender;
				TreeNode node = mi.Tag as TreeNode;
				RemoveFolder(node);
			}
		}

		private void RemovePath(string path)
		{
			if (_rootNode.TreeView.InvokeRequired)
			{
				// Reuses the string-taking delegate type, which has the signature this method
				// needs.
				_rootNode.TreeView.Invoke(new DirectoryAddedDelegate(RemovePath), path);
				return;
			}
			TreeNode node;
			// The node for the path itself comes from the lookup, and the nodes of its subfolders leave
			// the lookup with it; this runs on the tree view's thread.
			if (_sortedNodes.TryGetValue(path, out node))
			{
				// The keys are copied first, because a SortedList can't be changed while its Keys
				// are being enumerated.
				foreach (string key in new List<string>(_sortedNodes.Keys))
				{
					// The appended separator keeps unrelated names apart: removing "C:\A" drops
					// "C:\A" and "C:\A\B" but keeps "C:\AB".
					if (key == path || key.StartsWith(path + Path.DirectorySeparatorChar))
					{
						_sortedNodes.Remove(key);
					}
				}
				RemoveNode(node);
			}
		}

		private delegate void RemoveFolderDelegate(TreeNode node);

		/// <summary>
		/// RemovePath in the configuration drops an included folder or else adds the path to the
		/// exclusions, so removing a subfolder hides it from later listings. Nodes without a string
		/// Tag are left alone.
		/// </summary>
		private void RemoveFolder(TreeNode node)
		{
			if (node == null)
			{
				return;
			}
			if (_rootNode.TreeView.InvokeRequired)
			{
				// make the call on the tree view thread
				_rootNode.TreeView.Invoke(new RemoveFolderDelegate(RemoveFolder), node);
				return;
			}
			if (node.Tag is string)
			{
				_config.RemovePath((string)node.Tag);
				_config.Save();

				if (node.Parent != null)
				{
					node.Parent.Nodes.Remove(node);
				}
			}
		}

		#endregion

		#region IFileProvider Members

		public Guid ProviderID
		{
			get { return _providerID; }
		}

		/// <summary>
		/// Returns how many child nodes were added. It returns 0 when the node is already expanded,
		/// has no path, or the directory listing throws, since the exception is swallowed.
		/// Exclusions are compared exactly against full child paths.
		/// </summary>
		public int AddChildrenToNode(TreeNode node)
		{
			DirectoryTreeNode dirNode = node as DirectoryTreeNode;
			if (dirNode != null)
			{
				if (dirNode.VirtualExpanded)
				{
					return 0;
				}
			}
			string path = node.Tag as string;
			if (path == null)
			{
				return 0;
			}
			string[] paths = null;
			try
			{
				paths = Directory.GetDirectories(path);
			}
			catch (Exception)
			{
			}
			int added = 0;
			if (paths != null)
			{
				List<string> exclude = new List<string>(_config.ExcludedPaths);

				foreach (string childPath in paths)
				{
					if (!exclude.Contains(childPath))
					{
						AddNode(node, childPath);
						added++;
					}
				}
			}
			// now determine if we need to remove the virtual node placeholder
			if (dirNode != null)
			{
				// The node is marked expanded even when the listing failed, so a folder that can't
				// be read isn't listed again on the next expand.
				if (!dirNode.VirtualExpanded)
				{
					dirNode.VirtualExpanded = true;
					// The placeholder sits at index 0 because AddNode adds it before any real
					// child, and the real children are appended after it.
					if (dirNode.Nodes.Count > 0 && dirNode.Nodes[0] is VirtualTreeNode)
					{
						RemoveNode(dirNode.Nodes[0]);
					}
				}
			}
			return added;
		}

		private delegate void RemoveNodeDelegate(TreeNode node);
		private void RemoveNode(TreeNode node)
		{
			if (_rootNode.TreeView.InvokeRequired)
			{
				// Uses the other delegate type, which has the same single-node signature.
				_rootNode.TreeView.Invoke(new RemoveFolderDelegate(RemoveNode), node);
				return;
			}
			node.Remove();
		}



		/// <summary>
		/// Items that are not file entries get a null caption.
		/// </summary>
		public string GetCaption(ViewCollectionItem item)
		{
			FileEntry file = item as FileEntry;
			if (file == null)
			{
				return null;
			}
			return file.GetCaption();
		}

		#endregion

		#region IFileConsumer Members

		public Image GetThumbnailImage(ViewCollectionItem item, out bool isCacheable)
		{
			// Set before any check, so every return, including the null ones, reports the result
			// as cacheable.
			isCacheable = true;
			if (item.ProviderID != ProviderID)
			{
				return null;
			}

			FileEntry file = item as FileEntry;
			if (file == null)
			{
				return null;
			}
			return ImageUtils.GetThumbnailImage(file.Name, _framework.Viewer.ThumbnailSize, 0);
		}

		/// <summary>
		/// Unlike the image and byte methods, this doesn't check the provider id; it returns the
		/// path only while the file exists.
		/// </summary>
		public string GetFile(ViewCollectionItem item)
		{
			FileEntry file = item as FileEntry;
			if (file == null)
			{
				return null;
			}
			if (File.Exists(file.Name))
			{
				return file.Name;
			}
			return null;
		}

		/// <summary>
		/// Reads the whole file into memory; any failure while opening or reading returns null.
		/// </summary>
		public byte[] GetBytes(ViewCollectionItem item)
		{
			if (item.ProviderID != ProviderID)
			{
				return null;
			}

			FileEntry file = item as FileEntry;
			if (file == null)
			{
				return null;
			}
			byte[] fileBytes = null;
			try
			{
				FileStream stream = File.OpenRead(file.Name);
				fileBytes = new byte[stream.Length];
				stream.Read(fileBytes, 0, (int)stream.Length);
				stream.Close();
			}
			catch (Exception)
			{
			}
			return fileBytes;
		}

		/// <summary>
		/// Succeeds only when the file is gone after the delete; since File.Delete doesn't throw
		/// for a missing file, an already missing file also counts as deleted.
		/// </summary>
		public bool Delete(PicMeFramework.ViewCollectionItem item)
		{
			if (item is FileEntry)
			{
				FileEntry file = (FileEntry)item;
				try
				{
					File.Delete(file.Name);
					if (File.Exists(file.Name))
					{
						return false;
					}
					else
					{
						return true;
					}
				}
				catch (Exception)
				{
				}
			}
			return false;
		}

		public Image GetImage(ViewCollectionItem item)
		{
			if (item.ProviderID != ProviderID)
			{
				return null;
			}

			FileEntry file = item as FileEntry;
			if (file == null)
			{
				return null;
			}
			Stream stream = null;
			Image image = ImageUtils.GetImage(file.Name, out stream);
			if (image != null)
			{
				// The clone is made before the stream is closed, so the returned image does not
				// depend on that stream; the image read from the stream is released.
				Image clone = (Image)image.Clone();
				image.Dispose();
				image = clone;
			}
			// The stream is closed whether or not an image was read.
			if (stream != null)
			{
				stream.Close();
			}
			return image;
		}

		#endregion

		#region IContentProvider Members

		public DataObject GetDataObject(ViewCollectionItem item)
		{
			DataObject data = null;
			FileEntry entry = item as FileEntry;
			if (entry != null)
			{
				// Carries the entry itself plus a one-path FileDrop list, so the item can be
				// dropped as a plain file.
				data = new DataObject(entry);
				data.SetData(DataFormats.FileDrop, new string[] { entry.Name });
				data.SetData(DataFormats.Text, null);
			}
			return data;
		}

		public void Drop(DataObject data, Point point, TreeNode node)
		{
			Type itemType = typeof(ViewCollectionItem);
			string path = node.Tag as string;
			// only allow drones to be dragged onto a node
			if (data.GetDataPresent(itemType) && path != null)
			{
				ViewCollectionItem item = (ViewCollectionItem)data.GetData(itemType);
				// A collection with zero or one items is imported at once; a stack of three, for
				// example, opens the choice menu instead.
				bool moveSingle = item.ParentCollection.Items.Length <= 1;
				// if this is a single image, move with no question
				if (moveSingle)
				{
					_framework.ItemImporter.ImportCollections(new ViewCollectionItem[] { item }, path, false);
				}
				else
				{
					// ask whether to copy a single image or all grouped images
					// ask whether to move or copy
					AskImport(item, path, point);
				}
			}
		}

		private void AskImport(ViewCollectionItem item, string path, Point point)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			ToolStripMenuItem single = new ToolStripMenuItem("Copy One Image");
			// Each menu item's Tag holds the item or its whole collection together with the target
			// path, so the click handlers need no other state and check for exactly two values.
			single.Tag = new object[] { item, path };
			single.Click += new EventHandler(copyOne_Click);
			ToolStripMenuItem all = new ToolStripMenuItem("Copy Entire Stack");
			all.Tag = new object[] { item.ParentCollection, path };
			all.Click += new EventHandler(copyStack_Click);
			menu.Items.Add(single);
			menu.Items.Add(all);
			menu.Items.Add(new ToolStripSeparator());
			menu.Items.Add("Cancel");
			menu.Show(_rootNode.TreeView, point);
		}

		/// <summary>
		/// Imports the whole collection the dragged item belongs to.
		/// </summary>
		private void copyStack_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
			if (menuItem == null)
			{
				return;
			}
			object[] args = menuItem.Tag as object[];
			if (args == null || args.Length != 2)
			{
				return;
			}
			ViewCollection collection = args[0] as ViewCollection;
			string path = args[1] as string;
			if (path == null || collection == null)
			{
				return;
			}
			_framework.ItemImporter.ImportCollections(new ViewCollection[] { collection }, path, false);
		}

		/// <summary>
		/// Imports only the dragged item.
		/// </summary>
		private void copyOne_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
			if (menuItem == null)
			{
				return;
			}
			object[] args = menuItem.Tag as object[];
			if (args == null || args.Length != 2)
			{
				return;
			}
			ViewCollectionItem item = args[0] as ViewCollectionItem;
			string path = args[1] as string;
			if (path == null || item == null)
			{
				return;
			}
			_framework.ItemImporter.ImportCollections(new ViewCollectionItem[] { item }, path, false);
		}

		public void Closing()
		{
			// The flag is raised before the index closes, so folder callbacks raised during the
			// close are dropped by DirectoryAdded.
			_isClosing = true;
			_index.Close();
		}

		#endregion

		#region IFileConsumer Members

		/// <summary>
		/// Non-file items get no menu; file entries get one item that shows the file in the shell.
		/// </summary>
		public ToolStripMenuItem[] GetMenuItems(ViewCollectionItem item)
		{
			FileEntry file = item as FileEntry;

			if (file == null)
			{ return null; }

			ToolStripMenuItem locateOnDisk = new ToolStripMenuItem("Locate on Disk");
			locateOnDisk.Click += new EventHandler(locateOnDisk_Click);
			locateOnDisk.Tag = file;
			return new ToolStripMenuItem[] { locateOnDisk };
		}

		/// <summary>
		/// finds out which, if any, of the fields are editable for the given item
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool IsEditable(EditableField[] fields, ViewCollectionItem item)
		{
			// An empty fields array returns true for a writable file, because the check loop never
			// runs.
			FileEntry entry = item as FileEntry;
			if (entry == null)
			{
				return false;
			}
			// The answer is true only if every requested field is Caption or Image and the file is
			// not read-only.
			foreach (EditableField field in fields)
			{
				if (field != EditableField.Caption && field != EditableField.Image)
				{
					return false;
				}
			}
			FileInfo info = new FileInfo(entry.Name);
			if ((info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{ return false; }
			return true;
		}

		public void Edit(EditableField field, ViewCollectionItem item, object updatedData, System.Drawing.Imaging.EncoderParameters encParm)
		{
			FileEntry entry = item as FileEntry;
			if (entry == null) { return; }
			if (field == EditableField.Caption && updatedData is string && item is FileEntry)
			{
				entry.SaveCaption((string)updatedData);
			}
			if (field == EditableField.Image)
			{
				// only edit actual images and in the images that exist
				if (updatedData == null && encParm != null)
				{
					// now save the thumbnail image at the new location
					try
					{
						FileStream fileStream = File.OpenRead(entry.Name);
						// validateImageData is true here, so image data that can't be decoded
						// throws into the catch below.
						Image srcImage = Image.FromStream(fileStream, false, true);
						System.Drawing.Imaging.ImageCodecInfo codec = GetEncoderInfo("image/jpeg");
						// The caption is read before the photo is replaced, so it can be written
						// into the new file.
						string caption = ImageUtil.GetCaption(entry.Name);

						// libgdiplus ignores the Transformation parameter: the bitmap is turned
						// here and saved without it, and the caption is written into the turned
						// image before it replaces the photo, so no second write races the folder
						// watcher. The copy of the photo gives the temporary file the photo's mode.
						string tempFile = Path.GetTempFileName();
						File.Copy(entry.Name, tempFile, true);
						RotateFlip(srcImage, encParm);
						// No encoder parameters are passed, since the rotation has already been
						// applied to the bitmap.
						srcImage.Save(tempFile, codec, null);

						srcImage.Dispose();
						// The stream is closed only after the image is disposed, because GDI+
						// needs the stream of an image built from it open for that image's
						// lifetime.
						fileStream.Close();
						if (caption != null)
						{
							ImageUtil.SaveCaption(tempFile, caption);
						}

						// Any exception up to here ends the edit without notice.
						File.Copy(tempFile, entry.Name, true);
						File.Delete(tempFile);
					}
					catch (Exception)
					{ }
				}
				else
				{
					// this is a modified image
					if (updatedData is Bitmap || updatedData is System.Drawing.Image)
					{
						Image image = (Image)updatedData;
						// Only Image instances are written over the file; other data types are
						// ignored.
						image.Save(entry.Name);
					}
				}
			}
		}

		/// <summary>
		/// Applies the Encoder.Transformation rotations; EncoderParameter keeps its value only in the
		/// native memory its one IntPtr field points to.
		/// </summary>
		private static void RotateFlip(Image image, System.Drawing.Imaging.EncoderParameters encParm)
		{
			foreach (System.Drawing.Imaging.EncoderParameter p in encParm.Param)
			{
				if (p.Encoder.Guid != System.Drawing.Imaging.Encoder.Transformation.Guid)
				{
					continue;
				}
				// The value is read as the first 32-bit integer at the pointer held in the IntPtr
				// field. Only the 90 and 270 degree rotations are applied; any other
				// transformation value leaves the image unchanged.
				foreach (System.Reflection.FieldInfo f in p.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
				{
					if (f.FieldType == typeof(IntPtr))
					{
						switch ((System.Drawing.Imaging.EncoderValue)Marshal.ReadInt32((IntPtr)f.GetValue(p)))
						{
							case System.Drawing.Imaging.EncoderValue.TransformRotate90: image.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
							case System.Drawing.Imaging.EncoderValue.TransformRotate270: image.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
						}
					}
				}
			}
		}

		/// <summary>
		/// A linear search for an exact MIME type match that returns null when no installed encoder
		/// matches.
		/// </summary>
		private static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(String mimeType)
		{
			int j;
			System.Drawing.Imaging.ImageCodecInfo[] encoders;
			encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
			for (j = 0; j < encoders.Length; ++j)
			{
				if (encoders[j].MimeType == mimeType)
					return encoders[j];
			}
			return null;
		}

		#endregion

		/// <summary>
		/// Starts the shell's explorer from the WINDIR folder with /select, so the folder opens
		/// with the file highlighted; the quotes keep paths with spaces intact.
		/// </summary>
		private void locateOnDisk_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem mi = sender as ToolStripMenuItem;
			if (sender == null)
			{
				return;
			}
			FileEntry file = mi.Tag as FileEntry;
			if (file == null)
			{
				return;
			}
			string windowsDir = Environment.GetEnvironmentVariable("WINDIR");
			System.Diagnostics.Process prc = new System.Diagnostics.Process();
			prc.StartInfo.FileName = Path.Combine(windowsDir, "explorer.exe");
			prc.StartInfo.Arguments = @"/select,""" + file.Name + @"""";
			prc.Start();
		}

		#region IFileConsumer Members

		private delegate void DirectoryAddedDelegate(string path);
		/// <summary>
		/// Adds the entry to every group of each matching view, then updates the tree on the tree
		/// view's thread.
		/// </summary>
		public void DirectoryAdded(string path)
		{
			if (_isClosing)
			{
				return;
			}

			if (_rootNode.TreeView.InvokeRequired)
			{
				_rootNode.TreeView.Invoke(new DirectoryAddedDelegate(DirectoryAdded), path);
				return;
			}

			// only if our PicMeView has this directory in its collection
			foreach (PicMeView view in _views)
			{
				bool add = false;
				// The root view gets the folder unless one of its groups already holds it. A
				// folder view gets it when the new path is that view's path or lies below it.
				if (view.Tag == this)
				{
					add = true;
					// make sure the directory does not exist
					foreach (FileGroup group in view.Groups)
					{
						foreach (DirectoryEntry dirEntry in group.Collections)
						{
							if (dirEntry.Path == path)
							{
								add = false;
								break;
							}
						}
					}
				}
				else if (view.Tag is string)
				{
					string selectedPath = (string)view.Tag;
					// check to see if it's contained

					if (path == selectedPath || path.StartsWith(selectedPath + Path.DirectorySeparatorChar))
					{
						// For example, a view tagged "C:\Pics" takes "C:\Pics\Trip" but not
						// "C:\PicsOld".
						add = true;
					}
				}
				if (add)
				{
					foreach (FileGroup group in view.Groups)
					{
						try
						{
							DirectoryEntry item = _index.GetDirectoryEntry(path);
							if (item != null)
							{
								group.AddDirectory(item);
							}
						}
						catch (Exception)
						{
						}
					}
				}
			}
			// if the parent directory is in our tree view, add the new directory as well
			TreeNode parentNode = GetParentNode(path);
			if (parentNode != null)
			{
				// An expanded folder node gets the new child at once; an unexpanded one is left
				// alone, because its placeholder will list the folder when it is expanded.
				if (parentNode is DirectoryTreeNode)
				{
					if (((DirectoryTreeNode)parentNode).VirtualExpanded)
					{
						AddNode(parentNode, path);
						// no new directories, nothing to do
						return;
					}
				}
				else
				{
					// A parent that isn't a folder node gets the child right away, and a visible
					// new node is marked expanded.
					TreeNode newNode = AddNode(parentNode, path);
					if (newNode.IsVisible && newNode is DirectoryTreeNode)
					{
						((DirectoryTreeNode)newNode).VirtualExpanded = true;
					}
				}
			}
		}

		public void DirectoryRemoved(DirectoryEntry entry)
		{
			// RemovePath updates the tree on its own thread, while the group updates below run on
			// the caller's thread.
			RemovePath(entry.Path);
			foreach (PicMeView view in _views)
			{
				foreach (FileGroup group in view.Groups)
				{
					group.RemoveDirectory(entry);
				}
			}
		}

		#endregion
	}
}
