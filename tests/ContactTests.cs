/*
 * Runs the contact provider against a PicMe server in a separate application domain. Each test
 * starts that server on one loopback port and points the registry URLs at it. It signs users in
 * through RestService to set up contacts and groups, then hosts the provider on its own UI thread
 * with mocked framework services. It checks the tree, share targets, views and orders the provider
 * produces. The domain and its stored port are static, so every test reuses them, and Dispose sets
 * AcceptCards back to false and FileLimit back to 100 so one test's changes do not reach the next.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ContactProvider;
using Microsoft.Win32;
using Moq;
using PicMeFramework;
using Xunit;
using Provider = ContactProvider.ContactProvider;

namespace PicMe.Tests
{
  /// <summary>
  /// xUnit builds a new instance for every test, so the constructor and Dispose run around each
  /// test; only the static domain and the _server inside it outlive a test.
  /// </summary>
  public class ContactTests : IDisposable
  {
    [Serializable]
    class Photo : ViewCollectionItem
    {
      public int Id;
      /// <summary>
      /// The hash is the Id alone, so the tests give every shared photo its own Id (7, 8, 9).
      /// </summary>
      public override int GetHashCode() { return Id; }
    }

    // The stand-in reads its products file from the base directory of its domain, so it runs
    // in a domain of its own based where the test assembly is. Each test starts it afresh on the
    // same port. Mono keeps the registry per domain, so its addresses are written here too.
    static PicMeServer.Server _server;
    /// <summary>
    /// Static, so the data slots written into it, such as the port, stay there for all later
    /// instances.
    /// </summary>
    static AppDomain _domain = AppDomain.CreateDomain("PicMeServer", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(ContactTests).Assembly.Location) });
    Form _form;
    IntPtr _handle;
    TreeNode _root;
    PicMeView _view;
    PicMeCommand[] _commands;
    /// <summary>
    /// Per test; Host fills in its setups, and tests later read its ConfigPath or verify a
    /// ShowDialog call on it.
    /// </summary>
    Mock<IFramework> _fw = new Mock<IFramework>();
    /// <summary>
    /// The JPEG bytes the mocked cache returns for any item, kept so a shared file can be compared
    /// byte for byte.
    /// </summary>
    byte[] _jpeg;

    public ContactTests()
    {
      // Only the first instance picks a port; later tests find it in the domain's data, so the
      // server and the registry URLs always use the same number.
      if (_domain.GetData("port") == null)
      {
        // Port 0 lets the system choose a free port; the listener is stopped at once so the server
        // can bind that number itself.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        _domain.SetData("port", ((IPEndPoint)l.LocalEndpoint).Port.ToString());
        l.Stop();
      }
      // The lambda runs in the other domain, so it reads the port from that domain's data and sets
      // that domain's copy of the static _server, which later callbacks there stop. Both users
      // have password pw, matching SignIn.
      _domain.DoCallBack(() => _server = new PicMeServer.Server(new[] { "--port", (string)AppDomain.CurrentDomain.GetData("port"),
        "--user", "ann@x.org:pw:Ann:Lee", "--user", "bob@x.org:pw:Bob:Ray" }));
      using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Valdazo\PicMe"))
        foreach (string name in new[] { "Rest", "Reg" })
          key.SetValue("dev" + name + "URL", "http://127.0.0.1:" + _domain.GetData("port") + "/" + name.ToLower());
    }

    public void Dispose()
    {
      // Runs in the server's domain, because only there do the static Server settings and _server
      // take effect.
      _domain.DoCallBack(() => { _server.Stop(); PicMeServer.Server.AcceptCards = false; PicMeServer.Server.FileLimit = 100; });
    }

    /// <summary>
    /// Polls up to 100 times, 100 ms apart (about 10 s), then evaluates once more, so a condition
    /// that turns true on the last pass still counts.
    /// </summary>
    static bool Until(Func<bool> done)
    {
      for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
      return done();
    }

    /// <summary>
    /// Fails the test at once if the login with password pw is refused.
    /// </summary>
    static RestService SignIn(string email)
    {
      RestService rest = new RestService(null);
      Assert.True(rest.Login(email, "pw").loginSuccessful);
      return rest;
    }

    /// <summary>Hosts the provider on a UI thread of its own, signed in automatically from a saved config.</summary>
    Provider Host(int nodes, string dir = null)
    {
      // A new temp folder unless an earlier folder is passed in; passing one simulates a restart
      // with saved state.
      dir = dir ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
      // With these credentials saved in the config folder, the provider signs in as the first user
      // without a dialog.
      ContactProviderConfig config = ContactProviderConfig.OpenFrom(Path.Combine(dir, "contactProviderConfig.xml"));
      config.Email = "ann@x.org";
      config.PW = "pw";
      config.Save();
      MenuStrip menu = new MenuStrip();
      menu.Items.Add(new ToolStripMenuItem("File") { Name = "fileMenuItem" });
      ManualResetEvent ready = new ManualResetEvent(false);
      // The form gets its own thread and message loop so Invoke and provider callbacks have a UI
      // thread to run on. Reading Handle creates the window handles before ready is signalled;
      // _handle ends up holding the form's handle.
      new Thread(() =>
      {
        _form = new Form();
        TreeView tree = new TreeView { ImageList = new ImageList(), Parent = _form };
        _root = tree.Nodes.Add("Friends and Groups");
        _handle = tree.Handle;
        _handle = _form.Handle;
        ready.Set();
        Application.Run();
      }) { IsBackground = true }.Start();
      // Blocks until _form, _root and _handle are set, since the setups below read them.
      ready.WaitOne();

      // A blank 40×30 bitmap is encoded once; every thumbnail or image request gets a new copy of
      // it.
      Bitmap bmp = new Bitmap(40, 30);
      MemoryStream jpeg = new MemoryStream();
      bmp.Save(jpeg, ImageFormat.Jpeg);
      _jpeg = jpeg.ToArray();
      Mock<IContentProvider> photos = new Mock<IContentProvider>();
      photos.Setup(p => p.GetCaption(It.IsAny<ViewCollectionItem>())).Returns("Beach");
      Mock<IThumbnailCache> cache = new Mock<IThumbnailCache>();
      cache.Setup(c => c.GetThumbnail(It.IsAny<ViewCollectionItem>(), false)).Returns(() => new Bitmap(bmp));
      cache.Setup(c => c.GetImage(It.IsAny<ViewCollectionItem>(), false)).Returns(() => new Bitmap(bmp));
      cache.Setup(c => c.GetBytes(It.IsAny<ViewCollectionItem>())).Returns(_jpeg);
      Mock<IPicMeViewer> viewer = new Mock<IPicMeViewer>();
      // The shown view is captured so that CurrentView and the tests read the latest one.
      viewer.Setup(v => v.ShowView(It.IsAny<PicMeView>())).Callback<PicMeView>(v => _view = v);
      viewer.Setup(v => v.CurrentView).Returns(() => _view);
      _fw.Setup(f => f.MainWindowHandle).Returns(_handle);
      _fw.Setup(f => f.ConfigPath).Returns(dir);
      _fw.Setup(f => f.SecondaryMenu).Returns(new ContextMenuStrip());
      _fw.Setup(f => f.StatusManager).Returns(new Mock<IStatusManager>().Object);
      _fw.Setup(f => f.ThumbnailCache).Returns(cache.Object);
      _fw.Setup(f => f.Viewer).Returns(viewer.Object);
      // Only Guid.Empty is set up, and the test photos carry that provider ID, so their caption is
      // always "Beach".
      _fw.Setup(f => f.GetContentProvider(Guid.Empty)).Returns(photos.Object);
      Provider provider = new Provider();
      _commands = provider.GetCommands();
      // Initialize touches the tree, so it runs on the UI thread.
      _form.Invoke((MethodInvoker)delegate { provider.Initialize(_fw.Object, _root, menu); });
      // Waits until products are loaded and the root shows the expected count, for example 2 for
      // one contact plus one group.
      Assert.True(Until(() => provider.DefaultProducts != null && _root.Nodes.Count == nodes));
      return provider;
    }

    [Fact]
    public void SignInListsContactsAndGroupsAndOffersUpgradeToBasic()
    {
      Assert.Equal("Wrong email or password.", new RestService(null).Login("ann@x.org", "bad").error);
      RestService ann = SignIn("ann@x.org");
      User bob = ann.AddContact("Bob", "bob@x.org", "hi");
      // The group holds the saved contact plus an address that is not yet a contact, so it has 2
      // users.
      Assert.Equal(2, ann.UpdateGroup(Guid.NewGuid(), "Family", new[] { bob.UID }, new[] { "cy@x.org" }).Users.Length);
      Provider provider = Host(2);
      Assert.Equal(new[] { "Bob Ray", "Family" }, _root.Nodes.Cast<TreeNode>().Select(n => n.Text));
      Assert.True(_commands.Single(c => c.CommandText == "Upgrade").IsVisible);
      Assert.EndsWith("/upgrade", provider.WebService.GetAccountInfo().upgradeURL);
    }

    [Fact]
    public void DeletedGroupLeavesTheSavedContactsToo()
    {
      RestService ann = SignIn("ann@x.org");
      User bob = ann.AddContact("Bob", "bob@x.org", "");
      Group family = ann.UpdateGroup(Guid.NewGuid(), "Family", new[] { bob.UID }, new string[0]);
      // Renaming keeps the group's UID, and the new name comes back in FirstName.
      Assert.Equal("Kin", ann.UpdateGroup(family.UID, "Kin", new[] { bob.UID }, new string[0]).FirstName);
      Host(2);
      string dir = _fw.Object.ConfigPath;
      // The first provider writes its contacts file into the config folder; the extra half second
      // gives that write time to complete before the folder is reused.
      Assert.True(Until(() => File.Exists(Path.Combine(dir, "contacts"))));
      Thread.Sleep(500);

      // Started again, the provider shows the saved contacts, then merges the signed-in ones.
      Provider provider = Host(2, dir);
      TreeNode kin = _root.Nodes.Cast<TreeNode>().Single(n => n.Text == "Kin");
      // RemoveContact is private, so it is called by reflection on the UI thread; the login
      // afterwards shows that removing the node also deleted the group on the server.
      _form.Invoke((MethodInvoker)delegate { typeof(Provider).GetMethod("RemoveContact", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(provider, new object[] { kin }); });
      Assert.Equal(new[] { "Bob Ray" }, _root.Nodes.Cast<TreeNode>().Select(n => n.Text));
      Assert.Equal(new[] { "Bob Ray" }, ((IShareTargetProvider)provider).ShareTargets.Select(t => t.ToString()));
      Assert.Empty(ann.Login("ann@x.org", "pw").Groups);
    }

    [Fact]
    public void SharedPhotoReachesTheContactUntilUnshared()
    {
      RestService bob = SignIn("bob@x.org");
      bob.AddContact("Ann", "ann@x.org", "");
      Provider provider = Host(1);
      TreeNode bobNode = _root.Nodes[0];
      IShareTarget[] toBob = { (IShareTarget)bobNode.Tag };
      ((IShareTargetProvider)provider).Share(new Photo { Id = 7, Name = "beach.jpg" }, toBob, null);
      SharedItems got = null;
      // Polls the receiver's files from the sender's UID; got keeps the last result for the
      // caption check.
      Assert.True(Until(() => (got = bob.GetFiles(provider.CurrentUser.UID)).ItemsFrom.Count == 1));
      Assert.Equal("Beach", got.ItemsFrom[0].Caption);

      _form.Invoke((MethodInvoker)delegate { provider.NodeSelected(bobNode); });
      SharedCollectionItem item = null;
      // The contact's view lists shared items in its second group; the wait also needs the first
      // item's ExternalItem to be null before its file is fetched.
      Assert.True(Until(() => _view.Groups[1].Collections.Length == 1 && (item = (SharedCollectionItem)_view.Groups[1].Collections[0].Items[0]).ExternalItem == null));
      // The file served for the shared item holds exactly the bytes the mocked cache gave when
      // sharing.
      Assert.Equal(_jpeg, File.ReadAllBytes(provider.GetFile(item)));
      bool cacheable;
      Assert.NotNull(provider.GetThumbnailImage(item, out cacheable));

      // Unsharing removes the item from the view at once and from the server.
      provider.GetMenuItems(item).Single(m => m.Text == "Unshare Photo").PerformClick();
      Assert.Empty(_view.Groups[1].Collections);
      Assert.Empty(bob.GetFiles(provider.CurrentUser.UID).ItemsFrom);

      // Beyond the account's file limit nothing is sent and the account is shown.
      _domain.DoCallBack(() => PicMeServer.Server.FileLimit = 1);
      ((IShareTargetProvider)provider).Share(new Photo { Id = 8, Name = "sea.jpg" }, toBob, null);
      // Verify throws MockException until ShowDialog has been called, so catching it lets Until
      // poll for the dialog.
      Assert.True(Until(() => { try { _fw.Verify(f => f.ShowDialog(It.IsAny<Form>())); return true; } catch (MockException) { return false; } }));
    }

    [Fact]
    public void ShareThatTheServiceCannotTakeIsOfferedAgain()
    {
      RestService bob = SignIn("bob@x.org");
      bob.AddContact("Ann", "ann@x.org", "");
      Provider provider = Host(1);
      // With the server stopped the share fails; the test waits for the form titled Problem
      // Sharing and closes it on its own thread.
      _domain.DoCallBack(() => _server.Stop());
      ((IShareTargetProvider)provider).Share(new Photo { Id = 9, Name = "sea.jpg" }, new[] { (IShareTarget)_root.Nodes[0].Tag }, null);
      Form prompt = null;
      Assert.True(Until(() => (prompt = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Problem Sharing")) != null));
      prompt.Invoke(new MethodInvoker(prompt.Close));
    }

    [Fact]
    public void PrintOrderIsPricedAndPaidOnlyWithAnAcceptedCard()
    {
      // Host(0) because this account has no contacts or groups.
      IOrderProvider order = Host(0);
      OrderItem item = new OrderItem { Item = new Photo() };
      item.ProductQuantities[order.DefaultProducts[0].ProductID] = 2;
      OrderItem[] items = { item };
      AddressInfo address = new AddressInfo { FirstName = "Ann", CountryCode = "USA" };
      CreditCard card = new CreditCard { CCN = "4111111111111111", SC = "123", ExpMonth = 1, ExpYear = 2030 };
      decimal shipping, tax, total;
      string code, response;
      // Totals also returns a code that ValidateOrder and CompleteOrder must be given.
      Assert.True(order.Totals(items, address, out shipping, out tax, out total, out code));
      // The total is two of the first default product plus shipping and tax.
      Assert.Equal(2 * order.DefaultProducts[0].Price + shipping + tax, total);
      // The server declines cards until AcceptCards is set, and Dispose sets it back to false.
      Assert.False(order.ValidateOrder(items, address, address, code, card, out response));
      Assert.Equal("The card was declined.", response);
      _domain.DoCallBack(() => PicMeServer.Server.AcceptCards = true);
      Assert.True(order.ValidateOrder(items, address, address, code, card, out response));
      // CompleteOrder is passed the response from ValidateOrder; its own response shows the total
      // with two decimals in the invariant culture, for example 12.5 as 12.50.
      Assert.True(order.CompleteOrder(response, items, address, address, code, card, out response));
      Assert.Contains(total.ToString("0.00", CultureInfo.InvariantCulture), response);
    }
  }
}
