/*
 * Keeps an in-memory index of the .jpg photos and folders under the configured included paths,
 * skipping excluded ones. Initialize registers with the config and makes a root entry for each
 * included path. A background thread then scans each root through AddPath and attaches one
 * recursive FileSystemWatcher per root. Every indexed folder is also kept in _flatDirectories by
 * full path for lookups, while _rootDirectories and each entry's Directories hold the tree.
 * Watcher events and config changes add, rename or remove entries, consumers hear of added and
 * removed folders, and Close stops scans at their next check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PicMeFramework;

namespace LocalFileProvider
{
    class FileIndex : IFileProviderConfigClient
    {
        private FileProviderConfig _config;
        private IFramework _framework;
        private IContentProvider _provider;
        private System.Threading.Thread _generateIndexThread;
        /// <summary>
        /// Set by Close and never reset, so any later AddPath call, and the rest of a running scan,
        /// does nothing.
        /// </summary>
        bool _isClosing = false;

        /// <summary>
        /// Holds included folders, and folders found with no indexed parent, keyed by full path;
        /// its lock also guards _fileSystemWatchers.
        /// </summary>
        private SortedList<string, DirectoryEntry> _rootDirectories = new SortedList<string, DirectoryEntry>();
        /// <summary>
        /// Holds every indexed folder at any depth, keyed by full path; GetDirectoryEntry and the
        /// duplicate check in AddPath read it.
        /// </summary>
        private SortedList<string, DirectoryEntry> _flatDirectories = new SortedList<string, DirectoryEntry>();

        List<IFileConsumer> _consumers = new List<IFileConsumer>();

        /// <summary>
        /// Holds one watcher per root, keyed like _rootDirectories.
        /// </summary>
        SortedList<string, FileSystemWatcher> _fileSystemWatchers = new SortedList<string, FileSystemWatcher>();


        public FileIndex(FileProviderConfig config, IFramework framework, IContentProvider provider)
        {
            _config = config;
            _framework = framework;
            _provider = provider;
        }

        public void Initialize()
        {
            // Registering first lets later config changes reach PathAdded and PathRemoved.
            _config.RegisterClient(this);

            lock (_rootDirectories)
            {
                _rootDirectories.Clear();
                foreach (string path in _config.IncludedPaths)
                {
                    DirectoryEntry directoryEntry = new DirectoryEntry(_provider);
                    directoryEntry.Path = path;
                    // SortedList.Add throws on a duplicate key, so IncludedPaths must not repeat a
                    // path; both maps get the same entry.
                    _rootDirectories.Add(path, directoryEntry);
                    _flatDirectories.Add(path, directoryEntry);
                }
            } // lock _rootDirectories

            // The scan runs on its own thread, so Initialize returns before any photo is listed.
            GenerateIndex();
        }

        private void GenerateIndex()
        {
            // A call made while a scan is still running starts nothing; a new thread starts only
            // when none exists or the last one has stopped.
            if (_generateIndexThread == null ||
                _generateIndexThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                _generateIndexThread = new System.Threading.Thread(new System.Threading.ThreadStart(GenerateIndexThread));
                _generateIndexThread.Name = "Generate FileIndex Thread";
                _generateIndexThread.Start();
            }
        }

        /// <summary>
        /// Indexes each root and its subfolders, then attaches one recursive watcher per root.
        /// Watchers are added only after the scan, so changes made during the scan are not seen.
        /// </summary>
        private void GenerateIndexThread()
        {
            foreach (string path in _config.IncludedPaths)
            {
                if (_isClosing)
                    return;

                // AddPath keeps the root entry made in Initialize and lists its own photos
                // before its subfolders.
                AddPath(path, null);
            }

            lock (_rootDirectories)
            {
                foreach (DirectoryEntry directoryEntry in _rootDirectories.Values)
                {
                    WatchPath(directoryEntry.Path);
                }
            }
        }

        /// <summary>
        /// One recursive watcher per root, made under the lock on _rootDirectories. A root already
        /// watched, or whose watcher cannot be made, such as a missing folder, gets no new one.
        /// </summary>
        private void WatchPath(string path)
        {
            FileSystemWatcher watcher = null;
            try
            {
                watcher = new FileSystemWatcher(path);
                watcher.Created += new FileSystemEventHandler(watcher_Created);
                watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
                watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
                watcher.Changed += new FileSystemEventHandler(watcher_Changed);

                // With subfolders included, a single watcher per root reports changes at every
                // depth.
                watcher.IncludeSubdirectories = true;
                // Add throws if the path already has a watcher, so the duplicate is caught before
                // EnableRaisingEvents and never raises events.
                _fileSystemWatchers.Add(path, watcher);
                watcher.EnableRaisingEvents = true;
            }
            catch (Exception)
            { }
        }

        void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            FileInfo f = new FileInfo(e.FullPath);

            // Only a file already in the index is refreshed in the thumbnail cache; folders and
            // unknown files are ignored.
            FileEntry entry = GetFileEntry(e.FullPath);
            if (entry != null)
                _framework.ThumbnailCache.ItemUpdated(entry);
        }

        void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // The deleted path no longer exists, so it cannot be checked as a folder or a file;
            // both removals are tried, and each does nothing for an unknown path.
            RemovePath(e.FullPath);
            RemoveFile(e.FullPath);
        }

        void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Renamed)
            {
                // After a rename the new path exists, so checking it on disk tells a folder from a
                // file.
                if (Directory.Exists(e.FullPath))
                {
                    PathRenamed(e.OldFullPath, e.FullPath);
                }
                else
                {
                    // A renamed file leaves the index under its old name and, as a jpg, comes
                    // back under the new one.
                    RemoveFile(e.OldFullPath);
                    // The rebuilt event carries Created as its type, so the type check in
                    // watcher_Created accepts it.
                    watcher_Created(sender, new FileSystemEventArgs(WatcherChangeTypes.Created, Path.GetDirectoryName(e.FullPath), Path.GetFileName(e.FullPath)));
                }
            }
        }

        void watcher_Created(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Created)
            {
                if (Directory.Exists(e.FullPath))
                {
                    // A new folder is scanned with its parent looked up from the index; a later
                    // Created event for something inside it is dropped by the duplicate checks.
                    AddPath(e.FullPath, null);
                }
                else if (File.Exists(e.FullPath))
                {
                    if (e.FullPath.ToLower().EndsWith(".jpg"))
                    {
                        DirectoryInfo p = Directory.GetParent(e.FullPath);
                        // A photo whose folder is not indexed, such as one in an excluded folder,
                        // is dropped.
                        DirectoryEntry dirEntry = GetDirectoryEntry(p.FullName);

                        if (dirEntry != null)
                        {

                            FileEntry fileEntry = new FileEntry(_provider);
                            fileEntry.Name = e.FullPath;
                            fileEntry.Type = "jpg";
                            fileEntry.ParentCollection = dirEntry;

                            // Events come on pool threads, so the list is changed under its lock;
                            // a file that the folder's listing already holds is not added twice.
                            List<FileEntry> files = dirEntry.Files;
                            lock (files)
                            {
                                if (!files.Exists(f => f.Name == fileEntry.Name))
                                    files.Add(fileEntry);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the folder by the file's directory, then matches the full path exactly, so a
        /// differently spelled path returns null.
        /// </summary>
        internal FileEntry GetFileEntry(string filename)
        {
            FileInfo fi = new FileInfo(filename);
            DirectoryEntry entry = GetDirectoryEntry(fi.DirectoryName);
            if (entry != null)
            {
                foreach (FileEntry file in entry.Files)
                {
                    if (file.Name == filename)
                        return file;
                }
            }

            return null;
        }

        private void RemoveFile(string path)
        {
            DirectoryEntry entry = GetDirectoryEntry(Path.GetDirectoryName(path));
            if (entry != null)
            {
                lock (entry.Files)
                {
                    // Scanning backwards removes every entry with this path while RemoveAt leaves
                    // the indexes still to visit unchanged.
                    for (int i = entry.Files.Count - 1; i >= 0; i--)
                    {
                        if (entry.Files[i].Name == path)
                        {
                            entry.Files.RemoveAt(i);
                        }
                    }
                }
            }
        }

        private void PathRenamed(string oldPath, string newPath)
        {
            // A renamed folder is dropped with its subtree and scanned again from disk under the
            // new path, so all its entries are new objects.
            RemovePath(oldPath);
            AddPath(newPath, null);
        }

        /// <summary>
        /// Indexes one folder and everything below it. It places the entry in the tree, lists its
        /// .jpg files, tells consumers, then recurses into subfolders with this entry as their
        /// parent.
        /// </summary>
        private void AddPath(string path, DirectoryEntry parent)
        {                 
            if (_isClosing)
                return;

            // An excluded folder is skipped with everything below it, e.g. excluding "C:\A" skips
            // "C:\A\B" but not "C:\AB".
            foreach (string p in _config.ExcludedPaths)
            {
                if (path == p || path.StartsWith(p + Path.DirectorySeparatorChar))
                    return;
            }

            // A folder that is gone before the scan reaches it is skipped quietly.
            if (!Directory.Exists(path))
                return;

            DirectoryEntry directoryEntry = new DirectoryEntry(_provider);
            directoryEntry.Path = path;

            // An included folder stays a root even inside another included folder.
            bool isRoot;
            lock (_rootDirectories)
            {
                isRoot = _rootDirectories.ContainsKey(path);
            }
            if (parent == null && !isRoot)
                parent = GetParentDirectoryEntry(path);

            // A folder with no indexed parent becomes a root. A path already present as a root is
            // kept and not replaced; it is listed again.
            if (parent == null)
            {
                lock (_rootDirectories)
                {
                    if (!_rootDirectories.ContainsKey(path))
                    {
                        _rootDirectories.Add(path, directoryEntry);
                        lock (_flatDirectories)
                        {
                            _flatDirectories.Add(path, directoryEntry);
                        }

                        directoryEntry.Parent = null;
                        // A root created here, for example through PathAdded, gets its watcher at
                        // once; roots from Initialize get theirs after the first scan.
                        WatchPath(path);
                    }
                    else
                    {
                        // The existing root entry is reused, so holders of it see its Files
                        // refreshed by the listing below.
                        directoryEntry = _rootDirectories[path];
                    }
                }

            }
            else
            {
                // Both locks are held together, so a reader that takes either lock finds the
                // subfolder in both maps or in neither.
                lock (parent.Directories)
                {
                    lock (_flatDirectories)
                    {
                        // A folder already indexed, for example by the scan of a folder made with
                        // it before its own Created event, or as an included folder, is kept.
                        if (_flatDirectories.ContainsKey(path))
                            return;
                        parent.Directories.Add(path, directoryEntry);
                        _flatDirectories.Add(path, directoryEntry);
                    }
                }

                directoryEntry.Parent = parent;
            }

            // This is checked again after linking, so a close during the lookups stops the scan
            // before the disk is read.
            if (_isClosing)
                return;

            string[] files = null;
            try
            {
                files = Directory.GetFiles(directoryEntry.Path);
            }
            catch (Exception)
            {
                // An unreadable folder, for example one denied access, stays indexed with no
                // photos.
                files = new string[0];
            }

            
            List<FileEntry> fileEntries = new List<FileEntry>(files.Length);
        
            foreach (string file in files)
            {
                if (_isClosing)
                    return;

                // The match ignores case, so it takes ".JPG" and ".jpg" but not ".jpeg".
                if (file.EndsWith(".jpg", true, null))
                {
                    FileEntry fileEntry = new FileEntry(_provider);
                    fileEntry.Name = file;
                    fileEntry.Type = "jpg";
                    fileEntry.ParentCollection = directoryEntry;
                    fileEntries.Add(fileEntry);
                }
            }            

            // The list is built separately and swapped in whole, so a reader of Files sees either
            // the old list or the full new one.
            directoryEntry.Files = fileEntries;

            // Each folder is reported after its photos are listed and before its subfolders, so
            // within one scan a parent is reported before its children.
            DirectoryAdded(directoryEntry.Path);            

            string[] dirs = null;
            try
            {
                dirs = Directory.GetDirectories(directoryEntry.Path);
            }
            catch (Exception)
            {
                dirs = new string[0];
            }

            foreach (string dir in dirs)
            {
                // The scan is depth-first, and each subfolder goes through the exclusion,
                // existence and duplicate checks above.
                AddPath(dir, directoryEntry);
            }
        }

        internal void Close()
        {
            // Only the flag is set; the scan thread is not joined and the watchers are not stopped
            // here.
            _isClosing = true;
        }

        /// <summary>
        /// Removes the given entry from its parent or the roots, and it and its subfolders from
        /// _flatDirectories.
        /// </summary>
        private void RemovePath(string path)
        {

            bool removed = false;

            DirectoryEntry dirEntry = GetDirectoryEntry(path);
            if (dirEntry != null)
            {
                if (dirEntry.Parent != null)
                {
                    lock (dirEntry.Parent.Directories)
                    {
                        removed = dirEntry.Parent.Directories.Remove(path);
                    }
                }
                else
                {
                    // A folder no longer included is no longer watched.
                    FileSystemWatcher watcher;
                    lock (_rootDirectories)
                    {
                        removed = _rootDirectories.Remove(path);
                        if (_fileSystemWatchers.TryGetValue(path, out watcher))
                            _fileSystemWatchers.Remove(path);
                    }
                    if (watcher != null)
                        watcher.Dispose();
                }

                // Remove returns false for an absent key, so consumers hear only of entries that
                // were actually detached.
                if (removed)
                    DirectoryRemoved(dirEntry);

                RemoveFlat(dirEntry);
            }

            lock (_flatDirectories)
            {
                _flatDirectories.Remove(path);
            }
        }

        /// <summary>
        /// Drops an entry and everything below it from _flatDirectories, leaving the Directories
        /// links inside the entries as they are.
        /// </summary>
        private void RemoveFlat(DirectoryEntry dirEntry)
        {
            lock (_flatDirectories)
            {
                _flatDirectories.Remove(dirEntry.Path);
            }
            lock (dirEntry.Directories)
            {
                foreach (DirectoryEntry sub in dirEntry.Directories.Values)
                    RemoveFlat(sub);
            }
        }

        private int GetPathDepth(string path)
        {
            // Counts path segments including the root by climbing parents; "C:\A\B" gives 1 + (1 +
            // 1) = 3.
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            if (dirInfo.Parent == null)
                return 1;

            return 1 + GetPathDepth(dirInfo.Parent.FullName);
        }

        internal DirectoryEntry GetDirectoryEntry(string path)
        {
            if (path == null)
                return null;

            DirectoryEntry entry = null;
            lock (_flatDirectories)
            {
                // The lookup uses the exact key, so a path with a trailing separator finds
                // nothing.
                _flatDirectories.TryGetValue(path, out entry);
            }
            return entry;
        }

        internal DirectoryEntry GetParentDirectoryEntry(string path)
        {
            // The disk tells a file from a folder, so a path that no longer exists gives null, and
            // so does a drive root, which has no parent.
            FileInfo f = new FileInfo(path);
            if (f.Exists)
            {
                return GetDirectoryEntry(f.Directory.FullName);
            }

            DirectoryInfo dir = new DirectoryInfo(path);
            if (dir.Exists && dir.Parent != null)
            {
                return GetDirectoryEntry(dir.Parent.FullName);
            }

            return null;
        }

        private void DirectoryAdded(string path)
        {
            // Folders added while closing are not reported, though removals still are.
            if (_isClosing)
                return;

            foreach (IFileConsumer consumer in _consumers)
            {
                consumer.DirectoryAdded(path);
            }
        }

        private void DirectoryRemoved(DirectoryEntry entry)
        {
            foreach (IFileConsumer consumer in _consumers)
            {
                consumer.DirectoryRemoved(entry);
            }
        }

        public void RegisterConsumer(IFileConsumer consumer)
        {
            // Registering the same consumer twice has no effect.
            if (!_consumers.Contains(consumer))
                _consumers.Add(consumer);
        }

        #region IFileProviderConfigClient Members

        void IFileProviderConfigClient.PathRemoved(string path)
        {
            // Config edits take the same route as watcher events: a removed path loses its whole
            // subtree.
            RemovePath(path);
        }

        void IFileProviderConfigClient.PathAdded(string path)
        {
            // An added path is scanned synchronously on the caller's thread, not on the index
            // thread.
            AddPath(path, null);
        }

        #endregion
    }
}
