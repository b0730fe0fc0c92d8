/*
 * Keeps thumbnails as encoded byte arrays keyed by each item's hash code, loads them from a file
 * under the framework's config path, and writes them back there on close. A thumbnail can be
 * fetched synchronously with GetThumbnail or requested with RequestThumbnail, which answers at
 * once from memory or queues the request. Queued requests are served by a pool of worker threads
 * that call GetThumbnail and pass the result to the consumer. Full-size images use a separate
 * queue served by one thread. Initialize must run before any lookup because it creates the item
 * list, and Close wakes the workers so they exit.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using PicMeFramework;
using PicMeUtils;

namespace ThumbnailCache
{
	public class ThumbnailCache : IThumbnailCache
	{
		private Queue<ThumbnailRequest> _thumbnailRequestQueue = new Queue<ThumbnailRequest>();
		private Queue<ThumbnailRequest> _imageRequestQueue = new Queue<ThumbnailRequest>();
		private SortedList<object, byte[]> _items;
		private SortedList<object, ThumbnailRequest> _itemsInQueue = new SortedList<object, ThumbnailRequest>();
		private Thread[] _thumbnailCacheThreads;
		private Thread _imageThread;
		/// <summary>
		/// Thread count comes from an application setting; Start replaces a value of zero or less
		/// with 4.
		/// </summary>
		private int _nNumOfThreads = Reg.GetAppRegInt("ThumbnailThreads");
		private EventWaitHandle _waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
		private EventWaitHandle _imageWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
		/// <summary>
		/// Set only when GetThumbnail adds an entry; Close saves the file only if it is set.
		/// </summary>
		private bool _dirty;
		private bool _bClosing;
		private SolidBrush _missingThumbBrush = new SolidBrush(Color.FromArgb(64, 255, 0, 0));
		private IFramework _framework;
		private string _cacheFilename = "thumb_cache";
		private List<IThumbnailConsumer> _registeredConsumers = new List<IThumbnailConsumer>();

		public ThumbnailCache(IFramework framework)
		{
			_framework = framework;
		}

		public void Initialize()
		{
			OpenCache();
		}

		/// <summary>
		/// The file holds an int32 count followed by that many records of int32 key, int32 length
		/// and the bytes. Records are read into a local list first, so a read that fails partway,
		/// or a missing file, leaves an empty cache rather than a partly filled one.
		/// </summary>
		private void OpenCache()
		{
			string cachePath = _framework.ConfigPath + Path.DirectorySeparatorChar + _cacheFilename;
			
			FileStream fileStream = null;
	
			try
			{
				fileStream = new FileStream(cachePath, FileMode.Open);
				BinaryReader reader = new BinaryReader(fileStream);
				int count = reader.ReadInt32();
				SortedList<object, byte[]> items = new SortedList<object, byte[]>();
				for (int i = 0; i < count; i++)
				{
					int key = reader.ReadInt32();
					int length = reader.ReadInt32();
					items.Add(key, reader.ReadBytes(length));
				}
				_items = items;
			}
			catch(Exception ex)
			{
				Console.WriteLine("Failed to deserialize. Reason: " + ex.Message);
				_items = new SortedList<object, byte[]>();
			}
			finally
			{
				if(fileStream != null) fileStream.Close();
			}
		}

		private void SaveCache()
		{
			string cachePath = _framework.ConfigPath + Path.DirectorySeparatorChar + _cacheFilename;

			FileStream fileStream = new FileStream(cachePath, FileMode.Create);
	
			try
			{
				BinaryWriter writer = new BinaryWriter(fileStream);
				// Workers may still be adding while the cache closes, so the list is written
				// under its lock.
				lock(_items)
				{
					writer.Write(_items.Count);
					foreach (KeyValuePair<object, byte[]> entry in _items)
					{
						// Keys are always ints because every entry is added with
						// item.GetHashCode(), so this cast matches the layout OpenCache reads.
						writer.Write((int)entry.Key);
						writer.Write(entry.Value.Length);
						writer.Write(entry.Value);
					}
				}
				writer.Flush();
			}
			catch(IOException ex)
			{
				Console.WriteLine("Failed to serialize. Reason: " + ex.Message);
			}
			finally
			{
				fileStream.Close();
			}
		}

		public byte[] GetBytes(ViewCollectionItem item)
		{
			return _framework.GetContentProvider(item.ProviderID).GetBytes(item);
		}
		public Image GetImage(ViewCollectionItem item, bool border)
		{
			return _framework.GetContentProvider(item.ProviderID).GetImage(item);
		}
		public void RequestImage(ViewCollectionItem item, IThumbnailConsumer consumer, bool border)
		{
			lock(_imageRequestQueue)
			{
				_imageRequestQueue.Enqueue(new ThumbnailRequest(item, consumer, border));
			}

			StartImages();
		}
		public Image GetThumbnail(ViewCollectionItem item, bool border)
		{
			// Workers add and ItemUpdated removes entries on other threads, so the entry is read
			// under the lock in one step.
			byte[] found = null;
			// Initialize must have run, since _items is created only by OpenCache.
			lock(_items) _items.TryGetValue(item.GetHashCode(), out found);
			if (found != null)
			{
				Image foundImage = ImageUtils.ConvertToImage(found);
				if (border) ImageUtils.AddBorder(ref foundImage);
				return foundImage;
			}

			bool isCacheable = false;
			// On a miss, the item's content provider makes the thumbnail and reports through
			// isCacheable whether it may be stored.
			Image thumbnail = _framework.GetContentProvider(item.ProviderID).GetThumbnailImage(item, out isCacheable);
			
			if (thumbnail != null)
			{
				if (ThumbnailNeedsResizing(thumbnail))
				{
					RectangleF rect = new RectangleF(0, 0, _framework.Viewer.ThumbnailSize.Width, _framework.Viewer.ThumbnailSize.Height);
					ImageUtils.ScaleImage(ref thumbnail, ref rect);
				}

				// Only thumbnails that the provider reports as cacheable are stored.
				if (isCacheable)
				{
					lock(_items)
					{
						// A worker and a direct caller can build the same thumbnail at once, so
						// the key is checked again here to avoid a duplicate Add.
						if (!_items.ContainsKey(item.GetHashCode()))
						{
							_items.Add(item.GetHashCode(), ImageUtils.ConvertToBytes(thumbnail));
							_dirty = true;
						}
					}
				}

				if (border) ImageUtils.AddBorder(ref thumbnail);
				return thumbnail;
			}
			else
				return null;
		}

		/// <summary>
		/// No resize is needed when one side matches the viewer size exactly and the other fits.
		/// With a viewer size of 160x120, a 160x100 image is kept, while 200x150 and 100x100 are
		/// both scaled because neither side matches.
		/// </summary>
		private bool ThumbnailNeedsResizing(Image thumbnail)
		{
			return !((thumbnail.Width == _framework.Viewer.ThumbnailSize.Width && thumbnail.Height <= _framework.Viewer.ThumbnailSize.Height) || 
				(thumbnail.Height == _framework.Viewer.ThumbnailSize.Height && thumbnail.Width <= _framework.Viewer.ThumbnailSize.Width));
		}

		public void RegisterConsumer(IThumbnailConsumer consumer)
		{
			lock(_registeredConsumers)
				if (!_registeredConsumers.Contains(consumer)) 
					_registeredConsumers.Add(consumer);
		}

		/// <summary>
		/// On a hit the consumer is called back synchronously on the caller's thread. On a miss the
		/// callback comes later from a worker thread, and only if a thumbnail was produced.
		/// </summary>
		public void RequestThumbnail(ViewCollectionItem item, IThumbnailConsumer requestor, bool border)
		{
			byte[] found = null;
			lock(_items) _items.TryGetValue(item.GetHashCode(), out found);
			if (found != null)
			{
				Image foundImage = ImageUtils.ConvertToImage(found);
				if (border) ImageUtils.AddBorder(ref foundImage);
				requestor.ThumbnailAvailable(item, foundImage, ImageSize.THUMBNAIL);
				return;
			}

			ThumbnailRequest request = new ThumbnailRequest(item, requestor, border);
			FileRequest(request);
			item.SetRequested(true);
		}

		public void Close()
		{		
			// Workers check this flag after each wake-up, so it must be set before the handles are
			// signalled.
			_bClosing = true;

			for (int i = 0; i < _nNumOfThreads; i++) 
			{
				_waitHandle.Set();
			}

			_imageWaitHandle.Set();
 
			if (_dirty) SaveCache();
		}

		/// <summary>
		/// _itemsInQueue holds one pending request per hash code. A second request for an item
		/// still pending is dropped with its consumer and border flag, but the item can be queued
		/// again once a worker has taken it.
		/// </summary>
		private void FileRequest(ThumbnailRequest request)
		{
			lock(_thumbnailRequestQueue)
			{
				if (!_itemsInQueue.ContainsKey(request.item.GetHashCode()))
				{
					_thumbnailRequestQueue.Enqueue(request);
					_itemsInQueue.Add(request.item.GetHashCode(), request);
				}
			}

			Start();
		}

		private void StartImages()
		{
			if (_imageThread == null)
			{
				_imageThread = new Thread(new ThreadStart(ImageThread));
				_imageThread.Name = "Image Request Thread";
				_imageThread.Start();
			}

			_imageWaitHandle.Set();
		}

		/// <summary>
		/// The thread array is created once. Threads are started lazily, up to the smaller of the
		/// thread count and the number of pending items. For example, with 4 threads and 2 pending
		/// items, only threads 0 and 1 are created.
		/// </summary>
		private void Start()
		{
			if (_nNumOfThreads <= 0) _nNumOfThreads = 4;

			if (_thumbnailCacheThreads == null) _thumbnailCacheThreads = new Thread[_nNumOfThreads];

			for (int i = 0; i < _nNumOfThreads && i < _itemsInQueue.Count; i++)
			{
				if (_thumbnailCacheThreads[i] == null)
				{
					_thumbnailCacheThreads[i] = new Thread(new ParameterizedThreadStart(CacheThread));
					_thumbnailCacheThreads[i].Name = "CacheThread" + i.ToString();
					_thumbnailCacheThreads[i].Start(i);
				}

				_waitHandle.Set();
			}
		}

		/// <summary>
		/// A single lazily created thread serves full-size images. Like the workers, it resets its
		/// manual-reset handle under the queue lock when it finds the queue empty.
		/// </summary>
		private void ImageThread()
		{
			while(!_bClosing)
			{
				_imageWaitHandle.WaitOne();

				if (_bClosing) return;

				ThumbnailRequest tr = null;

				lock(_imageRequestQueue)
				{
					if (_imageRequestQueue.Count > 0)
						tr = _imageRequestQueue.Dequeue();
					else
						_imageWaitHandle.Reset();
				}

				if (tr != null)
				{
					Image img = GetImage(tr.item, tr.border);
					if (img != null) tr.consumer.ThumbnailAvailable(tr.item, img, ImageSize.SCREEN);
				}
			}
		}

		/// <summary>
		/// Removing the entry makes the next request rebuild the thumbnail from the content
		/// provider. Every registered consumer is then told the item changed.
		/// </summary>
		public void ItemUpdated(ViewCollectionItem item)
		{
			lock(_items)
			{
				if (_items.ContainsKey(item.GetHashCode())) _items.Remove(item.GetHashCode());
			}

			lock(_registeredConsumers)
			{
				foreach(IThumbnailConsumer consumer in _registeredConsumers)
				{
					consumer.ItemChanged(item);
				}
			}
		}

		private void CacheThread(object threadNumObj)
		{
			int threadNum = (int)threadNumObj;

			while(!_bClosing)
			{
				_waitHandle.WaitOne();

				if (_bClosing) return;

				ThumbnailRequest tr = null;

				lock(_thumbnailRequestQueue)
				{
					if (_thumbnailRequestQueue.Count > 0)
					{
						tr = _thumbnailRequestQueue.Dequeue();
						_itemsInQueue.Remove(tr.item.GetHashCode());
					}
					else
					{
						// Both handles are manual-reset: a Set wakes every waiting worker, and a
						// worker that finds the queue empty resets the handle so that all workers
						// block again. The reset is made under the queue's lock, so a request
						// queued after the check still sets the handle afterwards.
						_waitHandle.Reset();
					}
				}

				if (tr != null)
				{
					// GetThumbnail looks in the cache again, so an entry added after the request
					// was queued is reused instead of rebuilt.
					Image thumbnail = GetThumbnail(tr.item, tr.border);
					if (thumbnail != null)
						tr.consumer.ThumbnailAvailable(tr.item, thumbnail, ImageSize.THUMBNAIL);
				}
			}
		}

		/// <summary>
		/// One queued job holds the item, the consumer to call back and whether a border is wanted.
		/// Both the thumbnail queue and the image queue use it.
		/// </summary>
		private class ThumbnailRequest
		{
			internal IThumbnailConsumer consumer;
			internal ViewCollectionItem item;
			internal bool border;

			internal ThumbnailRequest(ViewCollectionItem item, IThumbnailConsumer consumer, bool border)
			{
				this.consumer = consumer;
				this.item = item;
				this.border = border;
			}
		}
	}
}
