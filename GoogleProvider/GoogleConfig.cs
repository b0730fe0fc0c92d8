/*
 * Keeps the Picasa user name and token in an XML file: OpenFrom loads or creates the config and
 * remembers the file path, and Save writes the current User and Token back to that path.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace GoogleProvider
{
    /// <summary>
    /// The saved Google Picasa sign-in: the user name and the token from signing in, never the
    /// password.
    /// </summary>
    [Serializable()]
    public class GoogleConfig
    {
        private string _token;
        private string _user;
        /// <summary>
        /// Has no public property, so XmlSerializer neither writes nor reads it; OpenFrom sets it
        /// after loading.
        /// </summary>
        private string _filename;

        /// <summary>
        /// FileMode.Create replaces any existing file; every exception is caught and dropped, so a
        /// failed save goes unreported, and only a config from OpenFrom has a path to save to.
        /// </summary>
        public void Save()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GoogleConfig));
                using (Stream output = File.Open(_filename, FileMode.Create, FileAccess.Write))
                {
                    serializer.Serialize(output, this);
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to build the object when
        /// loading.
        /// </summary>
        public GoogleConfig()
        {
        }

        public static GoogleConfig OpenFrom(string filename)
        {
            GoogleConfig config = null;

            // A missing or unreadable file gives a config with no user and no token.
            if (File.Exists(filename))
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(GoogleConfig));
                    using (Stream input = File.OpenRead(filename))
                    {
                        config = (GoogleConfig)serializer.Deserialize(input);
                    }
                }
                catch (Exception ex)
                { }
            }

            if (config == null)
            {
                config = new GoogleConfig();
            }
            config._filename = filename;

            return config;
        }

        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }

        public string User
        {
            get { return _user; }
            set { _user = value; }
        }
    }
}
