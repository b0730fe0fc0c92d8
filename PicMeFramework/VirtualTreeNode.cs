/*
 * Tree node types for providers. VirtualTreeNode adds nothing to TreeNode, so it can be told apart
 * only by its type. CustomDrawTreeNode has one constructor for each common TreeNode overload and
 * makes each subclass render its own text.
 */
using System.Windows.Forms;
using System.Drawing;
using PicMeFramework;

namespace PicMeFramework
{
    public class VirtualTreeNode : TreeNode
    {
        public VirtualTreeNode()
        {

        }
    }
    // Allows providers to enable Text-displayed special characters (fonts)
    public abstract class CustomDrawTreeNode : TreeNode
    {
        public CustomDrawTreeNode()
            : base()
        {
        }
        public CustomDrawTreeNode(string text)
            : base(text)
        {
        }
        public CustomDrawTreeNode(string text, TreeNode[] children)
            : base(text, children)
        {
        }
        public CustomDrawTreeNode(string text, int imageIndex, int selectedImageIndex)
            : base(text, imageIndex, selectedImageIndex)
        {
        }
        public CustomDrawTreeNode(string text, int imageIndex, int selectedImageIndex, TreeNode[] children)
            : base(text, imageIndex, selectedImageIndex, children)
        {
        }
        /// <summary>
        /// Gets the graphics surface, default font, brush and starting point, and returns a bool to
        /// its caller.
        /// </summary>
        public abstract bool CustomDrawText(Graphics g, Font defaultFont, Brush defaultBrush, Point startPoint);
    }

}
