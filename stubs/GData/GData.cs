// Stand-in for the Google data client libraries (Google.GData.Client, Google.GData.Photos and
// Google.GData.Extensions.MediaRss), with only the members PicMe calls. Nothing reaches a network: the
// service's users, albums and photos are folders and files under the folder named by the environment
// variable PICASA_DATA. Each subfolder there is a user, each subfolder of a user an album, each .jpg in an
// album a photo; its EXIF description is the photo's caption. Feed, album and photo addresses are file://
// URLs, read through PicasaService.Query. Album insert and photo post create the folder and the file.
// Sign-in lets any non-empty name and password in; a token is good while its user's folder exists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Google.GData.Client;
using Google.GData.Extensions.MediaRss;

namespace Google.GData.Client
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message) { }
    }

    public class GDataRequestException : Exception
    {
        private string _responseString;

        public GDataRequestException(string message, string responseString) : base(message)
        {
            _responseString = responseString;
        }

        public string ResponseString
        {
            get { return _responseString; }
        }
    }

    public class AtomTextConstruct
    {
        public string Text;
    }

    public class AtomUri
    {
        private string _content;

        public AtomUri(string content)
        {
            _content = content;
        }

        public override string ToString()
        {
            return _content;
        }
    }

    public class AtomEntry
    {
        public AtomTextConstruct Title = new AtomTextConstruct();
        public AtomUri AlternateUri;
        public string FeedUri;
    }

    public class AtomEntryCollection : List<AtomEntry>
    {
    }

    public class AtomFeed
    {
        public AtomEntryCollection Entries = new AtomEntryCollection();
        /// <summary>Where new entries of this feed are posted: the feed's own folder.</summary>
        public string Post;
    }

    public class FeedQuery
    {
        public Uri Uri;
    }
}

namespace Google.GData.Extensions.MediaRss
{
    public class MediaDescription
    {
        public string Value;
    }

    public class MediaContent
    {
        public Hashtable Attributes = new Hashtable();
    }

    public class MediaThumbnail
    {
        public Hashtable Attributes = new Hashtable();
    }

    public class ThumbnailCollection : List<MediaThumbnail>
    {
    }

    public class MediaGroup
    {
        public MediaDescription Description = new MediaDescription();
        public ThumbnailCollection Thumbnails = new ThumbnailCollection();
        public MediaContent Content = new MediaContent();
    }
}

namespace Google.GData.Photos
{
    public class PicasaEntry : AtomEntry
    {
        public MediaGroup Media = new MediaGroup();
    }

    public class AlbumEntry : PicasaEntry
    {
        internal string Access;
        internal bool CommentingEnabled;
    }

    public class AlbumAccessor
    {
        private AlbumEntry _entry;

        public AlbumAccessor(AlbumEntry entry)
        {
            _entry = entry;
        }

        public string Access
        {
            get { return _entry.Access; }
            set { _entry.Access = value; }
        }

        public bool CommentingEnabled
        {
            get { return _entry.CommentingEnabled; }
            set { _entry.CommentingEnabled = value; }
        }
    }

    public class PicasaFeed : AtomFeed
    {
    }

    public class KindQuery : FeedQuery
    {
        internal string Kind;
    }

    public class PicasaQuery : KindQuery
    {
        /// <summary>The album feed of a user: the user's folder.</summary>
        public static string CreatePicasaUri(string user)
        {
            return new Uri(Path.Combine(PicasaService.DataFolder, user)).AbsoluteUri;
        }
    }

    public class AlbumQuery : PicasaQuery
    {
        public AlbumQuery()
        {
            Kind = "album";
        }
    }

    public class PhotoQuery : PicasaQuery
    {
        public PhotoQuery(string feedUri)
        {
            Kind = "photo";
            Uri = new Uri(feedUri);
        }
    }

    public class PicasaService
    {
        private static readonly int[] ThumbnailWidths = { 72, 144 };
        // One lock for every call, since the UI and several worker threads share a service.
        private static readonly object _lock = new object();
        private string _user;
        private string _token;

        public PicasaService(string applicationName)
        {
        }

