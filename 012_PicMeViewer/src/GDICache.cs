using System;
using System.Collections.Generic;
using System.Drawing;

using PicMeFramework;

namespace PicMeViewer
{
    /// <summary>
    /// Keeps GDI bitmap handles for big thumbnails in least-recently-used order: the front of the
    /// list is the newest, the back is the eviction candidate. _items maps item hash codes to list
    /// nodes.
    /// </summary>
    class GDICache : IThumbnailConsumer
    {
        internal struct GDICacheItem
        {
            internal ViewCollectionItem _item;
            internal IntPtr _handle;
            internal Size _size;

            internal GDICacheItem(ViewCollectionItem item, IntPtr handle, Size size)
            {
                _item = item;
                _handle = handle;
                _size = size;
            }
        }
        private IFramework _framework;
        private IThumbnailCache _thumbnailCache;
        private LinkedList<GDICacheItem> _accessedItemList;
        private SortedList<object, LinkedListNode<GDICacheItem>> _items;
        private int _max = 10000;

        /// <summary>
        /// Each cached handle is a GDI object that must be freed with DeleteObject, because the
        /// garbage collector does not release it.
        /// </summary>
        ~GDICache()
        {
            lock (_accessedItemList)
            {
                while (_accessedItemList.First != null)
                {
                    GDI.DeleteObject(_accessedItemList.First.Value._handle);
                    _accessedItemList.RemoveFirst();
                }
            }
        }
        internal GDICache (IFramework framework)
        {
            _framework = framework;
            _thumbnailCache = framework.ThumbnailCache;
            _accessedItemList = new LinkedList<GDICacheItem>();
            _items = new SortedList<object, LinkedListNode<PicMeViewer.GDICache.GDICacheItem>>(_max);

            _framework.ThumbnailCache.RegisterConsumer(this);
        }

        /// <summary>
        /// On a hit, the node moves to the front of the list. On a miss, a thumbnail is requested
        /// once per item and IntPtr.Zero is returned until it arrives.
        /// </summary>
        internal IntPtr GetThumbnailHandle(ViewCollectionItem item, ref Size imageSize)
        {
            LinkedListNode<GDICacheItem> ret = null;
            if (_items.TryGetValue(item.GetHashCode(), out ret))
            {
                _accessedItemList.Remove(ret);
                _accessedItemList.AddFirst(ret);

                imageSize = ret.Value._size;
                return ret.Value._handle;
            }
            else
            {
                if (item.GetRequested() == false)
                {
                    _thumbnailCache.RequestThumbnail(item, this, true);
                }
                return IntPtr.Zero;
            }
        }

        private void AddItemToCache(ViewCollectionItem item, System.Drawing.Image img)
        {
            try
            {
                // GetHbitmap creates a new GDI handle owned by this cache. The cloned Bitmap is
                // only the source for it.
                Image i = img.Clone() as Image;
                Bitmap surfaceBmp = i as Bitmap;

                IntPtr ptr = surfaceBmp.GetHbitmap();
                GDICacheItem gdiItem = new GDICacheItem(item, ptr, i.Size);

                lock (_items)
                {
                    // A duplicate hash keeps the existing entry, so the new handle is not stored.
                    if (_items.ContainsKey(item.GetHashCode()) == false)
                    {
                        _items.Add(item.GetHashCode(), _accessedItemList.AddFirst(gdiItem));
                        // When the count reaches _max, the least recently used entry is evicted
                        // and its handle deleted, keeping at most _max - 1 entries.
                        if (_items.Count == _max)
                        {
                            LinkedListNode<GDICacheItem> last = _accessedItemList.Last;
                            GDI.DeleteObject(last.Value._handle);
                            _items.Remove(last.Value._item.GetHashCode());
                            _accessedItemList.Remove(last);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // nothing to do if there is an exception in adding to the cache
            }
        }

        #region IThumbnailConsumer Members

        /// <summary>
        /// Only big thumbnails are cached, but the viewer is redrawn for every size.
        /// </summary>
        public void ThumbnailAvailable(ViewCollectionItem item, Image img, ImageSize size)
        {
            if (size == ImageSize.Big)
            {
                AddItemToCache(item, img);
            }
            _framework.Viewer.ReDraw();
        }

        /// <summary>
        /// Dropping the entry and clearing the requested flag makes the next GetThumbnailHandle
        /// request a fresh thumbnail.
        /// </summary>
        public void ItemChanged(ViewCollectionItem item)
        {
            LinkedListNode<GDICacheItem> ret = null;
            if (_items.TryGetValue(item.GetHashCode(), out ret))
            {
                _accessedItemList.Remove(ret);
                _items.Remove(item.GetHashCode());
                item.SetRequested(false);

                _framework.Viewer.ReDraw();
            }
        }
        #endregion
    }
}
