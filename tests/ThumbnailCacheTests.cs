/*
 * Checks the thumbnail cache end to end against mocked framework, viewer and content provider
 * objects. A first cache instance fetches a thumbnail, scales it and delivers it to a consumer,
 * then saves it on Close. A second instance reads the saved file, and provider call counts show
 * which thumbnails were served from disk.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Moq;
using PicMeFramework;
using Xunit;

namespace PicMe.Tests
{
  public class ThumbnailCacheTests
  {
    /// <summary>
    /// The test fixes the hash. Both items share one provider ID, so both resolve to the same
    /// mocked provider.
    /// </summary>
    class Item : ViewCollectionItem
    {
      int _hash;
      public Item(int hash, Guid provider) { _hash = hash; ProviderID = provider; }
      public override int GetHashCode() { return _hash; }
    }

    class Consumer : IThumbnailConsumer
    {
      public Image Image; public ImageSize Size; public ViewCollectionItem Changed;
      /// <summary>
      /// The thumbnail is delivered off the test thread, so this event lets the test wait for it.
      /// </summary>
      public ManualResetEvent Arrived = new ManualResetEvent(false);
      public void ThumbnailAvailable(ViewCollectionItem item, Image img, ImageSize size) { Image = img; Size = size; Arrived.Set(); }
      public void ItemChanged(ViewCollectionItem item) { Changed = item; }
    }

    [Fact]
    public void ThumbnailIsTakenScaledDeliveredKeptAcrossStartsAndDroppedOnUpdate()
    {
      string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      Directory.CreateDirectory(dir);
      Guid id = Guid.NewGuid();
      Item item = new Item(42, id), uncacheable = new Item(43, id);
      // These out values tell the cache whether it may keep an image: item may be stored,
      // uncacheable may not.
      bool cacheable = true, notCacheable = false;
      var provider = new Mock<IContentProvider>();
      provider.Setup(p => p.GetThumbnailImage(item, out cacheable)).Returns(() => new Bitmap(400, 300));
      provider.Setup(p => p.GetThumbnailImage(uncacheable, out notCacheable)).Returns(() => new Bitmap(400, 300));
      var viewer = new Mock<IPicMeViewer>();
      viewer.Setup(v => v.ThumbnailSize).Returns(new Size(160, 120));
      var framework = new Mock<IFramework>();
      framework.Setup(f => f.ConfigPath).Returns(dir);
      framework.Setup(f => f.Viewer).Returns(viewer.Object);
      framework.Setup(f => f.GetContentProvider(id)).Returns(provider.Object);

      var cache = new ThumbnailCache.ThumbnailCache(framework.Object);
      cache.Initialize();
      var consumer = new Consumer();
      cache.RequestThumbnail(item, consumer, false);
      Assert.True(consumer.Arrived.WaitOne(10000));
      // 400x300 scales by 0.4 to exactly the viewer's 160x120.
      Assert.Equal(new Size(160, 120), consumer.Image.Size);
      Assert.Equal(ImageSize.THUMBNAIL, consumer.Size);
      cache.GetThumbnail(uncacheable, false);
      // Close writes the thumbnails it may keep to thumb_cache under the config path.
      cache.Close();
      Assert.True(File.Exists(Path.Combine(dir, "thumb_cache")));

      var next = new ThumbnailCache.ThumbnailCache(framework.Object);
      next.Initialize();
      next.RegisterConsumer(consumer);
      Assert.Equal(new Size(160, 120), next.GetThumbnail(item, false).Size);
      // The reloaded cache served item from the file, so the provider was still asked only once
      // across both instances.
      provider.Verify(p => p.GetThumbnailImage(item, out cacheable), Times.Once());
      next.GetThumbnail(uncacheable, false);
      // uncacheable was never saved, so the second instance asks the provider again, for two calls
      // in all.
      provider.Verify(p => p.GetThumbnailImage(uncacheable, out notCacheable), Times.Exactly(2));

      // ItemUpdated notifies registered consumers through ItemChanged and discards the stored
      // thumbnail. The next request therefore reaches the provider again.
      next.ItemUpdated(item);
      Assert.Same(item, consumer.Changed);
      next.GetThumbnail(item, false);
      provider.Verify(p => p.GetThumbnailImage(item, out cacheable), Times.Exactly(2));
      next.Close();
    }
  }
}
