// Stand-in for the Facebook REST client library that FacebookProvider uses. It reaches no network: the
// service's users, friends, albums and photos are kept in the folder named by the FACEBOOK_DATA environment
// variable, and album creation and upload change that folder.
//
//   <uid>/user.txt          lines first=..., last=..., email=... and friends=<uid> <uid> ...
//   <uid>/<aid>/name.txt    the album's name; the album id is the folder's name
//   <uid>/<aid>/<n>.jpg     a photo; <n>.txt holds its caption, <n>.tags the uids of the people in it
//
// A user's profile pictures are in the album (uid << 32) + 4294967293, which photosGetAlbums does not list.
// Photo URLs are file:// URLs of the .jpg files. Sign-in lets any e-mail and password in: a user with that
// e-mail is made when there is none, and the session key starts with the user's id.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;

namespace FacebookClient
{
    public class FacebookRestClient
    {
        public class FacebookProfile
        {
            public string UserID;
            public string Firstname;
            public string Lastname;
        }

        public class SessionInformation
        {
            public string SessionKey;
            public string Secret;
            public string AuthToken;
        }

        public class PhotoAlbum
        {
            public string AlbumID;
            public string Name;
        }

        public class Photo
        {
            public string PhotoID;
            public string Owner;
            public string AlbumID;
            public string Link;
            public string Caption;
            public string MediumSource;
            public string LargeSource;
        }

        const long ProfileAlbum = 4294967293L;
        const string DefaultAlbum = "Uploaded Photos";

        string _apiKey;
        string _secret;
        SessionInformation _session;
        bool _loggedIn;

        public FacebookRestClient(string apiKey, string secret)
        {
            _apiKey = apiKey;
            _secret = secret;
        }

