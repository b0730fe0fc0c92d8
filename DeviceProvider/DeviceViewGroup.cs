/*
 * Sorts a device's photo items into named collections for display. With date stacking on, each
 * calendar day gets its own collection, keyed by the date at midnight. With it off, a single
 * collection is stored under the key 0. A flat list of every item is kept so all collections can
 * be rebuilt when the stacking mode changes. Changes to both structures happen under a lock on
 * `_collections`, and `UpdateViews` is called after the lock is released.
 */
using System;
using System.Collections.Generic;
using PicMeFramework;

namespace DeviceProvider
{
    class DeviceViewGroup : PicMeViewGroup
    {
        public Object Tag;

        /// <summary>
        /// Items are stacked by date unless a caller switches this off.
        /// </summary>
        private bool _stackByDate = true;
        private List<DeviceCollectionItem> _items = new List<DeviceCollectionItem>();
        /// <summary>
        /// Holds either date keys or the single key 0, never both: switching modes clears it before
        /// refilling. A sorted list with mixed key types would throw when comparing a `DateTime`
        /// with an int. Keys stay ascending, so the earliest day comes first.
        /// </summary>
        private SortedList<Object, DeviceCollection> _collections = new SortedList<object, DeviceCollection>();

        public DeviceViewGroup()
        {
        }

        public bool StackByDate
        {
            get { return _stackByDate; }
            set 
            {
                bool prev = _stackByDate;
                _stackByDate = value;
                // Rebuilding happens only on a real change; setting the same value again leaves
                // the collections as they are.
                if (prev != _stackByDate)
                {
                    ReorderCollections();
                }
            }
        }

        /// <summary>
        /// Copies the collections into a new array under the lock, so callers can walk the result
        /// without holding the lock. The array order follows the sorted key order.
        /// </summary>
        public override ViewCollection[] Collections
        {
            get
            {
                ViewCollection[] collections;
                lock (_collections)
                {
                    collections = new ViewCollection[_collections.Count];
                    for (int i = _collections.Count - 1; i >= 0; i--)
                    {
                        Object key = _collections.Keys[i];
                        if(!_collections.ContainsKey(key))
                        {
                            break;
                        }
                        collections[i] = _collections[key];
                    }
                }
                return collections;
            }
        }

        public void AddItem(DeviceCollectionItem item)
        {
            // Items come from a device thread while the view thread may restack or remove them, so
            // the item list is kept under the same lock as the collections.
            lock (_collections)
            {
                _items.Add(item);
                AddItemToCollection(item);
            }
            UpdateViews();
        }

        /// <summary>
        /// The item's collection is not recorded, so it is removed from every collection.
        /// Collections that end up empty are deleted in a second loop, because removing from the
        /// sorted list while enumerating its `Keys` would throw.
        /// </summary>
        public void RemoveItem(DeviceCollectionItem item)
        {
            lock (_collections)
            {
                _items.Remove(item);
                List<Object> toDelete = new List<object>();
                foreach (Object o in _collections.Keys)
                {
                    DeviceCollection col = _collections[o];
                    col.RemoveItem(item);
                    if (col.Items.Length <= 0)
                    {                    
                        toDelete.Add(o);
                    }
                }
                foreach (Object o in toDelete)
                {
                    _collections.Remove(o);
                }
            }
            UpdateViews();

        }

        /// <summary>
        /// Callers already hold the lock on `_collections`; the inner lock re-enters it on the same
        /// thread. Two photos taken in the morning and evening of one day share a key, because
        /// `.Date` drops the time of day.
        /// </summary>
        private void AddItemToCollection(DeviceCollectionItem item)
        {

            if (_stackByDate)
            {
                DateTime date = item.Date.Date;
                DeviceCollection col = null;
                lock (_collections)
                {
                    if (!_collections.TryGetValue(date, out col))
                    {
                        col = new DeviceCollection();
                        col.Date = date;
                        // The quoted hyphens print literally, giving names of the form
                        // year-month-day.
                        col.Name = date.ToString("yyyy'-'MM'-'dd");
                        _collections.Add(date, col);
                    }
                }
                col.AddItem(item);
            }
            else
            {
                DeviceCollection col = null;
                lock (_collections)
                {
                    // The 0 here is a boxed int, the only key used when stacking is off.
                    if (!_collections.TryGetValue(0, out col))
                    {
                        col = new DeviceCollection();
                        // The single collection is dated and named after the day it is first
                        // created on, not after its items.
                        col.Date = DateTime.Now.Date;
                        col.Name = DateTime.Now.Date.ToString("yyyy'-'MM'-'dd");
                        _collections.Add(0, col);
                    }
                }
                col.AddItem(item);
            }
        }

        /// <summary>
        /// Rebuilds from `_items` in the order they were added, using whichever mode `_stackByDate`
        /// now holds.
        /// </summary>
        private void ReorderCollections()
        {
            lock (_collections)
            {
                _collections.Clear();
                foreach (DeviceCollectionItem item in _items)
                {
                    AddItemToCollection(item);
                }
            }
        }


    }
}
