/*
 * Connects Picasa Web Albums to the PicMe framework in three roles: a content provider that
 * browses the user's albums and serves photo thumbnails, images, bytes and cached files; a share
 * target that uploads photos into new albums; and a status provider that can cancel sharing.
 * Initialize must run first. It stores the framework and loads the saved user and token from
 * picasaWeb.xml, which every later call relies on. Selecting the node signs the user in if needed,
 * shows a view and fills it with albums on a background thread. Share queues items and lets at
 * most one background thread drain the queue, with the queue object serving as the lock that
 * Share, ShareThread and CancelAction share.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Serialization;
using Google.GData.Client;
using Google.GData.Photos;
using PicMeFramework;
using System.Diagnostics;
using System.IO;
using Google.GData.Extensions.MediaRss;
using GoogleProvider.UI;
using System.Threading;
using System.Collections.Generic;

namespace GoogleProvider
{
    /// <summary>
    /// Both IContentProvider.ProviderID and IShareTarget.ProviderID return _providerID, so the
    /// framework sees the browsing role and the sharing role as the same provider.
    /// </summary>
    public class GoogleProvider : IContentProvider, IShareTarget, IShareTargetProvider, IStatusProvider
    {
        /// <summary>
        /// Matches Login's signature so that Login can run itself again on the main window's thread
        /// through Control.Invoke.
        /// </summary>
        private delegate bool LoginDelegate();

        /// <summary>
        /// The icons are static and shared by all instances; each constructor call replaces them.
        /// </summary>
        internal static Icon _iconSmall = null;
        internal static Icon _iconLarge = null;
        internal static Guid _providerID = new Guid("A33E1535-F33C-4dec-B411-1D887E53368E");

        private PicasaService _service = null;
        private IFramework _framework = null;
        private TreeNode _rootNode = null;
        private MenuStrip _menuStrip = null;
        private GoogleConfig _config = null;

        /// <summary>
        /// Holds items waiting to be uploaded and doubles as the lock object for _sharingThread and
        /// the queue.
        /// </summary>
        private Queue<ViewCollectionItem> _itemsToShare = new Queue<ViewCollectionItem>();
        private Thread _sharingThread = null;
        /// <summary>
        /// Cached album feed of the signed-in user that new albums are inserted into; GenerateView
        /// and ShareThread fill it, and account removal clears it.
        /// </summary>
        private PicasaFeed _albumFeed = null;
        private string _sharingText = "Sharing to Google Picasa";

        /// <summary>
        /// Set by CancelAction and cleared by Share and at thread start; ShareThread reads it under
        /// the lock before taking each item.
        /// </summary>
        private bool _bCancelling = false;

        public GoogleProvider()
        {
            _service = new PicasaService("PhotoBrowser");

            _iconSmall = new Icon(typeof(GoogleProvider), "UI.GooglePicasa.ico");
            // The resource icon is re-created at 16x16, and the 32x32 icon is built from that
            // 16x16 one.
            _iconSmall = new Icon(_iconSmall, 16, 16);
            _iconLarge = new Icon(_iconSmall, 32, 32);
        }

        /// <summary>
        /// Shows the login dialog modally on the main window's thread and returns true only once a
        /// token is obtained and saved. Cancel returns false. Any exception shows a message and
        /// calls Login again, so the dialog keeps reappearing until the sign-in succeeds or the
        /// user cancels.
        /// </summary>
        private bool Login()
        {
            Control mainWindow = Control.FromHandle(_framework.MainWindowHandle);
            if(mainWindow.InvokeRequired)
            {
                // The call is marshalled to the UI thread and its boxed bool result is unboxed
                // here.
                return (bool)mainWindow.Invoke(new LoginDelegate(Login));
            }
            Login login = new Login();
            if (DialogResult.OK == login.ShowDialog(mainWindow))
            {
                try
                {
                    _service.setUserCredentials(login.Username, login.Password);
                    // The token is stored in the config before the null check, so a null reply
                    // replaces a previously saved token in memory without saving, and the method
                    // falls through to return false.
                    _config.Token = _service.QueryAuthenticationToken();
                    if (_config.Token != null)
                    {
                        _config.User = login.Username;
                        // The config is saved before the token is applied to the service, so the
                        // next Initialize restores this same sign-in.
                        _config.Save();
                        _service.SetAuthenticationToken(_config.Token);
                        return true;
                    }
                }
                catch (AuthenticationException e)
                {
                    MessageBox.Show(e.Message);
                    return Login();
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e);
                    MessageBox.Show("There was a problem logging you in. Please check your credentials and try again");
                    return Login();
                }
            }
            return false;
        }

        /// <summary>
        /// Runs on the thread that NodeSelected starts, with the view as its argument, and does
        /// nothing unless a user and token are stored. Query returns null on failure rather than
        /// throwing, and a null or empty feed leaves the view empty.
        /// </summary>
        void GenerateView(object viewObj)
        {
            PicMeView view = (viewObj as PicMeView);
            if (null == view)
                return;
            if (_config.Token == null || null == _config.User)
            {
                return;
            }

            AlbumQuery query = new AlbumQuery();
            query.Uri = new System.Uri(PicasaQuery.CreatePicasaUri(_config.User));
            try
            {
                // Query the Picasa Web service for our query
                _albumFeed = Query(query);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }
            if (_albumFeed != null && _albumFeed.Entries.Count > 0)
            {
                // Expects the GoogleViewGroup that NodeSelected added as the view's first group
                // before starting this thread.
                GoogleViewGroup mainGrp = (GoogleViewGroup)view.Groups[0];

                foreach (PicasaEntry entry in _albumFeed.Entries)
                {
                    mainGrp.AddAlbum(entry, _service);
                }
            }
        }

        string IContentProvider.Name
        {
            get { return "Google Picasa"; }
        }

        Icon IContentProvider.LargeIcon
        {
            get { return _iconLarge; }
        }

        Icon IContentProvider.SmallIcon
        {
            get { return _iconSmall; }
        }

        Guid IContentProvider.ParentProviderID
        {
            get { return new Guid("E8B12E7B-7966-4aa1-BE1F-A30C3ECC633B"); }
        }

        /// <summary>
        /// Every other member reads _framework or _config, so this must run before they are used.
        /// </summary>
        void IContentProvider.Initialize(IFramework framework, TreeNode rootNode, MenuStrip menuStrip)
        {
            _framework = framework;
            _rootNode = rootNode;
            _menuStrip = menuStrip;

            // Load the saved XML files
            _config = GoogleConfig.OpenFrom(framework.ConfigPath + Path.DirectorySeparatorChar + "picasaWeb.xml");

            // The saved token is applied only when both token and user were loaded; otherwise the
            // next NodeSelected or Share prompts for a login.
            if (_config.Token != null && null != _config.User)
                _service.SetAuthenticationToken(_config.Token);
        }


        /// <summary>
        /// When no sign-in is stored, a cancelled login shows no view. Otherwise the empty view is
        /// shown first, and the album query runs on a new thread so it does not hold up the calling
        /// thread.
        /// </summary>
        void IContentProvider.NodeSelected(TreeNode node)
        {
            if (_config.Token == null || null == _config.User)
            {
                if (!Login())
                    return;
            }
            PicMeView view = new PicMeView(_framework.Viewer, ViewMode.CollectionBrowse, node);
            view.AddGroup(new GoogleViewGroup());
            _framework.Viewer.ShowView(view);
            Thread t = new Thread(new ParameterizedThreadStart(GenerateView));
            t.Name = "Generate View for Google Picasa";
            t.Start(view);
        }

        bool IContentProvider.VirtualizedNodes
        {
            get { return false; }
        }

        int IContentProvider.AddChildrenToNode(TreeNode node)
        {
            throw new NotSupportedException();
        }

        void IContentProvider.ShowContextMenu(TreeNode node, Point point)
        {
            // The menu is shown if either a token or a user is stored. Its Cancel item has no
            // handler and simply closes the menu.
            if (_config.Token != null || _config.User != null)
            {
                ContextMenuStrip menu = new ContextMenuStrip();

                ToolStripMenuItem item = new ToolStripMenuItem("Remove Google Picasa Account");
                item.Click += new EventHandler(menu_Click);
                menu.Items.Add(item);
                menu.Items.Add(new ToolStripSeparator());
                menu.Items.Add("Cancel");

                menu.Show(node.TreeView, point);
            }
        }

        void menu_Click(object sender, EventArgs e)
        {
            // Removing the account clears the saved sign-in and the account's album feed, so a
            // share goes to the account signed in next. The service keeps its current token until
            // it is set again.
            _config.User = null;
            _config.Token = null;
            _config.Save();
            _albumFeed = null;
        }

        /// <summary>
        /// Adds a menu entry only for items this provider created. The item travels in the menu
        /// entry's Tag, and locate_Click reads it back from there.
        /// </summary>
        ToolStripMenuItem[] IContentProvider.GetMenuItems(ViewCollectionItem item)
        {
            if ((item as PicasaCollectionItem) == null)
                return null;

            ToolStripMenuItem locate = new ToolStripMenuItem("Locate this photo on Google Picasa");

            locate.Click += new EventHandler(locate_Click);
            locate.Tag = item;

            return new ToolStripMenuItem[] { locate };
        }

        void locate_Click(object sender, EventArgs e)
        {
            PicasaCollectionItem colItem = ((ToolStripMenuItem)sender).Tag as PicasaCollectionItem;
            if (null == colItem)
                return;
            // Opens the photo's alternate (web page) URI with the shell's default handler for that
            // URI.
            System.Diagnostics.Process.Start(colItem.Entry.AlternateUri.ToString());
        }

        Guid IContentProvider.ProviderID
        {
            get { return _providerID; }
        }

        /// <summary>
        /// Returns the media description's value, not the title, whenever the entry and its title
        /// are present; any other item type gives null.
        /// </summary>
        string IContentProvider.GetCaption(ViewCollectionItem item)
        {
            PicasaCollectionItem photoItem = item as PicasaCollectionItem;
            if (photoItem == null)
                return null;

            // Use the caption
            if (photoItem.Entry != null && null != photoItem.Entry.Title)
            {
                return photoItem.Entry.Media.Description.Value;
            }
            return null;
        }

        Image IContentProvider.GetThumbnailImage(ViewCollectionItem item, out bool isCacheable)
        {
            // The item is marked cacheable on every path, including the ones that return null.
            isCacheable = true;

            PicasaCollectionItem photoItem = item as PicasaCollectionItem;
            if (photoItem == null)
                return null;

            // The widest thumbnail is downloaded through the authenticated service and decoded
            // into a Bitmap. Any failure is logged and gives null, including one thrown by
            // findLargestThumbnail.
            try
            {
                string thumbString = findLargestThumbnail(photoItem.Entry.Media.Thumbnails);

                if (null != thumbString)
                {
                    return new Bitmap(_service.Query(new Uri(thumbString)));
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }
            return null;
        }

        Image IContentProvider.GetImage(ViewCollectionItem item)
        {
            PicasaCollectionItem photoItem = item as PicasaCollectionItem;

            if (photoItem == null)
                return null;

            // Items without an entry or media block have no full image to fetch.
            if (photoItem.Entry == null || photoItem.Entry.Media == null)
                return null;

            MediaContent content = photoItem.Entry.Media.Content;

            try
            {
                // The full-size photo URL is read from the media content's url attribute; a
                // missing attribute yields null before any download.
                string url = content.Attributes["url"] as string;
                if (null == url)
                    return null;

                return new Bitmap(_service.Query(new Uri(url)));
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }
            return null;
        }

        byte[] IContentProvider.GetBytes(ViewCollectionItem item)
        {
            PicasaCollectionItem photoItem = item as PicasaCollectionItem;

            if (photoItem == null)
                return null;

            if (photoItem.Entry == null || photoItem.Entry.Media == null)
                return null;

            MediaContent content = photoItem.Entry.Media.Content;
            try
            {
                string url = content.Attributes["url"] as string;
                if (null == url)
                    return null;
                // The cache name comes from the same URL, so GetFile finds this file later.
                string cachedFile = GetCachedFilename(photoItem);

                Directory.CreateDirectory(CachePath);

                // The photo is first written to a part file that becomes the cache file once
                // complete, then read back to produce the returned bytes, so GetFile can later
                // serve it from disk. Any exception closes the streams and returns null.
                using (FileStream localFileStream = File.Open(cachedFile + ".part", FileMode.Create, FileAccess.Write))
                using (Stream webStream = _service.Query(new Uri(url)))
                {
                    BinaryWriter writer = new BinaryWriter(localFileStream);
                    byte[] buffer = new byte[1024];
                    int bytesRead = 0;
                    int totalBytesRead = 0;
                    while ((bytesRead = webStream.Read(buffer, 0, 1024)) > 0)
                    {
                        writer.Write(buffer, 0, bytesRead);
                        totalBytesRead += bytesRead;
                    }
                    writer.Close();
                    localFileStream.Close();
                }
                // File.Move throws if the destination exists, so an older cache file is deleted
                // first; File.Delete does not throw when the file is missing.
                File.Delete(cachedFile);
                File.Move(cachedFile + ".part", cachedFile);

                // Open the current file
                using (FileStream fs = File.OpenRead(cachedFile))
                {
                    byte[] readBytes = new byte[fs.Length];
                    fs.Read(readBytes, 0, readBytes.Length);
                    return readBytes;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }
            return null;

        }

        /// <summary>
        /// Serves the cached file if one exists. Otherwise it downloads through GetBytes, only for
        /// the side effect of writing the cache, and discards the returned bytes. It returns null
        /// if the download left no file.
        /// </summary>
        string IContentProvider.GetFile(ViewCollectionItem item)
        {
            PicasaCollectionItem photoItem = item as PicasaCollectionItem;

            if (photoItem == null)
                return null;

            string cachedFile = GetCachedFilename(photoItem);
            if (File.Exists(cachedFile))
                return cachedFile;
            ((IContentProvider)this).GetBytes(item);
            if (File.Exists(cachedFile))
                return cachedFile;
            else
                return null;
        }

        bool IContentProvider.Delete(ViewCollectionItem item)
        {
            return false;
        }

        DataObject IContentProvider.GetDataObject(ViewCollectionItem item)
        {
            return new DataObject(item as PicasaCollectionItem);
        }

        void IContentProvider.Drop(DataObject data, System.Drawing.Point point, TreeNode node)
        {
        }

        bool IContentProvider.IsEditable(EditableField[] fields, ViewCollectionItem item)
        {
            return false;
        }

        void IContentProvider.Edit(EditableField field, ViewCollectionItem item, object updatedData, EncoderParameters encParms)
        {
            throw new NotSupportedException();
        }

        void IContentProvider.Closing()
        {
        }

        /// <summary>
        /// Picks the thumbnail with the largest width. For widths 72, 144 and 288 it returns the
        /// 288 URL, and a tie keeps the first. An empty collection, or widths that are all 0 or
        /// less, leave thumb null and the last line throws. A missing or non-numeric width makes
        /// int.Parse throw. The caller catches both.
        /// </summary>
        private string findLargestThumbnail(ThumbnailCollection collection)
        {
            MediaThumbnail thumb = null;
            int maxWidth = 0;
            foreach (MediaThumbnail current in collection)
            {
                int width = int.Parse(current.Attributes["width"] as string);
                if (width > maxWidth)
                {
                    thumb = current;
                    maxWidth = width;
                }
            }
            return thumb.Attributes["url"] as string;
        }

        /// <summary>
        /// The file name is the URL's string hash code in decimal, which can be negative, so equal
        /// URLs map to the same file and two URLs with equal hashes share one.
        /// </summary>
        private string GetCachedFilename(PicasaCollectionItem item)
        {
            string url = item.Entry.Media.Content.Attributes["url"] as string;

            return CachePath + Path.DirectorySeparatorChar + (url.GetHashCode()).ToString();
        }

        private string CachePath
        {
            get
            {
                // Lives beside picasaWeb.xml under the framework's config path.
                return _framework.ConfigPath + Path.DirectorySeparatorChar + "PicasaCache";
            }
        }



        /// <summary>
        /// Writes bytes straight to the cache path, with no part file, replacing any existing file.
        /// Errors are only logged, and the finally block closes the stream.
        /// </summary>
        private void WriteToCache(PicasaCollectionItem item, byte[] bytes)
        {
            string path = GetCachedFilename(item);

            FileStream fs = null;
            try
            {
                Directory.CreateDirectory(CachePath);
                fs = File.Open(path, FileMode.Create, FileAccess.Write);
                fs.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }
            finally
            {
                if (null != fs)
                {
                    fs.Close();
                    fs = null;
                }
            }
        }


        public override string ToString()
        {
            return "Google Picasa";
        }

        #region IShareTarget Members

        /// <summary>
        /// The explicit interface member forwards to the public override, so both return the same
        /// display name.
        /// </summary>
        string IShareTarget.ToString()
        {
            return ToString();
        }

        Guid IShareTarget.ProviderID
        {
            get { return _providerID; }
        }

        #endregion

        #region IShareTargetProvider Members

        /// <summary>
        /// Offers this provider as the only share target while a user and token are stored, and
        /// returns null otherwise.
        /// </summary>
        IShareTarget[] IShareTargetProvider.ShareTargets
        {
            get 
            {
                if (_config.User != null && _config.Token != null)
                    return new IShareTarget[] { this };
                else
                    return null;
            }
        }

        /// <summary>
        /// Only the provider's root tree node maps to a share target.
        /// </summary>
        IShareTarget IShareTargetProvider.GetShareTarget(TreeNode node)
        {
            if (node == _rootNode)
                return this;
            return null;
        }

        void IShareTargetProvider.Share(ViewCollectionItem item, IShareTarget[] targets, string message)
        {
            // Only a share aimed at exactly this one target is handled; any other target list is
            // ignored.
            if (targets.Length != 1 || targets[0] != this)
                return;
            if (_config.User == null || _config.Token == null)
            {
                if (!Login())
                    return;
            }
            // A share after a cancel is sent, by the running thread or a new one.
            lock (_itemsToShare)
            {
                _itemsToShare.Enqueue(item);
                _bCancelling = false;
            }
            // Status items are counted per photo so that they match ShareThread's per-photo
            // ActionsCompleted calls. A collection of 5 photos adds 5 items, and the thread
            // reports 5 completions.
            int actions = 1;
            if (item is ViewCollection)
                actions = ((ViewCollection)item).Items.Length;
            _framework.StatusManager.AddStatusItems(this, _sharingText, actions);
            
            // Only one share thread runs at a time; a running thread picks up newly queued items.
            // The share thread lets go of the field under the same lock once it takes no more.
            lock (_itemsToShare)
            {
                if(_sharingThread == null || !_sharingThread.IsAlive)
                {
                    _sharingThread = new Thread(ShareThread);
                    _sharingThread.Name = "Sharing to Google Picasa";
                    _sharingThread.Start();
                }
            }
        }

        private PicasaFeed Query(KindQuery query)
        {
            return Query(query, true);
        }

        /// <summary>
        /// Retries once after a fresh login when the server replies "Token expired". The retry
        /// passes false so that a second expiry cannot loop. Any other failure is logged and
        /// returns null.
        /// </summary>
        private PicasaFeed Query(KindQuery query, bool loginOnFail)
        {
            PicasaFeed ret = null;
            try
            {
                ret = _service.Query(query);
            }
            catch (GDataRequestException e)
            {
                Debug.WriteLine(e);
                if (e.ResponseString == "Token expired" && loginOnFail)
                {
                    if(Login())
                    {
                        ret = Query(query, false);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }
            return ret;
        }

        /// <summary>
        /// Drains the queue one item at a time. A collection becomes one new album holding all its
        /// photos, and a single photo gets its own album. The loop ends when the queue is empty or
        /// a cancel is seen.
        /// </summary>
        private void ShareThread()
        {
            _bCancelling = false;
            while (true)
            {
                ViewCollectionItem item;
                // The check, the dequeue and the clearing of the field that lets the next Share
                // start a fresh thread all hold the lock that Share and CancelAction take, so an
                // item that Share queues is either taken here or gets a new thread.
                lock (_itemsToShare)
                {
                    if (_itemsToShare.Count == 0 || _bCancelling)
                    {
                        _sharingThread = null;
                        break;
                    }
                    item = _itemsToShare.Dequeue();
                }
                ViewCollectionItem[] items = null;
                ViewCollection collection = null;
                if (item is ViewCollection)
                {
                    collection = (item as ViewCollection);
                    items = collection.Items;
                }
                else
                {
                    items = new ViewCollectionItem[] { item };
                }
                // The album is created public with comments enabled. A collection's title adds
                // today's date in year-month-day form.
                AlbumEntry newAlbum = new AlbumEntry();

                AlbumAccessor access = new AlbumAccessor(newAlbum);
                access.Access = "public";
                access.CommentingEnabled = true;

                if (collection != null)
                {
                    newAlbum.Title.Text = "Shared from PicMe on " + DateTime.Now.ToString("yyyy'-'MM'-'dd");
                }
                else
                {
                    newAlbum.Title.Text = "Shared from PicMe";
                }
                // A failed album feed query, album insert or photo feed query leaves no album to
                // post to: its photos are then counted without being sent.
                Uri postUri = null;
                try
                {
                    // The cached album feed is reused when present and queried for the stored user
                    // only when it is null.
                    if(_albumFeed == null)
                    {
                        AlbumQuery albumQuery = new AlbumQuery();
                        albumQuery.Uri = new System.Uri(PicasaQuery.CreatePicasaUri(_config.User));

                        _albumFeed = Query(albumQuery);
                    }
                    // Inserting into the album feed returns the new album entry. Its FeedUri gives
                    // the album's photo feed, whose Post link is the upload address used below.
                    PicasaEntry entry = _service.Insert(_albumFeed, newAlbum) as PicasaEntry;
                    PicasaFeed feed = Query(new PhotoQuery(entry.FeedUri));
                    postUri = new Uri(feed.Post);
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e);
                }

                foreach(ViewCollectionItem innerItem in items)
                {
                    // Bytes come from the provider that owns each inner item, so photos from other
                    // providers can be uploaded; an unknown provider means the photo is skipped.
                    IContentProvider iProvider = _framework.GetContentProvider(innerItem.ProviderID);
                    if (null != iProvider && null != postUri)
                    {
                        byte[] bytes = iProvider.GetBytes(innerItem);
                        if (bytes != null)
                        {
                            MemoryStream stream = new MemoryStream(bytes);
                            // Every upload is sent as image/jpeg whatever the source format is,
                            // and the photo's name is used as the slug. A failed upload is counted
                            // like a skipped one.
                            try
                            {
                                _service.Insert(postUri, stream, "image/jpeg", innerItem.Name);
                            }
                            catch (Exception e)
                            {
                                Debug.WriteLine(e);
                            }
                        }
                    }
                    // Progress is reported once per photo whether it was uploaded, skipped or
                    // failed, so the status count always reaches the number added in Share.
                    _framework.StatusManager.ActionsCompleted(this, _sharingText, 1.0f);
                }
            }
        }        
        #endregion

        #region IStatusProvider Members

        /// <summary>
        /// The action name is ignored. The flag stops the share thread at its next queue check, and
        /// the queue is emptied. Photos of the item already being uploaded are still sent.
        /// </summary>
        void IStatusProvider.CancelAction(string action)
        {
            _bCancelling = true;
            lock (_itemsToShare)
            {
                _itemsToShare.Clear();
            }
        }

        #endregion
    }
}
