/*
 * Wraps one photo, either a file loaded into a WIA `ImageFile` or an item on a WIA camera. Both
 * constructors go through `LoadProperties`, which copies the WIA properties into a map and derives
 * the timestamp and name. For camera items it also gathers the JPEG transfer format. Thumbnails,
 * bytes and full images are only produced when a JPEG format was found, and `_formats` is only
 * filled for camera items. The first transfer is cached in `_imageFile`, and later calls reuse it.
 */
using System;
using System.Collections.Generic;
using WIA;
using System.Drawing;
using System.IO;

namespace DeviceProvider
{
    class WIADeviceItemWrapper
    {

        private Item _item;
        public Item Item
        {
            get { return _item; }
            set { _item = value; }
        }

        /// <summary>
        /// Starts empty so `DetermineName` can concatenate onto it.
        /// </summary>
        private string _name = "";
        /// <summary>
        /// Stays at the default `DateTime` when no date source is found.
        /// </summary>
        private DateTime _timestamp;

        private SortedList<string, object> _properties = new SortedList<string, object>();
        private List<string> _formats = new List<string>();
        private ImageFile _imageFile;
        private string _filename;

        /// <summary>
        /// `LoadFile` throws for a file WIA cannot read, and the exception leaves the constructor.
        /// `_filename` is set before `LoadProperties`, which uses it for the name and date
        /// fallbacks.
        /// </summary>
        public WIADeviceItemWrapper(string filename)
        {
            _imageFile = new ImageFile();
            _imageFile.LoadFile(filename);
            _filename = filename;
            LoadProperties();
        }
        public WIADeviceItemWrapper(Item item)
        {
            _item = item;
            LoadProperties();
        }

