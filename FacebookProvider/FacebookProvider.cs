/*
 * Connects Facebook to the host framework as a photo source, a share target and a status provider.
 * Initialize loads the saved session from XML and sets the cache folder path. Selecting or
 * expanding the root node runs the authorization dialog when no session key is stored, restores
 * the session into the REST client and lists friends as child nodes. Selecting a node builds a
 * view of that person's own and tagged photos grouped by album. Full images are kept in a
 * per-photo file cache that Closing empties. Shares are queued and uploaded by a single background
 * thread that reports progress through the status manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PicMeFramework;
using System.Xml.Serialization;
using System.IO;
using FacebookClient;

namespace FacebookProvider
{
    /// <summary>
    /// Initialize must run before the other members, because it is the only place that sets
    /// _framework, _client, _config, _rootNode and the cache path.
    /// </summary>
    public class FacebookProvider : IContentProvider, IShareTargetProvider, IStatusProvider
    {
        /// <summary>
        /// Its LoggedIn flag and CurrentSession are what LogIn reads and sets; closeFacebook_Click
        /// sets LoggedIn back to false.
        /// </summary>
        FacebookRestClient _client;
        Icon _icon;
        Icon _iconLarge;

        public FacebookProvider()
        {
            _icon = new Icon(typeof(FacebookProvider), "UI.Facebook.ico");

            // The embedded icon may hold other sizes; for example, a 32x32 resource is replaced
            // here by a 16x16 copy so SmallIcon is always 16 pixels.
            if (_icon.Size.Height != 16 || _icon.Width != 16)
                _icon = new Icon(_icon, new Size(16, 16));

            // The large icon is built from the 16-pixel icon, not from a separate resource.
            _iconLarge = new Icon(_icon, new Size(32, 32));
        }

        #region IContentProvider Members

        string IContentProvider.Name
        {
            get { return "Facebook"; }
        }

        Icon IContentProvider.LargeIcon
        {
            get { return _iconLarge; }
        }

        Icon IContentProvider.SmallIcon
        {
            get { return _icon; }
        }

        Guid IContentProvider.ParentProviderID
        {
            // A new Guid object is built on every read, but its value never changes, so the host
            // can compare it across calls.
            get { return new Guid("E8B12E7B-7966-4aa1-BE1F-A30C3ECC633B"); }
        }

        IFramework _framework;
        TreeNode _rootNode;
        MenuStrip _menuStrip;
        /// <summary>
        /// Set by Closing and checked at the top of every ShareThread loop pass, so uploading stops
        /// before the next queued item.
        /// </summary>
        bool _bClosing;
        /// <summary>
        /// A null SessionKey means the user has not authorized; NodeSelected, LogIn, ShareTargets
        /// and Share all branch on it.
        /// </summary>
        FacebookConfig _config;

        void IContentProvider.Initialize(IFramework framework, TreeNode rootNode, MenuStrip menuStrip)
        {
            _framework = framework; _rootNode = rootNode; _menuStrip = menuStrip;

            // The application key and secret come from embedded resources, not from the per-user
            // config.
            _client = new FacebookRestClient(Resource1.APIKey, Resource1.Secret);

            // For example, a ConfigPath of cfg gives cfg plus the separator plus
            // FacebookConfig.xml.
            string filename = _framework.ConfigPath + Path.DirectorySeparatorChar + "FacebookConfig.xml";

            // OpenFrom falls back to an empty config when the file is missing or unreadable, so
            // _config is never null after this line.
            _config = FacebookConfig.OpenFrom(filename);

            // Only the path is stored here; the folder itself is created the first time
            // SaveToCache runs.
            _facebookCache = _framework.ConfigPath + Path.DirectorySeparatorChar + "FacebookCache";
        }

        string _facebookCache;

        /// <summary>
        /// Save the image to the cache.
        /// </summary>
        /// <param name="item">The item - its photo id is used to find the image later.</param>
        /// <param name="img">The image</param>
        private void SaveToCache(FacebookCollectionItem item, Image img)
        {
            // Serializes the image and delegates, so both overloads write the same file for a
            // given photo ID.
            byte[] bytes = PicMeUtils.ImageUtils.ConvertToBytes(img);
            SaveToCache(item, bytes);
        }

        /// <summary>
        /// Save the image to the cache.
        /// </summary>
        /// <param name="item">The item - its photo id is used to find the image later.</param>
        /// <param name="bytes">The image's bytes.</param>
        private void SaveToCache(FacebookCollectionItem item, byte[] bytes)
        {
            try
            {
                // CreateDirectory does nothing if the folder exists, and FileMode.Create
                // overwrites an older copy of the same photo. Any failure, including a null byte
                // array, is swallowed so the caller still gets its downloaded data.
                System.IO.Directory.CreateDirectory(_facebookCache);
                FileStream fs = System.IO.File.Open(CacheItemFilename(item), FileMode.Create, FileAccess.Write);
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Reads the image from the cache.
        /// </summary>
        /// <param name="item">The item whose photo id is looked up.</param>
        /// <param name="img">The image (if it was found in the cache).</param>
        /// <returns>False if the image was not found in the cache.</returns>
        private bool ReadFromCache(FacebookCollectionItem item, ref Image img)
        {
            string filename = CacheItemFilename(item);
            // Checking existence first lets an uncached photo return false without raising an
            // exception.
            if (!System.IO.File.Exists(filename))
                return false;

            try
            {
                // A file that cannot be decoded as an image falls through to return false, so the
                // caller downloads it again.
                img = Image.FromFile(filename);
                return true;
            }
            catch (Exception)
            { }

            return false;
        }

        /// <summary>
        /// Reads the image from the cache.
        /// </summary>
        /// <param name="item">The item whose photo id is looked up.</param>
        /// <param name="bytes">The image (if it was found in the cache).</param>
        /// <returns>False if the image was not found in the cache.</returns>
        private bool ReadFromCache(FacebookCollectionItem item, ref byte[] bytes)
        {
            string filename = CacheItemFilename(item);
            if (!System.IO.File.Exists(filename))
                return false;

            FileStream fs = null;

            try
            {
                fs = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read);
                // The buffer is sized to the whole file, and a single Read call fills it.
                bytes = new byte[fs.Length];
                fs.Read(bytes, 0, (int)fs.Length);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // The finally block closes the stream on both the success path and the failure
                // path.
                if (fs != null)
                    fs.Close();
            }

            return true;
        }

        /// <summary>
        /// Clears the cache of downloaded images.
        /// </summary>
        private void ClearCache()
        {
            // Only the files are deleted, not the folder. A file that cannot be deleted is skipped
            // so the remaining files are still removed.
            if (System.IO.Directory.Exists(_facebookCache))
            {
                string[] files = System.IO.Directory.GetFiles(_facebookCache);

                foreach (string filename in files)
                {
                    try
                    {
                        System.IO.File.Delete(filename);
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        private string CacheItemFilename(FacebookCollectionItem item)
        {
            // The file name is the bare photo ID with no extension; photo ID 123 maps to the cache
            // folder plus separator plus 123. GetFile returns this same path.
            return _facebookCache + Path.DirectorySeparatorChar + item.Photo.PhotoID.ToString();
        }

        UI.FacebookAuthorize _auth;

        private bool Authorize()
        {
            // The dialog is kept in a field so AddFriendsNodes can reuse the friends list it
            // loaded in SortedFriends instead of requesting it again.
            _auth = new UI.FacebookAuthorize(_framework, _config, this);

            // The dialog is parented to the host main window found from its handle; only an OK
            // result counts as authorized.
            if (DialogResult.OK == _auth.ShowDialog(Control.FromHandle(_framework.MainWindowHandle)))
            {
                return true;
            }
        
            return false;
        }

        void IContentProvider.NodeSelected(TreeNode node)
        {
            // The previous cursor is saved so it can be restored at the end, whatever branch is
            // taken.
            Cursor c = Cursor.Current;

            Cursor.Current = Cursors.WaitCursor;

            // When no session is stored, the user is asked to authorize, and on success the friend
            // nodes are filled in before the view is built.
            if (_config.SessionKey == null)
                if (Authorize())
                    AddFriendsNodes(true);

            // SessionKey is read again here rather than relying on Authorize's return value alone,
            // so a cancelled dialog skips the view.
            if (_config.SessionKey != null && LogIn())
            {
                // The node's Tag decides whose photos are shown. A friend's profile passes that
                // user's ID and full name. The root node (Tag is this provider) passes the
                // signed-in user's ID and a null name, which gives the "Your" and "you appear"
                // titles.
                if (node.Tag is FacebookRestClient.FacebookProfile)
                {
                    FacebookRestClient.FacebookProfile profile = (FacebookRestClient.FacebookProfile)node.Tag;
                    CreateView(profile.UserID, profile.Firstname + " " + profile.Lastname, node);
                }
                else if (node.Tag == this)
                {
                    CreateView(_client.CurrentUserID, null, node);
                }
            }

            Cursor.Current = c;
        }

        private bool LogIn()
        {
            // LogIn does not contact the server. It only copies the stored session key, secret and
            // token into the client when the client is not already logged in, and returns true
            // when it already is.
            if (_config.SessionKey == null)
                return false;

            if (_config.SessionKey != null && !_client.LoggedIn)
            {
                try
                {
                    FacebookRestClient.SessionInformation session = new FacebookRestClient.SessionInformation();
                    session.SessionKey = _config.SessionKey;
                    session.Secret = _config.Secret;
                    session.AuthToken = _config.Token;

                    // If assigning the session throws, false is returned and callers treat the
                    // account as unavailable.
                    _client.CurrentSession = session;

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
                return true;
        }

        private void CreateView(string userID, string name, TreeNode node)
        {
            // The view is tagged with the user ID whose photos it shows.
            PicMeFramework.PicMeView view = new PicMeView(_framework.Viewer, ViewMode.CollectionBrowse, node);

            view.Tag = userID;

            string title = null;

            if (name != null)
                title = name + "'s Facebook Photos:";
            else
                title = "Your Facebook Photos:";

            FacebookViewGroup ownerGroup = new FacebookViewGroup(title);

            string tagTitle = "Photos in which ";

            if (name != null)
                tagTitle += name + " appears:";
            else
                tagTitle += "you appear:";

            FacebookViewGroup tagGroup = new FacebookViewGroup(tagTitle);

            try
            {
                FacebookRestClient.PhotoAlbum[] albums = null;

                // The user ID is shifted into the high 32 bits and a fixed low part is added. For
                // example, user ID 5 gives 5 << 32 = 21474836480, plus 4294967293, which is
                // 25769803773. Convert.ToInt64 throws on a non-numeric ID, which ends in the error
                // message below.
                long profileAlbumID = (Convert.ToInt64(userID) << 32) + 4294967293L;

                FacebookRestClient.Photo[] collection = null;

                _client.photosGet(new string[] { profileAlbumID.ToString() }, userID, out collection);

                _client.photosGetAlbums(userID, out albums);

                SortedList<string, FacebookRestClient.PhotoAlbum> sortedAlbums = null;

                // When no albums come back, an empty array is used so the loops and capacity below
                // still work. The extra slot is for the profile album.
                if (albums != null)
                    sortedAlbums = new SortedList<string, FacebookRestClient.PhotoAlbum>(albums.Length + 1);
                else
                {
                    sortedAlbums = new SortedList<string, FacebookRestClient.PhotoAlbum>(1);
                    albums = new FacebookRestClient.PhotoAlbum[0];
                }

                FacebookRestClient.PhotoAlbum profileAlbum = new FacebookRestClient.PhotoAlbum();
                profileAlbum.AlbumID = profileAlbumID.ToString();
                profileAlbum.Name = "Profile Photos";

                // The profile album is inserted first. The SortedList orders albums by album ID
                // string, not by name, and Add throws on a duplicate ID.
                sortedAlbums.Add(profileAlbum.AlbumID, profileAlbum);

                SortedList<string, List<FacebookRestClient.Photo>> tagged = new SortedList<string,List<FacebookRestClient.Photo>>();

                foreach (FacebookRestClient.PhotoAlbum album in albums)
                {
                    // Albums without an ID are left out, because they cannot be used as keys or
                    // requested.
                    if (album.AlbumID != null)
                        sortedAlbums.Add(album.AlbumID, album);
                }

                // All album IDs are requested in one call. When the count is zero, the view is
                // still shown, but with both groups empty.
                if (_client.photosGet((new List<string>(sortedAlbums.Keys)).ToArray(), userID, out collection) > 0)
                {
                    SortedList<string, List<FacebookRestClient.Photo>> owner = new SortedList<string, List<FacebookRestClient.Photo>>(albums.Length);

                    foreach (FacebookRestClient.Photo photo in collection)
                    {
                        // Photos owned by the viewed user are grouped by album for the owner
                        // group. Every other photo goes to the tagged group, keyed by its own
                        // album ID.
                        if (photo.Owner == userID)
                        {
                            List<FacebookRestClient.Photo> photoList = null;

                            if (owner.TryGetValue(photo.AlbumID, out photoList))
                                photoList.Add(photo);
                            else
                            {
                                photoList = new List<FacebookRestClient.Photo>();
                                photoList.Add(photo);
                                owner.Add(photo.AlbumID, photoList);
                            }
                        }
                        else
                        {
                            List<FacebookRestClient.Photo> photoList = null;

                            if (tagged.TryGetValue(photo.AlbumID, out photoList))
                                photoList.Add(photo);
                            else
                            {
                                photoList = new List<FacebookRestClient.Photo>();
                                photoList.Add(photo);
                                tagged.Add(photo.AlbumID, photoList);
                            }
                        }
                    }

                    // Walking sortedAlbums keeps album ID order and gives each owned album its
                    // real metadata. Albums with no owned photos are omitted.
                    foreach (string albumID in sortedAlbums.Keys)
                    {
                        List<FacebookRestClient.Photo> photos = null;

                        if (owner.TryGetValue(albumID, out photos))
                            ownerGroup.AddAlbum(sortedAlbums[albumID], photos.ToArray());
                    }

                    foreach (string albumID in tagged.Keys)
                    {
                        List<FacebookRestClient.Photo> photos = null;

                        if (tagged.TryGetValue(albumID, out photos))
                        {
                            // Tagged photos come from albums whose details were never fetched, so
                            // each gets a placeholder album with only its ID and a generic name.
                            FacebookRestClient.PhotoAlbum album = new FacebookRestClient.PhotoAlbum();
                            album.AlbumID = albumID;
                            album.Name = "Facebook Album";
                            tagGroup.AddAlbum(album, photos.ToArray());
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while fetching shows one message and returns before the view is
                // shown, so a partial view is never displayed.
                MessageBox.Show(Control.FromHandle(_framework.MainWindowHandle), "There was an error communicating with Facebook. Please try again.");
                return;
            }

            view.AddGroup(ownerGroup);
            view.AddGroup(tagGroup);

            _framework.Viewer.ShowView(view);
        }

        private delegate void RemoveNodesDelegate();

        /// <summary>
        /// Returns friends keyed for display order, or null when the friends call throws or either
        /// call returns no data. Exceptions from usersGetInfo are not caught here.
        /// </summary>
        public static SortedList<string, FacebookRestClient.FacebookProfile> RetrieveSortedFriends(FacebookRestClient client)
        {
            string[] friendsList = null;

            try
            {
                client.friendsGet(out friendsList);
            }
            catch (Exception)
            {
                return null;
            }

            if (friendsList == null)
                return null;

            FacebookRestClient.FacebookProfile[] users = null;

            client.usersGetInfo(ref friendsList, out users);

            if (users == null)
                return null;

            SortedList<string, FacebookRestClient.FacebookProfile> sortedUsers = new SortedList<string, FacebookRestClient.FacebookProfile>(users.Length);

            foreach (FacebookRestClient.FacebookProfile profile in users)
            {
                // Appending the user ID keeps two friends with the same name from colliding while
                // still sorting by name; for example, Ann Lee with ID 42 gives the key "Ann
                // Lee:42".
                sortedUsers.Add(profile.Firstname + " " + profile.Lastname + ":" + profile.UserID, profile);
            }

            return sortedUsers;
        }

        private int AddFriendsNodes(bool populate)
        {
            // Returns 1 without adding nodes when population is not wanted or there is no usable
            // session. It returns 0 only after failing to get friends, which also signs the user
            // out.
            if (!populate || !LogIn())
                return 1;

            SortedList<string, FacebookRestClient.FacebookProfile> sortedUsers = null;

            // Reuses the friends list already loaded by the authorization dialog; otherwise it
            // queries the server.
            if (_auth != null && _auth.SortedFriends != null)
                sortedUsers = _auth.SortedFriends;
            else
                sortedUsers = RetrieveSortedFriends(_client);

            if (sortedUsers == null)
            {
                // A failed friends lookup clears the stored session exactly like removing the
                // account, so the next use asks for authorization again.
                closeFacebook_Click(null, null);
                return 0;
            }

            // The expand placeholder is still there when signing in on selection; it goes first.
            RemoveNodes();

            foreach (string key in sortedUsers.Keys)
            {
                FacebookRestClient.FacebookProfile profile = sortedUsers[key];

                // The node shows the full name, and its Tag holds the profile that NodeSelected
                // reads to build that friend's view.
                TreeNode node = new TreeNode(profile.Firstname + " " + profile.Lastname);

                node.Tag = profile;

                _rootNode.Nodes.Add(node);
            }

            return 1;
        }

        bool IContentProvider.VirtualizedNodes
        {
            // Returning true makes the host call AddChildrenToNode when a node is expanded, rather
            // than expecting children up front.
            get { return true; }
        }

        int IContentProvider.AddChildrenToNode(TreeNode node)
        {
            if (node.Tag == this)
            {
                // Expanding the root triggers authorization when there is no session. Only the
                // root node ever gets children.
                if (_config.SessionKey == null)
                    if (!Authorize())
                        return 0; // user cancelled authorization

                return AddFriendsNodes(true);
            }
            return 0;
        }

        void IContentProvider.ShowContextMenu(TreeNode node, System.Drawing.Point point)
        {
            // The context menu is offered only on the root node, and only while a session can be
            // set on the client.
            if (node.Tag == this)
            {
                if (LogIn())
                {
                    ContextMenuStrip strip = new ContextMenuStrip();

                    ToolStripMenuItem item = new ToolStripMenuItem("Remove Facebook Account");

                    item.Click += new EventHandler(closeFacebook_Click);

                    strip.Items.Add(item);
                    strip.Items.Add(new ToolStripSeparator());
                    strip.Items.Add("Cancel");

                    strip.Show(node.TreeView, point);
                }
            }
        }

        private void closeFacebook_Click(object sender, EventArgs e)
        {
            // Removes the friend nodes, marks the client logged out and erases the session fields.
            // Saving the config means the next start also needs authorization.
            RemoveNodes();
            _client.LoggedIn = false;
            _config.Secret = null;
            _config.SessionKey = null;
            _config.Token = null;
            _config.Save();
        }

        private void RemoveNodes()
        {
            // This can be reached from a non-UI thread, so the call is marshalled to the
            // TreeView's thread with Invoke, which waits for it to finish.
            if (_rootNode.TreeView.InvokeRequired)
            {
                _rootNode.TreeView.Invoke(new RemoveNodesDelegate(RemoveNodes));
                return;
            }

            _rootNode.Nodes.Clear();
        }

        ToolStripMenuItem[] IContentProvider.GetMenuItems(ViewCollectionItem item)
        {
            if (item is FacebookCollectionItem)
            {
                ToolStripMenuItem menuItem = new ToolStripMenuItem("Go to this photo on Facebook");

                // The photo link is carried in the menu item's Tag and read back by
                // menuItem_Click.
                menuItem.Tag = ((FacebookCollectionItem)item).Photo.Link;

                menuItem.Click += new EventHandler(menuItem_Click);

                return new ToolStripMenuItem[] { menuItem };
            }
            return null;
        }

        private void menuItem_Click(object sender, EventArgs e)
        {
            try
            {
                ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;

                string link = (string)menuItem.Tag;
            
                // Process.Start opens the link with the system's default handler; a failure or a
                // missing link is ignored.
                System.Diagnostics.Process.Start(link);
            }
            catch (Exception)
            { }
        }

        internal static Guid FacebookProviderID
        {
            // The same constant value is returned for ProviderID; the framework's
            // GetContentProvider is looked up by such IDs.
            get { return new Guid("B50340B0-8F73-4efc-BDB2-21F1B1487DE5"); }
        }

        Guid IContentProvider.ProviderID
        {
            get { return FacebookProviderID; }
        }

        string IContentProvider.GetCaption(ViewCollectionItem item)
        {
            // Captions are HTML-decoded before display; for example, "&amp;" becomes "&".
            if (item is FacebookCollectionItem)
                return System.Web.HttpUtility.HtmlDecode(((FacebookCollectionItem)item).Photo.Caption);
            return null;
        }

        Image IContentProvider.GetThumbnailImage(ViewCollectionItem item, out bool isCacheable)
        {
            // Set to true before the type check, so the host is told it may cache even when null
            // is returned.
            isCacheable = true;

            if (item is FacebookCollectionItem)
            {
                FacebookCollectionItem fbitem = (FacebookCollectionItem)item;
                // Thumbnails come from the medium-size URL and skip the file cache, so each call
                // downloads again.
                byte[] bytes = PicMeUtils.WebUtils.GetBytesFromUrl(fbitem.Photo.MediumSource);
                if (bytes != null)
                {
                    return PicMeUtils.ImageUtils.ConvertToImage(bytes);
                }
            }
            return null;
        }

        Image IContentProvider.GetImage(ViewCollectionItem item)
        {
            if (item is FacebookCollectionItem)
            {
                FacebookCollectionItem fbitem = (FacebookCollectionItem)item;

                Image img = null;

                // The cache is tried first. On a miss, GetBytes downloads the large image and
                // stores it, so the next call is served from the cache.
                if (ReadFromCache(fbitem, ref img)) return img;

                byte[] bytes = ((IContentProvider)this).GetBytes(item);
                if (bytes != null)
                {
                    return PicMeUtils.ImageUtils.ConvertToImage(bytes);
                }
            }
            return null;
        }

        byte[] IContentProvider.GetBytes(ViewCollectionItem item)
        {
            if (item is FacebookCollectionItem)
            {
                FacebookCollectionItem fbitem = (FacebookCollectionItem)item;
                byte[] bytes = null;

                if (ReadFromCache(fbitem, ref bytes)) return bytes;

                // Downloaded bytes are cached before being returned. If the download returns null,
                // the save fails silently and null is returned.
                bytes = PicMeUtils.WebUtils.GetBytesFromUrl(fbitem.Photo.LargeSource);
                SaveToCache(fbitem, bytes);
                
                return bytes;
            }

            return null;
        }

        string IContentProvider.GetFile(ViewCollectionItem item)
        {
            if (item is FacebookCollectionItem)
            {
                FacebookCollectionItem fbitem = (FacebookCollectionItem)item;

                string cacheFilename = CacheItemFilename(fbitem);

                // An existing cache file is returned directly. Otherwise GetBytes fills the cache,
                // and the second existence check covers a save that failed silently.
                if (System.IO.File.Exists(cacheFilename))
                    return cacheFilename;

                if (((IContentProvider)this).GetBytes(item) != null &&
                    System.IO.File.Exists(cacheFilename))
                    return cacheFilename;
            }

            return null;
        }

        bool IContentProvider.Delete(ViewCollectionItem item)
        {
            // Deleting photos is not supported, so the host is always told nothing was deleted.
            return false;
        }

        DataObject IContentProvider.GetDataObject(ViewCollectionItem item)
        {
            if (item is FacebookCollectionItem)
            {
                FacebookCollectionItem fbitem = (FacebookCollectionItem)item;

                DataObject dataObject = new DataObject();

                // The item itself is stored in the data object under its type's format.
                dataObject.SetData (fbitem);

                return dataObject;
            }

            return null;
        }

        void IContentProvider.Drop(DataObject data, Point point, TreeNode node)
        {
        }

        void IContentProvider.Closing()
        {
            // Setting the flag stops the upload loop at its next pass. Clearing the cache means
            // downloaded images last for one session only.
            _bClosing = true;
            ClearCache();
        }

        bool IContentProvider.IsEditable(EditableField[] fields, ViewCollectionItem item)
        {
            return false;
        }

        void IContentProvider.Edit(EditableField field, ViewCollectionItem item, object updatedData, System.Drawing.Imaging.EncoderParameters encParm)
        {
        }

        #endregion

        #region IShareTargetProvider Members

        /// <summary>
        /// One share target instance is shared, so ShareTargets, GetShareTarget and Share can
        /// compare it by reference.
        /// </summary>
        private FacebookShareTarget _shareTarget = new FacebookShareTarget();
        /// <summary>
        /// The queue is filled by Share and drained by ShareThread; both access it only while
        /// holding a lock on the queue itself.
        /// </summary>
        private Queue<ViewCollectionItem> _itemsToShare = new Queue<ViewCollectionItem>();
        /// <summary>
        /// This string is the action key for the status manager; AddStatusItems and every
        /// ActionsCompleted call must pass the same value so the counts match.
        /// </summary>
        private string _sendingPhotosString = "Sending Photos to Facebook";

        IShareTarget[] IShareTargetProvider.ShareTargets
        {
            get 
            {
                // No share target is offered until the user has a stored session.
                if (_config.SessionKey == null)
                    return null;

                return new IShareTarget[] { _shareTarget }; 
            }
        }

        IShareTarget IShareTargetProvider.GetShareTarget(System.Windows.Forms.TreeNode node)
        {
            if (node.Tag == this)
                return _shareTarget;

            return null;
        }

        void IShareTargetProvider.Share(ViewCollectionItem item, IShareTarget[] targets, string message)
        {
            // Shares meant for any other target, or for more than one target, are ignored.
            if (targets.Length != 1 || targets[0] != _shareTarget)
                return;

            // The else belongs to the inner if, so a cancelled authorization returns without
            // queuing anything.
            if (_config.SessionKey == null)
                if (Authorize())
                    AddFriendsNodes(true);
                else
                    return;

            if (!LogIn())
            {
                MessageBox.Show("We could not communicate with Facebook to send your photos. Please try again");
                return;
            }

            // A collection adds one pending action per contained item, for example 5 for five
            // photos. The upload thread later reports exactly one completion for each of them,
            // whether it succeeds or fails.
            if (item is ViewCollection)
                _framework.StatusManager.AddStatusItems(this, _sendingPhotosString, ((ViewCollection)item).Items.Length);
            else
                _framework.StatusManager.AddStatusItems(this, _sendingPhotosString, 1);

            lock (_itemsToShare)
            {
                _itemsToShare.Enqueue(item);

                // Only one upload thread runs at a time. Later shares are queued and picked up by
                // the running thread's loop; a thread that has found the queue empty has let go of
                // _sharingThread under this lock, so a new one starts.
                if (_sharingThread == null || !_sharingThread.IsAlive)
                {
                    _sharingThread = new System.Threading.Thread(new System.Threading.ThreadStart(ShareThread));
                    _sharingThread.Name = "Sharing to Facebook";
                    _sharingThread.Start();
                }
            }
        }

        System.Threading.Thread _sharingThread;

        /// <summary>
        /// Runs until Closing sets the flag or the queue is empty. Each dequeued item is either
        /// uploaded into a new album (for a collection) or uploaded on its own.
        /// </summary>
        private void ShareThread()
        {
            try
            {
                while (!_bClosing)
                {
                    ViewCollectionItem item = null;
                    lock (_itemsToShare)
                    {
                        if (_itemsToShare.Count == 0)
                        {
                            // Clearing _sharingThread and leaving the loop both happen under the
                            // lock, so Share either sees this thread's enqueue or starts a new
                            // thread.
                            _sharingThread = null;
                            break;
                        }
                        item = _itemsToShare.Dequeue();
                    }

                    // A new album has a null AlbumID. Single items keep it that way and take the
                    // upload path without an album below.
                    FacebookRestClient.PhotoAlbum album = new FacebookRestClient.PhotoAlbum();
                    ViewCollectionItem[] items = null;

                    if (item is ViewCollection)
                    {
                        ViewCollection collection = (ViewCollection)item;

                        try
                        {
                            string albumName = collection.Name;

                            // Collections without a name get an album named with today's date in
                            // year-month-day form.
                            if (albumName == null)
                                albumName = "Uploaded from PicMe on " + DateTime.Now.Date.ToString("yyyy'-'MM'-'dd");

                            // If the album cannot be created, all of the collection's items are
                            // reported complete and items stays null, so nothing is uploaded.
                            if (_client.photosCreateAlbum(albumName, out album))
                                items = collection.Items;
                            else
                                _framework.StatusManager.ActionsCompleted(this, _sendingPhotosString, collection.Items.Length);
                        }
                        catch (Exception)
                        {
                            // If creating the album fails or throws, all of its photos are marked
                            // complete at once so the status count still balances.
                            _framework.StatusManager.ActionsCompleted(this, _sendingPhotosString, collection.Items.Length);
                        }
                    }
                    else
                        items = new ViewCollectionItem[] { item };

                    if (items != null)
                    {
                        foreach (ViewCollectionItem sharedItem in items)
                        {
                            try
                            {
                                IContentProvider provider = _framework.GetContentProvider(sharedItem.ProviderID);

                                if (provider == null)
                                {
                                    _framework.StatusManager.ActionsCompleted(this, _sendingPhotosString, 1);
                                    continue;
                                }

                                // The image is loaded through the item's own provider, so photos
                                // from any registered source can be shared. A non-Bitmap image
                                // becomes null here.
                                Bitmap img = provider.GetImage(sharedItem) as Bitmap;

                                string caption = provider.GetCaption(sharedItem);

                                if (caption == null)
                                    caption = "";

                                // Items from a collection go into the album created for it; single
                                // items use the upload call that takes no album.
                                if (album.AlbumID != null)
                                {
                                    FacebookRestClient.Photo fbImage = new FacebookRestClient.Photo();

                                    if (_client.photosUpload(album.AlbumID, caption, ref img, true, out fbImage))
                                    {
                                        // we've added the photo!
                                    }
                                }
                                else
                                {
                                    FacebookRestClient.Photo fbImage = new FacebookRestClient.Photo();

                                    _client.photosUpload(caption, ref img, out fbImage);
                                }
                                // The image obtained from the provider is disposed once the upload
                                // attempt is done.
                                if (img != null)
                                    img.Dispose();

                                _framework.StatusManager.ActionsCompleted(this, _sendingPhotosString, 1);
                            }
                            catch (Exception)
                            {
                                _framework.StatusManager.ActionsCompleted(this, _sendingPhotosString, 1);
                            }
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Reached when CancelAction aborts the thread. The queued shares are dropped so a
                // later Share starts with an empty queue.
                lock (_itemsToShare)
                {
                    _itemsToShare.Clear();
                }
            }
        }

        #endregion

        #region IStatusProvider Members

        void IStatusProvider.CancelAction(string action)
        {
            // Read once: the upload thread lets go of _sharingThread when it finds the queue empty.
            System.Threading.Thread sharingThread = _sharingThread;
            // The field is copied to a local first because the upload thread can set it to null at
            // any moment. Aborting the thread stops the current upload, and its abort handler
            // empties the queue.
            if (sharingThread != null && sharingThread.IsAlive)
            {
                sharingThread.Abort();
                _sharingThread = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// XmlSerializer writes the three public properties. _filename has no public property, so it is
    /// not saved and is set by OpenFrom instead.
    /// </summary>
    [Serializable]
    public class FacebookConfig
    {
        private string _token;

        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }

        private string _sessionKey;

        public string SessionKey
        {
            get { return _sessionKey; }
            set { _sessionKey = value; }
        }

        private string _secret;

        public string Secret
        {
            get { return _secret; }
            set { _secret = value; }
        }

        string _filename;

        /// <summary>
        /// Writes to the path recorded by OpenFrom and replaces the whole file. Failures are
        /// swallowed, so a save that could not be written goes unreported.
        /// </summary>
        public void Save()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(FacebookConfig));

                Stream s = File.Open(_filename, FileMode.Create, FileAccess.Write);

                serializer.Serialize(s, this);

                s.Close();
            }
            catch (Exception)
            {
            }
        }

        public static FacebookConfig OpenFrom(string filename)
        {
            FacebookConfig config = null;

            // A missing or unreadable file leaves config null, and an empty config with null
            // session fields is created, which reads as not authorized.
            if (File.Exists(filename))
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(FacebookConfig));

                    Stream s = File.OpenRead(filename);

                    config = (FacebookConfig)serializer.Deserialize(s);

                    s.Close();
                }
                catch (Exception)
                {
                }
            }

            if (config == null)
                config = new FacebookConfig();

            // The path is recorded on every config, loaded or new, so Save writes back to the same
            // file.
            config._filename = filename;

            return config;
        }
    }
}
