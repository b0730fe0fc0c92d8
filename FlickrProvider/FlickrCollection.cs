/*
 * Wraps one Flickr photoset, or a named holder for photos that are in no set, as a view
 * collection. Each photo becomes an item whose ParentCollection points back here, and Items hands
 * out a fresh array on each read.
 */
using PicMeFramework;
using System.Collections.Generic;

namespace FlickrProvider
{
	class FlickrCollection : ViewCollection
	{
		private FlickrNet.Photoset _photoset;
		List<FlickrCollectionItem> _items;

		/// <summary>
		/// Items are numbered from 1 in set order, so an untitled third photo takes index 3 for its
		/// name.
		/// </summary>
		public FlickrCollection(FlickrNet.Photoset photoset)
		{
			_photoset = photoset;

			this.ProviderID = FlickrProvider.FlickrProviderID;
			this.Name = photoset.Title;

			_items = new List<FlickrCollectionItem>(_photoset.PhotoCollection.Length);

			int photoIdx = 0;
			foreach(FlickrNet.Photo photo in _photoset.PhotoCollection)
			{
				FlickrCollectionItem item = new FlickrCollectionItem(photo, _photoset.Title, ++photoIdx);				
				item.ParentCollection = this;
				_items.Add(item);
			}
		}

		public FlickrCollection()
		{	
			this.ProviderID = FlickrProvider.FlickrProviderID;
			this.Name = "Flickr Photos not in a set";

			_items = new List<FlickrCollectionItem>();
		}

		public override ViewCollectionItem[] Items
		{
			get
			{
				return _items.ToArray();
			}
			// Each value must be a FlickrCollectionItem or the cast throws, and every item is
			// re-parented to this collection.
			set
			{
				_items.Clear();
				foreach(ViewCollectionItem vcItem in value)
				{
					FlickrCollectionItem item = (FlickrCollectionItem) vcItem;
					item.ParentCollection = this;
					_items.Add(item);
				}
			}
		}

		/// <summary>
		/// Matches by photo ID rather than by reference, and removes only the last match it finds.
		/// </summary>
		public bool Remove(FlickrCollectionItem item)
		{
			for(int i = _items.Count - 1; i >= 0; --i)
			{
				if(_items[i].Photo.PhotoId == item.Photo.PhotoId)
				{
					_items.RemoveAt(i);
					return true;
				}
			}

			return false;
		}

		public override int GetHashCode()
		{
			if(_photoset != null)
			{
				return _photoset.PhotosetId.GetHashCode();
			}
			else
			{
				return _name.GetHashCode();
			}
		}
	}
}
