/*
 * Describes image retrieval for items. Get methods return an Image or bytes directly. Request
 * methods take an IThumbnailConsumer, whose ThumbnailAvailable receives the image together with
 * its ImageSize.
 */
using System.Drawing;

namespace PicMeFramework {
  public enum ImageSize {
    /// <summary>
    /// Kept negative so it stays apart from the real sizes, which run 0 to 2.
    /// </summary>
    UNKNOWN = -10,
    THUMBNAIL = 0,
    SCREEN = 1,
    ORIGINAL = 2
  }

  public interface IThumbnailConsumer {
    void ThumbnailAvailable(ViewCollectionItem item, Image img, ImageSize imageSize);
    void ItemChanged(ViewCollectionItem item);
  }
  public interface IThumbnailCache {
    Image GetThumbnail(ViewCollectionItem item, bool border);
    void RequestThumbnail(ViewCollectionItem item, IThumbnailConsumer requestor, bool border);
    Image GetImage(ViewCollectionItem item, bool border);
    byte[] GetBytes(ViewCollectionItem item);
    void RequestImage(ViewCollectionItem item, IThumbnailConsumer requestor, bool border);
    void ItemUpdated(ViewCollectionItem item);
    void RegisterConsumer(IThumbnailConsumer consumer);
    void Close();
  }
}
