/*
 * Presents a drive's JPEG photos as a device. The constructor takes the drive's name and icon from
 * a "picMeDevice.xml" at its root when one loads, and otherwise from the shell and the drive type.
 * `GetItemsIntoGroup` walks the drive breadth first for ".jpg" files. It reads each file through
 * `WIADeviceItemWrapper` for a name and date, adds items to the group and reports progress to the
 * status manager. `CancelAction` sets a flag that is checked between files. The other item methods
 * treat `item.Name` as a file path.
 */
using System;
using System.Collections.Generic;
using PicMeFramework;
using System.IO;
using System.Drawing;
using PicMeUtils;

namespace DeviceProvider
{
    class RemovableMediaDevice : PicMeDeviceBase, IStatusProvider, IShareTarget
    {
        private DriveInfo _driveInfo;
        private Icon _smallIcon;
        private Icon _largeIcon;

        public DriveInfo DriveInfo
        {
            get { return _driveInfo; }
            set { _driveInfo = value; }
        }
        private PicMeDevice _device;

        public PicMeDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }

        private IFramework _framework;
        private string _retrievalString;
        private bool _bCancelling;

        public RemovableMediaDevice(DriveInfo driveInfo, IFramework framework)
        {
            _driveInfo = driveInfo;
            _framework = framework;
            // The drive name becomes the unique ID, the same string `DriveRemoved` later reports.
            this.DeviceUniqueID = driveInfo.Name;

            bool bLoadedInfo = false;
            // If the file exists but `OpenFrom` returns null, the shell icon and type-based name
            // below are used instead.
            string picmeDeviceFile = Path.Combine(driveInfo.RootDirectory.FullName, "picMeDevice.xml");
            if (File.Exists(picmeDeviceFile))
            {
                _device = PicMeDevice.OpenFrom(picmeDeviceFile);
                if (_device != null)
                {
                    // The same icon bytes are converted for both the small and large icon.
                    _largeIcon = ImageUtils.ConvertToIcon(_device.Icon);
                    _smallIcon = ImageUtils.ConvertToIcon(_device.Icon);
                    this._deviceName = _device.DefaultName;
                    bLoadedInfo = true;
                }
            }

            if (!bLoadedInfo)
            {
                _largeIcon = ShellIcon.GetLargeIcon(_driveInfo.RootDirectory.FullName);

                _smallIcon = ShellIcon.GetSmallIcon(_driveInfo.RootDirectory.FullName);

                // The removable test comes first, so it covers Linux media mounts too. For
                // example, a removable "E:\" becomes "Removable Memory (E:\)".
                if (DeviceManager.IsRemovable(driveInfo))
                {
                    this._deviceName = "Removable Memory (" + _driveInfo.Name + ")";
                }
                else if (driveInfo.DriveType == DriveType.CDRom)
                {
                    this.DeviceName = "CD Rom (" + _driveInfo.Name + ")";
                }
                else
                {
                    this.DeviceName = _driveInfo.Name;
                }
            }

            // Built once the name is final. The string doubles as the key for the status items and
            // for `CancelAction`.
            _retrievalString = "Retrieving Photos from " + this.DeviceName;
        }
        /// <summary>
        /// True only for this device's own items, and only when the drive carried a description
        /// file that loaded.
        /// </summary>
        public override bool Removable(DeviceCollectionItem item)
        {
            if (item.ParentDevice == this)
            {
                if (this.Device != null) return true;
            }
            return false;
        }

        public override Image GetImage(DeviceCollectionItem item)
        {
            Stream s = null;
            Image image = ImageUtils.GetImage(item.Name, out  s);
            if (image != null)
            {
                // The clone lets the source stream be closed while the returned image stays
                // usable; the image read from the stream is released.
                Image clone = (Image)image.Clone();
                image.Dispose();
                image = clone;
            }
            // Closed only after the clone exists. It is null when nothing was opened.
            if (s != null) s.Close();
            return image;
        }

        public override Icon Icon
        {
            get { return _smallIcon; }
        }

        public override Image GetThumbnail(DeviceCollectionItem item)
        {
            // Thumbnails are sized to the viewer's current thumbnail size.
            return ImageUtils.GetThumbnailImage(item.Name, _framework.Viewer.ThumbnailSize, 0);
        }

