/*
 * Turns drive notifications and WIA device events into a single stream of device connect and
 * removal events, and lists the devices present right now. The constructor creates a WIA device
 * manager and subscribes it to two event IDs for every device. If that setup throws, `_devMan`
 * stays null and only drives are reported. The framework's drive notifier then calls back into
 * `DriveAdded` and `DriveRemoved`. Cameras reach subscribers as `CameraDevice` objects and drives
 * as `RemovableMediaDevice` objects, through the same two events.
 */
using System;
using System.Collections.Generic;
using WIA;
using System.IO;
using PicMeFramework;
using PicMeUtils;

namespace DeviceProvider
{
    class DeviceManager : IDriveNotificationClient
    {
        /// <summary>
        /// Registered for all devices and matched in `_devMan_OnEvent` to build and announce a
        /// device.
        /// </summary>
        private const string DeviceConnectedEventID = "{A28BBADE-64B6-11D2-A231-00C04FA31809}";
        private const string DeviceDisconnectedEventID = "{143E4E83-6497-11D2-A231-00C04FA31809}";

        /// <summary>
        /// Null when creating the WIA manager or registering its events failed;
        /// `GetConnectedDevices` checks this before listing cameras.
        /// </summary>
        private DeviceManagerClass _devMan;

        public delegate void DeviceEvent(PicMeDeviceBase device);
        public delegate void DeviceRemovedEvent(string deviceID);

        public event DeviceEvent DeviceConnected;
		
        public event DeviceRemovedEvent DeviceRemoved;

        /// <summary>
        /// `_framework` is set before registering with the drive notifier, because `DriveAdded`
        /// passes it to each new `RemovableMediaDevice`. Drive registration happens even when WIA
        /// setup failed.
        /// </summary>
        public DeviceManager(IFramework framework)
        {
            _framework = framework;
            try
            {
                _devMan = new DeviceManagerClass();
                // The "*" device filter subscribes to these events for every WIA device rather
                // than one device ID.
                _devMan.RegisterEvent(DeviceConnectedEventID, "*");
                _devMan.RegisterEvent(DeviceDisconnectedEventID, "*");
                _devMan.OnEvent += new _IDeviceManagerEvents_OnEventEventHandler(_devMan_OnEvent);
            }
            catch (Exception)
            {
                _devMan = null;
            }
            framework.DriveNotifier.RegisterClient(this);
        }

        /// <summary>
        /// For the connect ID the device is looked up by ID, and anything that is not a camera is
        /// dropped. For the other registered ID the raw WIA device ID goes to `DeviceRemoved`, the
        /// same event that carries drive names, so subscribers match removals by ID string.
        /// </summary>
        private void _devMan_OnEvent(string EventID, string DeviceID, string ItemID)
        {
            if (DeviceConnectedEventID == EventID)
            {
                DeviceInfo thisDevice = GetDeviceInfo(DeviceID);
                if (thisDevice == null)
                {
                    return;
                }

                PicMeDeviceBase device = null;
                if (thisDevice.Type == WiaDeviceType.CameraDeviceType)
                {
                    device = new CameraDevice(new WIADeviceInfoWrapper(thisDevice, _devMan));
                }
                else
                {
                    return;
                }
                DeviceConnected(device);
            }
            else if (DeviceDisconnectedEventID == EventID)
            {
                DeviceRemoved(DeviceID);
            }

        }
        /// <summary>
        /// Linear search of the devices WIA lists now; returns null when the ID is no longer
        /// listed.
        /// </summary>
        private DeviceInfo GetDeviceInfo(string deviceID)
        {
            foreach (DeviceInfo info in _devMan.DeviceInfos)
            {
                if (info.DeviceID == deviceID)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Drives are listed first, then WIA cameras. A drive counts only if it is removable or a
        /// CD drive, has no "A:" or "B:" in its name, and is ready, so a CD drive with no disc is
        /// left out.
        /// </summary>
        public PicMeDeviceBase[] GetConnectedDevices()
        {
            List<PicMeDeviceBase> devices = new List<PicMeDeviceBase>();
            DriveInfo[] all = DriveInfo.GetDrives();
            foreach(DriveInfo info in all)
            {
                if (IsRemovable(info) || info.DriveType == DriveType.CDRom)
                {
                    if (!info.Name.Contains("A:") && !info.Name.Contains("B:") && info.IsReady)
                    {
                            RemovableMediaDevice drive = new RemovableMediaDevice(info, _framework);
                            devices.Add(drive);
                    }
                }
            }

            if (_devMan != null)
            {
                foreach (DeviceInfo info in _devMan.DeviceInfos)
                {
                    if (info.Type == WiaDeviceType.CameraDeviceType)
                    {
                        WIADeviceInfoWrapper wrapper = new WIADeviceInfoWrapper(info, _devMan);
                        CameraDevice dev = new CameraDevice(wrapper);
                        devices.Add(dev);
                    }
                }
            }
            return devices.ToArray();
        }

        private IFramework _framework;

        /// <summary>
        /// Mono reports no drive as Removable on Linux: there, drives mounted where the desktop mounts
        /// removable media (/media, /run/media) count as removable.
        /// </summary>
        internal static bool IsRemovable(DriveInfo info)
        {
            // For example, "/run/media/user/CARD" counts through the prefix test, while "/home"
            // counts only if the platform reports it as Removable.
            return info.DriveType == DriveType.Removable || info.Name.StartsWith("/media/") || info.Name.StartsWith("/run/media/");
        }

        /// <summary>
        /// Only the type test is applied here, with no readiness or A:/B: check. The event is
        /// raised only when someone has subscribed.
        /// </summary>
        public void DriveAdded(DriveInfo info)
        {
            if (IsRemovable(info) || info.DriveType == DriveType.CDRom)
            {
                RemovableMediaDevice drive = new RemovableMediaDevice(info, _framework);
                if (DeviceConnected != null)
                {
                    DeviceConnected(drive);
                }
            }
        }
        /// <summary>
        /// `driveName` is the drive's name, which `RemovableMediaDevice` also stores as its
        /// `DeviceUniqueID`, so the removal can be matched to the device announced earlier.
        /// </summary>
        public void DriveRemoved(string driveName)
        {
            if (DeviceRemoved != null)
            {
                DeviceRemoved(driveName);
            }
        }
    }
}
