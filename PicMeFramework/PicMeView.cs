/*
 * Holds one screen of the viewer: its mode, its tree node, an optional control panel tied to a set
 * of modes, and the list of groups shown. Adding or removing a group also registers or unregisters
 * this view with that group. A group's UpdateViews then comes back through GroupChanged and asks
 * the viewer to lay the groups out again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PicMeFramework
{
    public class PicMeView
    {
        IPicMeViewer _viewer;
        List<PicMeViewGroup> _groups = new List<PicMeViewGroup>();
        public object Tag;
        Control _controlPanel;
        ViewMode _controlPanelModes;
        TreeNode _node;
        ViewMode _mode = ViewMode.CollectionBrowse;

        public PicMeView(IPicMeViewer viewer, ViewMode mode, TreeNode node)
        {
            _viewer = viewer;
            _mode = mode;
            _node = node;
        }

        public ViewMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
            }
        }

        public TreeNode Node
        {
            get
            {
                return _node;
            }
        }

        public void SetControlPanel(Control controlPanel, ViewMode viewModes)
        {
            _controlPanel = controlPanel;
            _controlPanelModes = viewModes;
        }

        public Control ControlPanel
        {
            get
            {
                return _controlPanel;
            }
        }

        /// <summary>
        /// Returns the panel only when every bit of the requested mode lies within the panel's
        /// modes. For example, with panel modes CollectionBrowse|ItemBrowse (3), ItemBrowse (2)
        /// gives 2&amp;3=2 and returns the panel, while Order (4) gives 4&amp;3=0 and returns null.
        /// None (0) always matches.
        /// </summary>
        public Control GetControlPanel(ViewMode mode)
        {
            if ((mode & _controlPanelModes) == mode)
            {
                return _controlPanel;
            }
            return null;
        }
        #region views
        /// <summary>
        /// A group already present is ignored. The viewer, when there is one, positions the new
        /// group before it joins the list. Registering this view with the group is what lets the
        /// group's UpdateViews reach this view later.
        /// </summary>
        public void AddGroup(PicMeViewGroup group)
        {
            if (!_groups.Contains(group))
            {
                if (_viewer != null)
                {
                    _viewer.PositionNewGroup(group, this);
                }
                _groups.Add(group);
                group.RegisterView(this);
            }
        }

        public void RemoveGroup(PicMeViewGroup group)
        {
            if (_groups.Contains(group))
            {
                _groups.Remove(group);
                group.UnregisterView(this);
            }
        }

        /// <summary>
        /// The changed group is not used; every group of this view is repositioned with resetSpace
        /// true. Unlike AddGroup, this does not check for a null viewer.
        /// </summary>
        public void GroupChanged(PicMeViewGroup changedGroup)
        {
            _viewer.RepositionGroupsOfView(this, true);
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the view's list through it.
        /// </summary>
        public PicMeViewGroup[] Groups
        {
            get
            {
                return _groups.ToArray();
            }
        }
        #endregion
        internal void CollectionAddedToGroup(PicMeViewGroup group, ViewCollection SharedCollection)
        {

        }
    }
}
