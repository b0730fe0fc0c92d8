/*
 * Declares plain data holders with public fields and no behavior, carrying the results of login,
 * account, sharing and shared-item requests. LoginReturn and SharedItems carry an XmlType
 * attribute that puts them in a fixed XML namespace, and these two and RemoteURL are marked
 * Serializable. The collection fields of LoginReturn and SharedItems start as empty arrays or
 * lists, so a new instance holds no null collections.
 */
using System;
using System.Web;
using System.Web.SessionState;
using PicMeFramework;
using PicMeUtils;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.Cryptography;

/* FILE: _ExtendedContactProvider.cs
 * DESRIPTION: This file contains data classes returned by the ContactProvider.
 */

namespace ContactProvider
{
    #region Login

    [XmlType(Namespace = "http://picme.example/")]
    [Serializable()]
    public class LoginReturn
    {
        public bool loginSuccessful;
        public String error;
        public string FirstName;
        public string LastName;
        public string iconURL;
        public Guid UserID;
        public DateTime LastUpdate; 
        public int accountType;
        public PrintProduct[] defaultProducts;
        /// <summary>
        /// Contacts and Groups start as zero-length arrays, so a new LoginReturn reports no
        /// contacts or groups rather than null.
        /// </summary>
        public User[] Contacts = new User[0];
        public Group[] Groups = new Group[0];
    }

    #endregion

    #region Account related

    public class AccountInfo
    {
        public Guid userID;
        public string email;
        public string firstName;
        public string lastName;
        public int accountType;
        public string accountDescription;
        public int fileLimit;
        public int filesShared;
        public string upgradeURL;
        public string shareQuality;
    }

    /// <summary>
    /// Account types the service reports in AccountType.
    /// </summary>
    public static class AccountType
    {
        /// <summary>
        /// Basic is 0, the default of an int field, so an accountType that is never assigned reads
        /// as Basic.
        /// </summary>
        public const int Basic = 0;
    }

    public class CreateAccountResult
    {
        public bool bSuccess;
        public string error;
    }

    #endregion

    #region Sharing

    /// <summary>
    /// A file the service accepted for sharing, with the addresses to upload each size to.
    /// </summary>
    public class SharedFile
    {
        public Guid fileID;
        public Guid[] UserIDs;
        public string thumbnailURL;
        public string screenURL;
        public string originalURL;
        public int attempts;
    }

    /// <summary>
    /// Each RemoteURL pairs one address with the ImageSize it serves and its own expiration time.
    /// </summary>
    [Serializable()]
    public class RemoteURL
    {
        public ImageSize size;
        public DateTime expiration;
        public string URL;
    }

    #endregion
    [XmlType(Namespace = "http://picme.example/")]
    [Serializable()]
    public class SharedItems
    {
        public Guid ownerID;
        /// <summary>
        /// All four lists start empty, so entries can be added with Add on a new instance without
        /// allocating a list first.
        /// </summary>
        public List<SharedCollection> CollectionsTo = new List<SharedCollection>();
        public List<SharedCollection> CollectionsFrom = new List<SharedCollection>();
        public List<SharedCollectionItem> ItemsTo = new List<SharedCollectionItem>();
        public List<SharedCollectionItem> ItemsFrom = new List<SharedCollectionItem>();
    }
}
