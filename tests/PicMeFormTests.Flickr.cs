/*
 * Exercises the Flickr service node of a running PicMeForm against a file-backed FLICKR_DATA
 * folder. Flickr builds that folder and, optionally, a saved token. Start runs it before the form
 * is made, and each test then signs in, browses, serves, shares or removes photos through the
 * provider kept in the node's Tag. FlickrStacks is the shared wait: it selects a node and polls
 * until the viewer's current view belongs to that node and shows exactly the expected stacks. The
 * flickr field is only set inside the set-up callback, so it holds a path only after Start has
 * run.
 */
using System;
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
    // FLICKR_DATA holds "me" with the set Trip (Beach, 320x240, and an untitled photo), an untitled photo in no set and
    // the contact "kin" (set Dog, and a photo in no set); a token (the stand-in hands out "tok" for "me") goes into Flickr.xml
    string flickr;

    /// <summary>
    /// Returns a callback rather than acting at once, because the temporary home folder is only
    /// made inside Start. Start runs it after the XDG variables are set and before the form is
    /// built, so the form sees this data and config from its first moment.
    /// </summary>
    Action<string> Flickr(string token)
    {
      return home =>
      {
        Environment.SetEnvironmentVariable("FLICKR_DATA", flickr = Path.Combine(home, "flickr"));
        // Creates the file's parent folders under flickr and returns the full path. For example,
        // at("users/me/sets/4 Trip.txt") makes flickr/users/me/sets and returns the file path
        // inside it. File names begin with an id, and a set file lists photo ids one per line, so
        // set 4 holds photos 1 and 2.
        Func<string, string> at = file => Path.Combine(Directory.CreateDirectory(Path.Combine(flickr, Path.GetDirectoryName(file))).FullName, Path.GetFileName(file));
        File.WriteAllText(at("tokens/tok"), "me");
        File.WriteAllText(at("users/me/sets/4 Trip.txt"), "1\n2\n");
        File.WriteAllText(at("users/kin/sets/6 Dog.txt"), "5\n");
        File.WriteAllText(at("users/me/contacts.txt"), "kin\n");
        // Only the Beach photo is 320x240 and the rest are 64x48, so sizes served for Beach can be
        // told apart from the others.
        foreach (string photo in new[] { "me/photos/1 Beach.jpg", "me/photos/2.jpg", "me/photos/3.jpg", "kin/photos/5.jpg", "kin/photos/7.jpg" })
          new Bitmap(photo.Contains("Beach") ? 320 : 64, photo.Contains("Beach") ? 240 : 48).Save(at("users/" + photo), System.Drawing.Imaging.ImageFormat.Jpeg);
        // With a null token no Flickr.xml is written at all.
        if (token != null)
          File.WriteAllText(Path.Combine(PicMeForm.ConfigurationPath, "Flickr.xml"), "<FlickrConfig><Token>" + token + "</Token></FlickrConfig>");
      };
    }

    // Selects the node and waits for the stacks it shows, by name and item count
    ViewCollection[] FlickrStacks(TreeNode node, params string[] stacks)
    {
      Select(node);
      ViewCollection[] shown = null;
      // The view's node is checked before its stacks are read, because Select posts the selection
      // and the previous view stays current until the switch. Until then an empty array is
      // compared, which never matches a non-empty expectation. Each entry reads "name count", as
      // "Trip 2". shown keeps the result of the last poll, so the stacks returned are the ones
      // that matched.
      Assert.True(Until(() => (shown = On(form, () => form.Viewer.CurrentView.Node == node ? form.Viewer.CurrentView.Groups
        .SelectMany(g => g.Collections).ToArray() : new ViewCollection[0])).Select(c => c.Name + " " + c.Items.Length).SequenceEqual(stacks)));
      return shown;
    }

    /// <summary>
    /// Reads from the form's own ConfigPath, while Flickr writes through the static
    /// PicMeForm.ConfigurationPath before any form exists.
    /// </summary>
    string FlickrXml() { return File.ReadAllText(Path.Combine(form.ConfigPath, "Flickr.xml")); }

    // With a bad token, a sign-in cancelled on expanding, then one on selecting, which also lists the contacts
    [Fact]
    public void FlickrSignsInAgainOnSelectionWhenTheTokenIsBadAndShowsTheSetsAsStacks()
    {
      Start(Flickr("stale"));
      Assert.Equal("Online Services", On(form, () => Service("Flickr").Parent.Text));
      TreeNode node = Service("Flickr");
      Form login = null;
      // BeginInvoke rather than Invoke, since expanding opens the sign-in dialog and a blocking
      // call would stall this thread until the dialog closed; the dialog is found by polling
      // instead.
      form.BeginInvoke(new MethodInvoker(node.Expand));
      Assert.True(Until(() => (login = Dialog(form)) != null));
      login.Invoke(new MethodInvoker(((Button)login.CancelButton).PerformClick));
      Assert.True(Until(() => Dialog(form) == null));
      // A cancelled sign-in leaves the node with no contact children.
      Assert.Empty(Children(node));
      form.BeginInvoke(new MethodInvoker(() => Tree(form).SelectedNode = node));
      Assert.True(Until(() => (login = Dialog(form)) != null));
      // Typing "me" into the control named username and pressing the accept button signs in again,
      // replacing the stale token.
      login.Invoke(new MethodInvoker(() => { login.Controls["username"].Text = "me"; ((Button)login.AcceptButton).PerformClick(); }));
      ViewCollection[] stacks = FlickrStacks(node, "Trip 2", "Flickr Photos not in a set 1");
      Assert.Equal(new[] { "kin" }, Children(node));
      // Items are flattened in stack order. The untitled photos are expected under names made from
      // a label and their position: Trip 2 for the second photo of Trip, Photo From Flickr 1 for
      // the lone loose photo.
      Assert.Equal(new[] { "Beach", "Trip 2", "Photo From Flickr 1" }, stacks.SelectMany(c => c.Items).Select(i => i.Name));
      // Splitting on both tags leaves the token at index 1. For
      // "<FlickrConfig><Token>x</Token></FlickrConfig>" the parts are "<FlickrConfig>", "x" and
      // "</FlickrConfig>". The tokens folder maps that token back to a user, which shows the saved
      // token was issued for me.
      string token = FlickrXml().Split(new[] { "<Token>", "</Token>" }, StringSplitOptions.None)[1];
      Assert.Equal("me", File.ReadAllText(Path.Combine(flickr, "tokens", token)));
    }

    [Fact]
    public void FlickrListsTheContactsAndShowsAContactsSetsOnly()
    {
      Start(Flickr("tok"));
      TreeNode node = Service("Flickr");
      form.Invoke(new MethodInvoker(node.Expand));
      Assert.Equal(new[] { "kin" }, On(form, () => node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()));
      // The contact's node shows only the contact's set Dog with its one photo, not the contact's
      // photo that is in no set.
      FlickrStacks(On(form, () => node.Nodes[0]), "Dog 1");
    }

    [Fact]
    public void FlickrServesThumbnailsImagesAndFilesAndStillServesThemAfterTheAccountIsRemoved()
    {
      Start(Flickr("tok"));
      TreeNode node = Service("Flickr");
      form.Invoke(new MethodInvoker(node.Expand));
      ViewCollectionItem beach = FlickrStacks(node, "Trip 2", "Flickr Photos not in a set 1")[0].Items[0];
      IContentProvider provider = (IContentProvider)node.Tag;
      bool cacheable;
      // The 320x240 photo comes back as a 100x75 thumbnail, keeping its 4:3 shape.
      Assert.Equal(new Size(100, 75), provider.GetThumbnailImage(beach, out cacheable).Size);
      Assert.Equal("Beach", provider.GetCaption(beach));
      Assert.Equal(File.ReadAllBytes(Path.Combine(flickr, "users", "me", "photos", "1 Beach.jpg")), File.ReadAllBytes(provider.GetFile(beach)));
      // The private click handler is called through reflection on the UI thread, with a null
      // sender, as the account menu would call it.
      form.Invoke(new MethodInvoker(() => provider.GetType().GetMethod("closeFlickrAccount_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(provider, new object[] { null, EventArgs.Empty })));
      Assert.DoesNotContain("<Token>", FlickrXml());
      // After removal the contact nodes are gone and a single VirtualTreeNode is left under the
      // service.
      Assert.True(On(form, () => node.Nodes.Count == 1 && node.Nodes[0] is VirtualTreeNode));
      Assert.Null(((IShareTargetProvider)provider).ShareTargets);
      // The item still carries enough to fetch its image with no account signed in.
      Assert.Equal(240, provider.GetImage(beach).Width); // the tallest size short of the original
      File.Delete(Path.Combine(flickr, "users", "me", "photos", "1 Beach.jpg")); // gone from Flickr meanwhile
      // A photo missing from the data folder yields null rather than an exception.
      Assert.Null(provider.GetImage(beach));
    }

    [Fact]
    public void FlickrUploadsASharedStackIntoANewSet()
    {
      Start(Flickr("tok"));
      ViewCollection holiday = null;
      // Holiday comes from My Pictures in the start view; the test waits for it to be laid out.
      Assert.True(Until(() => (holiday = On(form, () => form.Viewer.CurrentView.Groups.SelectMany(g => g.Collections).FirstOrDefault(c => c.Name == "Holiday"))) != null));
      IShareTargetProvider provider = (IShareTargetProvider)Service("Flickr").Tag;
      // Share is called on the UI thread and returns before uploading, so the set file is polled
      // for below.
      form.Invoke(new MethodInvoker(() => provider.Share(holiday, new[] { provider.GetShareTarget(Service("Flickr")) }, null)));
      // The set id 10 and photo ids 8 and 9 are the ids the data folder is expected to hand out
      // next.
      string me = Path.Combine(flickr, "users", "me"), set = Path.Combine(me, "sets", "10 Holiday.txt");
      Assert.True(Until(() => File.Exists(set) && File.ReadAllLines(set).Length == 2));
      // Each id in the set file is resolved to the photo file whose name starts with it. The
      // uploads keep the local names 0.jpg and 1.jpg after their ids.
      Assert.Equal(new[] { "8 0.jpg", "9 1.jpg" }, File.ReadAllLines(set).Select(id => Path.GetFileName(Directory.GetFiles(Path.Combine(me, "photos"), id + " *")[0])));
      // cancelling once the sending is over, and again, does no harm
      form.Invoke(new MethodInvoker(() => { ((IStatusProvider)provider).CancelAction("Sending Photos to Flickr"); ((IStatusProvider)provider).CancelAction("Sending Photos to Flickr"); }));
    }

    // Every upload fails with a revoked token: each one still counts, so the sending goes on and its status ends
    [Fact]
    public void FlickrSharingWithARevokedTokenEndsTheStatusOfEveryQueuedItem()
    {
      Start(Flickr("revoked"));
      ViewCollection holiday = Stack("Holiday");
      IShareTargetProvider provider = (IShareTargetProvider)Service("Flickr").Tag;
      // Two shares are queued, the two-photo stack and then one of its photos, so three uploads
      // are expected to fail. The status panel must still empty.
      form.Invoke(new MethodInvoker(() => { provider.Share(holiday, provider.ShareTargets, null); provider.Share(holiday.Items[0], provider.ShareTargets, null); }));
      Assert.True(Until(() => On(form, () => Find(form, "statusPanel").Controls.Count) == 0));
      // Only me's three original photos remain, so nothing was uploaded.
      Assert.Equal(3, Directory.GetFiles(Path.Combine(flickr, "users", "me", "photos")).Length);
    }

    [Fact]
    public void FlickrRemovesAPhotoAndASetOfferingTheSetOnlyForAStackOfMore()
    {
      Start(Flickr("tok"));
      TreeNode node = Service("Flickr");
      ViewCollection[] stacks = FlickrStacks(node, "Trip 2", "Flickr Photos not in a set 1");
      IContentProvider provider = (IContentProvider)node.Tag;
      // Fetches the provider's menu for the item on the UI thread and returns null when no entry
      // has that text.
      Func<ViewCollectionItem, string, ToolStripMenuItem> menu = (item, text) => On(form, () => provider.GetMenuItems(item)).FirstOrDefault(m => m.Text == text);
      // The loose stack has only one photo, so removing its set is not offered.
      Assert.Null(menu(stacks[1].Items[0], "Remove Photoset from Flickr"));
      form.Invoke(new MethodInvoker(menu(stacks[1].Items[0], "Remove Photo from Flickr").PerformClick));
      FlickrStacks(node, "Trip 2");
      form.Invoke(new MethodInvoker(menu(stacks[0].Items[0], "Remove Photoset from Flickr").PerformClick));
      // Removing the Trip set also removes its photos, so no stacks, photo files or set files
      // remain.
      Assert.Empty(On(form, () => form.Viewer.CurrentView.Groups.SelectMany(g => g.Collections)));
      Assert.Empty(Directory.GetFiles(Path.Combine(flickr, "users", "me", "photos")));
      Assert.Empty(Directory.GetFiles(Path.Combine(flickr, "users", "me", "sets")));
    }
  }
}
