/*
 * Holds the Flickr sign-in token and writes it as XML to the file it was read from. It should be
 * created with OpenFrom, which sets the private path that Save writes to.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using PicMeFramework;
using System.IO;

namespace FlickrProvider
{
	[Serializable()]
	public class FlickrConfig
	{
		private string _token;
		private string _filename;

		public void Save()
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(FlickrConfig));
				using(Stream output = File.Open(_filename, FileMode.Create, FileAccess.Write))
				{
					serializer.Serialize(output, this);
				}
			}
			catch(Exception ex)
			{}
		}

		public FlickrConfig()
		{
		}

		/// <summary>
		/// A missing, unreadable or malformed file yields an empty config, so a non-null object
		/// bound to filename is returned in every case.
		/// </summary>
		public static FlickrConfig OpenFrom(string filename)
		{
			FlickrConfig config = null;

			if(File.Exists(filename) == true)
			{
				try
				{
					XmlSerializer serializer = new XmlSerializer(typeof(FlickrConfig));
					using(Stream input = File.OpenRead(filename))
					{
						config = (FlickrConfig) serializer.Deserialize(input);
					}
				}
				catch(Exception ex)
				{}
			}

			if(config == null)
			{
				config = new FlickrConfig();
			}

			// XmlSerializer writes only public properties, so the path is not in the file and must
			// be set after loading.
			config._filename = filename;

			return config;
		}

		public string Token
		{
			get
			{
				return _token;
			}
			set
			{
				_token = value;
			}
		}
	}
}
