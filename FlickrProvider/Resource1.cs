/*
 * Reads FlickrApiKey and FlickrSharedSecret from the FlickrProvider.Resource1 resources of this
 * assembly through one shared ResourceManager; FlickrAuthorization passes them to
 * FlickrNet.Flickr.
 */
namespace FlickrProvider
{
	/// <summary>
	/// Strings from Resource1.resx.
	/// </summary>
	internal class Resource1
	{
		static System.Resources.ResourceManager _resourceManager = new System.Resources.ResourceManager("FlickrProvider.Resource1", typeof(Resource1).Assembly);

		internal static string FlickrApiKey
		{
			get { return _resourceManager.GetString("FlickrApiKey"); }
		}

		internal static string FlickrSharedSecret
		{
			get { return _resourceManager.GetString("FlickrSharedSecret"); }
		}
	}
}
