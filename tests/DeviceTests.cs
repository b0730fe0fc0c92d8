/*
 * Tests the device provider with mocked framework services. A camera is a folder under the path in
 * WIA_DEVICES, and a memory card is an ext2 image loop-mounted under /media through sh. Each test
 * initializes the provider with the shared tree root and waits for a device node to appear. It
 * then selects the node so the captured view lists photos grouped by the day in their EXIF date.
 * After that it checks thumbnails, files, the import panel, deletion, sharing, and removal when
 * the device goes away.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceProvider;
using Moq;
using PicMeFramework;
using PicMeUtils;
using Xunit;

namespace PicMe.Tests
{
  /// <summary>
  /// A new instance per test, so each test gets its own provider, mocks and tree.
  /// </summary>
  public class DeviceTests
  {
    Mock<IFramework> fw = new Mock<IFramework>();
    Mock<IPicMeViewer> viewer = new Mock<IPicMeViewer>();
    Mock<IItemImporter> importer = new Mock<IItemImporter>();
    DeviceProvider.DeviceProvider provider = new DeviceProvider.DeviceProvider();
    TreeNode root = new TreeView { ImageList = new ImageList() }.Nodes.Add("Cameras and Devices");
    /// <summary>
    /// Set by the ShowView callback; null until the provider shows a view.
    /// </summary>
    PicMeView view;

    public DeviceTests()
    {
      viewer.Setup(v => v.ThumbnailSize).Returns(new Size(100, 75));
      viewer.Setup(v => v.ShowView(It.IsAny<PicMeView>())).Callback<PicMeView>(v => view = v);
      fw.Setup(f => f.Viewer).Returns(viewer.Object);
      fw.Setup(f => f.StatusManager).Returns(new Mock<IStatusManager>().Object);
      fw.Setup(f => f.ItemImporter).Returns(importer.Object);
      fw.Setup(f => f.DriveNotifier).Returns(new Mock<IDriveNotifier>().Object);
      // A new empty temp folder per instance, so no config is shared between tests.
      fw.Setup(f => f.ConfigPath).Returns(Dir());
      // Devices come and go on other threads and reach the tree through its handle, as in the program.
      Assert.NotEqual(IntPtr.Zero, root.TreeView.Handle);
    }

    static string Dir()
    {
      return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    }

    static bool Until(Func<bool> done)
    {
      // Pumps messages on each pass because the tree's handle belongs to the test thread, and
      // updates sent to it from other threads only run while messages are processed.
      for (int i = 0; i < 100 && !done(); i++) { Application.DoEvents(); Thread.Sleep(100); }
      return done();
    }

    internal static void Sh(string command)
    {
      // The command is wrapped in double quotes for sh -c, so it cannot contain double quotes
      // itself; the exit code is not checked.
      Process.Start(new ProcessStartInfo("sh", "-c \"" + command + "\"") { UseShellExecute = false }).WaitForExit();
    }

    // The day a photo was taken is in its EXIF date; the file itself is written today.
    static void Photo(string file, DateTime taken)
    {
      // Writes a blank JPEG first, then sets the date taken in the TIFF IFD tag, creating the tag
      // if the file has none.
      using (Bitmap bmp = new Bitmap(64, 48)) bmp.Save(file, ImageFormat.Jpeg);
      TagLib.File exif = TagLib.File.Create(file);
      ((TagLib.Image.ImageTag)exif.GetTag(TagLib.TagTypes.TiffIFD, true)).DateTime = taken;
      exif.Save();
    }

    ViewCollectionItem[] Items()
    {
      // Flattens every collection of the first group; empty before any view is shown.
      return view == null ? new ViewCollectionItem[0] : view.Groups[0].Collections.SelectMany(c => c.Items).ToArray();
    }

    object Panel(string field)
    {
      // Reads a private field of the ImportControl the view uses as its control panel.
      return typeof(ImportControl).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view.ControlPanel);
    }

    [Fact]
    public void CameraPluggedInIsListedByDayImportedClearedAndUnplugged()
    {
      // The camera folder is created only after Initialize, so the provider sees it arrive as a
      // plugged-in device.
      string wia = Dir(), cam = Path.Combine(wia, "Cam"), first = Path.Combine(cam, "IMG_0001.JPG");
      Environment.SetEnvironmentVariable("WIA_DEVICES", wia);
      provider.Initialize(fw.Object, root, null);
      Directory.CreateDirectory(cam);
      Photo(first, new DateTime(2010, 7, 14, 9, 30, 0));
      Photo(Path.Combine(cam, "IMG_0002.JPG"), new DateTime(2010, 7, 14, 10, 0, 0));
      Photo(Path.Combine(cam, "IMG_0003.JPG"), new DateTime(2011, 1, 2));
      Assert.True(Until(() => root.Nodes.Count == 1));
      Assert.Equal("Cam", root.Nodes[0].Text);
      // A cancelled listing does not empty the next one.
      ((IStatusProvider)root.Nodes[0].Tag).CancelAction("");
      provider.NodeSelected(root.Nodes[0]);
      Assert.True(Until(() => Items().Length == 3));
      // Three photos taken on two days give two day collections, named in year-month-day form.
      Assert.Equal(new[] { "2010-07-14", "2011-01-02" }, view.Groups[0].Collections.Select(c => c.Name));
      ViewCollectionItem item = Items()[0];
      Assert.Equal("IMG_0001.JPG", item.Name);
      bool cacheable;
      // The 64×48 photo gives a 160×120 thumbnail, keeping its 4:3 shape.
      Assert.Equal(new Size(160, 120), provider.GetThumbnailImage(item, out cacheable).Size);
      Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(provider.GetFile(item)));

      ((Button)Panel("buttonCopy")).PerformClick();
      // Copy imports both day collections at once.
      importer.Verify(i => i.ImportCollections(It.Is<ViewCollectionItem[]>(c => c.Length == 2), null, true));
      ((CheckBox)Panel("checkBoxSortByDay")).Checked = false;
      Assert.Single(view.Groups[0].Collections);
      // Cleared so the Verify below only sees the repositioning caused by Delete.
      viewer.Invocations.Clear();
      Assert.True(provider.Delete(item));
      viewer.Verify(v => v.RepositionGroupsOfView(view, true));
      Assert.False(File.Exists(first));
      Assert.Equal(2, Items().Length);

      // Deleting the camera folder counts as unplugging it, and its node goes.
      Directory.Delete(cam, true);
      Assert.True(Until(() => root.Nodes.Count == 0));
    }

    [Fact]
    public void CardMountedUnderMediaIsListedByExifDayTakesCopiesAndGoesWhenUnmounted()
    {
      // The image file sits beside the source folder, and the mount point gets a random name under
      // /media.
      string src = Dir(), img = src + ".img", card = "/media/" + Guid.NewGuid().ToString("N");
      Directory.CreateDirectory(Path.Combine(src, "DCIM"));
      string photo = Path.Combine(src, "DCIM", "DSC_0001.JPG");
      Photo(photo, new DateTime(2010, 7, 14, 9, 30, 5));
      // A damaged photo, listed before the folders, is passed over
      File.WriteAllText(Path.Combine(src, "BAD.JPG"), "not a photo");
      // No icon
      new DeviceProvider.PicMeDevice { DefaultName = "Frame" }.SaveAs(Path.Combine(src, "picMeDevice.xml"));
      // The real DriveNotifier replaces the mock, so mounting the card is noticed.
      fw.Setup(f => f.DriveNotifier).Returns(new DriveNotifier());
      // Cleared so no folder cameras from an earlier test are listed.
      Environment.SetEnvironmentVariable("WIA_DEVICES", null);
      provider.Initialize(fw.Object, root, null);
      // truncate makes a 2 MB file, mkfs.ext2 -d fills it with the source folder, and it is then
      // loop-mounted on the card folder.
      Sh("truncate -s 2M " + img + " && mkfs.ext2 -q -d " + src + " " + img + " && mkdir " + card + " && mount -o loop " + img + " " + card);
      try
      {
        Assert.True(Until(() => root.Nodes.Count == 1));
        // The node name comes from DefaultName in picMeDevice.xml.
        Assert.Equal("Frame", root.Nodes[0].Text);
        provider.NodeSelected(root.Nodes[0]);
        Assert.True(Until(() => Items().Length == 1));
        Assert.Equal("2010-07-14", view.Groups[0].Collections[0].Name);

        // A photo from elsewhere is copied to the card root, its extension not doubled.
        Mock<IContentProvider> other = new Mock<IContentProvider>();
        other.Setup(p => p.GetFile(It.IsAny<ViewCollectionItem>())).Returns(photo);
        fw.Setup(f => f.GetContentProvider(Guid.Empty)).Returns(other.Object);
        IShareTargetProvider share = provider;
        // The item's provider is Guid.Empty, so its file comes from the mock; although the name
        // already ends in .JPG and the type is jpg, the copy is named IMG_0009.JPG.
        share.Share(new DeviceCollectionItem { Name = "IMG_0009.JPG", Type = "jpg", ProviderID = Guid.Empty }, share.ShareTargets, null);
        Assert.True(Until(() => File.Exists(Path.Combine(card, "IMG_0009.JPG"))));
      }
      finally
      {
        // Unmounts and deletes even when an assertion failed; after that the card's node must
        // disappear.
        Sh("umount " + card + "; rm -r " + img + " " + card);
      }
      Assert.True(Until(() => root.Nodes.Count == 0));
    }
  }
}
