/*
 * Contract for a plug-in that owns a branch of the tree. It is initialized with the framework, its
 * root TreeNode and the menu strip. It fills and reacts to its nodes, and supplies captions,
 * thumbnails, images, bytes, files, drag data, deletion and editing for the items it marks with
 * its ProviderID. Closing is its last call.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace PicMeFramework
{
  public interface IContentProvider
  {
    string Name {
      get;
    }

    Icon LargeIcon {
      get;
    }

    Icon SmallIcon {
      get;
    }

    Guid ParentProviderID{
      get;
    }

    void Initialize(IFramework framework, TreeNode rootNode, MenuStrip menuStrip);

    void NodeSelected(TreeNode node);
    
    bool VirtualizedNodes {
      get;
    }
    int AddChildrenToNode(TreeNode node);

    void ShowContextMenu(TreeNode node, Point point);

    ToolStripMenuItem[] GetMenuItems(ViewCollectionItem item);
    /// <summary>
    /// This is the Guid that the provider will use to mark all of the nodes and items in the view
    /// of the tree structure.
    /// </summary>
    Guid ProviderID {
      get;
    }

    string GetCaption(ViewCollectionItem item);

    /// <summary>
    /// Beyond the image, the implementation must assign isCacheable before returning, as any C# out
    /// parameter requires.
    /// </summary>
    Image GetThumbnailImage(ViewCollectionItem item, out bool isCacheable);

    Image GetImage(ViewCollectionItem item);

    byte[] GetBytes(ViewCollectionItem item);

    string GetFile(ViewCollectionItem item);

    bool Delete(ViewCollectionItem item);

    DataObject GetDataObject(ViewCollectionItem item);
    
    void Drop(DataObject data, Point point, TreeNode node);

    /// <summary>
    /// Takes the same EditableField values a PicMeCommand carries in its EditableFields array.
    /// </summary>
    bool IsEditable(EditableField[] fields, ViewCollectionItem item);
    void Edit(EditableField field, ViewCollectionItem item, object updatedData,EncoderParameters encParms);

    void Closing();
  }
}
