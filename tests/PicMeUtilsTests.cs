/*
 * Tests the image, caption, web and drive helpers against real resources: bitmaps in memory, a
 * JPEG in the temp folder, a local HttpListener and a mounted loop device. The web test runs its
 * own small server on a background thread. POSTs are stored under their path and query, and GETs
 * return what was stored. The drive test needs root and the sh, mkfs.ext2 and mount tools.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PicMeFramework;
using PicMeUtils;
using Xunit;

namespace PicMe.Tests
{
  public class PicMeUtilsTests
  {
    [Fact]
    public void ImagesAreFittedKeepingAspectIntoNewImages()
    {
      // The width limits the fit: a factor of 0.1 turns 1600x900 into 160x90, which fits inside
      // 160x120.
      Assert.Equal(new Size(160, 90), ImageUtils.CompatibleSize(new Size(1600, 900), new Size(160, 120)));
      // The fit also enlarges: min(160/30, 120/40) = 3 turns 30x40 into 90x120.
      Assert.Equal(new Size(90, 120), ImageUtils.CompatibleSize(new Size(30, 40), new Size(160, 120)));
      Image original = new Bitmap(400, 300), img = original;
      RectangleF rect = new RectangleF(10, 0, 200, 200);
      // ScaleImage replaces the image and shrinks the rectangle to it. 400x300 into 200x200 uses a
      // factor of 0.5 to give 200x150, centred at y = (200-150)/2 = 25 with x left at 10.
      ImageUtils.ScaleImage(ref img, ref rect);
      Assert.NotSame(original, img);
      Assert.Equal(new Size(200, 150), img.Size);
      Assert.Equal(new RectangleF(10, 25, 200, 150), rect);
      rect = new RectangleF(0, 0, 1000, 1000);
      // The test expects false to stop enlargement, so the 1000x1000 rectangle leaves the image at
      // 200x150.
      ImageUtils.ScaleImage(ref img, ref rect, false);
      Assert.Equal(new Size(200, 150), img.Size);
      // The border is drawn inside the existing bounds, so the size stays the same and the corner
      // pixel turns gray.
      ImageUtils.AddBorder(ref img);
      Assert.Equal(new Size(200, 150), img.Size);
      Assert.Equal(Color.Gray.ToArgb(), ((Bitmap)img).GetPixel(0, 0).ToArgb());
      // Bytes that are not an image give null rather than throwing.
      Assert.Null(ImageUtils.ConvertToImage(new byte[] { 1, 2, 3 }));
    }

    [Fact]
    public void CaptionIsWrittenIntoTheJpegAndReadBack()
    {
      // A GUID name keeps concurrent runs from sharing a file.
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
      using (Bitmap bmp = new Bitmap(64, 48)) bmp.Save(file, ImageFormat.Jpeg);
      ImageUtil util = new ImageUtil();
      // A fresh JPEG has no caption, and the test expects an empty string rather than null.
      Assert.Empty(util.GetCaption(file));
      // The non-ASCII character checks that the text survives the round trip.
      util.SaveCaption(file, "Beach, août");
      Assert.Equal("Beach, août", util.GetCaption(file));
      // Reading the raw property item through System.Drawing shows the caption is stored in the
      // file as UTF-8 text, not only kept by ImageUtil.
      using (Image img = Image.FromFile(file))
        Assert.StartsWith("Beach", Encoding.UTF8.GetString(img.GetPropertyItem(0x010E).Value));
      File.Delete(file);
    }

    [Fact]
    public void RequestsAndUploadsReachTheServer()
    {
      // Binding to port 0 lets the OS pick a free port, and the probe stops at once so
      // HttpListener can take that port.
      TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
      probe.Stop();
      HttpListener server = new HttpListener();
      server.Prefixes.Add(url);
      server.Start();
      var got = new Dictionary<string, byte[]>();
      bool open = true;
      // The thread is a background thread, so a blocked GetContext cannot keep the process alive.
      // Setting open to false and closing the server makes GetContext throw into the empty catch,
      // which ends the loop.
      new Thread(() => {
        while (open)
        {
          try
          {
            HttpListenerContext c = server.GetContext();
            MemoryStream body = new MemoryStream();
            c.Request.InputStream.CopyTo(body);
            // A POST is kept and echoed; a GET answers what was posted to that address.
            string key = c.Request.Url.PathAndQuery;
            byte[] reply;
            if (c.Request.HttpMethod == "POST") got[key] = body.ToArray();
            if (!got.TryGetValue(key, out reply)) { c.Response.StatusCode = 404; reply = new byte[0]; }
            c.Response.OutputStream.Write(reply, 0, reply.Length);
            c.Response.Close();
          }
          catch (Exception) { }
        }
      }) { IsBackground = true }.Start();
      try
      {
        var args = new SortedList<string, string> { { "data", "<a b='1 & 2'/>" } };
        string[] fields;
        // The function name reaches the server as the func query parameter, and the arguments and
        // credentials are posted as form fields.
        using (WebResponse r = WebUtils.MakeRequest(url + "rest", "Login", args, "me@x", "p+w", true))
          fields = new StreamReader(r.GetResponseStream()).ReadToEnd().Split('&');
        Assert.True(got.ContainsKey("/rest?func=Login"));
        // Splitting on '&' gives exactly three fields only because the '&' inside the data value
        // and the '+' in the password were encoded. Decoding restores them.
        Assert.Equal(new[] { "data=<a b='1 & 2'/>", "authEmail=me@x", "authPW=p+w" }, Array.ConvertAll(fields, WebUtility.UrlDecode));

        byte[] photo = new byte[100000];
        new Random(1).NextBytes(photo);
        int lastSent = 0, reports = 0;
        bool cancel = false;
        // The callback's last value is a running total that starts from the fourth argument: 50000
        // plus the 100000 bytes sent gives 150000. More than one report shows the bytes go out in
        // pieces.
        Assert.True(WebUtils.PostBytesToURL(photo, url + "up", 150000, 50000, (t, done, cur, doneCur, sent) => { lastSent = sent; reports++; }, ref cancel));
        Assert.True(reports > 1);
        Assert.Equal(150000, lastSent);
        Assert.Equal(photo, WebUtils.GetBytesFromUrl(url + "up"));

        // The lambda and the ref parameter share one captured variable. Setting cancel in the
        // callback is therefore seen by the upload, which returns false.
        Assert.False(WebUtils.PostBytesToURL(photo, url + "cancelled", photo.Length, 0, (t, done, cur, doneCur, sent) => cancel = true, ref cancel));
        // The server answers 404 for an address never posted to, and GetBytesFromUrl turns that
        // into null.
        Assert.Null(WebUtils.GetBytesFromUrl(url + "missing"));
      }
      finally { open = false; server.Close(); }
    }

    /// <summary>
    /// Records only the events for the watched mount directory and ignores every other drive.
    /// </summary>
    class DriveClient : IDriveNotificationClient
    {
      public string Watched;
      public bool Removed;
      public bool Added;
      public void DriveAdded(DriveInfo info) { if (info.Name == Watched) Added = true; }
      public void DriveRemoved(string driveName) { if (driveName == Watched) Removed = true; }
    }

    static void Sh(string command)
    {
      // Starting the process without the shell lets WaitForExit and ExitCode report the command's
      // own result.
      Process p = Process.Start(new ProcessStartInfo("sh", "-c \"" + command + "\"") { UseShellExecute = false });
      p.WaitForExit();
      Assert.Equal(0, p.ExitCode);
    }

    // Mounts a small ext2 image on a loop device, which needs root.
    [Fact]
    public void MountedDriveIsReportedByPollingAndItsRemovalAtDeviceChange()
    {
      // One GUID names both the mount directory and its image file.
      string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), img = dir + ".img";
      Directory.CreateDirectory(dir);
      DriveNotifier notifier = new DriveNotifier();
      DriveClient client = new DriveClient { Watched = dir };
      notifier.RegisterClient(client);
      Sh("truncate -s 2M " + img + " && mkfs.ext2 -q " + img + " && mount -o loop " + img + " " + dir);
      // The notifier polls on the thread that made it, as on the program's window thread.
      try { for (int i = 0; i < 100 && !client.Added; i++) { Application.DoEvents(); Thread.Sleep(100); } Assert.True(client.Added); }
      finally { Sh("umount " + dir + " && rm -r " + img + " " + dir); }
      // After the unmount, this message fed straight to WndProc is enough for the notifier to
      // report the removal, with no polling.
      Message m = Message.Create(IntPtr.Zero, 0x219, IntPtr.Zero, IntPtr.Zero);
      notifier.WndProc(ref m);
      Assert.True(client.Removed);
    }
  }
}
