/*
 * Defines the item and collection types that carry device content through the framework's view
 * model. Both stamp the device provider's identifier in their constructors so the framework can
 * route them back to that provider. Each item remembers the device it came from, a date and a free
 * tag. The collection keeps its items in a private list and hands out array copies.
 */
using System;
using System.Collections.Generic;
using PicMeFramework;

namespace DeviceProvider
{
    public class DeviceCollectionItem : ViewCollectionItem
    {
        public DeviceCollectionItem()
        {
            ProviderID = DeviceProvider.DeviceProviderID;
        }
        

        DateTime _date;
        PicMeDeviceBase _parentDevice;
        object _tag;

        public PicMeDeviceBase ParentDevice
        {
            get { return _parentDevice; }
            set { _parentDevice = value; }
        }

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public override int GetHashCode()
        {
            // Combines device name, base item name and date text, so two items with the same name
            // on different devices or dates hash apart. GetFile in the provider uses this value as
            // its cache key. It throws if ParentDevice is null.
            return (_parentDevice.DeviceName + _name + _date.ToString()).GetHashCode(); 
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }
    }

    class DeviceCollection : ViewCollection
    {

        public DeviceCollection()
        {
            ProviderID = DeviceProvider.DeviceProviderID;
        }

        DateTime _date;
        List<DeviceCollectionItem> _items = new List<DeviceCollectionItem>();

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public override int GetHashCode()
        {
            // Only the date feeds the hash, so collections with the same date share a hash code.
            return _date.GetHashCode();
        }

        public override ViewCollectionItem[] Items
        {
            get
            {
                // Returns a fresh array, so changing it does not change the collection.
                return _items.ToArray();
            }
            set
            {
                // Only an array whose runtime type is DeviceCollectionItem[] is kept. A
                // ViewCollectionItem[] that happens to hold device items, or null, empties the
                // list instead.
                if (value is DeviceCollectionItem[]) 
                    _items = new List<DeviceCollectionItem>(value as DeviceCollectionItem[]);
                else 
                    _items.Clear();
            }
        }

        public void AddItem(DeviceCollectionItem item)
        {
            _items.Add(item);
            // Sets the back-reference that Drop later reads through item.ParentCollection.
            // RemoveItem does not clear it.
            item.ParentCollection = this;
        }

        public void RemoveItem(DeviceCollectionItem item)
        {
            _items.Remove(item);
        }
    }
}
