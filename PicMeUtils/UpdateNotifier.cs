using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace PicMeUtils
{
    /// <summary>
    /// Looks for a newer version of the program. The registry value updateURL, beside
    /// devRestURL, gives the address of the update document, which reads:
    /// &lt;Update&gt;&lt;Version&gt;1.2.3.4&lt;/Version&gt;&lt;Url&gt;installer URL&lt;/Url&gt;&lt;/Update&gt;
    /// </summary>
    public class UpdateNotifier
    {
        public delegate void UpdateCheckCallback(bool updateAvailable, string updateURL);

        private string _updateTarget;

        /// <summary>
        /// An installer already downloaded into the config folder.
        /// </summary>
        public static string SetupFile
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    Application.ProductName), "PicMeSetup.exe");
            }
        }

        public static bool UpdateAvailable
        {
            get { return File.Exists(SetupFile); }
        }

        /// <summary>
        /// The installer URL of the newer version, once CheckForUpdate has found one.
        /// </summary>
        public string UpdateTarget
        {
            get { return _updateTarget; }
        }

        /// <summary>
        /// Reads the update document on a background thread, then calls back with true and the
        /// installer URL only when its version is newer than the running one. A missing value or
        /// an unreachable or unreadable document means no update.
        /// </summary>
        public void CheckForUpdate(UpdateCheckCallback callback)
        {
            Thread thread = new Thread(delegate()
            {
                bool available = false;
                try
                {
                    string url = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Reg.AppKey, "updateURL", null);
                    if (url != null)
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(url);
                        Version version = new Version(doc.SelectSingleNode("/Update/Version").InnerText);
                        if (version > Assembly.GetEntryAssembly().GetName().Version)
                        {
                            _updateTarget = doc.SelectSingleNode("/Update/Url").InnerText;
                            available = true;
                        }
                    }
                }
                catch (Exception) { }
                callback(available, _updateTarget);
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
