/*
 * A WinForms TreeNode that adds only a VirtualExpanded flag; each constructor passes its arguments
 * straight to the matching base constructor.
 */
using System.Windows.Forms;

namespace LocalFileProvider
{
    class DirectoryTreeNode : TreeNode
    {
        /// <summary>
        /// Starts false and is only stored and returned here, for callers to set and read.
        /// </summary>
        private bool _bVirtualExpanded = false;

        public DirectoryTreeNode() : base()
        {

        }

        public DirectoryTreeNode(string text) : base(text)
        {

        }

        public DirectoryTreeNode(string text, TreeNode[] children) : base(text, children)
        {

        }

        public DirectoryTreeNode(string text, int imageIndex, int selectedImageIndex) : base(text, imageIndex, selectedImageIndex)
        {

        }

        public DirectoryTreeNode(string text, int imageIndex, int selectedImageIndex, TreeNode[] children) : base(text, imageIndex, selectedImageIndex, children)
        {

        }

        public bool VirtualExpanded
        {
            get
            {
                return _bVirtualExpanded;
            }
            set
            {
                _bVirtualExpanded = value;
            }
        }
    }
}
