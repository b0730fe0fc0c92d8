/*
 * Looks up the ResetPWURL string in the ContactProvider.Resource1 resources of this assembly,
 * through one ResourceManager created when the class is first used.
 */
namespace ContactProvider
{
    /// <summary>
    /// Strings from Resource1.resx.
    /// </summary>
    internal class Resource1
    {
        static System.Resources.ResourceManager _resourceManager = new System.Resources.ResourceManager("ContactProvider.Resource1", typeof(Resource1).Assembly);

        internal static string ResetPWURL
        {
            get { return _resourceManager.GetString("ResetPWURL"); }
        }
    }
}
