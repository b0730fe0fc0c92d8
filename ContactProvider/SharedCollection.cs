using System;
using System.Collections.Generic;
using PicMeFramework;

namespace ContactProvider
{
	/// <summary>
	/// A file shared through the PicMe service. ExternalItem is the item of another provider that
	/// was shared, when it was shared from this machine.
	/// </summary>
	[Serializable]
	public class SharedCollectionItem : ViewCollectionItem
	{
		public Guid ItemID;
		public Guid OwnerID;
		public Guid ParentID;
		public string Caption;
		public ViewCollectionItem ExternalItem;

		List<RemoteURL> _urls = new List<RemoteURL>();

		public SharedCollectionItem()
		{
			ProviderID = new Guid("44AAE757-5D74-4d8a-B4CA-B8D4FD1ECCF8");
		}

		public void AddURL(RemoteURL url)
		{
			_urls.Add(url);
		}

		/// <summary>
		/// The download address of one size, or null when the service gave none.
		/// </summary>
		public RemoteURL GetURL(ImageSize size)
		{
			foreach (RemoteURL url in _urls)
			{
				if (url.size == size)
					return url;
			}
			return null;
		}

		public override int GetHashCode()
		{
			return ItemID.GetHashCode();
		}
	}

	/// <summary>
	/// A stack of shared files with the same parent collection.
	/// </summary>
	[Serializable]
	public class SharedCollection : ViewCollection
	{
		public Guid ItemID;
		public Guid OwnerID;
		public List<SharedCollectionItem> SharedItems = new List<SharedCollectionItem>();

		public SharedCollection()
		{
			ProviderID = new Guid("44AAE757-5D74-4d8a-B4CA-B8D4FD1ECCF8");
		}

		public override ViewCollectionItem[] Items
		{
			get { return SharedItems.ToArray(); }
			set { SharedItems = new List<SharedCollectionItem>(Array.ConvertAll(value, item => (SharedCollectionItem)item)); }
		}

		public override int GetHashCode()
		{
			return ItemID.GetHashCode();
		}
	}
}
