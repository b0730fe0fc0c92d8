using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PicMeFramework;

namespace PicMeUtils
{
    /// <summary>
    /// Tells registered clients when a drive appears or goes. Drives are compared with the last
    /// list every few seconds, and at once when the window receives WM_DEVICECHANGE (Mono sends
    /// none, hence the polling). The timer ticks on the thread that creates the notifier, the
    /// window's, where WM_DEVICECHANGE arrives too.
    /// </summary>
    public class DriveNotifier : IDriveNotifier
    {
        private const int WM_DEVICECHANGE = 0x219;
        private const int PollInterval = 2000;

        private List<IDriveNotificationClient> _clients = new List<IDriveNotificationClient>();
        private List<string> _drives = new List<string>();
        private Timer _timer = new Timer();

        public DriveNotifier()
        {
            foreach (DriveInfo info in DriveInfo.GetDrives())
                _drives.Add(info.Name);
            _timer.Interval = PollInterval;
            _timer.Tick += delegate { CheckDrives(); };
            _timer.Start();
        }

        public void RegisterClient(IDriveNotificationClient client)
        {
            lock (_clients)
                if (!_clients.Contains(client)) _clients.Add(client);
        }

        public void UnregisterClient(IDriveNotificationClient client)
        {
            lock (_clients)
                _clients.Remove(client);
        }

        public void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
                CheckDrives();
        }

        private void CheckDrives()
        {
            lock (_drives)
            {
                DriveInfo[] now = DriveInfo.GetDrives();
                List<string> names = new List<string>();
                IDriveNotificationClient[] clients;
                lock (_clients)
                    clients = _clients.ToArray();
                foreach (DriveInfo info in now)
                {
                    names.Add(info.Name);
                    if (!_drives.Contains(info.Name))
                        foreach (IDriveNotificationClient client in clients)
                            client.DriveAdded(info);
                }
                foreach (string name in _drives)
                    if (!names.Contains(name))
                        foreach (IDriveNotificationClient client in clients)
                            client.DriveRemoved(name);
                _drives.Clear();
                _drives.AddRange(names);
            }
        }
    }
}
