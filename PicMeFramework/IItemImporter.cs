/*
 * Imports a set of collections into a target path, optionally clearing them afterwards.
 */
namespace PicMeFramework {
  public interface IItemImporter {
    void ImportCollections(ViewCollectionItem[] collections, string targetPath, bool clearOnComplete);
  }
}