        internal static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PICASA_DATA");
                return folder != null ? folder : Path.Combine(Path.GetTempPath(), "picasa");
            }
        }

        public void setUserCredentials(string user, string password)
        {
            // The password is dropped here, while the library keeps it for the ClientLogin request
            // that QueryAuthenticationToken sends.
            _user = user;
        }

        public string QueryAuthenticationToken()
        {
            if (String.IsNullOrEmpty(_user) || _user != Path.GetFileName(_user) || _user.StartsWith("."))
                throw new AuthenticationException("Invalid user name: " + _user);
            lock (_lock)
            {
                Directory.CreateDirectory(Path.Combine(DataFolder, _user));
            }
            // The token is the user name in Base64, which CheckToken decodes back, not an opaque
            // token issued by a server as in the library.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(_user));
        }

        public void SetAuthenticationToken(string token)
        {
            _token = token;
        }

        /// <summary>The bytes at a file:// URL.</summary>
        public Stream Query(Uri uri)
        {
            lock (_lock)
            {
                return new MemoryStream(File.ReadAllBytes(uri.LocalPath));
            }
        }

        public PicasaFeed Query(KindQuery query)
        {
            lock (_lock)
            {
                CheckToken();
                string folder = query.Uri.LocalPath;
                if (!Directory.Exists(folder))
                    throw new GDataRequestException("Not found: " + query.Uri, "Not found");
                PicasaFeed feed = new PicasaFeed();
                feed.Post = query.Uri.AbsoluteUri;
                if (query.Kind == "album")
                {
                    string[] albums = Directory.GetDirectories(folder);
                    Array.Sort(albums, StringComparer.Ordinal);
                    foreach (string album in albums)
                        feed.Entries.Add(AlbumEntryOf(album));
                }
                else
                {
                    List<string> photos = new List<string>();
                    foreach (string file in Directory.GetFiles(folder))
                    {
                        string ext = Path.GetExtension(file).ToLowerInvariant();
                        if (ext == ".jpg" || ext == ".jpeg")
                            photos.Add(file);
                    }
                    photos.Sort(StringComparer.Ordinal);
                    foreach (string photo in photos)
                        feed.Entries.Add(PhotoEntryOf(photo));
                }
                return feed;
            }
        }

        /// <summary>Creates an album (a folder named by its title, numbered when taken) in the feed's user.</summary>
        public AtomEntry Insert(AtomFeed feed, AtomEntry entry)
        {
            lock (_lock)
            {
                CheckToken();
                string folder = FreeName(new Uri(feed.Post).LocalPath, Path.GetFileName(entry.Title.Text), "");
                Directory.CreateDirectory(folder);
                AlbumEntry album = entry as AlbumEntry;
                if (album != null)
                    File.WriteAllText(Path.Combine(folder, "gphoto.txt"),
                        "access=" + album.Access + "\ncommentingEnabled=" + album.CommentingEnabled + "\n");
                return AlbumEntryOf(folder);
            }
        }

        /// <summary>Stores a photo into the album at postUri under the slug's name.</summary>
        public AtomEntry Insert(Uri postUri, Stream data, string contentType, string slug)
        {
            lock (_lock)
            {
                CheckToken();
                string folder = postUri.LocalPath;
                if (!Directory.Exists(folder))
                    throw new GDataRequestException("Not found: " + postUri, "Not found");
                // Only image/jpeg is taken; Picasa Web Albums also accepted other image types such
                // as PNG, GIF and BMP.
                if (contentType != "image/jpeg")
                    throw new GDataRequestException("Not an image: " + contentType, "Content-Type not accepted");
                string name = Path.GetFileName(String.IsNullOrEmpty(slug) ? "Untitled" : slug);
                string ext = Path.GetExtension(name).ToLowerInvariant();
                if (ext == ".jpg" || ext == ".jpeg")
                    name = Path.GetFileNameWithoutExtension(name);
                else
                    ext = ".jpg";
                string file = FreeName(folder, name, ext);
                using (FileStream output = File.Create(file))
                    data.CopyTo(output);
                return PhotoEntryOf(file);
            }
        }

        private void CheckToken()
        {
            string user = null;
            try
            {
                user = Encoding.UTF8.GetString(Convert.FromBase64String(_token));
            }
            catch (Exception)
            {
            }
            if (String.IsNullOrEmpty(user) || !Directory.Exists(Path.Combine(DataFolder, user)))
                throw new GDataRequestException("Token expired", "Token expired");
        }

        private static string FreeName(string folder, string name, string ext)
        {
            string path = Path.Combine(folder, name + ext);
            for (int i = 2; File.Exists(path) || Directory.Exists(path); i++)
                path = Path.Combine(folder, name + " (" + i + ")" + ext);
            return path;
        }

        private static AlbumEntry AlbumEntryOf(string folder)
        {
            AlbumEntry entry = new AlbumEntry();
            entry.Title.Text = Path.GetFileName(folder);
            entry.FeedUri = new Uri(folder).AbsoluteUri;
            entry.AlternateUri = new AtomUri(entry.FeedUri);
            return entry;
        }

        private static PicasaEntry PhotoEntryOf(string file)
        {
            PicasaEntry entry = new PicasaEntry();
            entry.Title.Text = Path.GetFileName(file);
            entry.FeedUri = new Uri(Path.GetDirectoryName(file)).AbsoluteUri;
            entry.AlternateUri = new AtomUri(new Uri(file).AbsoluteUri);
            entry.Media.Content.Attributes["url"] = new Uri(file).AbsoluteUri;
            using (Image image = Image.FromFile(file))
            {
                entry.Media.Description.Value = Description(image);
                // Thumbnails are made once, beside the album's photos, in a folder per width.
                foreach (int width in ThumbnailWidths)
                {
                    string thumb = Path.Combine(Path.Combine(Path.Combine(Path.GetDirectoryName(file), "thumbs"), width.ToString()), Path.GetFileName(file));
                    if (!File.Exists(thumb))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(thumb));
                        int w = Math.Min(width, image.Width), h = Math.Max(1, image.Height * w / image.Width);
                        using (Bitmap small = new Bitmap(image, w, h))
                            small.Save(thumb, ImageFormat.Jpeg);
                    }
                    MediaThumbnail t = new MediaThumbnail();
                    t.Attributes["url"] = new Uri(thumb).AbsoluteUri;
                    t.Attributes["width"] = Math.Min(width, image.Width).ToString();
                    entry.Media.Thumbnails.Add(t);
                }
            }
            return entry;
        }

        /// <summary>The EXIF ImageDescription, empty when there is none.</summary>
        private static string Description(Image image)
        {
            foreach (PropertyItem item in image.PropertyItems)
            {
                if (item.Id == 0x010E && item.Value != null)
                    return Encoding.UTF8.GetString(item.Value).TrimEnd('\0');
            }
            return "";
        }
    }
}
