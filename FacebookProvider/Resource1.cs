/*
 * Reads the APIKey and Secret strings from the FacebookProvider.Resource1 resources of this
 * assembly through one shared ResourceManager; FacebookAuthorize passes both to
 * FacebookRestClient.
 */
namespace FacebookProvider
{
    /// <summary>
    /// Strings from Resource1.resx.
    /// </summary>
    internal class Resource1
    {
        static System.Resources.ResourceManager _resourceManager = new System.Resources.ResourceManager("FacebookProvider.Resource1", typeof(Resource1).Assembly);

        internal static string APIKey
        {
            get { return _resourceManager.GetString("APIKey"); }
        }

        internal static string Secret
        {
            get { return _resourceManager.GetString("Secret"); }
        }
    }
}
