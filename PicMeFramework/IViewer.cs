using System;
using System.Windows.Forms;
using System.Drawing;

namespace PicMeFramework
{
    /// <summary>
    /// Modes the viewer can display
    /// </summary>
    [Flags]
    public enum ViewMode
    {
        /// <summary>
        /// These are bit flags, so modes can be combined. All (7) is the same as
        /// CollectionBrowse|ItemBrowse|Order.
        /// </summary>
        None = 0,               // Empty view
        CollectionBrowse = 1,   // Browsing a collection of items
        ItemBrowse = 2,         // Browsing an item in a collection
        Order = 4,              // Ordering prints
        All = 7                 // Enables all views
    }

    public interface IPicMeViewerObserver
    {
        void ModeChanged(ViewMode newMode);
        void SelectedItemChanged(ViewCollectionItem selectedItem);
    }

    public interface IPicMeViewer
    {
        void ShowView(PicMeView view);
        void ReDraw();

        void PositionNewGroup(PicMeViewGroup group, PicMeView view);
        /// <summary>
        /// Passing true for resetSpace recomputes layout space instead of reusing the existing
        /// arrangement.
        /// </summary>
        void RepositionGroupsOfView(PicMeView view, bool resetSpace);

        Size ThumbnailSize
        {
            get;
        }

        PicMeView CurrentView
        {
            get;
        }
        void RegisterObserver(IPicMeViewerObserver observer);
        ViewCollectionItem SelectedItem
        {
            get;
        }
        void Back();
        /// <summary>
        /// Switches the viewer to ordering prints through the given provider.
        /// </summary>
        void OrderMode(IOrderProvider orderProvider); 
    }
}