        static string UserFolder(string uid)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("FACEBOOK_DATA"), uid);
        }

        static Dictionary<string, string> ReadUser(string uid)
        {
            Dictionary<string, string> user = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(Path.Combine(UserFolder(uid), "user.txt")))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    user[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return user;
        }

        /// <summary>
        /// Signs in the user with this e-mail, making a new one when there is none, and makes its session current.
        /// </summary>
        public SessionInformation authLogin(string email, string password)
        {
            string root = Environment.GetEnvironmentVariable("FACEBOOK_DATA");
            Directory.CreateDirectory(root);
            string uid = null;
            long last = 0;
            foreach (string folder in Directory.GetDirectories(root))
            {
                string id = Path.GetFileName(folder);
                long n;
                if (!long.TryParse(id, out n) || !File.Exists(Path.Combine(folder, "user.txt")))
                    continue;
                last = Math.Max(last, n);
                string mail;
                if (ReadUser(id).TryGetValue("email", out mail) && string.Equals(mail, email, StringComparison.OrdinalIgnoreCase))
                    uid = id;
            }
            if (uid == null)
            {
                uid = (last + 1).ToString();
                Directory.CreateDirectory(UserFolder(uid));
                string name = email.Split('@')[0];
                File.WriteAllLines(Path.Combine(UserFolder(uid), "user.txt"),
                    new string[] { "first=" + name, "last=", "email=" + email, "friends=" });
            }

            SessionInformation session = new SessionInformation();
            session.SessionKey = uid + "-" + Guid.NewGuid().ToString("N");
            session.Secret = Guid.NewGuid().ToString("N");
            session.AuthToken = Guid.NewGuid().ToString("N");
            CurrentSession = session;
            return session;
        }

        public SessionInformation CurrentSession
        {
            set
            {
                _session = value;
                _loggedIn = true;
            }
        }

        public bool LoggedIn
        {
            get { return _loggedIn; }
            set { _loggedIn = value; }
        }

        public string CurrentUserID
        {
            get { return _session.SessionKey.Split('-')[0]; }
        }

        public void friendsGet(out string[] uids)
        {
            Dictionary<string, string> user = ReadUser(CurrentUserID);
            string friends;
            user.TryGetValue("friends", out friends);
            uids = (friends ?? "").Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void usersGetInfo(ref string[] uids, out FacebookProfile[] users)
        {
            List<FacebookProfile> found = new List<FacebookProfile>();
            foreach (string uid in uids)
            {
                try
                {
                    Dictionary<string, string> user = ReadUser(uid);
                    FacebookProfile profile = new FacebookProfile();
                    profile.UserID = uid;
                    user.TryGetValue("first", out profile.Firstname);
                    user.TryGetValue("last", out profile.Lastname);
                    found.Add(profile);
                }
                catch (Exception)
                {
                    // no such user
                }
            }
            users = found.ToArray();
        }

        public void photosGetAlbums(string uid, out PhotoAlbum[] albums)
        {
            List<PhotoAlbum> found = new List<PhotoAlbum>();
            string profile = ((Convert.ToInt64(uid) << 32) + ProfileAlbum).ToString();
            if (Directory.Exists(UserFolder(uid)))
            {
                foreach (string folder in Directory.GetDirectories(UserFolder(uid)))
                {
                    if (Path.GetFileName(folder) != profile)
                        found.Add(Album(folder));
                }
            }
            albums = found.ToArray();
        }

        static PhotoAlbum Album(string folder)
        {
            PhotoAlbum album = new PhotoAlbum();
            album.AlbumID = Path.GetFileName(folder);
            string name = Path.Combine(folder, "name.txt");
            album.Name = File.Exists(name) ? File.ReadAllText(name).Trim() : album.AlbumID;
            return album;
        }

        /// <summary>
        /// The photos of subjectUid's albums among albumIds, and the photos of others in which subjectUid is tagged.
        /// </summary>
        public int photosGet(string[] albumIds, string subjectUid, out Photo[] photos)
        {
            List<Photo> found = new List<Photo>();
            foreach (string aid in albumIds)
            {
                string folder = Path.Combine(UserFolder(subjectUid), aid);
                if (Directory.Exists(folder))
                    foreach (string file in Directory.GetFiles(folder, "*.jpg"))
                        found.Add(PhotoOf(file));
            }
            foreach (string user in Directory.GetDirectories(UserFolder("")))
            {
                if (Path.GetFileName(user) == subjectUid)
                    continue;
                foreach (string folder in Directory.GetDirectories(user))
                    foreach (string tags in Directory.GetFiles(folder, "*.tags"))
                        if (Array.IndexOf(File.ReadAllText(tags).Split(new char[] { ' ', ',', '\n', '\r' }), subjectUid) >= 0)
                            found.Add(PhotoOf(Path.ChangeExtension(tags, ".jpg")));
            }
            photos = found.ToArray();
            return photos.Length;
        }

        static Photo PhotoOf(string file)
        {
            string folder = Path.GetDirectoryName(file);
            Photo photo = new Photo();
            photo.AlbumID = Path.GetFileName(folder);
            photo.Owner = Path.GetFileName(Path.GetDirectoryName(folder));
            photo.PhotoID = photo.AlbumID + "_" + Path.GetFileNameWithoutExtension(file);
            photo.Link = photo.MediumSource = photo.LargeSource = new Uri(Path.GetFullPath(file)).AbsoluteUri;
            string caption = Path.ChangeExtension(file, ".txt");
            if (File.Exists(caption))
                photo.Caption = WebUtility.HtmlEncode(File.ReadAllText(caption));
            return photo;
        }

        public bool photosCreateAlbum(string name, out PhotoAlbum album)
        {
            string folder = UserFolder(CurrentUserID);
            long first = Convert.ToInt64(CurrentUserID) << 32, n = 1;
            while (Directory.Exists(Path.Combine(folder, (first + n).ToString())))
                n++;
            folder = Path.Combine(folder, (first + n).ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "name.txt"), name);
            album = Album(folder);
            return true;
        }

        /// <summary>
        /// Saves the image as the next photo of the signed-in user's album. resize is not used.
        /// </summary>
        public bool photosUpload(string albumId, string caption, ref Bitmap img, bool resize, out Photo photo)
        {
            string folder = Path.Combine(UserFolder(CurrentUserID), albumId);
            if (!Directory.Exists(folder))
                throw new Exception("No album " + albumId);
            int n = 1;
            while (File.Exists(Path.Combine(folder, n + ".jpg")))
                n++;
            string file = Path.Combine(folder, n + ".jpg");
            img.Save(file, ImageFormat.Jpeg);
            if (!string.IsNullOrEmpty(caption))
                File.WriteAllText(Path.ChangeExtension(file, ".txt"), caption);
            photo = PhotoOf(file);
            return true;
        }

        /// <summary>
        /// Uploads into the album "Uploaded Photos", made when the user has none.
        /// </summary>
        public void photosUpload(string caption, ref Bitmap img, out Photo photo)
        {
            PhotoAlbum[] albums;
            photosGetAlbums(CurrentUserID, out albums);
            PhotoAlbum album = Array.Find(albums, a => a.Name == DefaultAlbum);
            if (album == null)
                photosCreateAlbum(DefaultAlbum, out album);
            photosUpload(album.AlbumID, caption, ref img, true, out photo);
        }
    }
}
