using System.Collections.Generic;
using PicMeFramework;

namespace FlickrProvider
{
	/// <summary>
	/// The sets of one Flickr user as stacks, filled in by the worker thread as they arrive.
	/// </summary>
	class FlickrViewGroup : PicMeViewGroup
	{
		List<FlickrCollection> _collections = new List<FlickrCollection>();

		public void AddCollection(FlickrCollection collection)
		{
			lock(_collections)
				_collections.Add(collection);
			UpdateViews();
		}

		/// <summary>
		/// Takes the photo out of every stack showing it; a stack left empty goes too, as on Flickr.
		/// </summary>
		public void ItemRemoved(FlickrCollectionItem item)
		{
			lock(_collections)
			{
				foreach(FlickrCollection collection in _collections)
					collection.Remove(item);
				_collections.RemoveAll(collection => collection.Items.Length == 0);
			}
			UpdateViews();
		}

		public void CollectionRemoved(FlickrCollection collection)
		{
			lock(_collections)
				_collections.Remove(collection);
			UpdateViews();
		}

		public override ViewCollection[] Collections
		{
			get
			{
				lock(_collections)
					return _collections.ToArray();
			}
		}
	}
}
