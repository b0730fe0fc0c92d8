/*
 * Receives notice when the configuration adds or removes a path.
 */
using System.Windows.Forms;
using PicMeFramework;


namespace LocalFileProvider
{
    public interface IFileProviderConfigClient
    {
        void PathRemoved(string path);
        void PathAdded(string path);
    }
}
