/*
 * Services the host exposes to providers. These are provider registration and lookup by Guid, the
 * thumbnail cache, viewer, status manager, drive notifier and importer, UI handles and config
 * path, dialogs, contact and group creation, toolbar refresh and order placement.
 */
using System.Windows.Forms;
using System;
using System.Drawing.Imaging;

namespace PicMeFramework
{
  public interface IFramework
  {
    TreeNode RegisterContentProvider(IContentProvider provider);

    IContentProvider GetContentProvider(Guid providerID);

    IContentProvider[] ContentProviders {
      get;
    }


    IThumbnailCache ThumbnailCache
    { get; }

    IntPtr MainWindowHandle
    {
      get;
    }

    ContextMenuStrip SecondaryMenu
    {
      get;
    }

    string ConfigPath
    {
      get;
    }

    IPicMeViewer Viewer
    {
      get;
    }

    Panel PicMeControlPanel
    {
      get;
    }

    IStatusManager StatusManager
    {
      get;
    }

    IDriveNotifier DriveNotifier
    {
      get;
    }

    IItemImporter ItemImporter
    {
      get;
    }
    
    DialogResult ShowDialog(Form form);

    object AddContact();

    object AddGroup();

    /// <summary>
    /// PicMeCommand.IsVisible calls this with the viewer's current view mode whenever a command's
    /// visibility changes.
    /// </summary>
    void ManageToolbar(ViewMode newMode);

    bool PlaceOrder(OrderItem[] orderItems);
  }
}
