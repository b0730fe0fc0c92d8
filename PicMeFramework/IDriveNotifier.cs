using System.IO;

namespace PicMeFramework
{
    public interface IDriveNotificationClient
    {
        void DriveAdded(DriveInfo info);
        /// <summary>
        /// Removal is reported by name only, because the drive can no longer be queried.
        /// </summary>
        void DriveRemoved(string driveName);
    }

    public interface IDriveNotifier
    {
        // Registering a client indicates it is interested in hearing whenever
        // a new drive is plugged in
        void RegisterClient(IDriveNotificationClient client);
        /// <summary>
        /// Stops the client from receiving drive notifications.
        /// </summary>
        void UnregisterClient(IDriveNotificationClient client);
    }
}
