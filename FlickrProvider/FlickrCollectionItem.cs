/*
 * Adapts one Flickr photo to a framework view item that keeps the photo for later lookups and
 * hashes by its photo ID.
 */
using System;

namespace FlickrProvider
{
	class FlickrCollectionItem: PicMeFramework.ViewCollectionItem	
	{
		private FlickrNet.Photo _photo;

		public FlickrCollectionItem(FlickrNet.Photo photo, string photosetTitle, int photoIdx)
		{
			_photo = photo;

			this.Name = _photo.Title;

			// A null or empty title falls back to the set title plus the index, e.g. "Trip 2", and
			// otherwise to a generic label.
			if(this.Name == null || this.Name.Length <= 0)
			{
				if(photosetTitle != null && photosetTitle.Length > 0)
				{
					this.Name = photosetTitle + " " + photoIdx;
				}
				else
				{
					this.Name = "Photo from Flickr " + photoIdx;
				}
			}

			this.ProviderID = FlickrProvider.FlickrProviderID;
			this.Type = "jpg";
		}
		
		public override int GetHashCode()
		{
			return _photo.PhotoId.GetHashCode();
		}

		internal FlickrNet.Photo Photo
		{
			get
			{
				return _photo;
			}
		}		
	}
}
