/*
 * Connects Flickr to the host framework as a tree source, a share target and a status source.
 * Initialize loads the stored token and creates the local cache folder. Expanding or selecting a
 * node checks the token, prompting sign-in if needed, then lists contacts as child nodes or fills
 * a view with collections on a background thread. A single FlickrNet client in _f is created
 * lazily and shared by all calls, and it is reset whenever the token changes. Shared items go onto
 * a locked queue that one upload thread drains, and that thread reports progress to the status
 * manager.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PicMeFramework;
using System.IO;
using System.Collections;
using FlickrProvider.UI;
using System.Collections.Generic;
using System.Threading;

namespace FlickrProvider
{
	public class FlickrProvider : IContentProvider, IShareTargetProvider, IShareTarget, IStatusProvider
	{
		/// <summary>
		/// Stamped on every collection and item made here and returned as ProviderID; UploadItem
		/// looks up the owning provider of an item by this value.
		/// </summary>
		internal static readonly Guid FlickrProviderID = new Guid("8310C315-5BB5-4cda-B4B8-6B236CA5F55D");		

		private IFramework _framework;	
		private TreeNode _rootNode;
		private MenuStrip _menuStrip;
		private Icon _icon;

		#region constructor
		public FlickrProvider()
		{			
			// Loads the embedded icon resource, then replaces it with a 16x16 copy that serves as
			// both the large and the small icon.
			_icon = new Icon(typeof(FlickrProvider), "UI.Flickr.ico");
			_icon = new Icon(_icon, new Size(16, 16));
		}
		#endregion

		#region IContentProvider Members

		public string Name
		{
			get
			{
				return "Flickr";
			}
		}

		public Guid ParentProviderID
		{
			get
			{
				return new Guid("E8B12E7B-7966-4aa1-BE1F-A30C3ECC633B");
			}
		}

		public Icon LargeIcon
		{
			get
			{
				return _icon;
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return _icon;
			}
		}

		private FlickrConfig _config;
		/// <summary>
		/// Created lazily by Connect and set back to null whenever the token changes, so the next
		/// Connect builds a client that uses the new token.
		/// </summary>
		private FlickrNet.Flickr _f;
		private string _flickrCachePath;
		
		/// <summary>
		/// Holds every view opened by NodeSelected, so that deletions can be pushed to all of their
		/// groups.
		/// </summary>
		private List<PicMeView> _views = new List<PicMeView>();
		
		/// <summary>
		/// Must run before the other members, which read _config, _framework and the cache path set
		/// here. CreateDirectory does nothing when the folder already exists.
		/// </summary>
		public void Initialize(IFramework framework, TreeNode rootNode, MenuStrip menuStrip)
		{
			_framework = framework;
			_rootNode = rootNode;
			_menuStrip = menuStrip;

			_config = FlickrConfig.OpenFrom(_framework.ConfigPath + Path.DirectorySeparatorChar + "Flickr.xml");

			_flickrCachePath = _framework.ConfigPath + Path.DirectorySeparatorChar + "FlickrCache";
			Directory.CreateDirectory(_flickrCachePath);		
		}

		/// <summary>
		/// Do we have a valid token
		/// </summary>
		private bool ValidToken
		{
			get
			{
				if(_config == null || _config.Token == null)
				{
					return false;
				}
				
				if(Connect() == false)
				{
					return true;
				}				

				try
				{
					// This calls Flickr over the network. Only error 98 returns false; any other
					// failure leaves the result true.
					_f.TestLogin();					
				}
				catch(FlickrNet.FlickrException fEx)
				{					
					if(fEx.Code == 98)	// token is invalid
					{
						return false;
					}
				}
				catch(Exception ex)
				{					
				}
				return true;
			}
		}

		public void NodeSelected(System.Windows.Forms.TreeNode node)
		{
			// The null check short-circuits, so ValidToken's network call is skipped when there is
			// no token at all.
			if(_config.Token == null || ValidToken == false)
			{
				// A sign-in here loads the contacts, in place of the expand placeholder or of the one
				// that a cancelled sign-in on expanding took away.
				if(Authorize())
				{
					_rootNode.Nodes.Clear();
					AddChildrenToNode(_rootNode);
				}
			}

			// Still having no token means sign-in was cancelled, so nothing is shown.
			if(_config.Token == null)
			{
				return;
			}

			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			if(Connect() == true)
			{
				string userId = null;

				// A node not tagged with a Contact leaves userId null, which makes PopulateView
				// list the signed-in user's own sets plus the photos that are in no set.
				if(node.Tag is FlickrNet.Contact)
				{
					userId = ((FlickrNet.Contact) node.Tag).UserId;
				}
				
				// The view is shown at once with an empty group and filled in the background; its
				// Tag carries userId to the worker.
				FlickrViewGroup group = new FlickrViewGroup();
				PicMeView view = new PicMeView(_framework.Viewer, ViewMode.CollectionBrowse, node);
				view.Tag = userId;
				_views.Add(view);

				view.AddGroup(group);
				
				_framework.Viewer.ShowView(view);

				Thread t = new Thread(new ParameterizedThreadStart(PopulateView));
				t.Name = "Populating View";
				t.Start(view);
			}

			// The wait cursor covers only the set-up, not the background fetch.
			Cursor.Current = oldCursor;
		}

		private void PopulateView(object viewObj)
		{
			try
			{
				PicMeView view = (PicMeView) viewObj;

				string userId = view.Tag as string;

				FlickrViewGroup group = null;

				// Reuses the group that NodeSelected added; the else branch covers a view that has
				// none.
				if(view.Groups.Length > 0)
				{
					group = (FlickrViewGroup) view.Groups[0];

				}
				else
				{
					group = new FlickrViewGroup();
					view.AddGroup(group);
				}

				FlickrNet.Photoset[] setColl = _f.PhotosetsGetList(userId).PhotosetCollection;

				FlickrNet.Photos photosNoSet = null;
				if(userId == null)
				{
					// This first request is used only for its totals; the photos are fetched again
					// page by page below.
					photosNoSet = _f.PhotosGetNotInSet(0, 0, FlickrNet.PhotoSearchExtras.All);
				}
				
				foreach(FlickrNet.Photoset photoset in setColl)
				{	
					// Starting from an empty Photoset means a failed fetch leaves PhotosetId null,
					// and that set is then skipped.
					FlickrNet.Photoset set = new FlickrNet.Photoset();
					
					try
					{
						set = _f.PhotosetsGetPhotos(photoset.PhotosetId);
					}
					catch(Exception ex)
					{}

					if(set.PhotosetId != null)
					{
						// build collection and add items
						FlickrCollection collection = new FlickrCollection(set);
						group.AddCollection(collection);
					}
				}

				if(photosNoSet != null && photosNoSet.TotalPhotos > 0)
				{
					// add a default collection with 
					FlickrCollection collection = new FlickrCollection();

					// With TotalPages 3, pages 1, 2 and 3 are requested, and photoIdx keeps
					// counting across them, so names run on instead of restarting on each page.
					List<FlickrCollectionItem> items = new List<FlickrCollectionItem>((int) photosNoSet.TotalPhotos);
					int pageCount = (int) photosNoSet.TotalPages;
					int photoIdx = 0;
					for(int pageNum = 1; pageNum <= pageCount; ++pageNum)
					{
						try
						{
							photosNoSet = _f.PhotosGetNotInSet(0, pageNum, FlickrNet.PhotoSearchExtras.All);
						}
						catch(Exception ex)
						{
							// A failed page is skipped; later pages still load and the numbering
							// continues.
							photosNoSet = null;
						}

						if(photosNoSet != null)
						{
							foreach(FlickrNet.Photo photo in photosNoSet.PhotoCollection)
							{
								items.Add(new FlickrCollectionItem(photo, "Photo From Flickr", ++photoIdx));
							}
						}
					}

					// The Items setter makes this collection the parent of every item.
					collection.Items = items.ToArray();

					group.AddCollection(collection);
				}
			}
			catch(Exception ex)
			{}
		}

		/// <summary>
		/// Creates the shared client only while _f is null, using the stored token. Once a client
		/// exists, the result is true without contacting Flickr.
		/// </summary>
		private bool Connect()
		{
			try
			{
				if(_f == null)
				{
					_f = new FlickrNet.Flickr(Resource1.FlickrApiKey, 
						Resource1.FlickrSharedSecret, 
						_config.Token);
				}
			}
			catch(FlickrNet.FlickrException fEx)
			{				
				if(fEx.Code == 0)
				{
					return false;
				}
			}
			catch(Exception ex)
			{
				System.Console.WriteLine(ex.Message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// The token is cleared and saved before the dialog, so a cancelled sign-in leaves no token
		/// stored. On OK the new token is saved and _f is reset, so Connect builds a client with
		/// it.
		/// </summary>
		private bool Authorize()
		{			
			_config.Token = null;
			_config.Save();

			FlickrAuthorization auth = new FlickrAuthorization(_config);
			if((DialogResult.OK == auth.ShowDialog(Control.FromHandle(_framework.MainWindowHandle))))
			{
				_config.Token = auth.Token;
				_config.Save();
				
				_f = null;
				return true;
			}

			return false;
		}

		public bool VirtualizedNodes
		{
			get
			{
				return true;
			}
		}

		public int AddChildrenToNode(System.Windows.Forms.TreeNode node)
		{
			if(node == null)
			{
				return 0;
			}

			// May show the sign-in dialog; if it is refused, the node gets no children.
			if(_config.Token == null || ValidToken == false)
			{
				if(Authorize() == false)
				{
					return 0;
				}
			}

			int nodeCnt = 0;
			
			// Only the root node, whose Tag is this provider, gets children: one per contact, each
			// tagged with its Contact for NodeSelected. Other nodes return 0.
			if(node.Tag == this && Connect() == true)
			{								
				FlickrNet.Contacts contacts = _f.ContactsGetList();

				if(contacts == null)
				{
						return 0;
				}

				if(contacts.ContactCollection != null)
				{
					foreach(FlickrNet.Contact contact in contacts.ContactCollection)
					{
						TreeNode contactNode = new TreeNode(contact.UserName);
						contactNode.Tag = contact;
						node.Nodes.Add( contactNode);
						nodeCnt++;
					}
				}
			}

			return nodeCnt;
		}

		public void ShowContextMenu(System.Windows.Forms.TreeNode node, System.Drawing.Point point)
		{
			if(node.Tag == this || node.Tag is FlickrNet.Contact)
			{
				// The menu is offered only while a token is stored.
				if(_config.Token != null)
				{
					ContextMenuStrip cms = new ContextMenuStrip();

					ToolStripMenuItem closeFlickrAccount = new ToolStripMenuItem("Remove Flickr Account");
					closeFlickrAccount.Click += new EventHandler(closeFlickrAccount_Click);
					cms.Items.Add(closeFlickrAccount);
					cms.Items.Add(new ToolStripSeparator());
					cms.Items.Add("Cancel");
					cms.Show(node.TreeView, point);
				}
			}
		}

		/// <summary>
		/// Signs out locally: the token is cleared and saved, the client is dropped, and the root
		/// collapses back to a single VirtualTreeNode, so expanding it again goes through
		/// AddChildrenToNode.
		/// </summary>
		private void closeFlickrAccount_Click(object sender, EventArgs e)
		{
			_config.Token = null;
			_config.Save();

			_f = null;

			_rootNode.Collapse();
			_rootNode.Nodes.Clear();
			_rootNode.Nodes.Add(new VirtualTreeNode());
		}

		public System.Windows.Forms.ToolStripMenuItem [] GetMenuItems(PicMeFramework.ViewCollectionItem item)
		{
			List<ToolStripMenuItem> items = new List<ToolStripMenuItem>();

			if(item is FlickrCollectionItem)
			{
				FlickrCollectionItem foItem = (FlickrCollectionItem) item;
				
				// delete photo
				System.Windows.Forms.ToolStripMenuItem deletePhoto = new System.Windows.Forms.ToolStripMenuItem();
				deletePhoto.Text = "Remove Photo from Flickr";
				deletePhoto.Tag = foItem;
				deletePhoto.Click += new System.EventHandler(removeItem_Click);
				items.Add(deletePhoto);

				// The set entry appears only when the parent holds more than one item. Its Tag is
				// the collection, which removeItem_Click tells apart from a single item by its
				// type.
				if(item.ParentCollection != null && item.ParentCollection.Items.Length > 1)
				{
					ToolStripMenuItem deleteSet = new ToolStripMenuItem();
					deleteSet.Text = "Remove Photoset from Flickr";
					deleteSet.Tag = foItem.ParentCollection;
					deleteSet.Click += new EventHandler(removeItem_Click);
					items.Add(deleteSet);
				}

				ToolStripMenuItem visit = new ToolStripMenuItem();
				visit.Text = "Go to this photo on the Flickr website";
				visit.Tag = foItem;
				visit.Click += new EventHandler(visitWebsite_Click);
				items.Add(visit);				
			}
			
			return items.ToArray();
		}

		private void visitWebsite_Click(object sender, EventArgs e)
		{
			// The clicked menu entry carries the item in its Tag; a missing item, photo or URL
			// ends the handler without action.
			ToolStripMenuItem mItem = sender as ToolStripMenuItem;

			if(mItem == null)
			{
				return;
			}

			FlickrCollectionItem item = mItem.Tag as FlickrCollectionItem;
			if(item == null || item.Photo == null || item.Photo.WebUrl == null)
			{
				return;
			}

			try
			{
				System.Diagnostics.Process.Start(item.Photo.WebUrl);
			}
			catch(Exception ex)
			{}
		}

		private void removeItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem mItem = sender as ToolStripMenuItem;

			if(mItem == null)
			{
				return;
			}
		
			// Dispatches on the Tag type set by GetMenuItems.
			if(mItem.Tag is FlickrCollection)
			{
				RemoveCollection((FlickrCollection) mItem.Tag);
			}
			else if(mItem.Tag is FlickrCollectionItem)
			{
				RemoveItem((FlickrCollectionItem) mItem.Tag);				
			}
		}

		private void RemoveItem(FlickrCollectionItem item)
		{
			try
			{
				// The photo is deleted on Flickr before any view is touched, so if the delete
				// throws, every view keeps the item.
				if(Connect() && item != null && item.Photo != null)
				{
					_f.PhotosDelete(item.Photo.PhotoId);
								
					foreach(PicMeView view in _views)
					{
						foreach(PicMeViewGroup group in view.Groups)
						{
							((FlickrViewGroup) group).ItemRemoved(item);
						}
					}					
				}
			}
			catch(Exception ex)
			{}
			
		}		

		private void RemoveCollection(FlickrCollection collection)
		{		
			try
			{
				// Every photo is deleted through RemoveItem, which updates the views per photo;
				// afterwards the collection itself is removed from each group. Each item must be a
				// FlickrCollectionItem for the cast.
				if(Connect() && collection != null && collection.Items != null)
				{
					// remove all items
					foreach(ViewCollectionItem vcItem in collection.Items)
					{
						RemoveItem((FlickrCollectionItem) vcItem);
					}									

					foreach(PicMeView view in _views)
					{
						foreach(PicMeViewGroup group in view.Groups)
						{
							((FlickrViewGroup) group).CollectionRemoved(collection);
						}
					}
				}
			}
			catch(Exception ex)
			{}			
		}

		#endregion

		#region IContentProvider Members
		public Guid ProviderID
		{
			get
			{
				return FlickrProviderID;
			}
		}

		/// <summary>
		/// Returns the raw Flickr title, which can be empty even when the item's Name fell back to
		/// a set-based label; items from other providers give null.
		/// </summary>
		public string GetCaption(PicMeFramework.ViewCollectionItem item)
		{
			if(item is FlickrCollectionItem)
			{
				FlickrCollectionItem foItem = (FlickrCollectionItem) item;
				if(foItem.Photo != null)
				{
					return foItem.Photo.Title;
				}
			}

			return null;
		}

		/// <summary>
		/// isCacheable is set to true on every path, including when no image comes back.
		/// </summary>
		public System.Drawing.Image GetThumbnailImage(PicMeFramework.ViewCollectionItem item, out bool isCacheable)
		{
			Image img = null;
			isCacheable = true;

			if(item is FlickrCollectionItem)
			{
				FlickrCollectionItem foItem = (FlickrCollectionItem) item;
				if(foItem.Photo != null)
				{
					img = GetFlickrImage(foItem.Photo.ThumbnailUrl);
				}
			}

			return img;
		}

		/// <summary>
		/// Downloads through the shared client and decodes with embedded colour management off;
		/// returns null when not connected or when the download or decode fails.
		/// </summary>
		private Image GetFlickrImage(string flickrUrl)
		{
			if(Connect() == false)
			{
				return null;
			}
			
			Image img = null;

			try
			{
				img = System.Drawing.Image.FromStream(_f.DownloadPicture(flickrUrl), false);
			}
			catch(Exception ex)
			{
				System.Console.WriteLine(ex.Message);
				img = null;
			}

			return img;
		}

		public System.Drawing.Image GetImage(ViewCollectionItem item)
		{
			Image img = null;

			if(item is FlickrCollectionItem)
			{
				FlickrCollectionItem foItem = (FlickrCollectionItem) item;
				if(foItem.Photo != null && Connect())
				{
					FlickrNet.Sizes sizes = null;
					// A photo gone from Flickr or a failed request gives no image, as for thumbnails.
					try
					{
						sizes = _f.PhotosGetSizes(foItem.Photo.PhotoId);
					}
					catch(Exception ex)
					{
						System.Console.WriteLine(ex.Message);
						return null;
					}

					FlickrNet.Size size = null;
					foreach(FlickrNet.Size sz in sizes.SizeCollection)
					{
						if(size == null)
						{
							size = sz;
						}

						if(sz.Height > size.Height && sz.Label != "Original")
						{
							size = sz;
						}
					}

					if(size != null)
					{
						img = GetFlickrImage(size.Source);
					}
				}
			}

			return img;
		}

		/// <summary>
		/// Fetches the original file when Flickr reports an original format, otherwise the large
		/// size; the buffer is sized from the stream's Length. Returns null when not connected or
		/// on failure.
		/// </summary>
		public byte[] GetBytes(ViewCollectionItem item)
		{
			if(Connect() == false)
			{
				return null;
			}

			Byte[] retBytes = null;

			if(item is FlickrCollectionItem)
			{
				FlickrCollectionItem foItem = (FlickrCollectionItem) item;
				if(foItem.Photo != null)
				{
					try
					{
						Stream imgStream = null;
						if(foItem.Photo.OriginalFormat != null && foItem.Photo.OriginalFormat.Length > 0)
						{
							imgStream = _f.DownloadPicture(foItem.Photo.OriginalUrl);
						}
						else
						{
							imgStream = _f.DownloadPicture(foItem.Photo.LargeUrl);
						}

						retBytes = new byte[imgStream.Length];
						imgStream.Read(retBytes, 0, retBytes.Length);
					}
					catch(Exception ex)
					{}
				}
			}

			return retBytes;
		}

		/// <summary>
		/// Serves the cached file when one exists; otherwise it downloads through GetBytes and
		/// writes the bytes to the cache. Returns null if nothing could be fetched.
		/// </summary>
		public string GetFile(ViewCollectionItem item)
		{
			string path = null;

			if(item is FlickrCollectionItem)
			{
				FlickrCollectionItem foItem = (FlickrCollectionItem) item;
				if(foItem.Photo != null)
				{				
					// we have a path already?
					string cachedFilename = GetCachedFilename(foItem.Photo);
					if(File.Exists(cachedFilename))
					{
						path = cachedFilename;
					}
					else
					{
						try
						{
							// put the bytes in a file
							byte[] bytes = GetBytes(item);
							if(bytes != null)
							{
								FileStream fs = File.Create(cachedFilename);
								fs.Write(bytes, 0, bytes.Length);
								fs.Close();
								path = cachedFilename;
							}
						}
						catch(Exception ex)
						{}
					}					
				}
			}

			return path;
		}	
		
		/// <summary>
		/// Cache files are named by the hash code of the photo ID, with no extension.
		/// </summary>
		private string GetCachedFilename(FlickrNet.Photo photo)
		{
			return _flickrCachePath + Path.DirectorySeparatorChar + photo.PhotoId.GetHashCode();
		}
		#endregion

		public bool Delete(PicMeFramework.ViewCollectionItem item)
		{
			if(item is FlickrCollectionItem)
			{
				FlickrCollectionItem foItem = (FlickrCollectionItem) item;

				FlickrNet.Photo photo = foItem.Photo;			
			}

			return true;
		}

		/// <summary>
		/// For drag and drop, the item itself is wrapped; other kinds of item give null.
		/// </summary>
		public DataObject GetDataObject(PicMeFramework.ViewCollectionItem item)
		{
			// drag from the view to the source
			if(item is FlickrCollectionItem)
			{
				return new DataObject(item);
			}

			return null;
		}

		public void Drop(DataObject data, System.Drawing.Point point, System.Windows.Forms.TreeNode node)
		{			
		}
		
		private bool _bClosing;

		/// <summary>
		/// The flag stops SendThread before its next queued item, and the running sender, if any,
		/// is then aborted.
		/// </summary>
		public void Closing()
		{		
			_bClosing = true;
			// The sending thread clears the field when it ends, so it is read once.
			Thread sendingThread = _sendingThread;
			if(sendingThread != null)
			{
				sendingThread.Abort();
			}
		}
		
		public bool IsEditable(EditableField[] field, ViewCollectionItem item)
		{
			return false;
		}

		public void Edit(EditableField field, ViewCollectionItem item, object updatedData, System.Drawing.Imaging.EncoderParameters encParm)
		{			
		}
		
		private List<Thread> _threads = new List<Thread>();
		/// <summary>
		/// Offers this provider as the only target while a token is stored, and null otherwise.
		/// </summary>
		public IShareTarget[] ShareTargets
		{			
			get
			{
				if(_config.Token != null)
				{
					return new IShareTarget[] { this };
				}

				return null;
			}
		}

		/// <summary>
		/// Only the root node accepts shares.
		/// </summary>
		public IShareTarget GetShareTarget(TreeNode node)
		{
			if(node == _rootNode)
			{
				return this;
			}

			return null;
		}

		private Queue<ViewCollectionItem> _itemsToShare = new Queue<ViewCollectionItem>();		
		private string _sharingWithFlickrString = "Sending Photos to Flickr";

		/// <summary>
		/// Accepted only when this provider is the single target. A collection counts as its item
		/// count for status, e.g. a set of 12 adds 12, which matches the one ActionsCompleted per
		/// uploaded file in UploadItem.
		/// </summary>
		public void Share(ViewCollectionItem item, IShareTarget[] targets, string message)
		{
			if(targets != null && targets.Length == 1 && targets[0] == this)
			{
				if(_config.Token == null)
				{
					if(Authorize() == false)
					{
						return;
					}
				}

				// enqueue the item to share
				int cnt = 0;
				if(item is ViewCollection)
				{
					ViewCollection coll = (ViewCollection) item;
					cnt = coll.Items.Length;
				}
				else
				{
					cnt = 1;
				}

				lock(_itemsToShare)
				{
					_itemsToShare.Enqueue(item);	
				}

				// Status is registered before the thread starts, so the total is in place when
				// completions arrive.
				_framework.StatusManager.AddStatusItems(this, _sharingWithFlickrString, cnt);
				
				StartSending();
			}
		}

		private Thread _sendingThread = null;

		private void StartSending()
		{
			// Only one sending thread runs at a time; a new one starts only when none is alive or
			// the running one has let go of the field, which it does under the same lock.
			lock(_itemsToShare)
			{
				if(_sendingThread == null || _sendingThread.IsAlive == false)
				{
					_sendingThread = new Thread(new ThreadStart(SendThread));
					_sendingThread.Name = "Flickr Plugin Sending Thread";
					_sendingThread.Start();
				}
			}
		}

		private void SendThread()
		{
			// The loop ends when the queue is empty or the plug-in is closing; items enqueued
			// later start a new thread. The check, the dequeue and the clearing of the field hold
			// the lock that Share takes, so a queued item is either taken here or gets a new thread.
			while(_bClosing == false)
			{
				ViewCollectionItem item;
				lock(_itemsToShare)
				{
					if(_itemsToShare.Count == 0)
					{
						_sendingThread = null;
						break;
					}
					item = _itemsToShare.Dequeue();
				}

				// A failure with one queued item leaves the next ones to be sent.
				try
				{
					if(item is ViewCollection)
					{
						// create a flickr set add all the pictures to it
						UploadCollection((ViewCollection) item);
					}
					else // just a normal item
					{
						// upload to flickr
						UploadItem(item);
					}
				}
				catch(Exception ex)
				{}
			}
		}

		/// <summary>
		/// Uploads each item, then creates a photoset whose primary photo is the first successful
		/// upload and adds the rest to it. If no upload succeeds, no set is made; an empty name
		/// gets a dated default.
		/// </summary>
		private void UploadCollection(ViewCollection collection)
		{
			if(Connect())
			{
				List<string> pics = new List<string>(collection.Items.Length);
			
				foreach(ViewCollectionItem item in collection.Items)
				{
					string picId = UploadItem(item);

					if(picId != null)
					{
						pics.Add(picId);
					}					
				}

				if(pics.Count > 0)
				{
					string sName = collection.Name;
					
					if(sName == null || sName.Length <= 0)
					{
						sName = "Uploaded From PicMe on " + DateTime.Now.Date.ToString("yyyy'-'MM'-'dd");
					}

					
					FlickrNet.Photoset photoSet = _f.PhotosetsCreate( sName, pics[0]);

					if(photoSet != null)
					{
						for(int i = 1; i < pics.Count; ++i)
						{
							_f.PhotosetsAddPhoto(photoSet.PhotosetId, pics[i]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Asks the item's own provider for a local file (for Flickr items this is the cache),
		/// uploads it and returns the new photo ID, or null if no file was available or the upload
		/// failed.
		/// </summary>
		private string UploadItem(ViewCollectionItem item)
		{
			// upload to flickr
			string picId = null;

			if(Connect())
			{
				IContentProvider cp = _framework.GetContentProvider(item.ProviderID);

				if(cp != null)
				{
					string file = cp.GetFile(item);
					
					if(file != null && File.Exists(file))
					{
						try
						{
							picId = _f.UploadPicture(file);	
						}
						catch(Exception ex)
						{}
					}
				}

				// Completion is reported even when the upload was skipped or failed, so the status
				// count still reaches its total.
				_framework.StatusManager.ActionsCompleted(this, _sharingWithFlickrString, 1);
			}

			return picId;
		}

		#region IViewableItem Members

		public override string ToString()
		{				
			return Name;
		}

		#endregion

		#region IShareTarget Members

		Guid IShareTarget.ProviderID
		{
			get
			{
				return ProviderID;
			}
		}

		#endregion

		#region IStatusProvider Members

		void IStatusProvider.CancelAction(string action)
		{
			// Cancelling aborts the sender, so queued items stay queued until the next share
			// starts a new thread. The sending thread clears the field when it ends, so it is
			// read once.
			Thread sendingThread = _sendingThread;
			if(action == _sharingWithFlickrString && sendingThread != null)
			{
				sendingThread.Abort();
				// Cleared here so that StartSending creates a fresh thread on the next share.
				_sendingThread = null;
			}
		}

		#endregion
	}
}
