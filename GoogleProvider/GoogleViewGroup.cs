using System;
using System.Collections.Generic;
using System.Diagnostics;
using Google.GData.Photos;
using PicMeFramework;

namespace GoogleProvider
{
    /// <summary>
    /// The albums of the signed-in user, one stack each, filled in from the view's worker thread.
    /// </summary>
    public class GoogleViewGroup : PicMeViewGroup
    {
        private List<PicasaCollection> _collections = new List<PicasaCollection>();

        public override ViewCollection[] Collections
        {
            get
            {
                lock (_collections)
                {
                    return _collections.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads the album's photo feed and adds the album as a stack of its photos.
        /// </summary>
        public void AddAlbum(PicasaEntry album, PicasaService service)
        {
            PicasaCollection collection = new PicasaCollection(album);
            List<ViewCollectionItem> items = new List<ViewCollectionItem>();
            try
            {
                PicasaFeed feed = service.Query(new PhotoQuery(album.FeedUri));
                foreach (PicasaEntry entry in feed.Entries)
                {
                    items.Add(new PicasaCollectionItem(entry));
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
                return;
            }
            collection.Items = items.ToArray();
            lock (_collections)
            {
                _collections.Add(collection);
            }
            UpdateViews();
        }
    }
}
