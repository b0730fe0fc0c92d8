/*
 * Collects the directory entries that hold photos into a flat list, which views read through
 * Collections. AddDirectory walks a folder and all its subfolders, keeps only folders with at
 * least one file, and tells every view. RemoveDirectory drops a folder and its subfolders by path
 * hash, then refreshes the views.
 */
using System.Collections.Generic;

using PicMeFramework;

namespace LocalFileProvider
{
    class FileGroup : PicMeViewGroup
    {
        List<DirectoryEntry> _viewCollections;

        public FileGroup()
        {
            _viewCollections = new List<DirectoryEntry>();
        }

        internal void AddDirectory(DirectoryEntry entry)
        {
            // A null entry adds nothing and sends no notification.
            if (entry == null)
                return;

            if (entry.Files.Count > 0)
            {
                _viewCollections.Add(entry);
            }

            lock (entry.Directories)
            {
                foreach (string key in entry.Directories.Keys)
                {
                    DirectoryEntry subDirEntry = entry.Directories[key];
                    AddDirectory(subDirEntry);
                }
            }

            // This runs once per recursive call, so a tree of three folders notifies each view
            // three times.
            foreach (PicMeView view in _views)
            {
                view.GroupChanged(this);
            }
        }

        internal void RemoveDirectory(DirectoryEntry entry)
        {
            lock (_viewCollections)
            {
                for (int i = _viewCollections.Count - 1; i >= 0; i--)
                {
                    // Matching is by path hash, so an entry built separately for the same path is
                    // still removed; scanning backwards with break removes only the last match.
                    if (_viewCollections[i].GetHashCode() == entry.GetHashCode())
                    {
                        _viewCollections.RemoveAt(i);
                        break;
                    }
                }

                foreach (DirectoryEntry ent in entry.Directories.Values)
                {
                    RemoveDirectory(ent);
                }
            }

            UpdateViews();
        }

        #region PicMeViewGroup Members

        public override ViewCollection[] Collections
        {
            get
            {
                return _viewCollections.ToArray();
            }
            
        }

        #endregion
    }
}
