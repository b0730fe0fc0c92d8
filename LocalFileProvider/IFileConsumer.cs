/*
 * Notifies listeners of folders the index adds or removes.
 */
namespace LocalFileProvider
{
    interface IFileConsumer
    {
        void DirectoryAdded(string path);
        void DirectoryRemoved(DirectoryEntry directoryEntry);
    }
}
