/*
 * Represents one indexed folder as a view collection. It holds its photos in Files, its subfolders
 * in Directories keyed by full path, and a link to its Parent. Both the hash code and the display
 * name come from the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PicMeFramework;

namespace LocalFileProvider
{
    [Serializable]
    public class DirectoryEntry : PicMeFramework.ViewCollection
    {
        private string _path;
        /// <summary>
        /// Each subfolder is keyed by its full path, and FileIndex and FileGroup lock this list
        /// while adding or walking subfolders.
        /// </summary>
        public System.Collections.Generic.SortedList<string, DirectoryEntry> Directories = new SortedList<string, DirectoryEntry>();
        
        public List<FileEntry> Files = new List<FileEntry>();
        public DirectoryEntry Parent = null;

        public DirectoryEntry(IContentProvider provider)
        {
            base.ProviderID = provider.ProviderID;
        }

        /// <summary>
        /// Entries with the same path hash alike, and an entry whose path was never set hashes to
        /// 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (_path != null)
                return _path.GetHashCode();
            
            return 0;
        }

        internal string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                DirectoryInfo direc = new DirectoryInfo(_path);
                // _name gets the folder's last segment, so "C:\Photos\2020" gives "2020".
                _name = direc.Name;
            }
        }

        public override ViewCollectionItem[] Items
        {
            get
            {
                // Each call builds a new array, so replacing its elements leaves Files unchanged.
                return Files.ToArray();
            }

            set
            {
                // Each item is a FileEntry, whatever the array's own element type.
                Files = new List<FileEntry>(Array.ConvertAll(value, item => (FileEntry)item));
            }
        }
    }
}
