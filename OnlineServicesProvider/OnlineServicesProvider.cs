using System;
using System.Text;
using System.Windows.Forms;
using PicMeFramework;
using System.Drawing;
using System.Drawing.Imaging;

namespace OnlineServicesProvider
{
	/// <summary>
	/// Content provider for the "Online Services" branch; it only identifies itself and holds the
	/// host's references, so every item query answers null, false or nothing.
	/// </summary>
	public class OnlineServicesProvider : IContentProvider
	{
		/// <summary>
		/// Fixed identity reported through ProviderID; changing it gives the provider a different
		/// identity across runs.
		/// </summary>
		Guid _providerID = new System.Guid("E8B12E7B-7966-4aa1-BE1F-A30C3ECC633B");
		private IFramework _framework;
		private TreeNode _rootNode;
		private MenuStrip _menuStrip;

		/// <summary>
		/// Guid.Empty means no parent provider, so this provider sits at the top level.
		/// </summary>
		public System.Guid ParentProviderID
		{
			get { return Guid.Empty; }
		}

		string IContentProvider.Name
		{
			get { return "Online Services"; }
		}

		System.Drawing.Icon IContentProvider.LargeIcon
		{
			get { return null; }
		}

		System.Drawing.Icon IContentProvider.SmallIcon
		{
			get { return null; }
		}

		void IContentProvider.Initialize(IFramework framework, TreeNode rootNode, MenuStrip menuStrip)
		{
			_framework = framework;
			_rootNode = rootNode;
			_menuStrip = menuStrip;
		}

		void IContentProvider.NodeSelected(TreeNode node)
		{
		}
		
		bool IContentProvider.VirtualizedNodes
		{
			get { return false; }
		}

		/// <summary>
		/// Reports zero children added, so the node stays empty.
		/// </summary>
		int IContentProvider.AddChildrenToNode(System.Windows.Forms.TreeNode node)
		{
			return 0;
		}

		void IContentProvider.ShowContextMenu(System.Windows.Forms.TreeNode node
			, System.Drawing.Point point)
		{
		}

		ToolStripMenuItem[] IContentProvider.GetMenuItems(ViewCollectionItem item)
		{
			// Null rather than an empty array: no menu items for any item.
			return null;
		}

		Guid IContentProvider.ProviderID
		{
			get { return _providerID; }
		}

		string IContentProvider.GetCaption(ViewCollectionItem item)
		{
			return null;
		}

		Image IContentProvider.GetThumbnailImage(ViewCollectionItem item, out bool isCacheable)
		{
			// Out parameter must be assigned even when no thumbnail is returned.
			isCacheable = false;
			return null;
		}

		Image IContentProvider.GetImage(ViewCollectionItem item)
		{
			return null;
		}

		byte[] IContentProvider.GetBytes(ViewCollectionItem item)
		{
			return null;
		}

		string IContentProvider.GetFile(ViewCollectionItem item)
		{
			return null;
		}

		bool IContentProvider.Delete(ViewCollectionItem item)
		{
			return false;
		}

		System.Windows.Forms.DataObject IContentProvider.GetDataObject(ViewCollectionItem item)
		{
			return null;
		}

		void IContentProvider.Drop(System.Windows.Forms.DataObject data, System.Drawing.Point point, System.Windows.Forms.TreeNode node)
		{
		}

		void IContentProvider.Closing()
		{
		}

		/// <summary>
		/// Nothing is editable, so Edit below is left empty.
		/// </summary>
		bool IContentProvider.IsEditable(EditableField[] fields, ViewCollectionItem item)
		{
			return false;
		}

		void IContentProvider.Edit(EditableField field, ViewCollectionItem item, object updatedData, EncoderParameters encParm)
		{
		}
	}
}
