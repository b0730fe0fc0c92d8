/*
 * Shows connected devices as child nodes of a root tree node, builds a browse view when one is
 * selected, and copies items onto removable drives. Initialize must run first, because every other
 * member relies on the framework, root node and cache directory it sets. Device events and worker
 * threads can run off the UI thread, so each tree-changing method re-invokes itself through
 * TreeView.Invoke. Selecting a device starts a worker that fills the view's group; these workers
 * are tracked in _threads so Closing can abort them. Camera items are written to cache files for
 * GetFile, and Closing deletes those files.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PicMeFramework;
using System.Windows.Forms;
using PicMeUtils;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;

namespace DeviceProvider
{
    public class DeviceProvider : IContentProvider, IStatusProvider, IShareTargetProvider
    {
        private IFramework _framework;
        private TreeNode _rootNode;
        private MenuStrip _menuStrip;
        private DeviceManager _deviceManager;
        private List<PicMeView> _views = new List<PicMeView>();
        /// <summary>
        /// Maps a DeviceCollectionItem hash code to the cache file GetFile wrote for it. Copy
        /// threads can call GetFile concurrently, so all access inside GetFile locks on this list.
        /// </summary>
        private SortedList<int, string> _fileCacheIndex = new SortedList<int, string>();
        private string _cacheDir;
        

        /// <summary>
        /// Action name for both AddStatusItems and ActionsCompleted; the two calls must use the
        /// same string for progress to match up.
        /// </summary>
        private string _copying = "Copying Items to Device"; // status message
        /// <summary>
        /// Fixed identifier that DeviceCollectionItem and DeviceCollection copy through
        /// DeviceProviderID.
        /// </summary>
        private static Guid _providerID = new Guid("05FE81A6-D7C3-40de-8625-904FA6FE7934");

        internal static Guid DeviceProviderID
        {
            get { return _providerID; }
        }

        /// <summary>
        /// Population threads started by NodeSelected. Workers remove themselves when done, so
        /// changes lock on the list.
        /// </summary>
        List<Thread> _threads = new List<Thread>();
        

        public DeviceProvider()
        {
        }

        //Interface Functions
        #region IContentProvider Members

        public bool IsEditable(EditableField[] fields, PicMeFramework.ViewCollectionItem item)
        {
            // Reports no field as editable for any item.
            return false;
        }

        public void Edit(EditableField field, ViewCollectionItem item, object updatedData, EncoderParameters encParm)
        {
           
        }

        public string Name
        {
            get { return "Cameras and Devices"; }
        }

        public Guid ProviderID
        {
            get { return _providerID; }
        }

        public Guid ParentProviderID
        {
            get { return Guid.Empty; }
        }

        public Icon LargeIcon
        {
            get { return null; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public void Initialize(IFramework framework, TreeNode rootNode, MenuStrip menuStrip)
        {
            _framework = framework;
            _rootNode = rootNode;
            _menuStrip = menuStrip;

            // Cache folder under the framework's config path; CreateDirectory does nothing if it
            // already exists.
            _cacheDir = _framework.ConfigPath + Path.DirectorySeparatorChar + "DeviceCache";
            Directory.CreateDirectory(_cacheDir);

            

            _deviceManager = new DeviceManager(_framework);

            PicMeDeviceBase[] devices = _deviceManager.GetConnectedDevices();

            foreach (PicMeDeviceBase device in devices)
            {
                // AddDevice ignores a device whose unique ID is already in the tree, so a device
                // reported both here and by a later DeviceConnected event appears once.
                AddDevice(device);
            }
             
            
            _deviceManager.DeviceConnected += new DeviceManager.DeviceEvent(_deviceManager_DeviceConnected);

            _deviceManager.DeviceRemoved += new DeviceManager.DeviceRemovedEvent(_deviceManager_DeviceRemoved);
            
        }

        void _deviceManager_DeviceRemoved(string deviceID)
        {
            // A null ID matches nothing, so it is ignored.
            if (deviceID == null)
                return;

            RemoveDeviceByID(deviceID);
        }

        delegate void RemoveDeviceByNameDelegate(string deviceName);
        
        /// <summary>
        /// Matches by display name and removes only the first match. The break is needed because
        /// removing from Nodes during the foreach would break the enumerator.
        /// </summary>
        private void RemoveDeviceByName(string deviceName)
        {
            if (_rootNode.TreeView.InvokeRequired)
            {
                _rootNode.TreeView.Invoke(new RemoveDeviceByNameDelegate(RemoveDeviceByName), deviceName);
                return;
            }

            foreach (TreeNode node in _rootNode.Nodes)
            {
                PicMeDeviceBase device = node.Tag as PicMeDeviceBase;
                if (device == null)
                    continue;

                if (device.DeviceName == deviceName)
                {
                    if (node.IsSelected)
                    {
                        // A selected node is moved off first, to the tree's first top-level node,
                        // so the selection never points at a removed node.
                        _rootNode.TreeView.SelectedNode = _rootNode.TreeView.Nodes[0];
                    }

                    _rootNode.Nodes.Remove(node);
                    break;
                }
            }
        }


        delegate void RemoveByDeviceIDDelegate(string deviceID);

        private void RemoveDeviceByID(string deviceID)
        {
            if (_rootNode.TreeView.InvokeRequired)
            {
                _rootNode.TreeView.Invoke(new RemoveByDeviceIDDelegate(RemoveDeviceByID), deviceID);
                return;
            }

            // Walks backwards so that removing a node does not shift the indexes still to be
            // visited. Every matching node is removed, not just the first.
            for(int i = _rootNode.Nodes.Count-1; i>=0; i--)
            {
                TreeNode node = _rootNode.Nodes[i];
                PicMeDeviceBase device = node.Tag as PicMeDeviceBase;

                if (device == null)
                {
                    // do nothing
                }
                else if (device.DeviceUniqueID == deviceID)
                {
                    if (node.IsSelected)
                    {
                        _rootNode.TreeView.SelectedNode = _rootNode.TreeView.Nodes[0];
                    }

                    _rootNode.Nodes.Remove(node);
                }
                // if it is a removable media device also look at the drive letter to see if its not connected anymore.
                // this will catch some false removes from this call.
                if (device is RemovableMediaDevice)
                {
                    RemovableMediaDevice rdevice = (RemovableMediaDevice)device;
                    if (rdevice.IsConnected() == false)
                    {
                        if (node.IsSelected)
                        {
                            _rootNode.TreeView.SelectedNode = _rootNode.TreeView.Nodes[0];
                        }
                        _rootNode.Nodes.Remove(node);
                    }
                }
            }
        }

        delegate void AddDeviceDelegate(PicMeDeviceBase device);
        private void AddDevice(PicMeDeviceBase device)
        {
            if (_rootNode.TreeView.InvokeRequired)
            {
                // Marshals to the UI thread and returns; the invoked call does the work.
                _rootNode.TreeView.Invoke(new AddDeviceDelegate(AddDevice), device);
                return;
            }
            // Skips a device whose DeviceUniqueID is already shown, so repeated connect events do
            // not add duplicate nodes.
            foreach (TreeNode node in _rootNode.Nodes)
            {
                if (node.Tag is PicMeDeviceBase)
                {
                    PicMeDeviceBase existingDevice = (PicMeDeviceBase)node.Tag;
                    if (existingDevice.DeviceUniqueID == device.DeviceUniqueID)
                        return;
                }
            }

            TreeNode newNode = null;
            Icon deviceIcon = device.Icon;
            if (deviceIcon != null)
            {
                // Each icon is appended to the tree's ImageList, and its index is used for both
                // the normal and selected image. For example, with 4 images already present, the
                // new icon gets index 4. The same icon added twice takes two slots.
                _rootNode.TreeView.ImageList.Images.Add(deviceIcon);
                int ImageListIndex = _rootNode.TreeView.ImageList.Images.Count - 1;
                newNode = new TreeNode(device.DeviceName, ImageListIndex, ImageListIndex);
            }
            else
            {
                newNode = new TreeNode(device.DeviceName);
            }

            newNode.Tag = device;

            _rootNode.Nodes.Add(newNode);
            
            // Expands the root so the new device is visible.
            _rootNode.Expand();
        }

        void _deviceManager_DeviceConnected(PicMeDeviceBase device)
        {
            AddDevice(device);
        }

        // called if a drive is connected but the device is black.  It needs to be requested directly.
        delegate void SelectDriveDelegate(string drive);
        public void SelectDrive(string drive)
        {
            if (_rootNode.TreeView.InvokeRequired)
            {
                _rootNode.TreeView.Invoke(new SelectDriveDelegate(SelectDrive), drive);
                return;
            }

            foreach (TreeNode node in _rootNode.Nodes)
            {
                if (node.Tag is RemovableMediaDevice)
                {
                    RemovableMediaDevice device = (RemovableMediaDevice)node.Tag;
                    // Compares with DriveInfo.Name, which has the form "E:\", so the caller must
                    // pass the drive in that exact form.
                    if (device.DriveInfo.Name == drive)
                    {
                        _rootNode.TreeView.SelectedNode = node;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Runs on a worker thread. It lets the device fill the group, reporting through the status
        /// manager, then tells each import control in the group's views that it is ready.
        /// Exceptions are swallowed so the thread always reaches the unregister step below.
        /// </summary>
        private void PopulateGroup(object groupObj)
        {
            try
            {
                DeviceViewGroup group = (DeviceViewGroup)groupObj;

                PicMeDeviceBase device = (PicMeDeviceBase)group.Tag;
                // The group is passed by ref, so the loop below uses whatever group the device
                // leaves in it.
                device.GetItemsIntoGroup(ref group, _framework.StatusManager);

                foreach (PicMeView view in group.RegisteredViews)
                {
                    if (view.ControlPanel is ImportControl)
                    {
                        ImportControl importControl = (ImportControl)view.ControlPanel;
                        importControl.Ready(true);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Unregisters the thread so that Closing does not abort a finished thread. This runs
            // on the worker thread while the UI thread may be changing the list, hence the lock.
            lock (_threads)
            {
                _threads.Remove(Thread.CurrentThread);
            }
        }
        public void NodeSelected(TreeNode node)
        {
            PicMeDeviceBase device = node.Tag as PicMeDeviceBase;

            // Nodes without a device, such as the root, open no view.
            if (device == null)
                return;
            Cursor currentCursor = Cursor.Current;
            // The wait cursor covers only the synchronous setup, since item loading continues on
            // the worker thread.
            Cursor.Current = Cursors.WaitCursor;

            PicMeView deviceView = new PicMeView(_framework.Viewer, ViewMode.CollectionBrowse, node);
            deviceView.Tag = device;
            // Every selection adds a new view to _views. Deleting an item walks this list to
            // update each view of that device.
            _views.Add(deviceView);
            DeviceViewGroup deviceViewGroup = new DeviceViewGroup();
            deviceViewGroup.Tag = device;
            deviceView.AddGroup(deviceViewGroup);

            bool addImportControl = true;
            // The import control is dropped only when a removable device's inner Device exists and
            // reports no importable photos. Devices with a null Device still get it.
            if (device is RemovableMediaDevice)
            {
                RemovableMediaDevice rdevice = (RemovableMediaDevice)device;
                if (rdevice.Device != null)
                {
                    if (!rdevice.Device.ImportablePhotos)
                        addImportControl = false;
                }
            }

            if (addImportControl)
                deviceView.SetControlPanel(new ImportControl(deviceView, _framework), ViewMode.CollectionBrowse);


            // The view is shown before population starts, so it appears at once and fills in while
            // the worker runs.
            _framework.Viewer.ShowView(deviceView);

            Thread th = new Thread(new ParameterizedThreadStart(PopulateGroup));
            th.Name = "Populating Device Items for " + device.DeviceName;
            // The thread is registered before Start. Otherwise a fast worker could try to remove
            // itself before being added and leave a finished thread in the list for Closing.
            lock (_threads)
            {
                _threads.Add(th);
            }
            th.Start(deviceViewGroup);
            

          
            Cursor.Current = currentCursor;
        }

        public bool VirtualizedNodes
        {
            get { return false; }
        }
        /// <summary>
        /// Returns no children, because device nodes are added directly by AddDevice.
        /// </summary>
        public int AddChildrenToNode(TreeNode node)
        {
            return 0;
        }

        public void ShowContextMenu(TreeNode node, Point point)
        {
        }

        public PicMeFramework.PicMeCommand[] GetCommands()
        {
            return null;
        }

        public void ExecuteCommand(PicMeFramework.PicMeCommand command, PicMeFramework.ViewCollectionItem selectedItem)
        {
        }

        public ToolStripMenuItem[] GetMenuItems(ViewCollectionItem item)
        {
            List<ToolStripMenuItem> items = new List<ToolStripMenuItem>();

            if (item is DeviceCollectionItem)
            {
                DeviceCollectionItem deviceCollectionItem = (DeviceCollectionItem)item;

                PicMeDeviceBase deviceBase = deviceCollectionItem.ParentDevice;
                // A delete entry is offered only when the item's device says the item can be
                // removed.
                if (deviceBase.Removable(deviceCollectionItem))
                {
                    ContextMenuStrip menuStrip = new ContextMenuStrip();
                    ToolStripMenuItem deleteMenuItem = new ToolStripMenuItem("Delete from device");
                    // The item travels to deleteItem_Click through the menu item's Tag.
                    deleteMenuItem.Tag = deviceCollectionItem;
                    deleteMenuItem.Click += new EventHandler(deleteItem_Click);

                    items.Add(deleteMenuItem);
                }
            }


            return items.ToArray();
        }

        private void deleteItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            DeviceCollectionItem deviceItem = (DeviceCollectionItem)menuItem.Tag;

            PicMeDeviceBase device = deviceItem.ParentDevice;

            if (device != null)
            {
                // Views are updated only after the device confirms the delete. Matching on
                // view.Tag compares device references, and the cast holds for views built by
                // NodeSelected, which add only a DeviceViewGroup.
                if (device.Delete(deviceItem))
                {
                    foreach (PicMeView view in _views)
                    {
                        if (view.Tag == device)
                        {
                            foreach (PicMeViewGroup group in view.Groups)
                            {
                                DeviceViewGroup deviceGroup = (DeviceViewGroup)group;
                                deviceGroup.RemoveItem(deviceItem);
                            }
                        }
                    }
                }
            }
        }

        public string GetCaption(ViewCollectionItem item)
        {
            return null;
        }

        public Image GetThumbnailImage(ViewCollectionItem item, out bool isCacheable)
        {
            // Thumbnails come from the device each time and are marked as not cacheable.
            isCacheable = false;

            DeviceCollectionItem deviceItem = item as DeviceCollectionItem;

            if (deviceItem == null || deviceItem.ParentDevice == null)
                return null;

            return deviceItem.ParentDevice.GetThumbnail(deviceItem);
        }

        public Image GetImage(ViewCollectionItem item)
        {
            DeviceCollectionItem deviceItem = item as DeviceCollectionItem;

            if (deviceItem == null || deviceItem.ParentDevice == null)
                return null;

            return deviceItem.ParentDevice.GetImage(deviceItem);
        }

        public byte[] GetBytes(ViewCollectionItem item)
        {
            DeviceCollectionItem deviceItem = item as DeviceCollectionItem;

            if (deviceItem == null || deviceItem.ParentDevice == null)
                return null;

            return deviceItem.ParentDevice.GetBytes(deviceItem);
        }

        public string GetFile(ViewCollectionItem item)
        {
            DeviceCollectionItem deviceItem = item as DeviceCollectionItem;

            if (deviceItem != null)
            {
                // A removable-media item's Name already serves as its file path, so it is returned
                // without copying.
                if (deviceItem.ParentDevice is RemovableMediaDevice)
                {
                    return deviceItem.Name;
                }
                else if (deviceItem.ParentDevice is CameraDevice)
                {
                    // right we need to cache it locally to get a file path for it
                    
                    string fileName = null;
                    lock (_fileCacheIndex)
                    {
                        // A hit returns the file written earlier without downloading the item
                        // again.
                        if (_fileCacheIndex.TryGetValue(deviceItem.GetHashCode(), out fileName))
                        {
                            return fileName;
                        }
                    }

                    // The file is named by the item's hash code. For example, hash -1234 becomes
                    // DeviceCache folder plus "-1234".
                    fileName = _cacheDir + Path.DirectorySeparatorChar + deviceItem.GetHashCode().ToString();

                    try
                    {
                        byte[] imageBytes = GetBytes(item);
                        // WriteAllBytes replaces a file left from an earlier session and closes it
                        // whatever happens. A null from GetBytes ends in the catch and returns
                        // null.
                        File.WriteAllBytes(fileName, imageBytes);

                        lock (_fileCacheIndex)
                        {
                            // item and deviceItem are the same object, so this key equals the one
                            // looked up above.
                            _fileCacheIndex.Add(item.GetHashCode(), fileName);
                        }
                        return fileName;

                    }
                    catch (Exception)
                    {
                    }
                }

            }

            // Reached for non-device items, other device types and any failure while writing the
            // cache file.
            return null;
            
        }

        public DataObject GetDataObject(ViewCollectionItem item)
        {
            DataObject dataObject = null;

            DeviceCollectionItem deviceItem = item as DeviceCollectionItem;

            if (deviceItem != null)
            {
                // Wraps the item so it can be dragged; Drop reads a ViewCollectionItem back out of
                // such data.
                dataObject = new DataObject(deviceItem);
            }

            return dataObject;
        }

        PicMeFramework.IShareTarget[] IShareTargetProvider.ShareTargets
        {
            get 
            {

                // Only removable devices whose inner Device is set are listed as targets.
                List<IShareTarget> targets = new List<IShareTarget>();
                if (_rootNode != null)
                {
                    foreach (TreeNode node in _rootNode.Nodes)
                    {
                        if (node.Tag is RemovableMediaDevice)
                        {
                            RemovableMediaDevice removableDevice = (RemovableMediaDevice)node.Tag;
                            if (removableDevice.Device != null)
                            {
                                targets.Add(removableDevice);
                            }
                        }
                    }
                }
                return targets.ToArray();
            }
        }

        IShareTarget IShareTargetProvider.GetShareTarget(TreeNode node)
        {
            // Unlike ShareTargets, this returns any removable device node, even one whose Device
            // is null.
            if (node.Tag is RemovableMediaDevice)
                return node.Tag as RemovableMediaDevice;

            return null;
        }

        void IShareTargetProvider.Share(ViewCollectionItem item, IShareTarget[] targets, string message)
        {
            // Each removable target gets its own copy thread; other target types are skipped.
            foreach (IShareTarget target in targets)
            {
                if (target is RemovableMediaDevice)
                    CopyItem(new CopyToDevice(item, target as RemovableMediaDevice));
            }
        }

        /// <summary>
        /// Pairs what to copy with the target device. The item may be a whole ViewCollection, which
        /// CopyItemThread expands. The struct is boxed as the thread argument and as a menu item's
        /// Tag.
        /// </summary>
        private struct CopyToDevice
        {
            public PicMeDeviceBase device;
            public ViewCollectionItem item;

            public CopyToDevice(ViewCollectionItem item, PicMeDeviceBase device)
            {
                this.item = item;
                this.device = device;
            }
        }


        private void Share(RemovableMediaDevice device, ViewCollectionItem item)
        {
        }

        public void Drop(DataObject data, Point point, TreeNode node)
        {
            // Drops are accepted only on removable device nodes and only for data holding a
            // ViewCollectionItem.
            PicMeDeviceBase device = node.Tag as PicMeDeviceBase;
            if (device == null)
                return;

            RemovableMediaDevice removableDevice = device as RemovableMediaDevice;
            if (removableDevice == null)
                return;

            ViewCollectionItem item = data.GetData(typeof(PicMeFramework.ViewCollectionItem)) as ViewCollectionItem;

            if (item == null)
                return;

            Share(removableDevice, item);

            // When the dragged item belongs to a stack of more than one item, a menu asks whether
            // to copy one item or the whole collection. A single item is copied directly.
            if (item.ParentCollection.Items.Length > 1)
            {
                // give a context menu at 'point'
                CopyToDevice copyStackToDevice = new CopyToDevice(item.ParentCollection, device);
                // Stack copy passes the parent collection itself as the item, so CopyItemThread
                // detects it as a ViewCollection.
                CopyToDevice copyOneToDevice = new CopyToDevice(item, device);


                ContextMenuStrip menuStrip = new ContextMenuStrip();

                ToolStripMenuItem copyOne = new ToolStripMenuItem("Copy One Image");
                copyOne.Tag = copyOneToDevice;
                copyOne.Click += new EventHandler(copyOne_Click);
                
                ToolStripMenuItem copyStack = new ToolStripMenuItem("copy Entire Stack");
                copyStack.Tag = copyStackToDevice;
                copyStack.Click += new EventHandler(copyStack_Click);

                menuStrip.Items.Add(copyOne);
                menuStrip.Items.Add(copyStack);
                menuStrip.Items.Add(new ToolStripSeparator());
                // "Cancel" has no click handler, so choosing it just closes the menu without
                // copying.
                menuStrip.Items.Add("Cancel");

                menuStrip.Show(_rootNode.TreeView, point);
            }
            else
            {
                CopyItem(new CopyToDevice(item, device));
            }
        }

        private void CopyItem(CopyToDevice copy)
        {
            // Copy threads are not added to _threads, so Closing does not abort them.
            Thread thread = new Thread(new ParameterizedThreadStart(CopyItemThread));
            thread.Name = "Copy to Device Copy Thread";
            thread.Start(copy);
        }
        private void CopyItemThread(object copyObj)
        {
            CopyToDevice copy = (CopyToDevice)copyObj;

            // only support copy to removable media device.
            RemovableMediaDevice device = copy.device as RemovableMediaDevice;
            // Non-removable targets are ignored without reporting status.
            if (device == null)
                return;

            // so what is in the copy object
            ViewCollectionItem[] copyItems = null;
            if (copy.item is ViewCollection)
            {
                ViewCollection collection = (ViewCollection)copy.item;

                copyItems = collection.Items;
            }
            else
            {
                copyItems = new ViewCollectionItem[] { copy.item };
            }

            // All items are counted up front. ActionsCompleted is then reported once per item,
            // success or failure, so the count always finishes; for example 5 items with one
            // failing report 5 completions.
            _framework.StatusManager.AddStatusItems(this, _copying, copyItems.Length);

            foreach (ViewCollectionItem item in copyItems)
            {

                try
                {
                    // ok this could be from anywere so lets get the image from its home provider.  Ask for the file as we only copy files for now.
                    IContentProvider provider = _framework.GetContentProvider(item.ProviderID);

                    if (provider != null)
                    {
                        // Asks the item's own provider for a file path. For a camera item from
                        // this provider, that caches it through GetFile. A null path makes
                        // FileInfo throw, and the catch skips the item.
                        string sourceFile = provider.GetFile(item);
                        FileInfo oInfo = new FileInfo(sourceFile);

                        // create the destination file
                        string destinationFile = null;
                        // A name that is a path keeps only its last segment, for example a card
                        // item whose name ends in IMG_1.JPG becomes drive root plus IMG_1.JPG.
                        // Other names get "." and the item type appended unless they end with it.
                        int index = item.Name.LastIndexOf(Path.DirectorySeparatorChar);
                        if (index >= 0)
                        {
                            destinationFile = Path.Combine(device.DriveInfo.RootDirectory.FullName, item.Name.Substring(index + 1));
                        }
                        else
                        {
                            destinationFile = Path.Combine(device.DriveInfo.RootDirectory.FullName, item.Name.EndsWith("." + item.Type, StringComparison.OrdinalIgnoreCase) ? item.Name : item.Name + "." + item.Type);
                        }

                        // File.Copy without overwrite throws if the destination exists. The catch
                        // leaves the existing file in place, and the item still counts as
                        // completed.
                        File.Copy(sourceFile, destinationFile);
                    }
                }
                catch (Exception)
                {
                }

                _framework.StatusManager.ActionsCompleted(this, _copying, 1);

            }
        }
        private void copyStack_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;

            if (item == null)
                return;

            // The Tag holds the boxed CopyToDevice set in Drop; unboxing needs that exact type.
            CopyToDevice copy = (CopyToDevice)item.Tag;

            CopyItem(copy);
        }

        private void copyOne_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;

            if (item == null)
                return;

            CopyToDevice copy = (CopyToDevice)item.Tag;

            CopyItem(copy);
        }

        public void Closing()
        {
            // Aborts every population thread still registered. Finished workers have already
            // removed themselves.
            for (int i = _threads.Count - 1; i >= 0; i--)
            {
                _threads[i].Abort();
            }

            // Deletes files indexed this session, then everything left in the cache folder,
            // including files from earlier sessions. A file that cannot be deleted is skipped
            // without stopping the rest.
            foreach (string file in _fileCacheIndex.Values)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                }
            }

            string[] files = Directory.GetFiles(_cacheDir);
            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Deletes from the device and updates open views in the same way as the context menu. It
        /// returns whether the device deleted the item.
        /// </summary>
        public bool Delete(ViewCollectionItem item)
        {
            bool success = false;
            if (item is DeviceCollectionItem)
            {
                DeviceCollectionItem deviceItem = (DeviceCollectionItem)item;

                // Other item types are left alone and return false.
                success = deviceItem.ParentDevice.Delete(deviceItem);
                if (success)
                {
                    foreach (PicMeView view in _views)
                    {
                        if (view.Tag == deviceItem.ParentDevice)
                        {
                            foreach (PicMeViewGroup group in view.Groups)
                            {
                                DeviceViewGroup deviceGroup = (DeviceViewGroup)group;
                                deviceGroup.RemoveItem(deviceItem);
                            }
                        }
                    }
                }
            }

            return success;
        }

        #endregion

        #region IStatusProvider Members

        public void CancelAction(string action)
        {

        }

        #endregion
    }
}
