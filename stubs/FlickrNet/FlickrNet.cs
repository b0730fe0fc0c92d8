// Stand-in for the FlickrNet client library, with only the members PicMe calls. Nothing reaches a network: the
// service's data lives in the folder named by the environment variable FLICKR_DATA.
//   tokens/<token>               the user name a sign-in token was handed out to
//   users/<user>/contacts.txt    the user's contacts, one user name a line
//   users/<user>/photos/<id> <title>.jpg   a photo (just "<id>.jpg" when untitled)
//   users/<user>/sets/<id> <title>.txt     a photoset: the ids of its photos, one a line, the primary first
// Ids are numbers, unique over the whole folder. Photo URLs are file:// URLs of the stored files; "#<n>" on one asks
// for the picture scaled to fit n pixels. Sign-in lets any name in; a missing FLICKR_DATA folder is no connection.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace FlickrNet
{
    public enum PhotoSearchExtras { None, All }

    public class FlickrException : Exception
    {
        public FlickrException(int code, string message) : base(message) { Code = code; }
        public int Code { get; private set; }
    }

    public class Photo
    {
        public string PhotoId { get; set; }
        public string Title { get; set; }
        public string WebUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public string OriginalFormat { get; set; }
        public string OriginalUrl { get; set; }
        public string LargeUrl { get; set; }
    }

    public class Photos
    {
        public int TotalPhotos { get; set; }
        public int TotalPages { get; set; }
        public Photo[] PhotoCollection { get; set; }
    }

    public class Photoset
    {
        public string PhotosetId { get; set; }
        public string Title { get; set; }
        public Photo[] PhotoCollection { get; set; }
    }

    public class Photosets
    {
        public Photoset[] PhotosetCollection { get; set; }
    }

    public class Contact
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
    }

    public class Contacts
    {
        public Contact[] ContactCollection { get; set; }
    }

    public class Size
    {
        public string Label { get; set; }
        public int Height { get; set; }
        public string Source { get; set; }
    }

    public class Sizes
    {
        public Size[] SizeCollection { get; set; }
    }

    public class Flickr
    {
        static readonly string[] SizeLabels = { "Thumbnail", "Small", "Medium", "Large" };
        static readonly int[] SizeLimits = { 100, 240, 500, 1024 };
        string _folder;
        string _token;

        /// <summary>
        /// Unlike FlickrNet, whose constructor only keeps the key, secret and token and calls
        /// nothing, this one ignores apiKey and sharedSecret and throws before any call is made.
        /// </summary>
        public Flickr(string apiKey, string sharedSecret, string token)
        {
            _folder = Environment.GetEnvironmentVariable("FLICKR_DATA");
            if (_folder == null || !Directory.Exists(_folder))
                throw new FlickrException(0, "No connection to Flickr");
            _token = token;
        }

        /// <summary>
        /// Signs the user in (any name and password), creating the account on first use; returns a new token.
        /// </summary>
        public string AuthGetToken(string userName, string password)
        {
            Directory.CreateDirectory(Path.Combine(_folder, "users", userName));
            string token = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(_folder, "tokens"));
            File.WriteAllText(Path.Combine(_folder, "tokens", token), userName);
            return token;
        }

        public void TestLogin()
        {
            User();
        }

        public Photosets PhotosetsGetList(string userId)
        {
            string user = userId ?? User();
            if (!Directory.Exists(Path.Combine(_folder, "users", user)))
                throw new FlickrException(1, "User not found");
            Photosets sets = new Photosets();
            sets.PhotosetCollection = Files(user, "sets").Select(f => new Photoset { PhotosetId = Id(f), Title = Title(f) }).ToArray();
            return sets;
        }

        public Photoset PhotosetsGetPhotos(string photosetId)
        {
            string file = Users().SelectMany(u => Files(u, "sets")).FirstOrDefault(f => Id(f) == photosetId);
            if (file == null)
                throw new FlickrException(1, "Photoset not found");
            Photoset set = new Photoset { PhotosetId = photosetId, Title = Title(file) };
            set.PhotoCollection = File.ReadAllLines(file).Select(FindPhoto).Where(p => p != null).Select(p => MakePhoto(p, false)).ToArray();
            return set;
        }

        public Photos PhotosGetNotInSet(int perPage, int page, PhotoSearchExtras extras)
        {
            string user = User();
            HashSet<string> inSets = new HashSet<string>(Files(user, "sets").SelectMany(File.ReadAllLines));
            string[] files = Files(user, "photos").Where(f => !inSets.Contains(Id(f))).ToArray();
            // Only a perPage of zero or less is replaced; Flickr caps per_page at 500, which this
            // stub does not.
            perPage = perPage > 0 ? perPage : 100;
            page = page > 0 ? page : 1;
            Photos photos = new Photos { TotalPhotos = files.Length, TotalPages = (files.Length + perPage - 1) / perPage };
            photos.PhotoCollection = files.Skip((page - 1) * perPage).Take(perPage).Select(f => MakePhoto(f, extras == PhotoSearchExtras.All)).ToArray();
            return photos;
        }

        public Contacts ContactsGetList()
        {
            string file = Path.Combine(_folder, "users", User(), "contacts.txt");
            Contacts contacts = new Contacts();
            // UserId is set to the same user name, whereas Flickr gives each contact an NSID that
            // differs from the user name.
            contacts.ContactCollection = (File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                .Where(l => l.Length > 0).Select(l => new Contact { UserId = l, UserName = l }).ToArray();
            return contacts;
        }

        public Sizes PhotosGetSizes(string photoId)
        {
            string file = FindPhoto(photoId);
            if (file == null)
                throw new FlickrException(1, "Photo not found");
            string url = new Uri(file).AbsoluteUri;
            List<Size> sizes = new List<Size>();
            using (Image image = Image.FromFile(file))
            {
                int longest = Math.Max(image.Width, image.Height);
                // The list has no 75-pixel Square entry, which Flickr's getSizes also returns.
                for (int i = 0; i < SizeLimits.Length && SizeLimits[i] < longest; i++)
                    sizes.Add(new Size { Label = SizeLabels[i], Height = image.Height * SizeLimits[i] / longest, Source = url + "#" + SizeLimits[i] });
                sizes.Add(new Size { Label = "Original", Height = image.Height, Source = url });
            }
            return new Sizes { SizeCollection = sizes.ToArray() };
        }

        public Stream DownloadPicture(string url)
        {
            int hash = url.LastIndexOf('#');
            byte[] bytes = File.ReadAllBytes(new Uri(hash < 0 ? url : url.Substring(0, hash)).LocalPath);
            if (hash >= 0)
            {
                int limit = int.Parse(url.Substring(hash + 1));
                using (Image image = Image.FromStream(new MemoryStream(bytes)))
                {
                    int longest = Math.Max(image.Width, image.Height);
                    if (longest > limit)
                    {
                        using (Bitmap scaled = new Bitmap(image, Math.Max(1, image.Width * limit / longest), Math.Max(1, image.Height * limit / longest)))
                        {
                            MemoryStream stream = new MemoryStream();
                            scaled.Save(stream, ImageFormat.Jpeg);
                            bytes = stream.ToArray();
                        }
                    }
                }
            }
            return new MemoryStream(bytes);
        }

        /// <summary>
        /// Deletes one of the signed-in user's photos and takes it out of the sets; a set left empty goes too.
        /// </summary>
        public void PhotosDelete(string photoId)
        {
            string user = User();
            string file = Files(user, "photos").FirstOrDefault(f => Id(f) == photoId);
            if (file == null)
                throw new FlickrException(1, "Photo not found");
            File.Delete(file);
            foreach (string set in Files(user, "sets"))
            {
                string[] ids = File.ReadAllLines(set).Where(id => id != photoId).ToArray();
                if (ids.Length > 0)
                    File.WriteAllLines(set, ids);
                else
                    File.Delete(set);
            }
        }

        public Photoset PhotosetsCreate(string title, string primaryPhotoId)
        {
            string user = User();
            // Any title is accepted, an empty one included, where Flickr refuses a missing title
            // with error 1; only a missing primary photo is refused here, with Flickr's code 2.
            if (!Files(user, "photos").Any(f => Id(f) == primaryPhotoId))
                throw new FlickrException(2, "Photo not found");
            string id = NextId();
            Directory.CreateDirectory(Path.Combine(_folder, "users", user, "sets"));
            File.WriteAllLines(Path.Combine(_folder, "users", user, "sets", id + " " + title + ".txt"), new[] { primaryPhotoId });
            return new Photoset { PhotosetId = id, Title = title };
        }

        public void PhotosetsAddPhoto(string photosetId, string photoId)
        {
            string user = User();
            string set = Files(user, "sets").FirstOrDefault(f => Id(f) == photosetId);
            // A missing set and a missing photo both give code 1, and a photo already in the set
            // is appended again; Flickr answers code 2 for a missing photo and code 3 for a photo
            // already in the set.
            if (set == null || !Files(user, "photos").Any(f => Id(f) == photoId))
                throw new FlickrException(1, "Photoset or photo not found");
            File.AppendAllLines(set, new[] { photoId });
        }

        /// <summary>
        /// Stores a copy of the file as the signed-in user's photo, titled by the file's name; returns its id.
        /// </summary>
        public string UploadPicture(string filename)
        {
            string user = User();
            string id = NextId(), extension = Path.GetExtension(filename);
            Directory.CreateDirectory(Path.Combine(_folder, "users", user, "photos"));
            File.Copy(filename, Path.Combine(_folder, "users", user, "photos",
                id + " " + Path.GetFileNameWithoutExtension(filename) + (extension.Length > 0 ? extension : ".jpg")));
            return id;
        }

        // The user the token was handed out to
        string User()
        {
            string file = _token == null ? null : Path.Combine(_folder, "tokens", Path.GetFileName(_token));
            if (file == null || !File.Exists(file))
                throw new FlickrException(98, "Invalid auth token");
            return File.ReadAllText(file).Trim();
        }

        IEnumerable<string> Users()
        {
            string users = Path.Combine(_folder, "users");
            return Directory.Exists(users) ? Directory.GetDirectories(users).Select(Path.GetFileName) : new string[0];
        }

        string[] Files(string user, string kind)
        {
            string folder = Path.Combine(_folder, "users", user, kind);
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        string FindPhoto(string photoId)
        {
            return Users().SelectMany(u => Files(u, "photos")).FirstOrDefault(f => Id(f) == photoId);
        }

        string NextId()
        {
            long id;
            return (Users().SelectMany(u => Files(u, "photos").Concat(Files(u, "sets")))
                .Select(f => long.TryParse(Id(f), out id) ? id : 0).DefaultIfEmpty(0).Max() + 1).ToString();
        }

        static string Id(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            return name.Split(' ')[0];
        }

        static string Title(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            return name.Contains(" ") ? name.Substring(name.IndexOf(' ') + 1) : "";
        }

        static Photo MakePhoto(string file, bool extras)
        {
            string url = new Uri(file).AbsoluteUri;
            Photo photo = new Photo { PhotoId = Id(file), Title = Title(file), WebUrl = url, OriginalUrl = url,
                ThumbnailUrl = url + "#100", LargeUrl = url + "#1024" };
            if (extras)
                photo.OriginalFormat = Path.GetExtension(file).TrimStart('.');
            return photo;
        }
    }
}
