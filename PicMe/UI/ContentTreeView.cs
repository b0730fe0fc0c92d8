/*
 * Shows content sources as an owner-drawn tree. Each top-level node carries its content provider
 * in Tag, and GetRoot routes every deeper node to that provider. Selection, re-clicks, right
 * clicks, placeholder expansion and drops all find the root provider and call into it, but
 * SignalNode first checks whether the framework viewer should go back instead. A hot node is set
 * during drag-over, cleared on leave or drop, and drawn with a highlighted row. OnDrawNode paints
 * each row into an offscreen bitmap with its own arrow, icon and text, and dropped view items can
 * be shared to targets from providers that also offer share targets.
 */
using System.Drawing;
using System;
using System.Windows.Forms;
using PicMeFramework;

namespace PicMe.UI
{
    class ContentTreeView : TreeView
    {
        /// <summary>
        /// Row colour for the hot node; a selected row's colour takes precedence over it when
        /// painting.
        /// </summary>
        private Color _hotBackgroundColor = Color.FromArgb(40, 40, 40);
        private Color _selectedBackgroundColor = Color.Maroon;
        /// <summary>
        /// Brush cache filled lazily by LoadBrushes; a null entry means the brush is built at the
        /// next node paint.
        /// </summary>
        private SolidBrush _backgroundBrush;
        private SolidBrush _foregroundBrush;
        private SolidBrush _hotBackgroundBrush;
        private SolidBrush _selectedBackgroundBrush;
        /// <summary>
        /// Expand and collapse arrows, loaded in the constructor from resources embedded beside
        /// this type.
        /// </summary>
        private Image _downArrow;
        private Image _rightArrow;
        /// <summary>
        /// Row to highlight on top of the control's own hot tracking; the drag handlers use it for
        /// drop feedback.
        /// </summary>
        private TreeNode _hotNode;
        /// <summary>
        /// SignalNode reads this, so it must be set before any node is selected or clicked.
        /// </summary>
        private IFramework _framework;

        public ContentTreeView() : base()
        {
            try
            {
                // AllPaintingInWmPaint with double buffering goes with the empty OnPaintBackground
                // override. EnableNotifyMessage is required before OnNotifyMessage is ever called.
                this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
                this.SetStyle(ControlStyles.EnableNotifyMessage, true);

                _downArrow = new Bitmap(typeof(ContentTreeView), "down_arrow.png");
                _rightArrow = new Bitmap(typeof(ContentTreeView), "right_arrow.png");
            }
            catch (Exception)
            {
            }
        }

        public IFramework Framework
        {
            set
            {
                _framework = value;
            }
        }

        public TreeNode HotNode
        {
            get
            {
                return _hotNode;
            }
            // Invalidates the full-width rows of both the old and the new hot node, so the
            // highlight moves without repainting the whole tree. Assigning the current node does
            // nothing.
            set
            {
                if (_hotNode != value)
                {
                    if (_hotNode != null)
                    {
                        this.Invalidate(new Rectangle(0, _hotNode.Bounds.Y, this.Width, _hotNode.Bounds.Height));
                    }
                    _hotNode = value;
                    if (_hotNode != null)
                    {
                        this.Invalidate(new Rectangle(0, _hotNode.Bounds.Y, this.Width, _hotNode.Bounds.Height));
                    }
                }
            }
        }

        public Color HotBackgroundColor
        {
            get
            {
                return _hotBackgroundColor;
            }
            set
            {
                _hotBackgroundColor = value;
                // LoadBrushes makes the brush again in the new color.
                _hotBackgroundBrush = null;
            }
        }

        public Color SelectedBackgroundColor
        {
            get
            {
                return _selectedBackgroundColor;
            }
            set
            {
                _selectedBackgroundColor = value;
                _selectedBackgroundBrush = null;
            }
        }

        /// <summary>
        /// Right clicks open the provider's menu and never reach the base handler. Left clicks on a
        /// node whose text is empty are swallowed before the base handler.
        /// </summary>
        protected override void OnMouseClick(System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                ShowMenu(new Point(e.X, e.Y));
            }
            else
            {
                TreeViewHitTestInfo info = HitTest(e.Location);
                if (info.Node != null)
                {
                    if (info.Node.Text == "")
                    {
                        return;
                    }
                }
                base.OnMouseClick(e);
            }
        }

        /// <summary>
        /// A menu appears only over a node. It comes from the root's provider, which is given the
        /// clicked node itself, not the root, and the point in client coordinates.
        /// </summary>
        private void ShowMenu(Point point)
        {
            TreeViewHitTestInfo info = HitTest(point);
            if (info.Node == null)
            {
                return;
            }
            TreeNode node = GetRoot(info.Node);
            if (node == null)
            {
                return;
            }
            IContentProvider provider = node.Tag as IContentProvider;
            if (provider != null)
            {
                provider.ShowContextMenu(info.Node, point);
            }
        }

