/*
 * Holds Email, PW and UserIcon settings and stores them as XML. OpenFrom loads a file, or falls
 * back to an empty object if the file is absent or unreadable, and remembers the path so a later
 * Save overwrites that same file.
 */
using System;
using System.IO;

namespace ContactProvider
{
  public class ContactProviderConfig
  {
    /// <summary>
    /// XmlSerializer needs this parameterless constructor to build instances when deserializing.
    /// </summary>
    public ContactProviderConfig() {}

    /// <summary>
    /// Needs an instance from OpenFrom so _filename is set; otherwise File.Open throws. Every
    /// exception is caught and ignored, so callers get no sign that nothing was written.
    /// </summary>
    public void Save()
    {
      try
      {
        System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(ContactProviderConfig));
        // FileMode.Create truncates an existing file, so the whole object is rewritten each time.
        Stream rStream = File.Open(_filename, FileMode.Create, FileAccess.Write);
        s.Serialize(rStream, this);
        rStream.Close();
      }
      catch (Exception e)
      { }
    }

    public static ContactProviderConfig OpenFrom( string filename)
    {
      ContactProviderConfig config = null;
      if (File.Exists(filename))      
      {
        try
        {
          System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(ContactProviderConfig));
          using (Stream rStream = File.OpenRead(filename))
          {
            config = (ContactProviderConfig)s.Deserialize(rStream);
          }
        }
        catch (Exception e)
        { }
      }
      // Config is null here when the file was missing or deserializing threw, so callers always
      // get an object, with null fields in the fallback case.
      if (config == null)
      {
        config = new ContactProviderConfig();
      }
      config._filename = filename;
      return config;
    }

    private string _email = null;
    public string Email { get { return _email; } set { _email = value; } }

    private string _pw = null;
    public string PW { get { return _pw; } set { _pw = value; } }

    /// <summary>
    /// Protected, so XmlSerializer skips it: the path is never written to the file, and OpenFrom
    /// sets it after loading.
    /// </summary>
    protected string _filename;

    private byte[] _userIcon = null;
    public byte[] UserIcon { get { return _userIcon; } set { _userIcon = value; } }

  }
}
