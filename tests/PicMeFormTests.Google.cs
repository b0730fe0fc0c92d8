/*
 * Exercises the Google Picasa service node against a PICASA_DATA folder, where each user is a
 * folder and each album a subfolder of jpg files. Picasa builds that folder and, given a token, a
 * saved sign-in. SelectGoogle selects the node and answers the sign-in dialog when a user name is
 * given. Trip waits until the node's view shows the two-photo Trip album. The tests cover signing
 * in, expired sign-ins, serving photos, sharing into new albums and removing the account, reaching
 * the private menu_Click handler through reflection.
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
    // PICASA_DATA holds the user "me" with the album Trip (a 320x240 photo captioned Beach and a plain one); a token
    // (the stand-in's token for "me" is "bWU=") saves the sign-in into picasaWeb.xml
    string picasa;

    /// <summary>
    /// Returns a callback for Start, which runs it once the temporary home exists and before the
    /// form is built.
    /// </summary>
    Action<string> Picasa(string token)
    {
      return home =>
      {
        // The picasa field is set here, so it holds a path only after Start.
        picasa = Path.Combine(home, "picasa");
        Environment.SetEnvironmentVariable("PICASA_DATA", picasa);
        string trip = Directory.CreateDirectory(Path.Combine(picasa, "me", "Trip")).FullName;
        new Bitmap(320, 240).Save(Path.Combine(trip, "a.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
        new Bitmap(64, 48).Save(Path.Combine(trip, "b.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
        // The caption is saved after the image is written, since saving the bitmap replaces the
        // file.
        new PicMeUtils.ImageUtil().SaveCaption(Path.Combine(trip, "a.jpg"), "Beach");
        // With a null token no picasaWeb.xml is written, so selecting the node has to ask for a
        // sign-in.
        if (token != null)
          File.WriteAllText(Path.Combine(PicMeForm.ConfigurationPath, "picasaWeb.xml"),
            "<GoogleConfig><Token>" + token + "</Token><User>me</User></GoogleConfig>");
      };
    }

    // Selects the node; with a name, signs in as that user in the Login dialog that comes up
    void SelectGoogle(string user)
    {
      TreeNode google = Service("Google Picasa");
      Select(google);
      // A null user means a saved sign-in is expected to be used, so no dialog is awaited.
      if (user == null) return;
      Form login = null;
      Assert.True(Until(() => (login = Dialog(form)) != null));
      login.Invoke(new MethodInvoker(() => { login.Controls["username"].Text = user; ((Button)login.AcceptButton).PerformClick(); }));
    }

    ViewCollection Trip()
    {
      ViewCollection trip = null;
      // The node's text is checked first, so a view left over from an earlier selection is not
      // taken for the album list. Trip is accepted only once both its photos are listed.
      Assert.True(Until(() => (trip = On(form, () => form.Viewer.CurrentView.Node.Text == "Google Picasa" ? form.Viewer.CurrentView.Groups
        .SelectMany(g => g.Collections).FirstOrDefault(c => c.Name == "Trip" && c.Items.Length == 2) : null)) != null));
      return trip;
    }

    string PicasaXml() { return File.ReadAllText(Path.Combine(form.ConfigPath, "picasaWeb.xml")); }

    [Fact]
    public void GooglePicasaSignsInOnSelectionAndShowsTheAlbumsAsStacks()
    {
      Start(Picasa(null));
      Assert.Equal("Online Services", On(form, () => Service("Google Picasa").Parent.Text));
      SelectGoogle("me");
      Trip();
      // Signing in saves both the user name and the token into picasaWeb.xml.
      Assert.Contains("<User>me</User>", PicasaXml());
      Assert.Contains("<Token>bWU=</Token>", PicasaXml());
    }

    [Fact]
    public void GooglePicasaSignsInAgainWhenTheSavedTokenHasExpired()
    {
      // The stale token is rejected, the sign-in dialog is shown again, and the newly issued token
      // replaces it in the config.
      Start(Picasa("stale"));
      SelectGoogle("me");
      Trip();
      Assert.Contains("<Token>bWU=</Token>", PicasaXml());
    }

    [Fact]
    public void GooglePicasaServesImagesThumbnailsAndCaptions()
    {
      Start(Picasa("bWU="));
      SelectGoogle(null);
      ViewCollectionItem[] photos = Trip().Items;
      IContentProvider google = (IContentProvider)On(form, () => Service("Google Picasa").Tag);
      // The uncaptioned photo gives an empty string, not null.
      Assert.Equal(new[] { "Beach", "" }, photos.Select(google.GetCaption));
      bool cacheable;
      // The thumbnail is 144 wide, while GetImage returns the full 320-pixel width. GetFile gives
      // a file byte-for-byte equal to the stored one.
      Assert.Equal(144, google.GetThumbnailImage(photos[0], out cacheable).Width);
      Assert.Equal(320, google.GetImage(photos[0]).Width);
      Assert.Equal(File.ReadAllBytes(Path.Combine(picasa, "me", "Trip", "a.jpg")), File.ReadAllBytes(google.GetFile(photos[0])));
    }

    [Fact]
    public void GooglePicasaSharingUploadsAStackOrAPhotoIntoANewAlbum()
    {
      Start(Picasa("bWU="));
      IShareTargetProvider google = (IShareTargetProvider)On(form, () => Service("Google Picasa").Tag);
      IShareTarget[] targets = google.ShareTargets;
      // The share target for the service node is the same object as the first of ShareTargets.
      Assert.Same(targets[0], On(form, () => google.GetShareTarget(Service("Google Picasa"))));
      ViewCollection holiday = null;
      Assert.True(Until(() => (holiday = On(form, () => form.Viewer.CurrentView.Groups.SelectMany(g => g.Collections).FirstOrDefault(c => c.Name == "Holiday"))) != null));
      // A whole stack and a single photo are shared. The stack is expected in an album named with
      // today's local date as yyyy-MM-dd, and the photo in one named "Shared from PicMe".
      form.Invoke(new MethodInvoker(() => { google.Share(holiday, targets, null); google.Share(holiday.Items[0], targets, null); }));
      // Returns the album's jpg names sorted, or an empty array while its folder does not exist
      // yet, so polling never throws before the upload creates it.
      Func<string, string[]> album = name => Directory.Exists(Path.Combine(picasa, "me", name))
        ? Directory.GetFiles(Path.Combine(picasa, "me", name), "*.jpg").Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];
      Assert.True(Until(() => album("Shared from PicMe on " + DateTime.Now.ToString("yyyy'-'MM'-'dd")).SequenceEqual(new[] { "0.jpg", "1.jpg" })));
      Assert.True(Until(() => album("Shared from PicMe").Length == 1));
    }

    // The saved sign-in has expired: the share asks again and, cancelled, sends nothing and ends its status
    [Fact]
    public void GooglePicasaSharingWithAnExpiredSignInThatIsCancelledSendsNothingAndEnds()
    {
      Start(Picasa("stale"));
      ViewCollection holiday = Stack("Holiday");
      IShareTargetProvider google = (IShareTargetProvider)On(form, () => Service("Google Picasa").Tag);
      form.Invoke(new MethodInvoker(() => google.Share(holiday.Items[0], google.ShareTargets, null)));
      Form login = null;
      Assert.True(Until(() => (login = Dialog(form)) != null));
      login.Invoke(new MethodInvoker(((Button)login.CancelButton).PerformClick));
      Assert.True(Until(() => On(form, () => Find(form, "statusPanel").Controls.Count) == 0));
      // Cancelling the sign-in leaves me with only the Trip album, so nothing was sent.
      Assert.Equal(new[] { "Trip" }, Directory.GetDirectories(Path.Combine(picasa, "me")).Select(Path.GetFileName));
    }

    [Fact]
    public void GooglePicasaRemoveAccountForgetsTheSignIn()
    {
      Start(Picasa("bWU="));
      object google = On(form, () => Service("Google Picasa").Tag);
      // menu_Click is private; it is called on the UI thread with a null sender, as its menu item
      // would call it.
      form.Invoke(new MethodInvoker(() => google.GetType().GetMethod("menu_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(google, new object[] { null, EventArgs.Empty })));
      Assert.DoesNotContain("<User>", PicasaXml());
      // Removing the account empties the saved user and the share targets.
      Assert.Null(((IShareTargetProvider)google).ShareTargets);
      // With no saved sign-in, selecting the node asks again, and signing in as me brings Trip
      // back.
      SelectGoogle("me");
      Trip();
    }

    // With the albums of an account shown, the account is removed and a photo dropped on the node signs in another
    [Fact]
    public void GooglePicasaSharesIntoTheAccountSignedInAfterTheRemovedOne()
    {
      Start(Picasa("bWU="));
      ViewCollection holiday = Stack("Holiday");
      SelectGoogle(null);
      Trip();
      object google = On(form, () => Service("Google Picasa").Tag);
      form.Invoke(new MethodInvoker(() => google.GetType().GetMethod("menu_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(google, new object[] { null, EventArgs.Empty })));
      IShareTargetProvider share = (IShareTargetProvider)google;
      // BeginInvoke, since with no account the share opens the sign-in dialog, and a blocking call
      // would wait on it.
      form.BeginInvoke(new MethodInvoker(() => share.Share(holiday.Items[0], new[] { share.GetShareTarget(Service("Google Picasa")) }, null)));
      Form login = null;
      Assert.True(Until(() => (login = Dialog(form)) != null));
      login.Invoke(new MethodInvoker(() => { login.Controls["username"].Text = "you"; ((Button)login.AcceptButton).PerformClick(); }));
      // The photo goes to the newly signed-in user "you", and me keeps only Trip.
      Assert.True(Until(() => Directory.Exists(Path.Combine(picasa, "you", "Shared from PicMe"))));
      Assert.Equal(new[] { "Trip" }, Directory.GetDirectories(Path.Combine(picasa, "me")).Select(Path.GetFileName));
    }
  }
}
