/*
 * Lists a camera's photos into a view group, then serves thumbnails, full images, bytes and
 * deletion through the wrapper saved with each listed item. The getters find their data only in
 * the Tag that GetItemsIntoGroup sets, so any other item gets null or false. A cancel request sets
 * the shared flag that the listing loop checks before each item. Progress is reported under one
 * fixed retrieval string.
 */
using System;
using System.Text;
using PicMeFramework;
using System.Drawing;
using WIA;


namespace DeviceProvider
{
    /// <summary>
    /// A WIA camera exposed as a photo source; each item's Tag holds its WIADeviceItemWrapper.
    /// </summary>
    class CameraDevice : PicMeDeviceBase, IStatusProvider
    {
        private Icon _icon;
        private WIADeviceInfoWrapper _deviceWrapper;
        private string _retrievalString;
        /// <summary>
        /// Set by a cancel request and cleared at the start of each listing.
        /// </summary>
        private bool _cancelling;

        public CameraDevice(WIADeviceInfoWrapper infoWrapper)
        {
            _deviceWrapper = infoWrapper;
            // The icon comes from an embedded resource named Camera_32.png, found beside the
            // CameraDevice type.
            Bitmap bitmap = new Bitmap(typeof(CameraDevice), "Camera_32.png");
            _icon = Icon.FromHandle(bitmap.GetHicon());
            this.DeviceName = _deviceWrapper.ToString();
            // A camera removal notice must carry this same ID to be matched to this device.
            this.DeviceUniqueID = _deviceWrapper.UniqueDeviceID;
            _retrievalString = "Retrieving Photos from the camera";
        }

        public override Icon Icon
        {
            get { return _icon; }
        }

        /// <summary>
        /// Every item this camera listed can be removed; items from any other device cannot.
        /// </summary>
        public override bool Removable(DeviceCollectionItem item)
        {
            if (item.ParentDevice == this)
            {
                return true;
            }
            return false;
        }

        internal override void GetItemsIntoGroup(ref DeviceViewGroup group, IStatusManager statusManager)
        {
            _cancelling = false;
            if (_deviceWrapper != null)
            {
                try
                {
                    // An exception while reading the contents is caught below, which cancels the
                    // progress action.
                    Item[] contents = _deviceWrapper.GetWiaContents();                    
                    if (contents.Length > 0)
                    {
                        // Progress is registered only when there is something to count; each added
                        // item reports one completed step.
                        statusManager.AddStatusItems(this, _retrievalString, contents.Length);
                    }
                    foreach (Item wiaItem in contents)
                    {
                        // Breaking out leaves the remaining progress steps uncounted; items
                        // already added stay in the group.
                        if (_cancelling) break;

                        WIADeviceItemWrapper thisWrapper = new WIADeviceItemWrapper(wiaItem);
                        DeviceCollectionItem item = new DeviceCollectionItem();
                        item.Name = thisWrapper.ToString();
                        item.ParentDevice = this;
                        item.Date = thisWrapper.Timestamp;
                        item.Tag = thisWrapper;
                        // The type is always "jpg", which matches the wrapper keeping only JPEG
                        // transfer formats.
                        item.Type = "jpg";

                        group.AddItem(item);
                        // Each call counts one step, so listing 5 items makes five calls and
                        // reaches the 5 steps registered above.
                        statusManager.ActionsCompleted(this, _retrievalString, 1.0f);
                    }
                }
                catch (Exception)
                {
                    // Any failure mid-listing cancels the progress action, while items already
                    // added stay in the group.
                    statusManager.CancelAction(this, _retrievalString);
                }
            }
        }

        public override Image GetThumbnail(DeviceCollectionItem item)
        {
            // Items from another device are refused.
            if (this != item.ParentDevice) return null;
            // An item whose Tag is empty or of another type gets null rather than an exception.
            WIADeviceItemWrapper wrapper = item.Tag as WIADeviceItemWrapper;
            if (wrapper == null)
            {
                return null;
            }
            else
            {
                return wrapper.GetThumbnail();                
            }
        }

        public override Image GetImage(DeviceCollectionItem item)
        {
            if (this != item.ParentDevice) return null;
            WIADeviceItemWrapper wrapper = item.Tag as WIADeviceItemWrapper;
            if (wrapper == null)
            {
                return null;
            }
            else
            {
                return wrapper.GetImage();                
            }
        }

        public override byte[] GetBytes(DeviceCollectionItem item)
        {
            if (this != item.ParentDevice) return null;
            WIADeviceItemWrapper wrapper = item.Tag as WIADeviceItemWrapper;
            if (wrapper == null)
            {
                return null;
            }
            else
            {               
                return wrapper.GetBytes();
            }
        }

        /// <summary>
        /// Unlike the getters, the owning device is not checked before deleting.
        /// </summary>
        public override bool Delete(DeviceCollectionItem item)
        {
            WIADeviceItemWrapper thisWrapper = item.Tag as WIADeviceItemWrapper;
            if (thisWrapper != null)
            {
                try
                {
                    // Any exception from the camera is swallowed, so the caller just sees false.
                    return _deviceWrapper.Delete(thisWrapper);
                }
                catch (Exception)
                {
                    
                }
            }
            return false;
        }

        /// <summary>
        /// The action string is not compared, so any cancel sent to this camera stops its current
        /// listing.
        /// </summary>
        void IStatusProvider.CancelAction(string action)
        {
            _cancelling = true;
        }
    }
}
