/*
 * Tests the local file provider on temporary folders. FileProviderConfig decides which paths are
 * included or excluded and saves them. FileIndex builds its entries on a background thread, which
 * the tests join through reflection, and then follows config changes and folder watching.
 * FileProvider ties both to tree nodes and the viewer. The tests cover the config rules, keeping
 * the index in step with added, removed and deleted folders, and rotating a photo in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LocalFileProvider;
using Moq;
using PicMeFramework;
using Xunit;

namespace PicMe.Tests
{
  public class LocalFileTests
  {
    /// <summary>
    /// Records folders the index reports as added; the list is locked because the index adds to it
    /// while the test reads it from its own thread.
    /// </summary>
    class Consumer : IFileConsumer
    {
      public List<string> Added = new List<string>();
      public void DirectoryAdded(string path) { lock (Added) Added.Add(path); }
      public void DirectoryRemoved(DirectoryEntry entry) { }
    }

    static string Dir()
    {
      return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    }

    static object Field(object o, string name)
    {
      return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    static bool Until(Func<bool> done)
    {
      for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
      return done();
    }

    [Fact]
    public void ConfigIsKeptAndRefusesFoldersAlreadyShown()
    {
      string d = Dir(), a = Path.Combine(d, "a"), b = Path.Combine(d, "b"), s = Path.Combine(a, "s"), file = Path.Combine(d, "c.xml");
      FileProviderConfig c = FileProviderConfig.OpenFrom(file);
      // A config file that does not exist yet starts with My Pictures as its only included path.
      Assert.Equal(new[] { Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) }, c.IncludedPaths);
      c.IncludedPaths = new[] { a };
      // A path already included is refused, and so is a folder below it.
      Assert.False(c.AddPath(a));
      Assert.False(c.AddPath(s));
      // Once s is removed, a folder below s is still refused, but s itself can be added back.
      c.RemovePath(s);
      Assert.False(c.AddPath(Path.Combine(s, "t")));
      Assert.True(c.AddPath(s));
      Assert.True(c.AddPath(b));
      c.Save();
      c = FileProviderConfig.OpenFrom(file);
      // After saving and reopening, only a and b are listed; adding s back left no excluded path
      // behind.
      Assert.Equal(new[] { a, b }, c.IncludedPaths);
      Assert.Empty(c.ExcludedPaths);
    }

    [Fact]
    public void IndexListsRootPhotosAndFollowsRemovedReaddedAndAddedFolders()
    {
      string a = Dir(), b = Dir(), s = Path.Combine(a, "s"), t = Path.Combine(s, "t");
      Directory.CreateDirectory(t);
      new Bitmap(2, 1).Save(Path.Combine(a, "a.jpg"), ImageFormat.Jpeg);
      FileProviderConfig c = FileProviderConfig.OpenFrom(Path.Combine(b, "c.xml"));
      c.IncludedPaths = new[] { a };
      FileIndex index = new FileIndex(c, null, new FileProvider());
      Consumer consumer = new Consumer();
      Func<string, bool> added = path => { lock (consumer.Added) return consumer.Added.Contains(path); };
      index.RegisterConsumer(consumer);
      index.Initialize();
      ((Thread)Field(index, "_generateIndexThread")).Join();
      // The single JPEG in a is the only file of its entry.
      Assert.Single(index.GetDirectoryEntry(a).Files);

      c.RemovePath(s);
      // Removing s drops its whole subtree from the index at once.
      Assert.Null(index.GetDirectoryEntry(t));
      Assert.True(c.AddPath(s));
      // Adding s back rebuilds the subtree, with t parented by the new entry for s.
      Assert.Same(index.GetDirectoryEntry(s), index.GetDirectoryEntry(t).Parent);

      string d = Path.Combine(b, "d");
      Directory.CreateDirectory(d);
      Assert.True(c.AddPath(d));
      Directory.CreateDirectory(Path.Combine(d, "n"));
      // d is watched once added, so a folder created inside it is reported.
      Assert.True(Until(() => added(Path.Combine(d, "n"))));
      // a folder no longer included is no longer watched
      c.RemovePath(d);
      Directory.CreateDirectory(Path.Combine(d, "m"));
      Directory.CreateDirectory(Path.Combine(a, "m"));
      Assert.True(Until(() => added(Path.Combine(a, "m"))));
      // After d is removed, only a's new folder is reported.
      Assert.False(added(Path.Combine(d, "m")));
      // the folder holding an included one can be included too, also at the next start
      Assert.True(c.AddPath(d));
      Assert.True(c.AddPath(b));
      // A new index from the same config, as at the next start, still finds the folder inside d.
      index = new FileIndex(c, null, new FileProvider());
      index.Initialize();
      ((Thread)Field(index, "_generateIndexThread")).Join();
      Assert.NotNull(index.GetDirectoryEntry(Path.Combine(d, "n")));
    }

    [Fact]
    public void FolderRemovedAndAddedAgainOrDeletedOnDiskFollowsTreeAndView()
    {
      string config = Dir(), a = Dir(), s = Path.Combine(a, "s"), t = Path.Combine(s, "t");
      Directory.CreateDirectory(t);
      FileProviderConfig c = FileProviderConfig.OpenFrom(Path.Combine(config, "fileProviderConfig.xml"));
      c.IncludedPaths = new[] { a };
      // Saved so that the provider loads it from ConfigPath under the name fileProviderConfig.xml.
      c.Save();
      var viewer = new Mock<IPicMeViewer>();
      var framework = new Mock<IFramework>();
      framework.Setup(f => f.ConfigPath).Returns(config);
      framework.Setup(f => f.Viewer).Returns(viewer.Object);
      TreeNode root = new TreeNode();
      new TreeView { ImageList = new ImageList() }.Nodes.Add(root);
      FileProvider provider = new FileProvider();
      provider.Initialize(framework.Object, root, null);
      ((Thread)Field(Field(provider, "_index"), "_generateIndexThread")).Join();
      TreeNode node = root.Nodes[0];
      provider.AddChildrenToNode(node);
      provider.NodeSelected(node);
      // The first child below a's node holds the path of s in its Tag.
      Assert.Equal(s, node.Nodes[0].Tag);
      provider.AddChildrenToNode(node.Nodes[0]);

      // removed from the tree and added again, the folder's subfolders take in new folders
      c = (FileProviderConfig)Field(provider, "_config");
      c.RemovePath(s);
      // Removing s empties a's node straight away.
      Assert.Empty(node.Nodes);
      Assert.True(c.AddPath(s));
      provider.AddChildrenToNode(node.Nodes[0]);
      TreeNode again = node.Nodes[0].Nodes[0];
      provider.AddChildrenToNode(again);
      Directory.CreateDirectory(Path.Combine(t, "u"));
      // A folder made on disk below t appears under the re-added node.
      Assert.True(Until(() => again.Nodes.Count == 1));

      Directory.Delete(s, true);
      // Deleting s on disk removes its node and repositions the shown view.
      Assert.True(Until(() => node.Nodes.Count == 0));
      viewer.Verify(v => v.RepositionGroupsOfView(It.IsAny<PicMeView>(), true));
    }

    [Fact]
    public void RotationTurnsThePhotoAndKeepsItsCaption()
    {
      string file = Path.Combine(Dir(), "r.jpg");
      // A 2×1 image, so a 90 degree turn shows up as 1×2.
      new Bitmap(2, 1).Save(file, ImageFormat.Jpeg);
      FileProvider provider = new FileProvider();
      FileProvider.CreateImageUtil().SaveCaption(file, "beach");
      FileEntry entry = new FileEntry(provider) { Name = file };
      EncoderParameters ep = new EncoderParameters(1);
      ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Transformation, (long)EncoderValue.TransformRotate90);
      Assert.True(provider.IsEditable(new[] { EditableField.Image }, entry));
      provider.Edit(EditableField.Image, entry, null, ep);
      using (Image image = Image.FromFile(file))
        Assert.Equal(new Size(1, 2), image.Size);
      // The caption saved before the rotation is still in the file afterwards.
      Assert.Equal("beach", FileProvider.ImageUtil.GetCaption(file));
    }
  }
}