        /// <summary>
        /// Walks upward until it meets a node without a parent, a node tagged with a provider, or a
        /// node whose parent is top-level. For C under B under top-level A, GetRoot(C) recurses to
        /// B, whose parent A is found in Nodes, so A is returned. A nested node that carries a
        /// provider is its own root.
        /// </summary>
        public TreeNode GetRoot(TreeNode node)
        {
            if ((node.Parent == null) || (node.Tag is IContentProvider))
            {
                return node;
            }
            foreach (TreeNode child in Nodes)
            {
                if (child == node.Parent)
                {
                    return child;
                }
            }
            return GetRoot(node.Parent);
        }

        /// <summary>
        /// Searches top-level nodes only and returns the first provider with this ID, or null.
        /// </summary>
        public IContentProvider GetContentProvider(Guid providerID)
        {
            foreach (TreeNode node in Nodes)
            {
                if (node.Tag is IContentProvider)
                {
                    IContentProvider provider = (IContentProvider)node.Tag;
                    if (provider.ProviderID == providerID)
                    {
                        return provider;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by ProviderID rather than by reference, so a different object with the same ID
        /// still finds the node.
        /// </summary>
        public TreeNode GetProviderNode(IContentProvider provider)
        {
            foreach (TreeNode node in Nodes)
            {
                if (node.Tag is IContentProvider)
                {
                    IContentProvider p = (IContentProvider)node.Tag;
                    if (provider.ProviderID == p.ProviderID)
                    {
                        return node;
                    }
                }
            }
            return null;
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            // See if this node has a virtualized content provider
            // If so, expand it immediately
            TreeNode node = e.Node;
            TreeNode root = GetRoot(node);
            IContentProvider provider = root.Tag as IContentProvider;
            if (provider != null)
            {
                // Only providers that report VirtualizedNodes get on-demand child loading.
                if (provider.VirtualizedNodes == true)
                {
                    Cursor cursor = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;
                    // A node whose only child is a VirtualTreeNode placeholder is filled here: the
                    // placeholder is cleared and the provider adds the real children before the
                    // base raises BeforeExpand. Once the placeholder is gone, later expansions do
                    // not reload.
                    if ((node.Nodes.Count == 1) && (node.Nodes[0] is VirtualTreeNode))
                    {
                        node.Nodes.Clear();
                        provider.AddChildrenToNode(node);
                    }
                    Cursor.Current = cursor;
                }
            }
            base.OnBeforeExpand(e);
        }

        /// <summary>
        /// Clicking the node that is already selected raises no AfterSelect, so it is signalled
        /// here to let the viewer go back or the provider react again. Nodes with empty text are
        /// ignored entirely.
        /// </summary>
        protected override void OnNodeMouseClick(System.Windows.Forms.TreeNodeMouseClickEventArgs e)
        {
            if (e.Node != null)
            {
                if (e.Node.Text == "")
                {
                    return;
                }

                if (this.SelectedNode == e.Node)
                {
                    SignalNode(e.Node);
                }
                base.OnNodeMouseClick(e);
            }
        }

        /// <summary>
        /// If the viewer is browsing items in the view that belongs to this node, the call means go
        /// back. Otherwise the node's root provider is told the node was selected.
        /// </summary>
        public void SignalNode(TreeNode node)
        {
            if ((_framework.Viewer != null) && (_framework.Viewer.CurrentView != null) && 
                (node == _framework.Viewer.CurrentView.Node) && (_framework.Viewer.CurrentView.Mode == ViewMode.ItemBrowse))
            {
                _framework.Viewer.Back();
            }
            else
            {
                TreeNode root = this.GetRoot(node);
                IContentProvider provider = root.Tag as IContentProvider;
                if (provider != null)
                {
                    provider.NodeSelected(node);
                }
            }
        }

        /// <summary>
        /// Every selection change signals the node and then expands it, which can load virtual
        /// children through OnBeforeExpand.
        /// </summary>
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            SignalNode(e.Node);
            if (!e.Node.IsExpanded)
            {
                e.Node.Expand();
            }
            base.OnAfterSelect(e);
        }

        private void LoadBrushes()
        {
            // Brushes are created once and cached; later changes to BackColor or ForeColor are not
            // picked up after the first paint. The hot and selected color setters drop their brushes.
            if (_backgroundBrush == null)
            {
                _backgroundBrush = new SolidBrush(this.BackColor);
            }
            if (_foregroundBrush == null)
            {
                _foregroundBrush = new SolidBrush(this.ForeColor);
            }
            if (_hotBackgroundBrush == null)
            {
                _hotBackgroundBrush = new SolidBrush(_hotBackgroundColor);
            }
            if (_selectedBackgroundBrush == null)
            {
                _selectedBackgroundBrush = new SolidBrush(_selectedBackgroundColor);
            }
        }

        /// <summary>
        /// Notify messages with code 0x14 are dropped before the base sees them; all others pass
        /// through.
        /// </summary>
        protected override void OnNotifyMessage(System.Windows.Forms.Message m)
        {
            if (m.Msg != 0x14)
            {
                base.OnNotifyMessage(m);
            }
        }

        protected override void OnPaint(PaintEventArgs pea)
        {
 	        base.OnPaint(pea);
        }

        /// <summary>
        /// Paints nothing for the whole control, because OnDrawNode fills each row's background
        /// itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        /// <summary>
        /// Runs only when DrawMode is an owner-draw mode. The row is composed in a bitmap the size
        /// of e.Bounds and copied to the screen in one DrawImage call.
        /// </summary>
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            TreeNode node = e.Node;
            if (!node.IsVisible)
            {
                return;
            }
            LoadBrushes();
            Rectangle rect = e.Bounds;
            // The Bitmap constructor throws ArgumentException for zero width or height, so empty
            // bounds skip drawing.
            if (rect.IsEmpty)
            {
                // An empty rectangle causes problems below
                return;
            }
            Bitmap offscreenBitmap = new Bitmap(rect.Width, e.Bounds.Height);
            Graphics offscreenGraphics = System.Drawing.Graphics.FromImage(offscreenBitmap);
            // Background precedence: selected first, then hot (from hot tracking or HotNode), then
            // the normal colour.
            if (node.IsSelected)
            {
                offscreenGraphics.FillRectangle(_selectedBackgroundBrush, 0, 0, offscreenBitmap.Width, offscreenBitmap.Height);
            }
            else if (e.State == TreeNodeStates.Hot || _hotNode == node)
            {
                offscreenGraphics.FillRectangle(_hotBackgroundBrush, 0, 0, offscreenBitmap.Width, offscreenBitmap.Height);
            }
            else
            {
                offscreenGraphics.FillRectangle(_backgroundBrush, 0, 0, offscreenBitmap.Width, offscreenBitmap.Height);
            }
            {
                // Layout runs left to right in bitmap coordinates: arrow, optional image, then
                // text. With Bounds.Left 60 and ItemHeight 20, the arrow starts at x 20. The arrow
                // width is added even when no arrow is drawn, so a leaf's text lines up with its
                // siblings'.
                int x = node.Bounds.Left - (2 * this.ItemHeight);
                if (node.Nodes != null && node.Nodes.Count > 0)
                {
                    if (node.IsExpanded)
                    {
                        offscreenGraphics.DrawImage(_downArrow, new Point(x, 0));
                    }
                    else
                    {
                        offscreenGraphics.DrawImage(_rightArrow, new Point(x, 0));
                    }
                }
                x += _rightArrow.Width;

                // The image is drawn only when its index falls inside the ImageList; otherwise the
                // text moves left into its place.
                if ((node.ImageIndex >= 0) && (this.ImageList != null))
                {
                    if (this.ImageList.Images.Count > node.ImageIndex)
                    {
                        Image image = this.ImageList.Images[node.ImageIndex];
                        offscreenGraphics.DrawImage(image, x, 0);
                        x += image.Width;
                    }
                }

                Point textPos = new Point(x, 0);
                // A CustomDrawTreeNode may draw its own text; if it returns false, the plain
                // string is drawn instead.
                if (node is CustomDrawTreeNode)
                {
                    if (!(node as CustomDrawTreeNode).CustomDrawText(offscreenGraphics, Font, _foregroundBrush, textPos))
                    {
                        offscreenGraphics.DrawString(e.Node.Text, this.Font, _foregroundBrush, textPos);
                    }
                }
                else
                {
                    offscreenGraphics.DrawString(e.Node.Text, this.Font, _foregroundBrush, textPos);
                }
                offscreenGraphics.Flush();
                // Placed at e.Bounds so the bitmap's origin lines up with the row.
                e.Graphics.DrawImage(offscreenBitmap, e.Bounds.X, e.Bounds.Y);
                offscreenGraphics.Dispose();
                offscreenBitmap.Dispose();
            }
        }

        /// <summary>
        /// Only ViewCollectionItem data gets the Link effect; any other data keeps the effect left
        /// by the base.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
            if (drgevent.Data.GetDataPresent(typeof(ViewCollectionItem)))
            {
                drgevent.Effect = DragDropEffects.Link;
            }
        }

        /// <summary>
        /// Bundles the dragged item, the chosen target and its provider so that a menu item's Tag
        /// can carry them to the click handler. As a value type, it is copied when read from Tag,
        /// so changing its item leaves the stored Tag unchanged.
        /// </summary>
        struct Share
        {
            public ViewCollectionItem item;
            public IShareTarget target;
            public IShareTargetProvider provider;
            public Share(ViewCollectionItem item, IShareTarget target, IShareTargetProvider provider)
            {
                this.item = item;
                this.target = target;
                this.provider = provider;
            }
        }

        /// <summary>
        /// Sends the drop to the root provider of the node under the pointer. If that provider also
        /// offers share targets and the data is a ViewCollectionItem, the item is shared. This
        /// happens at once when it has no parent collection or the collection holds at most one
        /// item, and otherwise after a menu asks how. Other drops go to the provider's Drop with
        /// the client point. If the share provider gives no target, the drop is neither shared nor
        /// dropped.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            Point local = this.PointToClient(new Point(drgevent.X, drgevent.Y));
            TreeViewHitTestInfo info = HitTest(local);
            DataObject data = drgevent.Data as DataObject;
            ViewCollectionItem item = null;
            Type t = typeof(ViewCollectionItem);
            if ((data != null) &&
                (data.GetDataPresent(t)))
            {
                item = (ViewCollectionItem)data.GetData(t);
            }
        
            if (info != null)
            {
                TreeNode node = info.Node;
                if (node != null)
                {
                    // Highlights the target row while the drop is handled; the highlight is
                    // cleared again after the drop.
                    HotNode = node;

                    TreeNode root = GetRoot(node);
                    if (root != null)
                    {
                        IContentProvider provider = root.Tag as IContentProvider;
                        if (provider != null)
                        {
                            IShareTargetProvider shareProvider = root.Tag as IShareTargetProvider;
                            if ((shareProvider != null) && (item != null))
                            {
                                IShareTarget target = shareProvider.GetShareTarget(node);
                                if (target != null)
                                {
                                    Share share = new Share(item, target, shareProvider);
                                    if ((item.ParentCollection == null) || (item.ParentCollection.Items.Length <= 1))
                                    {
                                        ShareItem(share);
                                    }
                                    else
                                    {
                                        AskShare(share, local);
                                    }
                                }
                            }
                            else
                            {
                                provider.Drop(drgevent.Data as DataObject, local, node);
                            }
                        }
                    }
                }
            }
            // The drop ends the hover highlight.
            HotNode = null;
            base.OnDragDrop(drgevent);
        }

