using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Timers;
using PicMeFramework;

namespace LocalFileProvider
{
    /// <summary>
    /// Settings saved as XML: folders shown at the top level, and folders hidden from the tree.
    /// </summary>
    public class FileProviderConfig
    {
		protected string _filename = null;
		private List<string> _includedPaths = null;
        private List<string> _excludedPaths = null;

		private List<IFileProviderConfigClient> _clients = new List<IFileProviderConfigClient>();

        /// <summary>
        /// Without a saved file, the user's Pictures folder is the only included path.
        /// </summary>
        public FileProviderConfig()
        {
            string myPictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			_includedPaths = new List<string>();
            // default path is MyPictures
			_includedPaths.Add(myPictures);
			_excludedPaths = new List<string>();
        }

        /// <summary>
        /// Write errors are ignored, so a failed save leaves no trace but the old file; the file is
        /// closed either way.
        /// </summary>
        public void Save()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(FileProviderConfig));
                using (Stream stream = File.Open(_filename, FileMode.Create, FileAccess.Write))
                {
                    serializer.Serialize(stream, this);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A missing or unreadable file gives the defaults. The file name is always set afterwards
        /// so that Save writes back to the same place.
        /// </summary>
        public static FileProviderConfig OpenFrom(string filename)
        {
            // read the contents of the file
            FileProviderConfig config = null;
            if (File.Exists(filename))
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(FileProviderConfig));
                    using (Stream stream = File.OpenRead(filename))
                    {
                        config = (FileProviderConfig)serializer.Deserialize(stream);
                    }
                }
                catch (Exception)
                {
                }
            }
            if (config == null)
            {
                config = new FileProviderConfig();
            }
            config._filename = filename;
            return config;
        }

		public void RegisterClient(IFileProviderConfigClient client)
		{
			if (!_clients.Contains(client))
			{
				_clients.Add(client);
			}
		}

		private void PathAdded(string pathAdded)
		{
			foreach (IFileProviderConfigClient client in _clients)
			{
				client.PathAdded(pathAdded);
			}
		}

		private void PathRemoved(string path)
		{
			foreach (IFileProviderConfigClient client in _clients)
			{
				client.PathRemoved(path);
			}
		}

        public string[] IncludedPaths
        {
			get { return _includedPaths.ToArray(); }
			set { _includedPaths = new List<string>(value); }
        }

        public string[] ExcludedPaths
        {
            get { return _excludedPaths.ToArray(); }
            set { _excludedPaths = new List<string>(value); }
        }

		/// <summary>
		/// Re-adding an excluded path only lifts the exclusion and does not list it as included.
		/// Paths under an excluded folder and paths already included, or inside an included one, are refused.
		/// </summary>
		public bool AddPath(string path)
		{
			bool success = false;
			if (_excludedPaths.Contains(path))
			{
				_excludedPaths.Remove(path);
				success = true;
			}
			else if (ChildOfExcluded(path))
			{
				success = false;
			}
			else if (_includedPaths.Exists(p => path == p || path.StartsWith(p + Path.DirectorySeparatorChar)))
			{
				success = false;
			}
			else
			{
				_includedPaths.Add(path);
				success = true;
			}
			if (success)
			{
				PathAdded(path);
			}
			return success;
		}

		private bool ChildOfExcluded(string path)
		{
			foreach(string exPath in _excludedPaths)
			{
				// The separator keeps an excluded "C:\A" from matching "C:\AB".
				if (path.StartsWith(exPath + Path.DirectorySeparatorChar))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A path that is not included is recorded as excluded, so removing a subfolder hides it.
		/// </summary>
		public void RemovePath(string path)
		{
			if (_includedPaths.Contains(path))
			{
				_includedPaths.Remove(path);
			}
			else
			{
				_excludedPaths.Add(path);
			}
			// don't remove the path from the index until the node is told to refresh itself
			PathRemoved(path);
		}
    }
}
