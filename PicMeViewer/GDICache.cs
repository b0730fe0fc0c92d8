using System;
using System.Collections.Generic;
using System.Drawing;

using PicMeFramework;

namespace PicMeViewer
{
    /// <summary>
    /// Keeps copies of the big thumbnails in least-recently-used order: the front of the
    /// list is the newest, the back is the eviction candidate. _items maps item hash codes to list
    /// nodes.
    /// </summary>
    class GDICache : IThumbnailConsumer
    {
        internal struct GDICacheItem
        {
            internal ViewCollectionItem _item;
            internal Image _image;
            internal Size _size;

            internal GDICacheItem(ViewCollectionItem item, Image image, Size size)
            {
                _item = item;
                _image = image;
                _size = size;
            }
        }
        private IFramework _framework;
        private IThumbnailCache _thumbnailCache;
        private LinkedList<GDICacheItem> _accessedItemList;
        private SortedList<object, LinkedListNode<GDICacheItem>> _items;
        private int _max = 10000;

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
        /// once per item and null is returned until it arrives.
        /// </summary>
        internal Image GetThumbnail(ViewCollectionItem item, ref Size imageSize)
        {
            LinkedListNode<GDICacheItem> ret = null;
            // The cache threads add entries through ThumbnailAvailable, so the list is read and
            // reordered under the same lock.
            lock (_items)
            {
                if (_items.TryGetValue(item.GetHashCode(), out ret))
                {
                    _accessedItemList.Remove(ret);
                    _accessedItemList.AddFirst(ret);

                    imageSize = ret.Value._size;
                    return ret.Value._image;
                }
            }
            if (item.GetRequested() == false)
            {
                _thumbnailCache.RequestThumbnail(item, this, true);
            }
            return null;
        }

        private void AddItemToCache(ViewCollectionItem item, System.Drawing.Image img)
        {
            try
            {
                // The clone is owned by this cache and drawn by the viewer.
                Image i = img.Clone() as Image;

                GDICacheItem gdiItem = new GDICacheItem(item, i, i.Size);

                lock (_items)
                {
                    // A duplicate hash keeps the existing entry, so the new copy is not stored
                    // and is disposed.
                    if (_items.ContainsKey(item.GetHashCode()) == false)
                    {
                        _items.Add(item.GetHashCode(), _accessedItemList.AddFirst(gdiItem));
                        // When the count reaches _max, the least recently used entry is evicted
                        // and its image dropped, keeping at most _max - 1 entries.
                        if (_items.Count == _max)
                        {
                            LinkedListNode<GDICacheItem> last = _accessedItemList.Last;
                            _items.Remove(last.Value._item.GetHashCode());
                            _accessedItemList.Remove(last);
                        }
                    }
                    else
                    {
                        i.Dispose();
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
            if (size == ImageSize.THUMBNAIL)
            {
                AddItemToCache(item, img);
            }
            _framework.Viewer.ReDraw();
        }

        /// <summary>
        /// Dropping the entry and clearing the requested flag makes the next GetThumbnail
        /// request a fresh thumbnail.
        /// </summary>
        public void ItemChanged(ViewCollectionItem item)
        {
            LinkedListNode<GDICacheItem> ret = null;
            // Called on the thread that saw the change; the redraw is asked for outside the lock.
            lock (_items)
            {
                if (_items.TryGetValue(item.GetHashCode(), out ret))
                {
                    _accessedItemList.Remove(ret);
                    _items.Remove(item.GetHashCode());
                }
            }
            if (ret != null)
            {
                item.SetRequested(false);

                _framework.Viewer.ReDraw();
            }
        }
        #endregion
    }
}
