/*
 * Base for every device source. A device fills a `DeviceViewGroup` with items and then serves
 * bytes, thumbnails, full images and deletion for those items. `DeviceUniqueID` is the string that
 * later connect and removal notices are matched on.
 */
using System.Drawing;
using PicMeFramework;

namespace DeviceProvider
{
    public abstract class PicMeDeviceBase
    {
        /// <summary>
        /// Protected, so subclasses can set the name directly.
        /// </summary>
        protected string _deviceName;
        private string _deviceUniqueID;

        public abstract Icon Icon { get;}
        internal abstract void GetItemsIntoGroup(ref DeviceViewGroup group, IStatusManager statusManager);
        public abstract byte[] GetBytes(DeviceCollectionItem item);
        public abstract Image GetThumbnail(DeviceCollectionItem item);
        public abstract Image GetImage(DeviceCollectionItem item);
        public abstract bool Delete(DeviceCollectionItem item);
        public abstract bool Removable(DeviceCollectionItem item);

        public string DeviceUniqueID
        {
            get { return _deviceUniqueID; }
            set { _deviceUniqueID = value; }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }

    }
}
