/*
 * Wraps Facebook albums for the PicMe views: a FacebookViewGroup holds a title and one
 * FacebookCollection per album added, and each FacebookCollection wraps that album's photos as
 * FacebookCollectionItem objects whose ParentCollection points back at it.
 */
using System.Collections.Generic;
using PicMeFramework;
using FacebookClient;

namespace FacebookProvider
{
    /// <summary>
    /// A titled group of Facebook albums, each shown as one stack.
    /// </summary>
    class FacebookViewGroup : PicMeViewGroup
    {
        List<FacebookCollection> _collections = new List<FacebookCollection>();

        public FacebookViewGroup(string title)
        {
            GroupText = title;
        }

        public void AddAlbum(FacebookRestClient.PhotoAlbum album, FacebookRestClient.Photo[] photos)
        {
            _collections.Add(new FacebookCollection(album, photos));
        }

        public override ViewCollection[] Collections
        {
            // Returns a new array on each read, so changing that array does not change the group.
            get { return _collections.ToArray(); }
        }
    }

    /// <summary>
    /// The photos of one album.
    /// </summary>
    class FacebookCollection : ViewCollection
    {
        string _albumID;
        List<ViewCollectionItem> _items = new List<ViewCollectionItem>();

        public FacebookCollection(FacebookRestClient.PhotoAlbum album, FacebookRestClient.Photo[] photos)
        {
            _albumID = album.AlbumID;
            this.ProviderID = FacebookProvider.FacebookProviderID;
            this.Name = album.Name;

            foreach (FacebookRestClient.Photo photo in photos)
            {
                FacebookCollectionItem item = new FacebookCollectionItem(photo);
                item.ParentCollection = this;
                _items.Add(item);
            }
        }

        public override ViewCollectionItem[] Items
        {
            get { return _items.ToArray(); }
            set
            {
                // The list is copied from the given array, and every item is re-pointed at this
                // collection, as the constructor does for its own items.
                _items = new List<ViewCollectionItem>(value);
                foreach (ViewCollectionItem item in _items)
                    item.ParentCollection = this;
            }
        }

        /// <summary>
        /// Hashes by album ID alone, so two collections built from the same album hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _albumID.GetHashCode();
        }
    }
}
