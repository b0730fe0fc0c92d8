/*
 * Holds the viewer's layout settings and stores them as XML at the path given to OpenFrom.
 * OpenFrom yields defaults when the file is missing or unreadable, and it records the path
 * afterwards because the private file name field is not serialized; Save writes back to that path.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.IO;

namespace PicMeViewer
{
    public class PicMeViewerConfig
    {
        string _filename;

        /// <summary>
        /// These initializers are the defaults; XmlSerializer builds the object through the
        /// parameterless constructor, so any element missing from the file keeps its value here.
        /// </summary>
        int _maxDepth = 7;
        float _perspective = 0.95F;
        int _minColumns = 3;
        int _groupPadding = 25;

        int _margin = 50;
        Size _itemSize = new Size(200, 200);

        int _smallMargin = 24;
        Size _itemSmallSize = new Size(100, 100);

        public PicMeViewerConfig()
        {
        }

        public void Save()
        {
            try
            {
                XmlSerializer x = new XmlSerializer(typeof(PicMeViewerConfig));
                // FileMode.Create truncates an existing file; any failure is swallowed, and the
                // settings then stay only in memory.
                Stream strFile = System.IO.File.Open(_filename, FileMode.Create, FileAccess.Write);
                x.Serialize(strFile, this);
                strFile.Close();
            }
            catch (Exception)
            {
                // not much we can do here
            }
        }

        public static PicMeViewerConfig OpenFrom(string filename)
        {
            PicMeViewerConfig c = null;
            // A missing file and one that fails to deserialize both end in the fresh default
            // config created below.
            if (File.Exists(filename))
            {
                try
                {
                    XmlSerializer x = new XmlSerializer(typeof(PicMeViewerConfig));
                    Stream strFile = File.OpenRead(filename);
                    c = (PicMeViewerConfig)x.Deserialize(strFile);
                    strFile.Close();
                }
                catch (Exception)
                {
                    // config file is bad, fall back to the defaults
                }
            }
            if (c == null)
            {
                c = new PicMeViewerConfig();
            }
            c._filename = filename;
            return c;
        }

        /// <summary>
        /// Read-only, so XmlSerializer neither writes nor reads it, and it returns its initial
        /// value of 3.
        /// </summary>
        public int MinimumColumns
        {
            get
            {
                return _minColumns;
            }
        }

        public int MaxDepth
        {
            get
            {
                return _maxDepth;
            }
            set
            {
                _maxDepth = value;
            }
        }

        public int GroupPadding
        {
            get
            {
                return _groupPadding;
            }
            set
            {
                _groupPadding = value;
            }
        }

        public float Perspective
        {
            get
            {
                return _perspective;
            }
            set
            {
                _perspective = value;
            }
        }

        /// <summary>
        /// Regular and small sizes and margins come in separate pairs; the XML element names follow
        /// these property names, not the field names.
        /// </summary>
        public Size ItemRegSize
        {
            get
            {
                return _itemSize;
            }
            set
            {
                _itemSize = value;
            }
        }

        public Size ItemSmallSize
        {
            get
            {
                return _itemSmallSize;
            }
            set
            {
                _itemSmallSize = value;
            }
        }

        public int ItemRegMargin
        {
            get
            {
                return _margin;
            }
            set
            {
                _margin = value;
            }
        }

        public int ItemSmallMargin
        {
            get
            {
                return _smallMargin;
            }
            set
            {
                _smallMargin = value;
            }
        }
    }
}
