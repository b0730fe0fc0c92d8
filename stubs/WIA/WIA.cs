// Stand-in for the Windows Image Acquisition interop assembly (Interop.WIA), with only the members PicMe
// calls. A camera is a folder: each subfolder of the folder named by the environment variable WIA_DEVICES
// is one connected camera and its .jpg files are its items. A subfolder appearing or disappearing raises
// OnEvent with the connect or disconnect event ID. The photo printing wizard writes the files it is handed
// to standard output, one line each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace WIA
{
    public enum WiaDeviceType { UnspecifiedDeviceType, ScannerDeviceType, CameraDeviceType, VideoDeviceType }

    public delegate void _IDeviceManagerEvents_OnEventEventHandler(string EventID, string DeviceID, string ItemID);

    public class DeviceManagerClass
    {
        private const string Connected = "{A28BBADE-64B6-11D2-A231-00C04FA31809}";
        private const string Disconnected = "{143E4E83-6497-11D2-A231-00C04FA31809}";
        private List<string> _events = new List<string>();
        private List<string> _cameras;
        private Timer _timer;

        public event _IDeviceManagerEvents_OnEventEventHandler OnEvent;

        public DeviceInfos DeviceInfos
        {
            get
            {
                DeviceInfos infos = new DeviceInfos();
                foreach (string dir in Cameras())
                    infos.Add(new DeviceInfo(dir));
                return infos;
            }
        }

        /// <summary>Cameras are watched once an event is registered; DeviceID "*" stands for any.</summary>
        public void RegisterEvent(string EventID, string DeviceID = "*")
        {
            lock (_events)
            {
                _events.Add(EventID);
                if (_timer == null)
                {
                    _cameras = Cameras();
                    _timer = new Timer(delegate { Poll(); }, null, 1000, 1000);
                }
            }
        }

        private static List<string> Cameras()
        {
            string root = Environment.GetEnvironmentVariable("WIA_DEVICES");
            List<string> dirs = new List<string>();
            if (root != null && Directory.Exists(root))
                dirs.AddRange(Directory.GetDirectories(root));
            dirs.Sort();
            return dirs;
        }

        private void Poll()
        {
            lock (_events)
            {
                List<string> now = Cameras();
                foreach (string dir in now)
                    if (!_cameras.Contains(dir)) Raise(Connected, dir);
                foreach (string dir in _cameras)
                    if (!now.Contains(dir)) Raise(Disconnected, dir);
                _cameras = now;
            }
        }

        private void Raise(string eventID, string deviceID)
        {
            if (OnEvent == null || !_events.Contains(eventID)) return;
            // As with COM events, a handler's failure goes back to the event source and no further.
            try { OnEvent(eventID, deviceID, ""); }
            catch (Exception) { }
        }
    }

    public class DeviceInfos : List<DeviceInfo> { }

    public class DeviceInfo
    {
        private string _dir;

        internal DeviceInfo(string dir) { _dir = dir; }

        public string DeviceID { get { return _dir; } }
        public WiaDeviceType Type { get { return WiaDeviceType.CameraDeviceType; } }

        public Properties Properties
        {
            get { return new Properties { new Property("Name", Path.GetFileName(_dir)) }; }
        }

        public Device Connect()
        {
            if (!Directory.Exists(_dir)) throw new IOException("Camera not connected: " + _dir);
            return new DeviceClass(_dir);
        }
    }

    public class Device
    {
        private string _dir;

        internal Device(string dir) { _dir = dir; }

        public Items Items { get { return new Items(_dir); } }
    }

    public class DeviceClass : Device
    {
        internal DeviceClass(string dir) : base(dir) { }
    }

    /// <summary>The camera's photos in name order, indexed from 1.</summary>
    public class Items : IEnumerable
    {
        private List<Item> _items = new List<Item>();

        internal Items(string dir)
        {
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files);
            foreach (string file in files)
                if (file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                    _items.Add(new Item(file));
        }

        public int Count { get { return _items.Count; } }
        public Item this[int Index] { get { return _items[Index - 1]; } }

        public void Remove(int Index)
        {
            File.Delete(_items[Index - 1].ItemID);
            _items.RemoveAt(Index - 1);
        }

        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class Item
    {
        private const int ThumbWidth = 160, ThumbHeight = 120;
        private string _file;

        internal Item(string file) { _file = file; }

        public string ItemID { get { return _file; } }

        public Formats Formats { get { return new Formats { "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}" }; } }

        public Properties Properties
        {
            get
            {
                VectorClass stamp = new VectorClass();
                stamp.Date = TimeTaken();
                // The thumbnail is drawn from the photo itself when it is asked for.
                VectorClass thumb = new VectorClass();
                object file = _file;
                thumb.Add(ref file, 0);
                return new Properties {
                    new Property("Item Name", Path.GetFileNameWithoutExtension(_file)),
                    new Property("Filename extension", Path.GetExtension(_file).TrimStart('.')),
                    new Property("Item Time Stamp", stamp),
                    new Property("Thumbnail Width", ThumbWidth),
                    new Property("Thumbnail Height", ThumbHeight),
                    new Property("Thumbnail Data", thumb) };
            }
        }

        /// <summary>A camera stamps a photo with the time it was taken: its EXIF date, else the file's time.</summary>
        private DateTime TimeTaken()
        {
            ImageFile image = new ImageFile();
            image.LoadFile(_file);
            DateTime taken;
            foreach (Property p in image.Properties)
                if (p.Name == "ExifDTOrig" && DateTime.TryParseExact((string)p.Value, "yyyy:MM:dd HH:mm:ss",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out taken))
                    return taken;
            return File.GetLastWriteTime(_file);
        }

        public object Transfer(string FormatID)
        {
            ImageFile image = new ImageFile();
            image.LoadFile(_file);
            return image;
        }
    }

    public class Formats : List<string> { }

    public class Properties : List<Property> { }

    public class Property
    {
        private string _name;
        private object _value;

        internal Property(string name, object value) { _name = name; _value = value; }

        public string Name { get { return _name; } }
        public object Value { get { return _value; } }
    }

    public class ImageFile
    {
        private Properties _properties = new Properties();
        private VectorClass _data = new VectorClass();

        public Properties Properties { get { return _properties; } }
        public Vector FileData { get { return _data; } }

        /// <summary>Reads the file and its EXIF dates ("yyyy:MM:dd HH:mm:ss").</summary>
        public void LoadFile(string Filename)
        {
            // libgdiplus gives no EXIF properties for images read from a stream.
            using (Image img = Image.FromFile(Filename))
            {
                foreach (PropertyItem p in img.PropertyItems)
                {
                    string name = p.Id == 0x9003 ? "ExifDTOrig" : p.Id == 0x0132 ? "DateTime" : null;
                    if (name != null)
                        _properties.Add(new Property(name, Encoding.ASCII.GetString(p.Value).TrimEnd('\0')));
                }
            }
            _data.BinaryData = File.ReadAllBytes(Filename);
        }
    }

    public class Vector : IEnumerable
    {
        private List<object> _items = new List<object>();

        public DateTime Date { get; set; }
        public object BinaryData { get; set; }

        /// <summary>0 appends; otherwise the value is inserted at that 1-based position.</summary>
        public void Add(ref object Value, int Index)
        {
            if (Index == 0) _items.Add(Value);
            else _items.Insert(Index - 1, Value);
        }

        /// <summary>A thumbnail vector holds the photo's path: the photo is fitted into Width x Height.</summary>
        public ImageFile get_ImageFile(int Width, int Height)
        {
            using (Image img = Image.FromFile((string)_items[0]))
            using (Bitmap thumb = new Bitmap(Width, Height))
            {
                float scale = Math.Min((float)Width / img.Width, (float)Height / img.Height);
                int w = (int)(img.Width * scale), h = (int)(img.Height * scale);
                using (Graphics g = Graphics.FromImage(thumb))
                    g.DrawImage(img, (Width - w) / 2, (Height - h) / 2, w, h);
                MemoryStream stream = new MemoryStream();
                thumb.Save(stream, ImageFormat.Jpeg);
                ImageFile file = new ImageFile();
                file.FileData.BinaryData = stream.ToArray();
                return file;
            }
        }

        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class VectorClass : Vector { }

    public class CommonDialog
    {
        /// <summary>Stands in for the Windows wizard: lists the files it was handed, one a line.</summary>
        public void ShowPhotoPrintingWizard(ref object Files)
        {
            foreach (object file in (Vector)Files)
                Console.WriteLine(file);
        }
    }

    public class CommonDialogClass : CommonDialog { }
}