        /// <summary>
        /// Only one source is ever set, so the file's properties and the item's properties are
        /// never mixed. A duplicate name or an unreadable value skips just that property.
        /// </summary>
        private void LoadProperties()
        {
            Properties props = null;
            if (_imageFile != null)
            {
                props = _imageFile.Properties;
            }
            else if (_item != null)
            {
                props = _item.Properties;
            }

            if(props == null) return;

            foreach (Property p in props)
            {
                try
                {
                    _properties.Add(p.Name, p.Value);
                }
                catch (Exception)
                {
                    
                }
            }
            DetermineDate();
            // When there is no "Item Name", a file wrapper uses its path. A camera item keeps
            // whatever `DetermineName` built, such as ".jpg" from the extension alone, or "".
            if (!DetermineName())
            {
                if (_imageFile != null && _filename != null)
                {
                    _name = _filename;
                }
            }

            if (_item != null && _item.Formats != null)
            {
                foreach (string s in _item.Formats)
                {
                    // Format strings are GUIDs; a malformed one makes `new Guid` throw out of the
                    // constructor. Only the JPEG format is kept, and only once.
                    System.Drawing.Imaging.ImageFormat imgType = new System.Drawing.Imaging.ImageFormat(new Guid(s));
                    if (System.Drawing.Imaging.ImageFormat.Jpeg.Guid == imgType.Guid)
                    {
                        if (!_formats.Contains(s))
                        {
                            _formats.Add(s);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sources are tried in order: "ExifDTOrig", the "Item Time Stamp" vector, "DateTime", then
        /// the file's last write time. Text dates must match "yyyy:MM:dd HH:mm:ss" exactly; a value
        /// with dashes in the date part fails and falls through. The file fallback sets
        /// `_timestamp` but still returns false.
        /// </summary>
        private bool DetermineDate()
        {
            if (_properties.ContainsKey("ExifDTOrig"))
            {
                try
                {
                    _timestamp = System.DateTime.ParseExact(_properties["ExifDTOrig"] as string, "yyyy:MM:dd HH:mm:ss", null);

                    return true;
                }
                catch (Exception)
                {

                }
            }


            if (_properties.ContainsKey("Item Time Stamp"))
            {
                try
                {
                    // The WIA `Vector` exposes the stamp through its `Date` property.
                    Vector ts = (Vector)(_properties["Item Time Stamp"]);
                    _timestamp = ts.Date;
                    return true;
                }
                catch (Exception)
                {

                }
            }

            if (_properties.ContainsKey("DateTime"))
            {
                try
                {
                    string dtStr = (string)(_properties["DateTime"]);
                    _timestamp = System.DateTime.ParseExact(dtStr, "yyyy:MM:dd HH:mm:ss", null);
                    return true;
                }
                catch (Exception)
                {

                }
            }
            if (_filename != null)
            {
                if (File.Exists(_filename))
                {
                    try
                    {
                        FileInfo fi = new FileInfo(_filename);
                        _timestamp = fi.LastWriteTime;

                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// "Item Name" is placed before the current name, and the extension is appended after a
        /// dot. For example, "IMG_0001" with "JPG" gives "IMG_0001.JPG". An extension alone still
        /// gets appended, but the method returns false.
        /// </summary>
        private bool DetermineName()
        {
            bool bNameDetermined = false;

            if (_properties.ContainsKey("Item Name"))
            {
                _name = String.Concat(_properties["Item Name"], _name);
                bNameDetermined = true;
            }

            if (_properties.ContainsKey("Filename extension"))
            {
                _name = String.Concat(_name, ".", _properties["Filename extension"]);
            }
            return bNameDetermined;
        }
        public override string ToString()
        {
            if (_name != null) return _name;
            else return "";
        }

        public SortedList<string, object> Properties
        {
            get { return _properties; }
        }

        public Image GetThumbnail()
        {
                    
            // Wrappers without a JPEG format, including every file-based one, return null here.
            if(_formats.Count <= 0) return null;

            try
            {
                int width = 0;
                int height = 0;


                Vector thumbData = null;

                // Missing sizes stay 0. A value that is not a boxed int makes the cast throw,
                // which is caught and returns null.
                if(_properties.ContainsKey("Thumbnail Height")){
                    height = (int)_properties["Thumbnail Height"];
                }

                if(_properties.ContainsKey("Thumbnail Width")){
                    width = (int)_properties["Thumbnail Width"];
                }

                if(_properties.ContainsKey("Thumbnail Data")){
                    thumbData = (Vector)(_properties["Thumbnail Data"]);
                }
                
                if(thumbData != null){
                    ImageFile file = thumbData.get_ImageFile(width, height);
                    if (file != null)
                    {
                        byte[] imgData = file.FileData.BinaryData as byte[];
                        // The stream is left open, because `Image.FromStream` needs it for as long
                        // as the image is in use.
                        MemoryStream memStream = new MemoryStream(imgData);
                        Image img = Image.FromStream(memStream);
                        return img;
                    }
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Transfers in the first JPEG format only on the first call. Later calls, and `GetImage`,
        /// reuse the cached file.
        /// </summary>
        public byte[] GetBytes()
        {
            if(_formats.Count <= 0) return null;
            try
            {
                if (_imageFile == null)
                {
                    _imageFile = _item.Transfer(_formats[0]) as ImageFile;
                }
                byte[] imgData = _imageFile.FileData.BinaryData as byte[];
                return imgData;
            }
            catch (Exception)
            {

            }
            return null;
        }

        public Image GetImage()
        {
            if (_formats.Count <= 0) return null;
            try
            {
                if (_imageFile == null)
                {
                    _imageFile = _item.Transfer(_formats[0]) as ImageFile;
                }
                byte[] imgData = _imageFile.FileData.BinaryData as byte[];
                // As in `GetThumbnail`, the stream must stay open while the returned image is
                // used.
                MemoryStream memStream = new MemoryStream(imgData);
                Image img = Image.FromStream(memStream);
                return img;
            }
            catch (Exception)
            {

            }
            return null;
        }

        public DateTime Timestamp
        {
            get { return _timestamp; }
        }
    }
}