        internal bool IsConnected()
        {
            return this.DriveInfo.IsReady;
        }

        /// <summary>
        /// The cancel flag is cleared first, so a cancel from an earlier scan does not stop this
        /// one. Errors outside the per-file handling cancel the status action. Status items are
        /// only added when files were found, so an empty drive adds no progress entry.
        /// </summary>
        internal override void GetItemsIntoGroup(ref DeviceViewGroup group, IStatusManager statusManager)
        {
            this._bCancelling = false;
            try
            {
                // Every JPEG under the root, in any folder that can be read, is listed, whatever the
                // case of ".jpg".
                List<string> found = new List<string>();
                Queue<string> folders = new Queue<string>();
                folders.Enqueue(_driveInfo.RootDirectory.FullName);
                // Folders that deny access are skipped. Other I/O errors, such as a drive pulled
                // mid-scan, reach the outer catch.
                while (folders.Count > 0)
                {
                    string folder = folders.Dequeue();
                    try
                    {
                        found.AddRange(Directory.GetFiles(folder));
                        foreach (string subFolder in Directory.GetDirectories(folder))
                            folders.Enqueue(subFolder);
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
                // For example, "IMG_1.JPG" and "a.jpg" match, but "b.jpeg" does not.
                string[] fileNames = found.FindAll(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)).ToArray();
                if (fileNames.Length > 0)
                {
                    statusManager.AddStatusItems(this, _retrievalString, fileNames.Length);
                }
                foreach (string file in fileNames)
                {
                    // Cancelling takes effect before the next file; items already added stay in
                    // the group.
                    if (_bCancelling) break;
                    FileInfo fileInfo = new FileInfo(file);
                    try
                    {
                        if (fileInfo.Exists)
                        {
                            WIADeviceItemWrapper thisWrapper = new WIADeviceItemWrapper(fileInfo.FullName);
                            DeviceCollectionItem item = new DeviceCollectionItem();
                            // The wrapper's name falls back to the full file path, which the other
                            // methods then open.
                            item.Name = thisWrapper.ToString();
                            item.Date = thisWrapper.Timestamp;
                            item.ParentDevice = this;
                            item.Type = "jpg";

                            group.AddItem(item);
                        }
                    }
                    catch (Exception)
                    {
                        // A file that cannot be read as a photo is passed over.
                    }
                    // Counts a step even for files gone since the search or passed over, so
                    // progress still reaches the registered total.
                    statusManager.ActionsCompleted(this, _retrievalString, 1.0f);
                }
            }
            catch (Exception)
            {
                statusManager.CancelAction(this, _retrievalString);
            }
        }

        /// <summary>
        /// Returns null for another device's item, for a file that no longer exists, or when
        /// reading fails.
        /// </summary>
        public override byte[] GetBytes(DeviceCollectionItem item)
        {
            if (this != item.ParentDevice) return null;
            byte[] bytes=null;
            try
            {
                if (File.Exists(item.Name))
                {
                    bytes = File.ReadAllBytes(item.Name);
                    
                }
            }
            catch (Exception)
            {
               
            }
            
            return bytes;
        }


        public override string ToString()
        {
            return DeviceName;
        }

        /// <summary>
        /// `File.Delete` does not throw for a missing file, so success is judged by checking again
        /// afterwards. An already absent file counts as deleted.
        /// </summary>
        public override bool Delete(DeviceCollectionItem item)
        {
            try
            {
                File.Delete(item.Name);
                if (File.Exists(item.Name))
                {
                    return false;
                }
                else return true;
            }
            catch (Exception)
            {
                
            }
            return false;
        }

        /// <summary>
        /// Other actions' strings are ignored. The flag is read at the next file in
        /// `GetItemsIntoGroup`.
        /// </summary>
        public void CancelAction(string action)
        {
            if (action == _retrievalString)
            {
                this._bCancelling = true;
            }
        }

        #region IShareTarget Members

        /// <summary>
        /// Static, so every drive device reports the same provider ID rather than one per drive.
        /// </summary>
        public Guid ProviderID
        {
            get { return DeviceProvider.DeviceProviderID; }
        }

        #endregion
    }
}
