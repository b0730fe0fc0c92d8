/*
 * Adds Facebook scenarios to PicMeFormTests. StartFacebook writes a folder tree of users, albums,
 * photos and tags, found through FACEBOOK_DATA. It may save a session key to the service's config,
 * and it returns the service's tree node from the started form. The tests drive the form on its UI
 * thread through Invoke and the class's helpers. They sign in, browse friends and albums, view
 * cached photos, upload by drop or by sharing, and sign out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PicMeFramework;
using Xunit;

namespace PicMe.Tests
{
  public partial class PicMeFormTests
  {
    // Facebook holds me (1: album Trip, a profile photo) with friends Bob (3) and Ann (2), whose Party photo shows me;
    // signed in as session unless it is null
    string fbData, fbConfig;
    TreeNode StartFacebook(string session)
    {
      // The callback receives the home folder and writes the data before the service reads it.
      Start(home =>
      {
        Environment.SetEnvironmentVariable("FACEBOOK_DATA", fbData = Path.Combine(home, "facebook"));
        // Each line is a user ID, first and last name, then friend IDs; user 1 lists friends 3 and
        // 2.
        foreach (string u in new[] { "1 Me Self 3 2", "2 Ann Lee", "3 Bob Kim" })
        {
          string[] w = u.Split(' ');
          File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(fbData, w[0])).FullName, "user.txt"),
            "first=" + w[1] + "\nlast=" + w[2] + "\nemail=" + w[1] + "@example.com\nfriends=" + string.Join(" ", w.Skip(3)));
        }
        // Each entry is owner, album folder and album name; the second album's name is empty,
        // which the view lists as Profile Photos.
        foreach (string a in new[] { "1/4294967297/Trip", "1/8589934589/", "2/8589934593/Party" })
        {
          string dir = Directory.CreateDirectory(Path.Combine(fbData, Path.GetDirectoryName(a))).FullName;
          File.WriteAllText(Path.Combine(dir, "name.txt"), Path.GetFileName(a));
          new Bitmap(40, 30).Save(Path.Combine(dir, "1.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
        }
        // Tags user 1 in the only photo of user 2's album, giving the "Photos in which you appear"
        // heading its one album.
        File.WriteAllText(Path.Combine(fbData, "2", "8589934593", "1.tags"), "1");
        fbConfig = Path.Combine(PicMeForm.ConfigurationPath, "FacebookConfig.xml");
        // With no session saved, selecting the node must open the sign-in dialog.
        if (session != null)
          File.WriteAllText(fbConfig, "<FacebookConfig><SessionKey>" + session + "</SessionKey></FacebookConfig>");
      });
      return Service("Facebook");
    }

    [Fact]
    public void SelectingFacebookSignsInAndShowsYourAlbumsAsStacks()
    {
      TreeNode fb = StartFacebook(null);
      Select(fb);
      Form signIn = null;
      Assert.True(Until(() => (signIn = Dialog(form)) != null));
      // Types the first user's address into the first text box and accepts; the key saved
      // afterwards starts with "1-".
      form.Invoke(new MethodInvoker(() => { signIn.Controls.OfType<TextBox>().First().Text = "Me@example.com"; ((Button)signIn.AcceptButton).PerformClick(); }));
      Assert.Equal(new[] { "Your Facebook Photos: Trip(1),Profile Photos(1)", "Photos in which you appear: Facebook Album(1)" }, Shown(fb));
      Assert.Equal(ViewMode.CollectionBrowse, On(form, () => form.Viewer.CurrentView.Mode));
      Assert.Contains("<SessionKey>1-", File.ReadAllText(fbConfig));
      form.Invoke(new MethodInvoker(fb.Expand));
      Assert.Equal(new[] { "Ann Lee", "Bob Kim" }, Children(fb)); // no empty placeholder row above them
    }

    [Fact]
    public void ExpandingFacebookListsFriendsAndAFriendShowsTheirAlbums()
    {
      TreeNode fb = StartFacebook("1-key");
      form.Invoke(new MethodInvoker(fb.Expand));
      Assert.Equal(new[] { "Ann Lee", "Bob Kim" }, Children(fb));
      TreeNode ann = On(form, () => fb.Nodes[0]);
      Select(ann);
      // Nobody tags this friend, so the second heading lists no albums.
      Assert.Equal(new[] { "Ann Lee's Facebook Photos: Party(1)", "Photos in which Ann Lee appears: " }, Shown(ann));
    }

    [Fact]
    public void FacebookPhotosAreServedToTheViewerAndCached()
    {
      Select(StartFacebook("1-key"));
      // Clicking the Trip stack should open it in item browse mode.
      Click((Control)form.Viewer, MouseButtons.Left, Stack("Trip").Rect);
      Assert.True(Until(() => On(form, () => form.Viewer.CurrentView.Mode) == ViewMode.ItemBrowse));
      ViewCollectionItem photo = On(form, () => form.Viewer.SelectedItem);
      // Waits for both the cached thumbnail and the viewer's private _currentImage to be loaded.
      Assert.True(Until(() => form.ThumbnailCache.GetThumbnail(photo, false) != null && On(form, () => form.Viewer.GetType()
        .GetField("_currentImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.Viewer)) != null));
      string file = form.GetContentProvider(photo.ProviderID).GetFile(photo);
      // The cached file is named after the album folder joined to 1 by an underscore.
      Assert.Equal(Path.Combine(form.ConfigPath, "FacebookCache", "4294967297_1"), file);
      Assert.Equal(File.ReadAllBytes(Path.Combine(fbData, "1", "4294967297", "1.jpg")), File.ReadAllBytes(file));
    }

    [Fact]
    public void DroppingAStackOnFacebookUploadsItIntoANewAlbumAndSinglePhotosIntoOne()
    {
      TreeNode fb = StartFacebook("1-key");
      ViewCollection holiday = Stack("Holiday");
      TreeView tree = Tree(form);
      DataObject data = new DataObject();
      data.SetData(typeof(ViewCollectionItem), holiday);
      form.Invoke(new MethodInvoker(() =>
      {
        fb.EnsureVisible();
        Point p = tree.PointToScreen(new Point(fb.Bounds.X + 4, fb.Bounds.Y + 4));
        // OnDragDrop is protected, so it is invoked by reflection with screen coordinates just
        // inside the node, as a real drop would give.
        typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.All, DragDropEffects.Link) });
      }));
      // my albums as "name:photos"
      Func<string[]> albums = () => Directory.GetDirectories(Path.Combine(fbData, "1")).Select(d => (File.Exists(Path.Combine(d, "name.txt")) ? File.ReadAllText(Path.Combine(d, "name.txt")) : "") + ":" + Directory.GetFiles(d, "*.jpg").Length).ToArray();
      // The two-photo Holiday stack becomes a new album of that name.
      Assert.True(Until(() => albums().Contains("Holiday:2")));
      // a single photo goes into an album made for it, the next one into the same album
      IShareTargetProvider share = (IShareTargetProvider)fb.Tag;
      // Invoke and Until finish before i changes, so each lambda sees the current i. The first
      // share adds a fourth album, Uploaded Photos, and the second goes into that same album.
      for (int i = 0; i < 2; i++)
      {
        form.Invoke(new MethodInvoker(() => share.Share(holiday.Items[i], share.ShareTargets, null)));
        Assert.True(Until(() => albums().Contains("Uploaded Photos:" + (i + 1)) && albums().Length == 4));
      }
    }

    [Fact]
    public void RemoveFacebookAccountInItsMenuSignsOut()
    {
      TreeNode fb = StartFacebook("1-key");
      form.Invoke(new MethodInvoker(() => { fb.Expand(); fb.EnsureVisible(); }));
      Assert.Equal(2, Children(fb).Length);
      // A right click on the node opens its menu, where the remove item is found.
      Click(Tree(form), MouseButtons.Right, On(form, () => fb.Bounds));
      ToolStripItem remove = Popup("Remove Facebook Account");
      form.Invoke(new MethodInvoker(remove.PerformClick));
      // Signing out clears the friends, removes the saved session key and leaves no share targets.
      Assert.Empty(Children(fb));
      Assert.DoesNotContain("SessionKey", File.ReadAllText(fbConfig));
      Assert.Null(((IShareTargetProvider)fb.Tag).ShareTargets);
    }

    [Fact]
    public void AFacebookSessionWhoseFriendsCannotBeHadIsSignedOut()
    {
      // A session for a user with no data folder cannot get friends, so expanding signs it out.
      TreeNode fb = StartFacebook("9-key");
      form.Invoke(new MethodInvoker(fb.Expand));
      Assert.Empty(Children(fb));
      Assert.DoesNotContain("SessionKey", File.ReadAllText(fbConfig));
    }
  }
}
