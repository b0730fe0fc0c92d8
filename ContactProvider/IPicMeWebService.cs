/*
 * Declares the calls a PicMe service client offers: signing in and out, creating an account,
 * reading account details, sharing and unsharing files by Guid, managing contacts and groups,
 * setting the user icon, confirming uploads and fetching thumbnail URLs.
 */
using System;
using PicMeFramework;

namespace ContactProvider
{
    /// <summary>
    /// The calls of the PicMe photo-sharing service.
    /// </summary>
    public interface IPicMeWebService
    {
        User CurrentUser { get; }
        void Logoff();
        LoginReturn Login(string email, string pw);
        bool LoggedIn();
        bool UnshareFiles(Guid[] fileIDs, Guid[] contactIDs);
        SharedFile[] ShareFiles(Guid[] userIDs, SharedCollectionItem[] items);
        AccountInfo GetAccountInfo();
        DateTime SetUserIcon(byte[] img);
        DateTime SetUserIcon(byte[] img, Guid groupID);
        bool DeleteContact(Guid contactID);
        bool DeleteGroup(Guid groupID);
        Group UpdateGroup(Guid groupID, string groupName, Guid[] memberIDs, string[] memberEmails);
        Group UpdateGroup(Guid groupID, string groupName, Guid[] memberIDs, string[] memberEmails, object device);
        User AddContact(string firstName, string email, string message);
        bool ConfirmUpload(Guid fileID);
        /// <summary>
        /// Takes the password twice as typed, plus a referrer string; LoginForm passes an empty
        /// referrer.
        /// </summary>
        CreateAccountResult CreateAccount(string firstName, string lastName, string email, string pw, string pw2, string referrer);
        RemoteURL GetThumbnailURL(Guid fileID, ImageSize reqSize);
    }
}
