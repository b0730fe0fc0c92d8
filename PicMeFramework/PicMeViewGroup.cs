/*
 * Base for a set of collections shown as one block in a view, with a location, a title and free
 * data. It tracks the views that contain it, which PicMeView.AddGroup and RemoveGroup keep in
 * step, so UpdateViews can tell each view to relayout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PicMeFramework
{
    public abstract class PicMeViewGroup
    {
        protected List<PicMeView> _views = new List<PicMeView>();

        public Point Location = new Point();

        public string GroupText;

        public object GroupData;

        public abstract ViewCollection[] Collections
        {
            get;
        }

        /// <summary>
        /// Internal and duplicate-safe, so outside code adds views only through PicMeView.AddGroup,
        /// while subclasses can still reach the protected list.
        /// </summary>
        internal void RegisterView(PicMeView view)
        {
            if (!_views.Contains(view))
            {
                _views.Add(view);
            }
        }

        internal void UnregisterView(PicMeView view)
        {
            if (_views.Contains(view))
            {
                _views.Remove(view);
            }
        }
        public PicMeView[] RegisteredViews
        {
            get
            {
                return _views.ToArray();
            }
        }

        /// <summary>
        /// Each registered view answers by asking its viewer to reposition all its groups, so one
        /// call can trigger several relayouts.
        /// </summary>
        public void UpdateViews()
        {
            foreach (PicMeView view in _views)
            {
                view.GroupChanged(this);
            }
        }

    }
}
