using System;
using System.Xml.Serialization;
using PicMeFramework;
using System.Collections.Generic;

namespace ContactProvider
{
	[XmlType(Namespace = "http://picme.valdazo.com/")]
	[Serializable]
	public class AdditionalData
	{
		public string Field;
		public object Data;

		public AdditionalData()
		{

		}

		public AdditionalData(string field, object data)
		{
			Field = field;
			Data = data;
		}
	}
	/// <summary>
	/// The User class is the class that represents a user in the Contacts database.
	/// </summary>
	[Serializable]
	public class User : IShareTarget
	{
		public override string ToString()
		{
			// Trim drops the joining space when either name is empty or null.
			return (FirstName + " " + LastName).Trim();
		}

		/// <summary>
		/// Hashing and equality use only UID, so records with the same UID are the same contact
		/// whatever their other fields hold.
		/// </summary>
		public override int GetHashCode()
		{
			return UID.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			User user = obj as User;
			return user != null && user.UID == UID;
		}

		public DateTime LastUpdate;
		/// <summary>
		/// A GUID that indicates the contact's unique identifier.
		/// </summary>
		public Guid UID;
		/// <summary>
		/// A string containing the contact's first name.
		/// </summary>
		public string FirstName;
		/// <summary>
		/// A string containing the contact's last name.
		/// </summary>
		public string LastName;

		public string PrimaryEmail;

		public string Password;

		[XmlElement(DataType = "base64Binary")]
		public byte[] Icon;

		public bool NewContent;

		/// <summary>
		/// The icon URL is private and reached only through methods, so XML serialization leaves it
		/// out.
		/// </summary>
		private string _iconURL;

		public string GetIconURL()
		{
			return _iconURL;
		}

		public void SetIconURL(string url)
		{
			_iconURL = url;
		}

		public List<SharedCollectionItem> SharedTo = new List<SharedCollectionItem>();
		public List<SharedCollectionItem> SharedFrom = new List<SharedCollectionItem>();

		private SortedList<string, AdditionalData> _additionalData = new SortedList<string, AdditionalData>();

		/// <summary>
		/// The property is the XML-serialized form of the private sorted list; the setter replaces
		/// every entry, and a duplicate or null Field in the array makes Add throw, leaving only
		/// the items added before it.
		/// </summary>
		public AdditionalData[] AdditionalData
		{
			get
			{
				if (_additionalData == null)
				{
					return new AdditionalData[0];
				}
				else
				{
					var values = new AdditionalData[_additionalData.Count];
					_additionalData.Values.CopyTo(values, 0);
					return values;
				}
			}
			set
			{
				// Dump everything
				if (_additionalData != null)
				{
					_additionalData.Clear();
					_additionalData = null;
				}

				// Create a new list
				_additionalData = new SortedList<string, AdditionalData>();

				// Put items in back
				if (value != null)
				{
					foreach (var v in value)
					{
						_additionalData.Add(v.Field, v);
					}
				}
			}
		}

		public object GetAdditionalData(string field)
		{
			// If we have nothing, then say it was null!...
			if (_additionalData == null)
			{
				return null;
			}

			// Make sure we have the field!
			if (!_additionalData.ContainsKey(field))
			{
				return null;
			}

			// Return the data
			return _additionalData[field];
		}

		/// <summary>
		/// An existing entry with the same Field is replaced; a null Field throws from ContainsKey.
		/// </summary>
		public void SetAdditionalData(AdditionalData data)
		{
			// Create it if it doesnt exist
			if (_additionalData == null)
			{
				_additionalData = new SortedList<string, AdditionalData>();
			}

			// See if it exists already...
			if (_additionalData.ContainsKey(data.Field))
			{
				_additionalData[data.Field] = data;
				return;
			}

			// Add it fresh!
			_additionalData.Add(data.Field, data);
		}


		#region IShareTarget Members

		Guid IShareTarget.ProviderID
		{
			get
			{
				// This fixed value is returned for every User as its IShareTarget provider
				// identifier.
				return new Guid("44AAE757-5D74-4d8a-B4CA-B8D4FD1ECCF8");
			}
		}
		#endregion
	}

	/// <summary>
	/// A named group of contacts; its name is kept in FirstName.
	/// </summary>
	[Serializable]
	public class Group : User
	{
		public User[] Users;
		public Guid GroupOwner;
	}
}