        private void ShareItem(Share share)
        {
            IShareTargetProvider provider = share.provider;
            ViewCollectionItem item = share.item;
            // Wraps the single target in an array for the provider's multi-target Share call.
            provider.Share(item, new IShareTarget[] { share.target }, null);
        }

        /// <summary>
        /// Opens a menu at the drop point, where each action item carries its own copy of the share
        /// in Tag. Cancel has no handler, so choosing it only closes the menu.
        /// </summary>
        private void AskShare(Share share, Point point)
        {
            ContextMenuStrip menu = new ContextMenuStrip();

            ToolStripMenuItem item = new ToolStripMenuItem("Share One Image");
            item.Tag = share;
            item.Click += new EventHandler(shareOne_Click);

            ToolStripMenuItem stack = new ToolStripMenuItem("Share Entire Stack");
            stack.Tag = share;
            stack.Click += new EventHandler(shareStack_Click);

            menu.Items.Add(item);
            menu.Items.Add(stack);

            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Cancel");

            menu.Show(this, point);
        }

        void shareStack_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (sender == null)
            {
                return;
            }
            Share share = (Share)item.Tag;

            // Swaps the single item for its parent collection, so the whole collection goes to the
            // same target.
            share.item = share.item.ParentCollection;

            ShareItem(share);
        }

        void shareOne_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item == null)
            {
                return;
            }
            Share share = (Share)item.Tag;

            ShareItem(share);
        }

        /// <summary>
        /// Moves the highlight to the node under the pointer. Over empty space, the previous hot
        /// node stays highlighted.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            // Hover effect
            Point local = this.PointToClient(new Point(drgevent.X, drgevent.Y));
            TreeViewHitTestInfo info = HitTest(local);
            if (info != null)
            {
                if (info.Node != null)
                {
                    HotNode = info.Node;
                }
            }
            base.OnDragOver(drgevent);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            // Clears the highlight when a drag leaves without dropping.
            HotNode = null;
            base.OnDragLeave(e);
        }
    }

}
