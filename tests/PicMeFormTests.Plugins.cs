/*
 * Exercises commands that act on the opened Holiday photo through the form's toolbar and menus.
 * The rotation test repaints the photos so their orientation can be read from pixels. It compares
 * the file on disk with the image held in the viewer's private _currentImage field, and the
 * strip's thumbnail from its _gdiCache. The print test captures standard output, where the print
 * wizard writes the paths it receives, and checks their order.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LocalFileProvider;
using PicMeFramework;
using Xunit;

namespace PicMe.Tests
{
  public partial class PicMeFormTests
  {
    [Fact]
    public void RotateLeftAndFlipRightTurnThePhotoOnDiskAndInTheViewer()
    {
      // each photo gets a white top-left corner, to tell a left turn from a right one, and a caption
      Start(home =>
      {
        // Each Holiday photo is redrawn as 64x48 with a white 24x24 square in its top-left corner.
        foreach (string file in Directory.GetFiles(Path.Combine(home, "Pictures", "Holiday")))
        {
          using (Bitmap b = new Bitmap(64, 48))
          {
            using (Graphics g = Graphics.FromImage(b)) g.FillRectangle(Brushes.White, 0, 0, 24, 24);
            b.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
          }
          // The caption is written after the image, since saving the bitmap replaces the file.
          new PicMeUtils.ImageUtil().SaveCaption(file, "Beach");
        }
      });
      ViewCollectionItem photo = OpenHoliday();
      string path = ((FileEntry)photo).Name;
      // the photo on disk is width wide with its white corner at (0 or 1, 0 or 1), and the viewer shows it the same way up
      Func<int, Point, bool> turned = (width, white) =>
      {
        try
        {
          // The image is read from a copy of its bytes, so the bitmap holds no handle on the file
          // the rotation rewrites. An exception while the file is half written is caught below and
          // counts as not yet turned.
          using (Bitmap b = new Bitmap(new MemoryStream(File.ReadAllBytes(path))))
          {
            Image shown = On(form, () => (Image)form.Viewer.GetType().GetField("_currentImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.Viewer));
            // white.X and white.Y pick the first or last column and row. Rotating left turns the
            // 64x48 image into 48x64 and moves the white top-left corner to the bottom-left,
            // (0,1). Flipping right then turns it back to 64 wide with the corner at (0,0). The
            // viewer's image must match the file's portrait or landscape shape.
            return b.Width == width && b.GetPixel(white.X * (b.Width - 1), white.Y * (b.Height - 1)).R > 200
              && shown != null && (shown.Width < shown.Height) == (b.Width < b.Height);
          }
        }
        catch (Exception) { return false; }
      };
      form.Invoke(new MethodInvoker(ToolButton("Rotate Left").PerformClick));
      Assert.True(Until(() => turned(48, new Point(0, 1))));
      // once the folder watcher has seen the change, the strip shows the turned thumbnail and the caption stays
      object strip = form.Viewer.GetType().GetField("_gdiCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.Viewer);
      // Asks the strip's private cache for the item's thumbnail, passing Size.Empty, on the UI
      // thread.
      Func<Image> thumbnail = () => On(form, () => (Image)strip.GetType().GetMethod("GetThumbnail", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(strip, new object[] { photo, Size.Empty }));
      Assert.True(Until(() => thumbnail() != null && thumbnail().Width < thumbnail().Height));
      Assert.Equal("Beach", new PicMeUtils.ImageUtil().GetCaption(path));
      form.Invoke(new MethodInvoker(Menu("&Tools", "Flip &Right").PerformClick));
      Assert.True(Until(() => turned(64, new Point(0, 0))));
    }

    [Fact]
    public void PrintHandsTheWholeStackToThePrintWizardSelectedPhotoFirst()
    {
      Start();
      ViewCollectionItem shown = OpenHoliday();
      TextWriter stdout = Console.Out;
      StringWriter wizard = new StringWriter();
      // The output is made synchronized because the wizard may write from another thread. The
      // finally block restores the console even when an assertion fails.
      Console.SetOut(TextWriter.Synchronized(wizard));
      try
      {
        form.Invoke(new MethodInvoker(Menu("&File", "&Print").PerformClick));
        // The selected photo comes first, followed by the other photos of its stack; Holiday has
        // two.
        string[] expected = new[] { ((FileEntry)shown).Name }.Concat(shown.ParentCollection.Items.Where(i => i != shown).Select(i => ((FileEntry)i).Name)).ToArray();
        Assert.Equal(2, expected.Length);
        Assert.True(Until(() => wizard.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).SequenceEqual(expected)));
      }
      finally { Console.SetOut(stdout); }
    }
  }
}
