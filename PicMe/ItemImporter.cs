/*
 * Copies chosen photos and photo collections into a target folder on a background thread. It
 * reports progress through the framework's status manager and can delete the originals afterward.
 * ImportCollections settles on a target folder, asking the user with a dialog when none is given,
 * records a new thread in a shared list and starts ImportThread with an ImportArguments value.
 * ImportThread creates the folders and copies each item through TransferItem. It then selects the
 * result in the local file tree and deletes the items that copied when clearing was requested.
 * Work that touches the UI is sent to the UI thread through Invoke.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Windows.Forms;
using System.Threading;

using PicMeFramework;

using LocalFileProvider;

namespace PicMe
{
    class ItemImporter : IItemImporter, IStatusProvider
    {
        /// <summary>
        /// These strings name the status actions. The same string must be passed to AddStatusItems
        /// and to ActionsCompleted so that each completion counts against the right total.
        /// </summary>
        private string _importingPhotos = "Importing Photos";
        private string _clearingDevice = "Clearing Device";


        private IFramework _framework;
        /// <summary>
        /// Threads started by ImportCollections; the list is created on the first import and locked
        /// while a thread is added.
        /// </summary>
        private List<Thread> _importOperations;
        private FileProvider _fileProvider;
 
        public ItemImporter(IFramework framework, FileProvider localFileProvider)
        {
            this._framework = framework;
            this._fileProvider = localFileProvider;
        }


        #region IItemImporter Members

        public void ImportCollections( ViewCollectionItem[] collections, string targetPath, bool clearOnComplete)
        {
 	        // With no target given, the dialog opens on My Pictures if the file provider includes
 	        // it, otherwise on the provider's first included path, otherwise on no path at all.
 	        if( targetPath == null )
            {
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);

                if (!_fileProvider.IncludedPaths.Contains(path))
                {
                    if (_fileProvider.IncludedPaths.Count > 0)
                    {
                        path = _fileProvider.IncludedPaths[0];
                    }
                    else
                    {
                        path = null;
                    }
                }

                UI.ImportForm form = new UI.ImportForm( path );
                // The dialog is parented to the main window; if the user cancels, targetPath stays
                // null and the check below returns without importing.
                if (DialogResult.OK == form.ShowDialog(Control.FromHandle(this._framework.MainWindowHandle)))
                {
                    targetPath = form.Path;
                }
                
            }

            if (targetPath == null)
            {
                return;
            }

            if (this._importOperations == null)
            {
                this._importOperations = new List<Thread>();
            }

            Thread thread = new Thread(new ParameterizedThreadStart(this.ImportThread));
            thread.Name = "Import Thread";

            lock(this._importOperations)
            {
                this._importOperations.Add(thread);
            }


            ImportArguments arguments = new ImportArguments(collections, targetPath, clearOnComplete);

            // ImportCollections returns as soon as the thread starts, so all copying and status
            // updates happen off the caller's thread.
            thread.Start(arguments);
        }

        #endregion

        private void NavigateToNode(string path)
        {

            // Only a provider with this fixed ID that is also a FileProvider is searched; any
            // other result leaves the tree selection unchanged.
            IContentProvider contentProvider = _framework.GetContentProvider(new Guid("B37D76AF-40CF-496b-B907-C989FBEDAFDE"));
            FileProvider localPhotoProvider = contentProvider as FileProvider;
            if (localPhotoProvider != null)
            {

                TreeNode node = localPhotoProvider.FindNode(path, null);
                if (node != null)
                {
                    this.SelectNode(node);
                }


            }
        }

        private delegate void SelectNodeDelegate( TreeNode node );

        /// <summary>
        /// When called from the import thread, SelectNode calls itself again through Invoke on the
        /// tree's own thread, and only there sets the selection.
        /// </summary>
        private void SelectNode(TreeNode node )
        {
            if (node.TreeView != null && node.TreeView.InvokeRequired)
            {
                node.TreeView.Invoke(new SelectNodeDelegate(this.SelectNode), node);
                return;
            }

            if (node.TreeView != null)
            {
                node.TreeView.SelectedNode = node;
            }
        }

        /// <summary>
        /// Returns true only when the copy finished; any exception while fetching or copying gives
        /// false. One status completion is reported per item whenever the provider is found,
        /// whether the copy worked or not.
        /// </summary>
        private bool TransferItem( ViewCollectionItem item, string path )
        {
            bool success = false;

            IContentProvider  provider = this._framework.GetContentProvider( item.ProviderID );

            if( provider != null )
            {

                try
                {
                    string filePath = provider.GetFile(item);
                    FileInfo fileInfo = new FileInfo(filePath);

                    string fileName = item.Name;
                    // Keeps only the last path segment of the item name, e.g. "DCIM\IMG_1.jpg"
                    // becomes "IMG_1.jpg" where the separator is a backslash.
                    if( fileName.LastIndexOf( Path.DirectorySeparatorChar ) >= 0 )
                    {
                        fileName = fileName.Substring(fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    }

                    string outputPath = path + Path.DirectorySeparatorChar + fileName;
                    // The type is appended when the path does not already end with it, ignoring
                    // case: name "IMG_1" with type "jpg" gives "IMG_1.jpg", while "IMG_1.JPG" is
                    // left as it is.
                    if (!outputPath.ToLower().EndsWith(item.Type.ToLower()))
                    {
                        outputPath += '.' + item.Type;
                    }

                    // A name already taken in the folder, such as by a photo of the same name from
                    // another camera folder, gets a number, e.g. "IMG_1 (2).jpg", so no photo is
                    // copied over another.
                    string name = Path.GetFileNameWithoutExtension(outputPath), extension = Path.GetExtension(outputPath);
                    // Numbering starts at 2 and rises until a free name is found, so if "IMG_1
                    // (2).jpg" also exists the copy becomes "IMG_1 (3).jpg".
                    for (int n = 2; File.Exists(outputPath); n++)
                    {
                        outputPath = path + Path.DirectorySeparatorChar + name + " (" + n + ")" + extension;
                    }
 
                    // The attribute reset clears flags such as read-only that the copy brings over
                    // from the source.
                    File.Copy(filePath, outputPath, false);
                    File.SetAttributes(outputPath, FileAttributes.Normal);

                    success = true;
                }
                catch (Exception)
                {
                    success = false;
                }
                this._framework.StatusManager.ActionsCompleted(this, this._importingPhotos, 1.0f );
            }

            return success;
        }

        private void ImportThread( object importArguments )
        {
            ImportArguments arguments = (ImportArguments)importArguments;

            DirectoryInfo rootPath = null;

            try
            {
                // CreateDirectory also returns a folder that already exists; an exception is
                // swallowed and leaves rootPath null.
                rootPath = Directory.CreateDirectory(arguments.TargetPath);
            }
            catch (Exception)
            {
            }

            // Without a usable target folder the thread tells the user and ends before any status
            // items are added.
            if (rootPath == null || !rootPath.Exists)
            {
                Control main = Control.FromHandle(this._framework.MainWindowHandle);
                // The message box must be shown on the UI thread, so it is invoked on the main
                // window from this worker thread.
                main.Invoke(new MethodInvoker(delegate
                {
                    MessageBox.Show(main, "The folder could not be created:\n" + arguments.TargetPath, "Could not import photos", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }));
                return;
            }
            // A collection counts as its number of items and any other entry as one. For example,
            // a collection of 5 plus 2 single photos gives 7, the total the per-item completions
            // count toward.
            int itemCount = 0;
            foreach (ViewCollectionItem itemOrCollection in arguments.Collections)
            {
                if (itemOrCollection is ViewCollection)
                {
                    ViewCollection collection = (ViewCollection)itemOrCollection;
                    itemCount += collection.Items.Length;
                }
                else
                {
                    itemCount++;
                }
            }

            List<ViewCollectionItem> deviceImports = null;
            if (arguments.ClearOnComplete)
            {
                // The list exists only when clearing was requested, and it holds just the items
                // whose copy succeeded.
                deviceImports = new List<ViewCollectionItem>(itemCount);
            }


            this._framework.StatusManager.AddStatusItems(this, this._importingPhotos, itemCount);

            string selectablePath = arguments.TargetPath;
            // A single collection is selected as its own subfolder after the import; any other
            // selection falls back to the target path itself.
            if (arguments.Collections.Length == 1 && arguments.Collections[0] is ViewCollection)
            {
                selectablePath = rootPath.FullName + Path.DirectorySeparatorChar + arguments.Collections[0].Name;
            }

            foreach (ViewCollectionItem itemOrCollection in arguments.Collections)
            {
                if (itemOrCollection is ViewCollection)
                {
                    ViewCollection collection = (ViewCollection)itemOrCollection;

                    string outputPath = rootPath.FullName + Path.DirectorySeparatorChar + collection.Name;

                    DirectoryInfo outputDirectory = null;

                    try
                    {
                        outputDirectory = Directory.CreateDirectory(outputPath);
                    }
                    catch (Exception)
                    {
                    }

                    // If the subfolder cannot be created, its items are marked complete without
                    // being copied. This lets the status still reach its total, and none of those
                    // items are queued for deletion.
                    if (outputDirectory == null || !outputDirectory.Exists)
                    {
                        foreach (ViewCollectionItem item in collection.Items)
                        {
                            this._framework.StatusManager.ActionsCompleted(this, this._importingPhotos, 1.0f);
                        }
                    }
                    else
                    {
                        foreach (ViewCollectionItem item in collection.Items)
                        {
                            if (this.TransferItem(item, outputDirectory.FullName))
                            {
                                if (arguments.ClearOnComplete && deviceImports != null)
                                {
                                    deviceImports.Add(item);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (this.TransferItem(itemOrCollection, rootPath.FullName))
                    {
                        if (arguments.ClearOnComplete && deviceImports != null)
                        {
                            deviceImports.Add(itemOrCollection);
                        }
                    }
                }
            }

            // Selection happens after every copy and before any deletion.
            this.NavigateToNode(selectablePath);

            // Deletion is reported as a second status action with its own count. Each queued item
            // counts as complete even when its provider is not found.
            if( deviceImports != null && deviceImports.Count > 0 )
            {
                this._framework.StatusManager.AddStatusItems(this, this._clearingDevice, deviceImports.Count);
                foreach (ViewCollectionItem item in deviceImports)
                {
                    IContentProvider provider = this._framework.GetContentProvider(item.ProviderID);
                    if (provider != null)
                    {
                        provider.Delete(item);
                    }
                    this._framework.StatusManager.ActionsCompleted(this, this._clearingDevice, 1.0f);
                }
            }
        }

        #region IStatusProvider Members

        /// <summary>
        /// Cancel requests are ignored, so a running import always goes on to the end.
        /// </summary>
        void IStatusProvider.CancelAction(string action)
        {
        }

        #endregion

        /// <summary>
        /// Bundles the three import values because ParameterizedThreadStart passes a single object,
        /// so this struct reaches ImportThread boxed and is cast back there.
        /// </summary>
        private struct ImportArguments
        {
            public ViewCollectionItem[] Collections;
            public string TargetPath;
            public bool ClearOnComplete;

            public ImportArguments(ViewCollectionItem[] collections, string targetPath, bool clearOnComplete)
            {
                this.Collections = collections;
                this.TargetPath = targetPath;
                this.ClearOnComplete = clearOnComplete;
            }
        }
    }
}
