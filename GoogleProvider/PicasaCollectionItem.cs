using System;
using System.Collections.Generic;
using Google.GData.Photos;
using PicMeFramework;

namespace GoogleProvider
{
    /// <summary>
    /// A photo of a Picasa Web album, named by its entry's title.
    /// </summary>
    public class PicasaCollectionItem : ViewCollectionItem
    {
        private PicasaEntry _entry;

        public PicasaCollectionItem(PicasaEntry entry)
        {
            _entry = entry;
            this.ProviderID = GoogleProvider._providerID;
            this.Name = entry.Title.Text;
            this.Type = "jpg";
        }

        public PicasaEntry Entry
        {
            get { return _entry; }
        }

        /// <summary>
        /// Hashing by the photo's url makes items for the same photo hash alike across views.
        /// </summary>
        public override int GetHashCode()
        {
            return (_entry.Media.Content.Attributes["url"] as string).GetHashCode();
        }
    }

    /// <summary>
    /// A Picasa Web album, shown as one stack.
    /// </summary>
    public class PicasaCollection : ViewCollection
    {
        private PicasaEntry _album;
        private List<PicasaCollectionItem> _items = new List<PicasaCollectionItem>();

        public PicasaCollection(PicasaEntry album)
        {
            _album = album;
            this.ProviderID = GoogleProvider._providerID;
            this.Name = album.Title.Text;
        }

        public override ViewCollectionItem[] Items
        {
            get { return _items.ToArray(); }
            set
            {
                _items.Clear();
                foreach (ViewCollectionItem vcItem in value)
                {
                    PicasaCollectionItem item = (PicasaCollectionItem)vcItem;
                    item.ParentCollection = this;
                    _items.Add(item);
                }
            }
        }

        public override int GetHashCode()
        {
            return _album.FeedUri.GetHashCode();
        }
    }
}
