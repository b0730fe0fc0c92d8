/*
 * Wraps a WIA device description. The constructor copies its properties into a string map and
 * keeps the "Name" property for `ToString`. The device itself is connected lazily by `Connect`
 * when `GetContents` or `GetWiaContents` runs. `Delete` works on that connection, so it relies on
 * one of those calls having come first.
 */
using System;
using System.Collections.Generic;
using WIA;

namespace DeviceProvider
{
    class WIADeviceInfoWrapper
    {
        private DeviceInfo _info;
        private DeviceManagerClass _devMan;
        private DeviceClass _device;
        private string _name;
        private string _uniqueDeviceID;

        public string UniqueDeviceID
        {
            get { return _uniqueDeviceID; }
            set { _uniqueDeviceID = value; }
        }

        /// <summary>
        /// Values that are not strings are stored as null through the `as` cast.
        /// </summary>
        private SortedList<string, string> _properties = new SortedList<string, string>();
        public WIADeviceInfoWrapper(DeviceInfo info, DeviceManagerClass devMan)
        {
            _info = info;
            _devMan = devMan;
            _uniqueDeviceID = info.DeviceID;
            // Any exception, including a repeated property name in `Add`, stops the copy;
            // properties already copied are kept.
            try
            {

                foreach (Property p in _info.Properties)
                {
                    if (p.Name == "Name")
                    {
                        _name = (p.Value as string);
                    }
                    _properties.Add(p.Name, p.Value as string);
                }
            }
            catch (Exception)
            {

            }
        }

        public override string ToString()
        {
            if (_name != null) return _name;
            else return "";
        }

        public bool Delete(WIADeviceItemWrapper itemWrapper)
        {
            Item item = itemWrapper.Item;
            if (item == null) return false;

            // The WIA item collection is indexed from 1, hence 1 through Count. The first item
            // with a matching ID is removed. A failed removal ends the search with false.
            for (int i = 1; i <= _device.Items.Count; i++)
            {
                if (_device.Items[i].ItemID == itemWrapper.Item.ItemID)
                {
                    try
                    {
                        _device.Items.Remove(i);
                        return true;
                    }
                    catch(Exception)
                    {
                        break;
                    }
                }
            }
            return false;
        }

        public SortedList<string, string> Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// Returns the raw WIA items, or an empty array when no connection could be made.
        /// </summary>
        public Item[] GetWiaContents()
        {
            List<Item> items = new List<Item>();
            Connect();
            try
            {
                if (_device != null)
                {
                    foreach (Item item in _device.Items)
                    {
                        items.Add(item);
                    }
                }
            }
            catch (Exception)
            {
                
            }
            return items.ToArray();
        }

        /// <summary>
        /// Each wrapper reads its item's properties as it is built.
        /// </summary>
        public WIADeviceItemWrapper[] GetContents()
        {
            List<WIADeviceItemWrapper> items = new List<WIADeviceItemWrapper>();
            Connect();
            try
            {
                if (_device != null)
                {
                    foreach (Item item in _device.Items)
                    {
                        WIADeviceItemWrapper wrapper = new WIADeviceItemWrapper(item);
                        items.Add(wrapper);
                    }
                }
            }
            catch (Exception)
            {
                
            }
            return items.ToArray();
        }

        /// <summary>
        /// Makes up to five attempts. Once `_device` is set, the remaining passes do nothing. The
        /// `as` cast yields null for a result that is not a `DeviceClass`, which leads to another
        /// attempt. If every attempt fails, `_device` stays null and callers return empty.
        /// </summary>
        private void Connect()
        {
            for (int i = 0; i < 5; i++)
            {
                if (_device == null)
                {
                    try
                    {
                        _device = _info.Connect() as DeviceClass;                   
                    }
                    catch(Exception)
                    {
                        
                    }
                }
            }
        }
    }
}
