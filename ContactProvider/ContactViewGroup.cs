using System.Collections.Generic;
using PicMeFramework;

namespace ContactProvider
{
	/// <summary>
	/// The files shared in one direction with a contact. A file outside any stack is shown as a
	/// stack of its own.
	/// </summary>
	class ContactViewGroup : PicMeViewGroup
	{
		List<SharedCollection> _collections = new List<SharedCollection>();

		public void AddSharedCollectionItem(SharedCollectionItem item)
		{
			SharedCollection coll = new SharedCollection();
			coll.ItemID = item.ItemID;
			coll.OwnerID = item.OwnerID;
			coll.Name = item.Name;
			coll.SharedItems.Add(item);
			item.ParentCollection = coll;
			lock (_collections)
				_collections.Add(coll);
		}

		public void AddSharedCollection(SharedCollection coll)
		{
			foreach (SharedCollectionItem item in coll.SharedItems)
				item.ParentCollection = coll;
			lock (_collections)
				_collections.Add(coll);
		}

		public void RemoveSharedItem(SharedCollectionItem item)
		{
			lock (_collections)
			{
				for (int i = _collections.Count - 1; i >= 0; i--)
				{
					_collections[i].SharedItems.RemoveAll(shared => shared.ItemID == item.ItemID);
					if (_collections[i].SharedItems.Count == 0)
						_collections.RemoveAt(i);
				}
			}
			UpdateViews();
		}

		/// <summary>
		/// Replaces what the group shows with the service's answer.
		/// </summary>
		public void SetData(List<SharedCollection> collections, List<SharedCollectionItem> items)
		{
			lock (_collections)
				_collections.Clear();
			foreach (SharedCollection coll in collections)
				AddSharedCollection(coll);
			foreach (SharedCollectionItem item in items)
				AddSharedCollectionItem(item);
			UpdateViews();
		}

		public override ViewCollection[] Collections
		{
			get
			{
				lock (_collections)
					return _collections.ToArray();
			}
		}
	}
}
