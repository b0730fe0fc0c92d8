using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace PicMeFramework
{
  [Serializable, XmlType(Namespace="http://picme.example/")]
  public class PicMeDevice {

    byte[] _iconBytes;
    int _displayHeight,_displayWidth;
    string _currentDrive;

    string _serialNumber="";
    string _defaultName="";
    string _deviceID="";
    string _partnerID = "";

    public PicMeDevice() {
    }
  
    public string SerialNumber {
      get {
        return _serialNumber;
      }
      set {
        _serialNumber = value;
      }
    }
  
    public string DefaultName {
      get {
        return _defaultName;
      }
      set {
        _defaultName = value;
      }
    }
  
    public string DeviceID {
      get {
        return _deviceID;
      }
      set {
        _deviceID = value;
      }
    }
  
    public byte []Icon {
      get {
        return _iconBytes;
      }
      set {
        _iconBytes = value;
      }
    }

    public string PartnerID {
      get {
        return _partnerID;
      }
      set {
        _partnerID = value;
      }
    }

    public int DisplayHeight {
      get {
        return _displayHeight;
      }
      set {
        _displayHeight = value;
      }
    }

    public int DisplayWidth {
      get {
        return _displayWidth;
      }
      set {
        _displayWidth = value;
      }
    }

    /// <summary>
    /// Save a PicMeDevice Object
    /// </summary>
    /// <param name="filename">File to save to</param>
    /// <returns>true on success</returns>
    public bool SaveAs(string filename) {
      // Any failure, including a missing directory or a type the serializer rejects, is swallowed
      // and reported only as false. The file is closed either way.
      try {
        XmlSerializer s = new XmlSerializer(typeof(PicMeDevice));
        // File.Create truncates an existing file, so a failed write can leave a partial or empty
        // file behind.
        using (FileStream f = File.Create(filename)) {
          s.Serialize(f, this);
        }
        return true;
      }
      catch (Exception) {
      }
      return false;
    }

    /// <summary>
    /// Load a PicMeDevice object from the specified file
    /// </summary>
    /// <param name="filename">File to load from</param>
    /// <returns>PicMeDevice Object on success, null on error</returns>
    static public PicMeDevice OpenFrom(string filename) {
      try {
        // The default namespace passed here has to match the XmlType namespace on the class, or
        // elements written by SaveAs will not be recognised on load.
        XmlSerializer s = new XmlSerializer(typeof(PicMeDevice),"http://picme.example/");
        using (FileStream f = File.OpenRead(filename)) {
          XmlReaderSettings settings = new XmlReaderSettings();
          // DTDs are prohibited and no resolver is set, so a device file cannot pull in external
          // entities or documents.
          settings.DtdProcessing = DtdProcessing.Prohibit;
          settings.XmlResolver = null;
          return (PicMeDevice)s.Deserialize(XmlReader.Create(f, settings));
        }
      }
      catch (Exception) {
      }
      // Callers get null for a missing file, malformed XML or a failed cast alike, and cannot tell
      // these cases apart.
      return null;
    }

    /// <summary>
    /// The current drive lives only in memory; it has no public property, so XmlSerializer never
    /// saves or restores it.
    /// </summary>
    public string GetCurrentDrive() {
      return this._currentDrive;
    }
    public void SetCurrentDrive(string currentDrive) {
      this._currentDrive = currentDrive;
    }


  } // END PicMeDevice
}
