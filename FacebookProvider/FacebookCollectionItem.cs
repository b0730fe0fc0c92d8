using PicMeFramework;
using FacebookClient;

namespace FacebookProvider
{
    /// <summary>
    /// One Facebook photo in a view. It is named by its photo id.
    /// </summary>
    class FacebookCollectionItem : ViewCollectionItem
    {
        FacebookRestClient.Photo _photo;

        public FacebookCollectionItem(FacebookRestClient.Photo photo)
        {
            _photo = photo;
            this.ProviderID = FacebookProvider.FacebookProviderID;
            this.Name = photo.PhotoID;
            this.Type = "jpg";
        }

        internal FacebookRestClient.Photo Photo
        {
            get { return _photo; }
        }

        public override int GetHashCode()
        {
            return _photo.PhotoID.GetHashCode();
        }
    }
}
