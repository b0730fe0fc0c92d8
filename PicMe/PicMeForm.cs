/*
 * Builds the main window, which connects content providers and command providers to a navigation
 * tree, a viewer, a toolbar and a menu bar. On load it registers the built-in providers in a fixed
 * order, then any plugins found beside the executable. Each provider's commands go into one shared
 * list. Whenever the viewer reports a mode or selection change, that list is filtered again into
 * toolbar buttons and menu items, and clicks are routed by provider ID back to the provider that
 * owns the command. The status and control panels resize the tree and the viewer as child controls
 * come and go, and closing shuts down every provider and the thumbnail cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using PicMeFramework;
using PicMeUtils;
using PicMe.UI;
using ThumbnailCache;
using PicMeViewer;
using System.Diagnostics;
using LocalFileProvider;
using ContactProvider;
using DeviceProvider;
using Microsoft.VisualBasic.FileIO;
using ContactProvider.UI;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace PicMe
{
    /// <summary>
    /// Serves as the framework object handed to every provider, as an observer of the viewer, and
    /// as a command provider with ID Guid.Empty for its own Back, Copy, Share and About commands.
    /// </summary>
    public class PicMeForm : Form, IFramework, IPicMeViewerObserver, ICommandProvider
    {
		/// <summary>
		/// Content providers keyed by ProviderID. SortedList.Add throws on a duplicate key, so two
		/// providers with the same ID cannot both be registered.
		/// </summary>
		SortedList<Guid, IContentProvider> _registeredProviders = new SortedList<Guid, IContentProvider>();
		/// <summary>
		/// Command providers keyed by ProviderID. The form registers itself here under Guid.Empty,
		/// so no other command provider can use that ID.
		/// </summary>
		SortedList<Guid, ICommandProvider> _registeredCommandProviders = new SortedList<Guid, ICommandProvider>();
		DriveNotifier _driveNotifier = new DriveNotifier();
		ThumbnailCache.ThumbnailCache _thumbnailCache;
		IStatusManager _statusManager;
		/// <summary>
		/// Every command from every registered command provider, in registration order.
		/// ManageToolbar and ManageMenus rebuild the UI from this list.
		/// </summary>
		List<PicMeCommand> _commands = new List<PicMeCommand>();
		int QUERY_CANCEL_AUTOPLAY;
		ItemImporter _importer;
		UpdateNotifier _updateNotifier;
		ContactProvider.ContactProvider _contactProvider;
		DeviceProvider.DeviceProvider _deviceProvider;
		LocalFileProvider.FileProvider _fileProvider;

		/// <summary>
		/// These IDs are fresh on every run, so they only need to be unique within this process.
		/// ExecuteCommand compares incoming commands against them.
		/// </summary>
		Guid _shareCommandID = Guid.NewGuid();
		Guid _copyCommandID = Guid.NewGuid();
		Guid _backCommandID = Guid.NewGuid();
		Guid _exitID = Guid.NewGuid();
		Guid _aboutCommandID = Guid.NewGuid();
		
		/// <summary>
		/// Set when closing begins. ProcessCommandLine ignores any arguments that arrive after
		/// that.
		/// </summary>
		bool _closing = false;

		private IContainer components;
		private Panel panelMiddle;
		private SplitContainer splitContainer1;
		private Valdazo.Skins.GradientPanel statusPanel;
		private ContentTreeView treeViewContent;
		private ImageList imageList1;
		private MenuStrip menuStrip1;
		private ToolStripMenuItem fileMenuItem;
		private Button treeButton;
		private ContextMenuStrip treeButtonMenu;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem cancelToolStripMenuItem;
		private PicMeViewer.PicMeViewerControl picMeViewerControl1;
		private PicMeToolBar picMeToolBar1;
		private Valdazo.Skins.GradientPanel controlPanel;
		private ToolStripMenuItem helpToolStripMenuItem;
		private ToolStripMenuItem helpTopicsToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator2;

		/// <summary>
		/// Returns the same message ID to every process that registers the same string, or zero on
		/// failure.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Auto, SetLastError = true)]
		static extern uint RegisterWindowMessage(string lpString);

		
		/// <summary>
		/// constructor
		/// </summary>
		public PicMeForm()
		{
			// With Opaque and AllPaintingInWmPaint set, the form skips the separate background
			// erase and does all its drawing in the paint pass.
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true);
			InitializeComponent();
			// The status manager can only be built after InitializeComponent, because statusPanel
			// does not exist before then.
			_statusManager = new FrameworkStatusManager(statusPanel);
		}

		private void PicMeForm_Load(object sender, EventArgs e)
		{
			QUERY_CANCEL_AUTOPLAY = (int)RegisterWindowMessage("QueryCancelAutoplay");
			// The menu bar may be taller than the 24 px laid out for it (Mono's is), so the tree and the viewer
			// start below the toolbar.
			panelMiddle.Bounds = Rectangle.FromLTRB(0, picMeToolBar1.Bottom, panelMiddle.Right, panelMiddle.Bottom);
			// Mono scales the viewer's panel with the form's font but not the viewer, which is fitted to its panel.
			picMeViewerControl1.Bounds = Rectangle.FromLTRB(0, controlPanel.Bottom, splitContainer1.Panel2.Width, splitContainer1.Panel2.Height);
			
			// Gives the tree a reference back to the form before any provider node is added to it.
			treeViewContent.Framework = this;
			// The status panel starts hidden at zero height and the tree grows into its space.
			// statusPanel_ControlAdded later takes that space back, one added control at a time.
			treeViewContent.Height = treeViewContent.Height + statusPanel.Height;
			statusPanel.Visible = false;
			statusPanel.Height = 0;
			controlPanel.Visible = false;
			// Keeps the tree button directly below the enlarged tree.
			treeButton.Top = treeViewContent.Bottom;
			// The thumbnail cache is created before any provider. PicMeForm_FormClosing closes it
			// after all of them.
			_thumbnailCache = new ThumbnailCache.ThumbnailCache(this);
			_thumbnailCache.Initialize();
			
			picMeViewerControl1.Initialize(this);
			picMeViewerControl1.RegisterObserver(this);
			// The form registers itself first, so its Back, Share, Copy and About commands lead
			// the command list, and on the first toolbar build their buttons come first.
			RegisterCommandProvider(this);
			_fileProvider = new LocalFileProvider.FileProvider();
			// The local file provider is registered first and its node is selected. The importer
			// is built from this provider, so it has to be created after it.
			TreeNode local =RegisterContentProvider(_fileProvider);
			// Empty nodes separate the groups of providers in the tree.
			AddSpacerNode();
			_importer = new ItemImporter(this, _fileProvider);
			treeViewContent.SelectedNode = local;
			_contactProvider = new ContactProvider.ContactProvider();
			RegisterContentProvider(_contactProvider);
			AddSpacerNode();
			OnlineServicesProvider.OnlineServicesProvider onlineServicesProvider = new OnlineServicesProvider.OnlineServicesProvider();
			RegisterContentProvider(onlineServicesProvider);
			AddSpacerNode();
			_deviceProvider = new DeviceProvider.DeviceProvider();
			RegisterContentProvider(_deviceProvider);
			// The viewer's own commands are appended after the commands of all built-in content
			// providers.
			RegisterCommandProvider(picMeViewerControl1);
			// Plugins load last. A plugin that names a built-in provider as its parent can
			// therefore be nested under that provider's node.
			LoadProviderPlugins();
			_updateNotifier = new UpdateNotifier();
			// UpdatePromptUser re-invokes itself on the UI thread, so the callback does not have
			// to arrive on that thread.
			_updateNotifier.CheckForUpdate(UpdateCallback);

			// Exit is added at run time after a separator, which keeps it at the bottom of File.
			// GetMenuItem inserts new File entries at index 0, above it.
			ToolStripMenuItem exitMenu = new ToolStripMenuItem("E&xit");
			fileMenuItem.DropDownItems.Add(new ToolStripSeparator());
			fileMenuItem.DropDownItems.Add(exitMenu);
			exitMenu.Click += new EventHandler(exitMenuItem_Click);
			// Element 0 of GetCommandLineArgs is the program itself, so any /Import: switch is
			// read from element 1.
			ProcessCommandLine(System.Environment.GetCommandLineArgs());
		}

		private void exitMenuItem_Click(object sender, EventArgs e)
		{
			Application.Exit();
		}
		private void UpdateCallback(bool bUpdateAvailable, string updateURL)
		{
			if (bUpdateAvailable)
			{
				UpdatePromptUser(updateURL);
			}
		}
		delegate void UpdatePromptUserDelegate(string updateURL);
		private void UpdatePromptUser(string updateURL)
		{
			// Re-invokes itself on the form's thread and returns, so the message box is always
			// shown from the thread that owns the form.
			if (this.InvokeRequired)
			{
				this.Invoke(new UpdatePromptUserDelegate(UpdatePromptUser), updateURL);
				return;
			}
			if (DialogResult.Yes == MessageBox.Show("There is a new version of PicMe available. Would you like to install it now?", "New Version Available", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
			{
				// Every provider is told to close before the update target is started and the
				// application exits.
				foreach (IContentProvider provider in _registeredProviders.Values)
				{
					provider.Closing();
				}
				Process.Start(_updateNotifier.UpdateTarget);
				Application.Exit();
			}
		}
		/// <summary>
		/// Looks in a ProviderPlugins folder next to the executing assembly. Each dll must hold a
		/// type named FileName.FileName: for example, Foo.dll gives Foo.Foo, created
		/// case-insensitively. A content provider is registered as one, which also registers its
		/// commands if it is a command provider as well. Otherwise a command-only provider is
		/// registered, and any other object is ignored.
		/// </summary>
		private void LoadProviderPlugins()
		{
			String exePath = Assembly.GetExecutingAssembly().Location;
			DirectoryInfo exeParent = Directory.GetParent(exePath);
			String pluginsFolder = exeParent.FullName + Path.DirectorySeparatorChar + "ProviderPlugins";
			if (!Directory.Exists(pluginsFolder))
				return;
			String[] pluginDlls = Directory.GetFiles(pluginsFolder, "*.dll");
			foreach (String dll in pluginDlls)
			{
				// A dll that fails to load, or throws while its type is created or registered, is
				// skipped, and loading continues with the next file.
				try
				{
					Assembly pluginAssembly = Assembly.LoadFrom(dll);
					FileInfo fileInfo = new FileInfo(dll);
					// Removes the four-character ".dll" extension from the file name.
					String className = fileInfo.Name.Substring(0, fileInfo.Name.Length - 4);
					className = className + "." + className;
					Object ob = pluginAssembly.CreateInstance(className, true);
					IContentProvider provider = ob as IContentProvider;
					ICommandProvider cmdProvider = ob as ICommandProvider;
					if (provider != null)
					{
						RegisterContentProvider(provider);
					}
					else if (cmdProvider != null)
					{
						RegisterCommandProvider(cmdProvider);
					}
				}
				catch (Exception)
				{
				}
			}
		}
		private void AddSpacerNode()
		{
			// The spacer has no Tag, so it carries no provider.
			TreeNode empty = new TreeNode("");
			treeViewContent.Nodes.Add(empty);
		}
		#region IFramework Members
		public IStatusManager StatusManager
		{
			get
			{
				return _statusManager;
			}
		}
		public IPicMeViewer Viewer
		{
			get
			{
				return picMeViewerControl1;
			}
		}
        public IDriveNotifier DriveNotifier
        {
            get 
            {
                return _driveNotifier;
            }
        }
		public ContextMenuStrip SecondaryMenu
		{
			get
			{
				return treeButtonMenu;
			}
		}
		public string ConfigPath
		{
			get 
			{
				return ConfigurationPath;
			}
		}
		public static string ConfigurationPath
		{
			get
			{
				// Builds the LocalApplicationData path plus ProductName and creates the folder on
				// first access, so callers can write to it right away.
				string path = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + Application.ProductName;
				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);
				return path;
			}
		}

		public IContentProvider[] ContentProviders
		{
			get
			{
				// Returns a new array, in key order because SortedList sorts by Guid, so callers
				// cannot change the registry through it.
				List<IContentProvider> list = new List<IContentProvider>(_registeredProviders.Values);
				return list.ToArray();
			}
		}
		private void RegisterCommandProvider(ICommandProvider provider)
		{
			// Null is ignored. This lets RegisterContentProvider pass every content provider
			// through an "as" cast, whether or not it also provides commands.
			if (provider != null)
			{
				provider.Framework = this;
				_registeredCommandProviders.Add(provider.ProviderID, provider);
				// Counts the commands before adding, to tell afterwards whether this provider
				// added any.
				int iCount = _commands.Count;
				PicMeCommand[] commands = provider.GetCommands();
				if (commands != null && commands.Length > 0)
				{
					foreach (PicMeCommand cmd in commands)
					{
						cmd.RegisteredFramework = this;
					}
					_commands.AddRange(commands);
				}
				// New commands appear at once only if the viewer already shows a view. Otherwise
				// menus and toolbar are built at the next mode change.
				if (_commands.Count > iCount && picMeViewerControl1 != null && picMeViewerControl1.CurrentView != null)
				{
					ManageMenus(picMeViewerControl1.CurrentView.Mode);
					ManageToolbar(picMeViewerControl1.CurrentView.Mode);
				}
			}
		}
		/// <summary>
		/// registers a content provider
		/// </summary>
		/// <param name="provider"></param>
		/// <returns></returns>
		public TreeNode RegisterContentProvider(IContentProvider provider)
		{
			// The icon is appended to the tree's shared image list and takes the last index. For
			// example, with three images already present, the new node uses index 3 for both its
			// normal and selected image.
			Icon smallIcon = provider.SmallIcon;
			int index = -1;
			TreeNode node = null;
			if (smallIcon != null)
			{
				treeViewContent.ImageList.Images.Add(smallIcon);
				index = treeViewContent.ImageList.Images.Count - 1;
				node = new TreeNode(provider.Name, index, index);
			}
			else
			{
				node = new TreeNode(provider.Name);
			}
			
			node.Tag = provider;
			// A virtualized provider starts with a single VirtualTreeNode child instead of real
			// children.
			if (provider.VirtualizedNodes)
			{
				node.Nodes.Add(new VirtualTreeNode());
			}
			// The provider is added to the registry before the parent lookup and before
			// Initialize, so it can already be found by ID inside its own Initialize.
			_registeredProviders.Add(provider.ProviderID, provider);
			RegisterCommandProvider(provider as ICommandProvider);
			bool bRegistered = false;
			// A child is nested only if its parent is already registered and the parent's node is
			// at the top level of the tree. A parent registered later, or one that is itself
			// nested, leaves the child at the top level.
			if (Guid.Empty != provider.ParentProviderID)
			{
				IContentProvider parent;
				if (_registeredProviders.TryGetValue(provider.ParentProviderID, out parent))
				{
					foreach (TreeNode parentNode in treeViewContent.Nodes)
					{
						if (parentNode.Tag == parent)
						{
							parentNode.Nodes.Add(node);
							bRegistered = true;
							break;
						}
					}
				}
			}
			if (!bRegistered)
			{
				treeViewContent.Nodes.Add(node);
			}
			// Initialize runs last, once the node is in the tree, and receives the menu strip.
			provider.Initialize(this, node, menuStrip1);
			return node;
		}

		private ICommandProvider GetCommandProvider(Guid providerID)
		{
			if (_registeredCommandProviders.ContainsKey(providerID))
			{
				return _registeredCommandProviders[providerID];
			}
			return null;
		}
		/// <summary>
		/// Returns null for an unknown ID rather than throwing. ManageToolbar uses this to drop
		/// editable-field commands whose selected item belongs to no registered provider.
		/// </summary>
		public IContentProvider GetContentProvider(Guid providerID)
		{
			if (_registeredProviders.ContainsKey(providerID))
			{
				return _registeredProviders[providerID];
			}
			return null;
		}
		public IItemImporter ItemImporter
		{
			get
			{
				return _importer;
			}
		}
		public IThumbnailCache ThumbnailCache
		{
			get
			{
				return _thumbnailCache;
			}
		}
        public bool PlaceOrder(OrderItem[] orderItems)
        {
            // The contact provider must implement IOrderProvider for this cast to succeed.
            return ((IOrderProvider)_contactProvider).PlaceOrder(orderItems);
        }
		#endregion
		/// <summary>
		/// handle WndProcs and check for drive changes here
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref Message m)
		{
			// The base handler runs first, then every message is passed to the drive notifier.
			base.WndProc(ref m);
			_driveNotifier.WndProc(ref m);
		}

		internal void ProcessCommandLine(string[] commandLine)
		{
			if (_closing)
				return;
			// Only the first argument after the program path is examined. For example,
			// "/Import:E:" has its prefix removed and drive "E:" is selected in the device
			// provider.
			if (commandLine.Length > 1)
			{
				if (commandLine[1].StartsWith("/Import:"))
				{
					string driveLetter = commandLine[1].Replace("/Import:", "");
					_deviceProvider.SelectDrive(driveLetter);
				}
			}
		}
		delegate IntPtr GetHandleDelegate();
		private IntPtr GetHandle()
		{
			// Marshals to the UI thread when needed, so MainWindowHandle can be read from any
			// thread.
			if (this.InvokeRequired)
			{
				return (IntPtr)Invoke(new GetHandleDelegate(GetHandle));
			}
			return this.Handle;
		}
		public IntPtr MainWindowHandle
		{
			get
			{
				return GetHandle();
			}
		}
		public Panel PicMeControlPanel
		{
			get
			{
				return controlPanel;
			}
		}
		delegate DialogResult ShowDialogDelegate(Form form);
		public DialogResult ShowDialog(Form form)
		{
			// The dialog is always shown on the UI thread and owned by this form, whichever thread
			// calls.
			if (this.InvokeRequired)
			{
				return (DialogResult)Invoke(new ShowDialogDelegate(ShowDialog), form);
			}
			return form.ShowDialog(this);
		}
		public object AddContact()
		{
			return _contactProvider.AddContact();
		}
		public object AddGroup()
		{
			return _contactProvider.AddGroup(null);
		}

		private void treeButton_Click(object sender, EventArgs e)
		{
			// Opens the menu upward from the button's top-left corner, because the button sits
			// below the tree.
			treeButtonMenu.Show(treeButton, new Point(0, 0), ToolStripDropDownDirection.AboveRight);
		}

		private void PicMeForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Set first, so a command line that arrives during shutdown is ignored.
			_closing = true;
			// The viewer closes before the providers, and the thumbnail cache closes after both.
			picMeViewerControl1.Closing();
			// Every registered provider, the ones placed under a parent provider's node too
			foreach (IContentProvider provider in _registeredProviders.Values)
			{
				provider.Closing();
			}
			_thumbnailCache.Close();
			
		}

		private void statusPanel_ControlAdded(object sender, ControlEventArgs e)
		{
			// Each added status control takes its height from the tree: the panel grows by that
			// height, the tree shrinks by it and the button moves up by it. The panel is then
			// placed right under the button. For example, adding a 30 px control to the empty,
			// zero-height panel makes the panel 30 px, shortens the tree by 30 and lifts the
			// button 30 px.
			statusPanel.Visible = true;
			Control control = e.Control;
			statusPanel.Height = statusPanel.Height +control.Height;
			treeViewContent.Height = treeViewContent.Height - control.Height;
			treeButton.Location = new Point(treeButton.Location.X, treeButton.Location.Y - control.Height);
			statusPanel.Location = new Point(treeButton.Location.X, treeButton.Location.Y + treeButton.Height);
			// Stacks the children from top to bottom in collection order, with no gaps.
			int top = 0;
			foreach (Control ctrl in statusPanel.Controls)
			{
				ctrl.Location = new Point(ctrl.Location.X, top);
				top += ctrl.Height;
			}
			// The new control takes the panel's width and stays anchored, so it follows later
			// resizes.
			control.Width = statusPanel.Width;
			control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		}

		private void statusPanel_ControlRemoved(object sender, ControlEventArgs e)
		{
			Control control = e.Control;
			// Undoes statusPanel_ControlAdded: the removed height returns to the tree, the button
			// moves back down, and the children are restacked.
			statusPanel.Height = statusPanel.Height - control.Height;
			treeViewContent.Height = treeViewContent.Height + control.Height;
			treeButton.Location = new Point(treeButton.Location.X, treeButton.Location.Y + control.Height);
			statusPanel.Location = new Point(treeButton.Location.X, treeButton.Location.Y + treeButton.Height);
			int top = 0;
			foreach (Control ctrl in statusPanel.Controls)
			{
				ctrl.Location = new Point(ctrl.Location.X, top);
				top += ctrl.Height;
			}
			// The panel is hidden once its last control is gone.
			if (statusPanel.Controls.Count <= 0)
			{
				statusPanel.Visible = false;
			}
		}

		private void controlPanel_VisibleChanged(object sender, EventArgs e)
		{
			// Showing the panel shrinks the viewer by the panel's height and moves the viewer
			// below it. Hiding the panel gives that height back.
			if (controlPanel.Visible == true)
			{
				picMeViewerControl1.Height = picMeViewerControl1.Height - controlPanel.Height;
				picMeViewerControl1.Location = new Point(0, controlPanel.Location.Y + controlPanel.Height);
			}
			else
			{
				picMeViewerControl1.Height = picMeViewerControl1.Height + controlPanel.Height;
				picMeViewerControl1.Location = new Point(0, 0);
			}
		}

		private void controlPanel_ControlAdded(object sender, ControlEventArgs e)
		{
			// Every added control is placed at the top-left, stretched to the panel's width, and
			// the panel takes the height of the latest control.
			e.Control.Location = new Point(0, 0);
			e.Control.Width = controlPanel.Width;
			e.Control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			controlPanel.Size = new Size(controlPanel.Width, e.Control.Height);
			// VisibleChanged fires only if the panel was hidden, so the viewer shrinks once, not
			// once for every added control.
			controlPanel.Visible = true;
		}

		private void controlPanel_ControlRemoved(object sender, ControlEventArgs e)
		{
			// Hides the panel only when its last child is gone, and hiding restores the viewer's
			// height.
			if (controlPanel.Controls.Count <= 0)
			{
				controlPanel.Visible = false;
			}
		}
		#region IPicMeViewerObserver Members

		/// <summary>
		/// A selection change rebuilds the toolbar and menus for the current mode, because commands
		/// tied to editable fields depend on the selected item.
		/// </summary>
		void IPicMeViewerObserver.SelectedItemChanged(ViewCollectionItem selectedItem)
		{
			((IPicMeViewerObserver)this).ModeChanged(picMeViewerControl1.CurrentView.Mode);
		}
		#endregion
		delegate void ManageToolbarDelegate(ViewMode newMode);
		public void ManageToolbar(ViewMode newMode)
		{
			// Re-invokes itself on the toolbar's thread. A removal pass then drops buttons whose
			// command no longer fits, and an add pass creates buttons, in command-list order, for
			// fitting commands not yet shown.
			if (picMeToolBar1.InvokeRequired)
			{
				picMeToolBar1.Invoke(new ManageToolbarDelegate(ManageToolbar), newMode);
				return;
			}
                //remove old buttons
                for (int i = picMeToolBar1.Controls.Count - 1; i >= 0; i--)
                {
                    Control ctrl = picMeToolBar1.Controls[i];
                    if (ctrl.Tag is PicMeCommand)
                    {
                        PicMeCommand command = (PicMeCommand)ctrl.Tag;
                        bool bRemove = false;
                        // The mask test requires every flag of newMode to be in ViewModes. For
                        // example, the Back command, with ItemBrowse | Order, passes in Order
                        // mode, while Copy, with only ItemBrowse, does not.
                        if ((command.ViewModes & newMode) != newMode || !command.IsVisible)
                        {
                            bRemove = true;
                        }
                        else if (command.EditableFields != null && command.EditableFields.Length > 0)
                        {
                            if (picMeViewerControl1.SelectedItem != null)
                            {
                                IContentProvider provider = GetContentProvider(picMeViewerControl1.SelectedItem.ProviderID);
                                if (provider == null)
                                    bRemove = true;
                                else if (!provider.IsEditable(command.EditableFields, picMeViewerControl1.SelectedItem))
                                    bRemove = true;
                            }
                            else
                                bRemove = true;
                        }
                        if (bRemove)
                            picMeToolBar1.Controls.RemoveAt(i);
                    }
                }
                List<PicMeCommand> toolbarCommands = new List<PicMeCommand>(_commands.Count);
                //add new buttons
                foreach (PicMeCommand cmnd in _commands)
                {
                    // Commands without text are menu-only and never get a button. About is one of
                    // them.
                    if (cmnd.CommandText != null)
                    {
                        if ((cmnd.ViewModes & newMode) == newMode && cmnd.IsVisible)
                        {
                            // In this pass, the editable-field check is made only when an item is
                            // selected.
                            if (cmnd.EditableFields != null && cmnd.EditableFields.Length > 0 && picMeViewerControl1.SelectedItem != null)
                            {
                                IContentProvider provider = GetContentProvider(picMeViewerControl1.SelectedItem.ProviderID);
                                if (provider == null || !provider.IsEditable(cmnd.EditableFields, picMeViewerControl1.SelectedItem))
                                    continue;
                            }
                            bool bAlreadyAdded = false;
                            // A command already shown as a button, matched by both command ID and
                            // provider ID, is skipped. Buttons that survive a rebuild are kept
                            // rather than duplicated.
                            foreach (Control ctrl in picMeToolBar1.Controls)
                            {
                                if (ctrl.Tag is PicMeCommand)
                                {
                                    PicMeCommand command = (PicMeCommand)ctrl.Tag;
                                    if (command.CommandID == cmnd.CommandID && command.ProviderID == cmnd.ProviderID)
                                    {
                                        bAlreadyAdded = true;
                                        break;
                                    }
                                }
                            }
                            if (!bAlreadyAdded)
                                toolbarCommands.Add(cmnd);
                        }
                    }
                }
                foreach (PicMeCommand cmnd in toolbarCommands)
                {
                    Valdazo.Skins.SkinButton btn = new Valdazo.Skins.SkinButton();
                    btn.Text = cmnd.CommandText;
                    btn.Image = cmnd.CommandIcon;
                    btn.Tag = cmnd;
                    btn.Click += new EventHandler(CommandClicked);
                    // Commands that are not left-aligned are anchored to the top and right edges.
                    if (!cmnd.LeftAligned)
                    {
                        btn.Anchor = AnchorStyles.Right | AnchorStyles.Top;
                    }
                    picMeToolBar1.Controls.Add(btn);
                }
            
		}
		private void ManageMenus(ViewMode newMode)
		{
			// Each MenuCommand is a path split on '~'. For example, "&Tools~Share Photo" means the
			// Share Photo item under &Tools. In a permitted mode the path is created if it is
			// missing and the leaf is tagged with its command. Otherwise an existing leaf is
			// looked up without creating anything and then removed.
			foreach (PicMeCommand cmd in _commands)
			{
				if (cmd.MenuCommand != null)
				{
					bool hasPermission = (cmd.ViewModes & newMode) == newMode;
					ToolStripMenuItem item = GetMenuItem(cmd.MenuCommand.Split(new char[]{'~'}), menuStrip1.Items, hasPermission);
					if (item != null)
					{
						if (hasPermission)
						{
							item.Tag = cmd;
						}
						else
						{
							RemoveMenuItem(item);
						}
					}
				}
			}			
		}
		private void RemoveMenuItem(ToolStripMenuItem item)
		{
			// When an item's removal empties its parent drop-down, the parent is removed too, and
			// so on up the chain. A top-level item is removed from its strip.
			if (item.OwnerItem is ToolStripMenuItem)
			{
				ToolStripMenuItem owner = (ToolStripMenuItem)item.OwnerItem;
				owner.DropDownItems.Remove(item);
				if (owner.DropDownItems.Count <= 0)
				{
					RemoveMenuItem(owner);
				}
			}
			else
			{
				item.Owner.Items.Remove(item);
			}
		}
		private void item_Click(object sender, EventArgs e)
		{
			// Sends the click to the provider that owns the command, along with the viewer's
			// current selection. Items without a command tag, such as intermediate menus, do
			// nothing.
			if (sender is ToolStripMenuItem)
			{
				ToolStripMenuItem item = (ToolStripMenuItem)sender;
				if (item.Tag is PicMeCommand)
				{
					PicMeCommand cmd = (PicMeCommand)item.Tag;
					ICommandProvider provider = GetCommandProvider(cmd.ProviderID);
					if (provider != null)
					{
						provider.ExecuteCommand(cmd, picMeViewerControl1.SelectedItem);
					}
				}
			}
		}
		/// <summary>
		/// Compares the first path segment with item texts, ampersands included, and recurses into
		/// the matching item's drop-down with the rest of the path. If nothing matches, it creates
		/// the item and recurses when create is set, and returns null otherwise.
		/// </summary>
		private ToolStripMenuItem GetMenuItem(string[] subMenus, ToolStripItemCollection collection, bool create)
		{
			foreach (ToolStripItem ctrl in collection)
			{
				if (ctrl is ToolStripMenuItem)
				{
					ToolStripMenuItem item = (ToolStripMenuItem)ctrl;
					if (item.Text == subMenus[0])
					{
						if (subMenus.Length == 1)
							return item;
						else
						{
							// Copies all segments except the first. For example, {"&Tools", "Share
							// Photo"} becomes {"Share Photo"}.
							string[] copy = new string[subMenus.Length - 1];
							for (int i = 1; i < subMenus.Length; i++)
							{
								copy[i - 1] = subMenus[i];
							}
							return GetMenuItem(copy, item.DropDownItems, create);
						}
					}
				}
			}
			if (create)
			{
				ToolStripMenuItem item = new ToolStripMenuItem();
				item.Text = subMenus[0];
				item.Click += new EventHandler(item_Click);				
				// New top-level menus go just before the last item, which in the designer layout
				// is Help. New File entries go to the top, above the separator and Exit.
				if (collection == menuStrip1.Items)
				{
					collection.Insert(collection.Count-1, item);
				}
				else if (collection == fileMenuItem.DropDownItems)
				{
					collection.Insert(0, item);
				}
				else
				{
					collection.Add(item);
				}
				if (subMenus.Length > 1)
				{
					string[] copy = new string[subMenus.Length - 1];
					for (int i = 1; i < subMenus.Length; i++)
					{
						copy[i - 1] = subMenus[i];
					}
					return GetMenuItem(copy, item.DropDownItems, create);
				}
				else
				{
					return item;
				}
			}
			return null;
		}
		#region IPicMeViewerObserver Members

		void IPicMeViewerObserver.ModeChanged(ViewMode newMode)
		{
			ManageToolbar(newMode);
			ManageMenus(newMode);
		}
		#endregion IPicMeViewerObserver Members

		/// <summary>
		/// special command
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CommandClicked(object sender, EventArgs e)
		{
			if (sender is Button)
			{
				// Toolbar buttons carry their command in Tag. The click goes to the provider found
				// by the command's ProviderID, along with the current selection.
				Button btn = (Button)sender;
				if (btn.Tag is PicMeCommand)
				{
					PicMeCommand cmd = (PicMeCommand)btn.Tag;
					ICommandProvider provider = GetCommandProvider(cmd.ProviderID);
					if (provider != null)
						provider.ExecuteCommand(cmd, picMeViewerControl1.SelectedItem);
				}
			}
		}
		#region ICommandProvider Members

		/// <summary>
		/// The form is its own framework, so this setter, which RegisterCommandProvider calls,
		/// ignores the value.
		/// </summary>
		IFramework ICommandProvider.Framework
		{
			set { }
		}

		public Guid ProviderID
		{
			// Guid.Empty marks the form's own commands. ExecuteCommand returns early for commands
			// from any other provider.
			get { return Guid.Empty; }
		}

		PicMeCommand[] ICommandProvider.GetCommands()
		{
			// Bitmap(Type, name) reads an embedded resource in the type's namespace, so
			// "UI.Back.png" resolves to PicMe.UI.Back.png. Back appears in ItemBrowse and Order
			// modes with no menu entry. Copy and Share also get Tools menu items. About has no
			// text, so it appears only under Help.
			PicMeCommand backCmd = new PicMeCommand(ProviderID, _backCommandID, "Back", ViewMode.ItemBrowse | ViewMode.Order, null, new Bitmap(typeof(PicMeForm),"UI.Back.png"), null);
			PicMeCommand copyCommand = new PicMeCommand(ProviderID, _copyCommandID, "Copy", ViewMode.ItemBrowse, null, new Bitmap(typeof(PicMeForm), "UI.copy.png"), "&Tools~&Import Photos");
			PicMeCommand shareCommand = new PicMeCommand(ProviderID, _shareCommandID, "Share", ViewMode.ItemBrowse, null, new Bitmap(typeof(PicMeForm), "UI.Share.png"), "&Tools~Share Photo");
			PicMeCommand aboutCommand = new PicMeCommand(ProviderID, _aboutCommandID, null, ViewMode.All, null, null, "&Help~About &PicMe Photo Sharing");
            return new PicMeCommand[] { backCmd, shareCommand, copyCommand, aboutCommand };
		}

		void ICommandProvider.ExecuteCommand(PicMeCommand command, ViewCollectionItem selectedItem)
		{
			if (_exitID == command.CommandID)
			{
				Application.Exit();
			}
			else if (command.ProviderID != Guid.Empty)
			{
				return;
			}
			if (command.CommandID == _aboutCommandID)
			{
				PicMe.UI.AboutForm form = new PicMe.UI.AboutForm(this);
				form.ShowDialog(this);
				form.Dispose();
			}
			else if (command.CommandID == _backCommandID)
			{
				Viewer.Back();
			}
			else if (command.CommandID == _shareCommandID)
			{
                // Groups the chosen targets by ProviderID. Each provider that implements
                // IShareTargetProvider gets one Share call with only its own targets, and
                // providers with no targets are skipped.
                if (picMeViewerControl1.SelectedItem != null)
                {
                    PicMe.UI.SharePhotoForm form = new PicMe.UI.SharePhotoForm(this, picMeViewerControl1.SelectedItem);
                    if (DialogResult.OK == form.ShowDialog(this))
                    {
                        IShareTarget[] selectedTargets = form.SelectedTargets;
                        if (selectedTargets != null)
                        {
                            foreach (IContentProvider provider in ContentProviders)
                            {
                                IShareTargetProvider shareProvider = provider as IShareTargetProvider;
                                if (shareProvider != null)
                                {
                                    List<IShareTarget> providerTargets = new List<IShareTarget>(selectedTargets.Length);
                                    foreach (IShareTarget target in selectedTargets)
                                    {
                                        if (target.ProviderID == provider.ProviderID)
                                        {
                                            providerTargets.Add(target);
                                        }
                                    }
                                    if (providerTargets.Count > 0)
                                    {
                                        shareProvider.Share(form.Item, providerTargets.ToArray(), null);
                                    }
                                }
                            }
                        }
                    }
                }
			}
			else if (command.CommandID == _copyCommandID)
			{
				if (selectedItem != null && _importer != null)
				{
					// If the selected item's parent collection holds more than one item, the whole
					// collection is imported. Otherwise only the selected item is imported.
					if (selectedItem.ParentCollection != null && selectedItem.ParentCollection.Items != null && selectedItem.ParentCollection.Items.Length > 1)
					{
						_importer.ImportCollections(selectedItem.ParentCollection.Items, null, false);
					}
					else
					{
						_importer.ImportCollections(new ViewCollectionItem[] { selectedItem }, null, false);
					}
				}
			}
		}
		#endregion ICommandProvider Members
		private void ControlRemovedFromPanel(object sender, ControlEventArgs e)
		{
			
		}

		private void helpTopicsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Opens the help page through the shell's default handler for the address.
			System.Diagnostics.Process.Start("http://help.example/news/help-information/");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Builds the designer layout. The form's controls are added in the order toolbar,
		/// panelMiddle, menu strip, and the status and control panel events wired here drive the
		/// resizing handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PicMeForm));
			this.panelMiddle = new System.Windows.Forms.Panel();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.treeButton = new System.Windows.Forms.Button();
			this.statusPanel = new Valdazo.Skins.GradientPanel();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.controlPanel = new Valdazo.Skins.GradientPanel();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpTopicsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.treeButtonMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.cancelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.picMeViewerControl1 = new PicMeViewer.PicMeViewerControl();
			this.picMeToolBar1 = new PicMe.UI.PicMeToolBar();
			this.treeViewContent = new PicMe.UI.ContentTreeView();
			this.panelMiddle.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.treeButtonMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelMiddle
			// 
			this.panelMiddle.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.panelMiddle.BackColor = System.Drawing.Color.Black;
			this.panelMiddle.Controls.Add(this.splitContainer1);
			this.panelMiddle.Location = new System.Drawing.Point(0, 71);
			this.panelMiddle.Name = "panelMiddle";
			this.panelMiddle.Size = new System.Drawing.Size(1016, 663);
			this.panelMiddle.TabIndex = 2;
			// 
			// splitContainer1
			// 
			this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(12)))), ((int)(((byte)(12)))));
			this.splitContainer1.ForeColor = System.Drawing.Color.Black;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.treeButton);
			this.splitContainer1.Panel1.Controls.Add(this.statusPanel);
			this.splitContainer1.Panel1.Controls.Add(this.treeViewContent);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.controlPanel);
			this.splitContainer1.Panel2.Controls.Add(this.picMeViewerControl1);
			this.splitContainer1.Size = new System.Drawing.Size(1016, 663);
			this.splitContainer1.SplitterDistance = 188;
			this.splitContainer1.TabIndex = 0;
			// 
			// treeButton
			// 
			this.treeButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.treeButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("treeButton.BackgroundImage")));
			this.treeButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.treeButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.treeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.treeButton.ForeColor = System.Drawing.Color.White;
			this.treeButton.Location = new System.Drawing.Point(-1, 571);
			this.treeButton.Name = "treeButton";
			this.treeButton.Size = new System.Drawing.Size(186, 43);
			this.treeButton.TabIndex = 2;
			this.treeButton.Text = "Add contacts and groups";
			this.treeButton.UseVisualStyleBackColor = true;
			this.treeButton.Click += new System.EventHandler(this.treeButton_Click);
			// 
			// statusPanel
			// 
			this.statusPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.statusPanel.Color1 = System.Drawing.Color.LightGray;
			this.statusPanel.Color2 = System.Drawing.Color.Gray;
			this.statusPanel.ColorAngle = 90F;
			this.statusPanel.Location = new System.Drawing.Point(0, 614);
			this.statusPanel.Name = "statusPanel";
			this.statusPanel.Size = new System.Drawing.Size(187, 52);
			this.statusPanel.TabIndex = 1;
			this.statusPanel.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.statusPanel_ControlAdded);
			this.statusPanel.ControlRemoved += new System.Windows.Forms.ControlEventHandler(this.statusPanel_ControlRemoved);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// controlPanel
			// 
			this.controlPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.controlPanel.BackColor = System.Drawing.Color.Transparent;
			this.controlPanel.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(60)))), ((int)(((byte)(60)))));
			this.controlPanel.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(40)))), ((int)(((byte)(40)))));
			this.controlPanel.ColorAngle = 90F;
			this.controlPanel.Location = new System.Drawing.Point(0, 0);
			this.controlPanel.Name = "controlPanel";
			this.controlPanel.Size = new System.Drawing.Size(825, 49);
			this.controlPanel.TabIndex = 1;
			this.controlPanel.VisibleChanged += new System.EventHandler(this.controlPanel_VisibleChanged);
			this.controlPanel.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.controlPanel_ControlAdded);
			this.controlPanel.ControlRemoved += new System.Windows.Forms.ControlEventHandler(this.controlPanel_ControlRemoved);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.fileMenuItem,
			this.helpToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(1016, 24);
			this.menuStrip1.TabIndex = 3;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// fileMenuItem
			// 
			this.fileMenuItem.Name = "fileMenuItem";
			this.fileMenuItem.Size = new System.Drawing.Size(35, 20);
			this.fileMenuItem.Text = "&File";
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.helpTopicsToolStripMenuItem,
			this.toolStripSeparator2});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
			this.helpToolStripMenuItem.Text = "&Help";
			// 
			// helpTopicsToolStripMenuItem
			// 
			this.helpTopicsToolStripMenuItem.Name = "helpTopicsToolStripMenuItem";
			this.helpTopicsToolStripMenuItem.Size = new System.Drawing.Size(139, 22);
			this.helpTopicsToolStripMenuItem.Text = "Online Help";
			this.helpTopicsToolStripMenuItem.Click += new System.EventHandler(this.helpTopicsToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(136, 6);
			// 
			// treeButtonMenu
			// 
			this.treeButtonMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripSeparator1,
			this.cancelToolStripMenuItem});
			this.treeButtonMenu.Name = "treeButtonMenu";
			this.treeButtonMenu.Size = new System.Drawing.Size(118, 32);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(114, 6);
			// 
			// cancelToolStripMenuItem
			// 
			this.cancelToolStripMenuItem.Name = "cancelToolStripMenuItem";
			this.cancelToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
			this.cancelToolStripMenuItem.Text = "Cancel";
			// 
			// picMeViewerControl1
			// 
			this.picMeViewerControl1.AllowDrop = true;
			this.picMeViewerControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.picMeViewerControl1.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.picMeViewerControl1.ForeColor = System.Drawing.Color.White;
			this.picMeViewerControl1.Location = new System.Drawing.Point(0, 49);
			this.picMeViewerControl1.Name = "picMeViewerControl1";
			this.picMeViewerControl1.SelectedItem = null;
			this.picMeViewerControl1.Size = new System.Drawing.Size(826, 617);
			this.picMeViewerControl1.TabIndex = 0;
			// 
			// picMeToolBar1
			// 
			this.picMeToolBar1.Color1 = System.Drawing.Color.LightGray;
			this.picMeToolBar1.Color2 = System.Drawing.Color.Gray;
			this.picMeToolBar1.ColorAngle = 90F;
			this.picMeToolBar1.Dock = System.Windows.Forms.DockStyle.Top;
			this.picMeToolBar1.Location = new System.Drawing.Point(0, 24);
			this.picMeToolBar1.Name = "picMeToolBar1";
			this.picMeToolBar1.Size = new System.Drawing.Size(1016, 48);
			this.picMeToolBar1.TabIndex = 5;
			this.picMeToolBar1.ControlRemoved += new System.Windows.Forms.ControlEventHandler(this.ControlRemovedFromPanel);
			// 
			// treeViewContent
			// 
			this.treeViewContent.AllowDrop = true;
			this.treeViewContent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.treeViewContent.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(29)))), ((int)(((byte)(29)))), ((int)(((byte)(29)))));
			this.treeViewContent.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.treeViewContent.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
			this.treeViewContent.ForeColor = System.Drawing.Color.White;
			this.treeViewContent.HotBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(40)))), ((int)(((byte)(40)))));
			this.treeViewContent.HotNode = null;
			this.treeViewContent.HotTracking = true;
			this.treeViewContent.ImageIndex = 0;
			this.treeViewContent.ImageList = this.imageList1;
			this.treeViewContent.Location = new System.Drawing.Point(0, 0);
			this.treeViewContent.Name = "treeViewContent";
			this.treeViewContent.SelectedBackgroundColor = System.Drawing.Color.Maroon;
			this.treeViewContent.SelectedImageIndex = 0;
			this.treeViewContent.Size = new System.Drawing.Size(185, 573);
			this.treeViewContent.TabIndex = 0;
			// 
			// PicMeForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1016, 734);
			this.Controls.Add(this.picMeToolBar1);
			this.Controls.Add(this.panelMiddle);
			this.Controls.Add(this.menuStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "PicMeForm";
			this.Text = "PicMe Photo Sharing";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.PicMeForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PicMeForm_FormClosing);
			this.panelMiddle.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.treeButtonMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

	}
}
