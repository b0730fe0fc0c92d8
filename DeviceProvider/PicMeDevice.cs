/*
 * Describes a device in a form that XML serialization can save and load: a display name, icon
 * bytes, identifiers, display size and an import flag. `RemovableMediaDevice` looks for such a
 * file at a drive's root and, when it loads, takes the drive's name and icon from it. Both
 * `SaveAs` and `OpenFrom` catch every exception and report failure as false or null.
 */
using System;

namespace DeviceProvider
{
    /// <summary>
    /// `XmlSerializer` uses the implicit public parameterless constructor and the public read/write
    /// properties; the attribute adds runtime serialization on top.
    /// </summary>
    [Serializable]
    public class PicMeDevice
    {
        /// <summary>
        /// Defaults to true. `XmlSerializer` only sets elements present in the file, so a file
        /// without this element keeps true.
        /// </summary>
        private bool _importablePhotos = true;
        private string _defaultName;

        

        /// <summary>
        /// `XmlSerializer` writes a byte array as base64 text.
        /// </summary>
        private byte[] _icon;

        public bool ImportablePhotos
        {
            get { return _importablePhotos; }
            set { _importablePhotos = value; }
        }

		public string DefaultName
        {
            get { return _defaultName; }
            set { _defaultName = value; }
        }
        

       

        

        private string _deviceID;

        public string DeviceID
        {
            get { return _deviceID; }
            set { _deviceID = value; }
        }

        private string _partnerID;

        public string PartnerID
        {
            get { return _partnerID; }
            set { _partnerID = value; }
        }

        private string _serialNumber;

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        private int _displayHeight;

        public int DisplayHeight
        {
            get { return _displayHeight; }
            set { _displayHeight = value; }
        }

        private int _displayWidth;

        public int DisplayWidth
        {
            get { return _displayWidth; }
            set { _displayWidth = value; }
        }

        

        public byte[] Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        /// <summary>
        /// `FileMode.Create` replaces an existing file. Any failure, such as a bad path, denied
        /// access or a serialization error, returns false. The `using` block closes the file before
        /// true is returned.
        /// </summary>
        public bool SaveAs(string filename)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer sl = 
                    new System.Xml.Serialization.XmlSerializer(typeof(PicMeDevice));

                using (System.IO.FileStream file = 
                    System.IO.File.Open(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    sl.Serialize(file, this);
                }
                return true;
            }
            catch (Exception)
            {

            }
            return false;

        }

        /// <summary>
        /// Returns null for a missing or unreadable file, or for XML that does not match this type.
        /// </summary>
        public static PicMeDevice OpenFrom(string filename)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer sl = new System.Xml.Serialization.XmlSerializer(typeof(PicMeDevice));
 
                using (System.IO.FileStream file = System.IO.File.OpenRead(filename))
                {
                    return (PicMeDevice)sl.Deserialize(file);
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

    }
}
