/*
 * Drives a real PicMeForm from xUnit tests. One background thread runs the message loop, and every
 * form and control is made and touched there through Invoke, with polling waits for anything
 * asynchronous. Start builds a fresh home folder with a Holiday stack of two photos, points the
 * XDG variables at it, runs an optional set-up callback, then builds and shows the form and
 * cancels the start-up sign-in. The helpers find tree nodes, stacks, menus, toolbar buttons,
 * dialogs and pop-up items, and call protected input handlers through reflection to act like the
 * mouse and keyboard. The partial class's other parts share them, along with the form field, which
 * holds the form of the current test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LocalFileProvider;
using Moq;
using PicMeFramework;
using Xunit;

namespace PicMe.Tests
{
  public partial class PicMeFormTests : IDisposable
  {
    // Mono's X11 driver wants one UI thread pumping: the forms are made on this one as Program.Main makes them, with
    // the config folder and My Pictures (holding Holiday with two photos) in a fresh folder, and the sign-in that
    // Friends and Groups asks for at start is cancelled. The thread lives on; each test stops its form's thumbnail
    // threads, which would keep the test run from ending.
    static readonly Control UI = UIThread();
    PicMeForm form;

    /// <summary>
    /// Creates the control's handle on the new thread, so Invoke on that control always runs there.
    /// The caller waits on ready so the handle exists before any Invoke. Being a background thread,
    /// it does not keep the process alive.
    /// </summary>
    static Control UIThread()
    {
      Control control = new Control();
      ManualResetEvent ready = new ManualResetEvent(false);
      Thread thread = new Thread(() => { control.CreateControl(); ready.Set(); Application.Run(); });
      thread.IsBackground = true;
      thread.Start();
      ready.WaitOne();
      return control;
    }

    void Start(Action<string> setUp = null)
    {
      // A new Guid folder per test keeps tests from seeing each other's files. Holiday gets two
      // 64x48 photos, 0.jpg and 1.jpg.
      string home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), pictures = Path.Combine(home, "Pictures");
      Directory.CreateDirectory(Path.Combine(pictures, "Holiday"));
      for (int i = 0; i < 2; i++)
        new System.Drawing.Bitmap(64, 48).Save(Path.Combine(pictures, "Holiday", i + ".jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
      Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
      Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", pictures);
      // setUp runs after the variables are set and before the form is built, so anything it writes
      // is already there at start.
      if (setUp != null) setUp(home);
      // When contactProviderConfig.xml already exists, no start-up sign-in dialog is waited for.
      bool signedIn = File.Exists(Path.Combine(PicMeForm.ConfigurationPath, "contactProviderConfig.xml"));
      // The form is created and shown on the UI thread, and the call returns once that is done.
      form = On(UI, () => { PicMeForm f = new PicMeForm(); f.Show(); return f; });
      Form login = null;
      Assert.True(signedIn || Until(() => (login = Dialog(form)) != null));
      // The dialog is cancelled on its own thread through Invoke.
      if (login != null) login.Invoke(new MethodInvoker(((Button)login.CancelButton).PerformClick));
    }

    /// <summary>
    /// form is null when Start was never run in this test.
    /// </summary>
    public void Dispose() { if (form != null) ((ThumbnailCache.ThumbnailCache)form.ThumbnailCache).Close(); }

    // The sign-in at start, or the dialog a command opens
    static Form Dialog(PicMeForm form) { return On(form, () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Owner == form && f.Visible)); }

    /// <summary>
    /// Control.Invoke returns object, so the result of f is cast back to T.
    /// </summary>
    static T On<T>(Control c, Func<T> f) { return (T)c.Invoke(f); }

    static bool Until(Func<bool> done)
    {
      // Polls up to 100 times, 100 ms apart, about ten seconds, then returns one final check, so a
      // condition met just at the end still counts.
      for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
      return done();
    }

    static TreeView Tree(PicMeForm form) { return (TreeView)form.Controls.Find("treeViewContent", true)[0]; }

    // The node of an online service under "Online Services"
    TreeNode Service(string name)
    {
      // First throws when either node is missing, failing the test at once.
      return On(form, () => Tree(form).Nodes.Cast<TreeNode>().First(n => n.Text == "Online Services").Nodes.Cast<TreeNode>().First(n => n.Text == name));
    }

    string[] Children(TreeNode node) { return On(form, () => node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()); }

    // node's view once shown: its groups as "title stack(photos),..."
    string[] Shown(TreeNode node)
    {
      Assert.True(Until(() => On(form, () => form.Viewer.CurrentView.Node == node)));
      // Each group reads as its title, a space, then "name(count)" for each stack joined by
      // commas, as "Pictures Holiday(2)".
      return On(form, () => form.Viewer.CurrentView.Groups.Select(g => g.GroupText + " " + string.Join(",", g.Collections.Select(c => c.Name + "(" + c.Items.Length + ")"))).ToArray());
    }

    /// <summary>
    /// Posted with BeginInvoke, so a selection that opens a modal dialog does not block the caller.
    /// </summary>
    void Select(TreeNode node) { form.BeginInvoke(new MethodInvoker(() => Tree(form).SelectedNode = node)); }

    void Click(Control c, MouseButtons button, Rectangle r)
    {
      // Calls the protected OnMouseClick at the centre of r. For r = (10, 20, 100, 50) that is
      // (60, 45), in the control's client coordinates.
      form.Invoke(new MethodInvoker(() => typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
        .Invoke(c, new object[] { new MouseEventArgs(button, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0) })));
    }

    ViewCollection Stack(string name)
    {
      ViewCollection stack = null;
      // A stack with an empty Rect is not yet laid out, so clicks aimed at it would miss.
      Assert.True(Until(() => (stack = On(form, () => form.Viewer.CurrentView.Groups.SelectMany(g => g.Collections).FirstOrDefault(c => c.Name == name && !c.Rect.IsEmpty))) != null));
      return stack;
    }

    // Opens the Holiday stack in the viewer, as a click on it does, and returns the photo shown
    ViewCollectionItem OpenHoliday()
    {
      ViewCollection stack = Stack("Holiday");
      // A left click on the stack switches the viewer to browsing its photos; the wait covers that
      // switch.
      Click((Control)form.Viewer, MouseButtons.Left, On(form, () => stack.Rect));
      Assert.True(Until(() => On(form, () => form.Viewer.CurrentView.Mode) == ViewMode.ItemBrowse));
      return On(form, () => form.Viewer.SelectedItem);
    }

    ToolStripMenuItem Menu(string menu, string item)
    {
      ToolStripMenuItem found = null;
      // Returns null after the timeout rather than failing; a caller's PerformClick then throws.
      Until(() => (found = On(form, () => form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Where(m => m.Text == menu)
        .SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).FirstOrDefault(i => i.Text == item))) != null);
      return found;
    }

    static Control Find(Control c, string name) { return c.Controls.Find(name, true)[0]; }

    Button ToolButton(string text)
    {
      Button found = null;
      Until(() => (found = On(form, () => Find(form, "picMeToolBar1").Controls.OfType<Button>().FirstOrDefault(b => b.Text == text))) != null);
      return found;
    }

    // An item of the newest context menu on screen
    ToolStripItem Popup(string text)
    {
      ToolStripItem found = null;
      // Reads the private static list of weak references that ToolStripManager keeps of tool
      // strips, skips collected or hidden menus, and takes the last matching item, from the most
      // recently registered menu.
      Until(() => (found = On(form, () => ((List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
        .Select(w => w.Target as ContextMenuStrip).Where(m => m != null && m.Visible).SelectMany(m => m.Items.Cast<ToolStripItem>()).LastOrDefault(i => i.Text == text))) != null);
      return found;
    }

    void Call(Control c, string method, params object[] args)
    {
      // The overload is picked by the runtime types of args, so every argument must be non-null.
      form.Invoke(new MethodInvoker(() => c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(c, args)));
    }

    void Key(Control c, Keys key)
    {
      // Calls the protected ProcessCmdKey with an empty Message, as the form does for a command
      // key.
      form.Invoke(new MethodInvoker(() => c.GetType().GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { new Message(), key })));
    }

    TreeNode Folder(params string[] path)
    {
      return On(form, () =>
      {
        // Starts at the first root node, Files on this PC, and expands each node on the way so its
        // children are loaded before they are searched.
        TreeNode node = Tree(form).Nodes[0];
        foreach (string name in path)
        {
          node.Expand();
          node = node.Nodes.Cast<TreeNode>().First(n => n.Text == name);
        }
        return node;
      });
    }

    [Fact]
    public void StartRegistersTheProvidersInOrderAndShowsFilesOnThisPC()
    {
      Start();
      TreeView tree = Tree(form);
      // The first seven root nodes are checked in order, including the empty-text nodes between
      // the named ones.
      Assert.Equal(new[] { "Files on this PC", "", "Friends and Groups", "", "Online Services", "", "Cameras and Devices" },
        On(form, () => tree.Nodes.Cast<TreeNode>().Take(7).Select(n => n.Text).ToArray()));
      Assert.Same(tree.Nodes[0], On(form, () => tree.SelectedNode));
      Assert.True(Until(() => On(form, () => form.Viewer.CurrentView.Node == tree.Nodes[0] &&
        form.Viewer.CurrentView.Groups.SelectMany(g => g.Collections).Any(c => c.Name == "Holiday" && c.Items.Length == 2))));
      // a plug-in with no commands
      Mock<IContentProvider> plugin = new Mock<IContentProvider>();
      // The mock answers the same id as a content provider and as a command provider, and offers a
      // null command list; registering it must still give a non-null result.
      Guid id = Guid.NewGuid();
      plugin.Setup(p => p.ProviderID).Returns(id);
      plugin.As<ICommandProvider>().Setup(p => p.ProviderID).Returns(id);
      plugin.As<ICommandProvider>().Setup(p => p.GetCommands()).Returns((PicMeCommand[])null);
      Assert.NotNull(On(form, () => form.RegisterContentProvider(plugin.Object)));
    }

    [Fact]
    public void FileMenuAddsAFolderOfPhotos()
    {
      string other = null;
      Start(home =>
      {
        other = Directory.CreateDirectory(Path.Combine(home, "Other")).FullName;
        // The saved config lists the Other folder before the form starts.
        FileProviderConfig c = FileProviderConfig.OpenFrom(Path.Combine(PicMeForm.ConfigurationPath, "fileProviderConfig.xml"));
        c.IncludedPaths = new[] { other };
        c.Save();
      });
      TreeNode files = On(form, () => Tree(form).Nodes[0]);
      form.BeginInvoke(new MethodInvoker(Menu("&File", "Add an existing folder of photos").PerformClick));
      Form dialog = null;
      Assert.True(Until(() => (dialog = Dialog(form)) != null));
      // The dialog is found through Dialog, so it is owned by the form; accepting it keeps its
      // default choice.
      form.Invoke(new MethodInvoker(((Button)dialog.AcceptButton).PerformClick));
      Assert.True(Until(() => On(form, () => files.Nodes.Count) == 2)); // other, then My Pictures
      // The saved config lists Other first, then My Pictures.
      Assert.Equal(new[] { other, Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) }, FileProviderConfig.OpenFrom(Path.Combine(form.ConfigPath, "fileProviderConfig.xml")).IncludedPaths);
    }

    [Fact]
    public void BackCopyAndShareComeWithOnePhotoAndBackLeavesIt()
    {
      Start();
      Control toolbar = Find(form, "picMeToolBar1");
      ToolStripItemCollection menus = form.MainMenuStrip.Items;
      // Collects the toolbar button texts and the Tools menu items, keeps only the five commands
      // of interest, and sorts them, so the expectations below can be compared as whole arrays.
      Func<string[]> commands = () => On(form, () => toolbar.Controls.Cast<Control>().Select(b => b.Text)
        .Concat(menus.OfType<ToolStripMenuItem>().Where(i => i.Text == "&Tools").SelectMany(i => i.DropDownItems.Cast<ToolStripItem>()).Select(i => i.Text))
        .Intersect(new[] { "Back", "Copy", "Share", "&Import Photos", "Share Photo" }).OrderBy(t => t).ToArray());
      Stack("Holiday");
      Assert.Empty(commands());
      OpenHoliday();
      Assert.True(Until(() => commands().SequenceEqual(new[] { "&Import Photos", "Back", "Copy", "Share", "Share Photo" })));
      form.Invoke(new MethodInvoker(ToolButton("Back").PerformClick));
      Assert.True(Until(() => commands().Length == 0));
      Assert.Equal(ViewMode.CollectionBrowse, On(form, () => form.Viewer.CurrentView.Mode));
    }

    [Fact]
    public void EditCaptionSavesTheTypedCaptionIntoThePhoto()
    {
      Start();
      FileEntry photo = (FileEntry)OpenHoliday();
      form.Invoke(new MethodInvoker(Menu("&Tools", "Edit &Caption").PerformClick));
      TextBox box = On(form, () => ((Control)form.Viewer).Controls.OfType<TextBox>().Single());
      form.Invoke(new MethodInvoker(() => box.Text = "Sea"));
      // An Enter key press on the box commits the caption.
      Call(box, "OnKeyPress", new KeyPressEventArgs('\r'));
      Assert.Equal("Sea", FileProvider.ImageUtil.GetCaption(photo.Name));
      // Committing also removes the edit box from the viewer.
      Assert.Empty(On(form, () => ((Control)form.Viewer).Controls.OfType<TextBox>()));
    }

    [Fact]
    public void ItemMenuGathersTheProvidersItemsAndLocatesThePhotoOnDisk()
    {
      string said = null;
      Start(home =>
      {
        // A shell script named explorer.exe under a folder set as WINDIR writes the arguments it
        // gets to the said file, so the command Locate on Disk launches can be read back.
        string explorer = Path.Combine(Directory.CreateDirectory(Path.Combine(home, "windows")).FullName, "explorer.exe");
        said = Path.Combine(home, "said");
        File.WriteAllText(explorer, "#!/bin/sh\necho \"$*\" > " + said + "\n");
        System.Diagnostics.Process.Start("chmod", "+x " + explorer).WaitForExit();
        // The variable is set before the form starts, so the form finds this folder.
        Environment.SetEnvironmentVariable("WINDIR", Path.GetDirectoryName(explorer));
      });
      FileEntry photo = (FileEntry)OpenHoliday();
      Click((Control)form.Viewer, MouseButtons.Right, On(form, () => photo.Rect));
      Assert.NotNull(Popup("Set as My Icon"));
      Assert.NotNull(Popup("Cancel"));
      form.Invoke(new MethodInvoker(Popup("Locate on Disk").PerformClick));
      // The script is expected to receive "/select," followed by the photo's path.
      Assert.True(Until(() => File.Exists(said) && File.ReadAllText(said) == "/select," + photo.Name + "\n"));
    }

    [Fact]
    public void FullScreenShowsThePhotoStepsWithTheArrowsAndClosesWithEscape()
    {
      Start();
      ViewCollectionItem shown = OpenHoliday();
      form.Invoke(new MethodInvoker(ToolButton("Full Screen").PerformClick));
      Form screen = null;
      Assert.True(Until(() => (screen = On(form, () => Application.OpenForms.OfType<PicMeViewer.FullScreenForm>().FirstOrDefault(f => f.Visible))) != null));
      // Reads the full-screen form's private _currentItem field on the UI thread.
      Func<ViewCollectionItem> showing = () => On(form, () => (ViewCollectionItem)typeof(PicMeViewer.FullScreenForm).GetField("_currentItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen));
      Assert.True(Until(() => showing() == shown));
      // Calls the protected OnKeyUp directly; Right steps to the other photo of the stack.
      Call(screen, "OnKeyUp", new KeyEventArgs(Keys.Right));
      Assert.True(Until(() => showing() == shown.ParentCollection.Items.Single(i => i != shown)));
      Call(screen, "OnKeyUp", new KeyEventArgs(Keys.Escape));
      Assert.True(Until(() => On(form, () => !Application.OpenForms.OfType<PicMeViewer.FullScreenForm>().Any())));
    }

    [Fact]
    public void WheelTurnsAStackAndArrowsAndEnterOpenTheHighlightedStack()
    {
      Start(home => new System.Drawing.Bitmap(48, 64).Save(Path.Combine(Directory.CreateDirectory(Path.Combine(home, "Pictures", "Party")).FullName, "0.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg));
      ViewCollection holiday = Stack("Holiday");
      Stack("Party");
      Control viewer = (Control)form.Viewer;
      ViewCollectionItem front = On(form, () => holiday.Items[0]);
      Rectangle r = On(form, () => holiday.Rect);
      // One wheel notch, a delta of -120, over the middle of the Holiday stack changes which photo
      // is in front.
      Call(viewer, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, r.X + r.Width / 2, r.Y + r.Height / 2, -120));
      Assert.True(Until(() => On(form, () => holiday.Items[0]) != front));
      // Two Right presses are expected to move the highlight to Party, which Return then opens.
      Key(viewer, Keys.Right);
      Key(viewer, Keys.Right);
      Key(viewer, Keys.Return);
      Assert.True(Until(() => On(form, () => form.Viewer.CurrentView.Mode) == ViewMode.ItemBrowse));
      Assert.Equal("Party", On(form, () => form.Viewer.SelectedItem.ParentCollection.Name));
    }

    // The tree and the viewer start below the toolbar and the viewer fills its panel. With more stacks than fit, a click
    // on the lower arrow of the one scroll bar there (counting Mono's own scroll bars of the control) scrolls them.
    [Fact]
    public void ViewerFillsItsPanelBelowTheToolbarAndItsScrollBarArrowScrollsTheStacks()
    {
      Start(home =>
      {
        for (int i = 0; i < 30; i++)
          new Bitmap(64, 48).Save(Path.Combine(Directory.CreateDirectory(Path.Combine(home, "Pictures", "Trip " + i)).FullName, "0.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
      });
      Stack("Trip 29");
      Control viewer = (Control)form.Viewer;
      Assert.True(On(form, () => Find(form, "panelMiddle").Top >= Find(form, "picMeToolBar1").Bottom));
      Assert.Equal(On(form, () => viewer.Parent.ClientSize), On(form, () => viewer.Size));
      Point arrow = On(form, () => new Point(viewer.ClientSize.Width - 8, viewer.ClientSize.Height - 8));
      // The control's GetAllControls includes the built-in scroll bars that the public Controls
      // list hides. Exactly one visible bar must contain the point 8 pixels in from the
      // bottom-right corner.
      Control bar = Assert.Single(On(form, () => ((Control[])viewer.Controls.GetType().GetMethod("GetAllControls", BindingFlags.NonPublic | BindingFlags.Instance)
        .Invoke(viewer.Controls, null)).Where(c => c is ScrollBar && c.Visible && c.Bounds.Contains(arrow)).ToArray()));
      // The arrow point is turned from viewer coordinates into the bar's own, through screen
      // coordinates.
      Point at = On(form, () => bar.PointToClient(viewer.PointToScreen(arrow)));
      Call(bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
      Call(bar, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
      // The viewer's private _offset field must grow once the arrow press scrolls.
      FieldInfo offset = viewer.GetType().GetField("_offset", BindingFlags.NonPublic | BindingFlags.Instance);
      Assert.True(Until(() => On(form, () => (int)offset.GetValue(viewer)) > 0));
    }

    [Fact]
    public void OrderPrintsAddsAPrintToEveryPhotoClearsAndChecksOut()
    {
      // The server runs in its own AppDomain, loading from the test assembly's folder, and is
      // unloaded in the finally block.
      AppDomain server = AppDomain.CreateDomain("PicMeServer", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(PicMeFormTests).Assembly.Location) });
      try
      {
        Start(home =>
        {
          // Listening on port 0 takes a free port, which is read and then released for the server.
          System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
          l.Start();
          server.SetData("port", ((System.Net.IPEndPoint)l.LocalEndpoint).Port.ToString());
          l.Stop();
          // The callback captures nothing and reads the port from its own domain's data, since it
          // runs in the other domain.
          server.DoCallBack(() => new PicMeServer.Server(new[] { "--port", (string)AppDomain.CurrentDomain.GetData("port"), "--user", "ann@x.org:pw:Ann:Lee" }));
          // Two registry values, devRestURL and devRegURL, point at the local server's /rest and
          // /reg paths.
          using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Valdazo\PicMe"))
            foreach (string name in new[] { "Rest", "Reg" })
              key.SetValue("dev" + name + "URL", "http://127.0.0.1:" + server.GetData("port") + "/" + name.ToLower());
          Directory.CreateDirectory(PicMeForm.ConfigurationPath);
          // The saved sign-in makes Start skip waiting for the start-up dialog.
          File.WriteAllText(Path.Combine(PicMeForm.ConfigurationPath, "contactProviderConfig.xml"),
            "<ContactProviderConfig><Email>ann@x.org</Email><PW>pw</PW></ContactProviderConfig>");
        });
        OpenHoliday();
        form.Invoke(new MethodInvoker(ToolButton("Order Prints").PerformClick));
        Control panel = null;
        Assert.True(Until(() => (panel = On(form, () => Find(form, "controlPanel").Controls.OfType<PicMeViewer.UI.OrderPrintsPanel>().FirstOrDefault())) != null));
        Func<string> subtotal = () => On(form, () => panel.Controls.OfType<Label>().Single().Text);
        Assert.True(Until(() => On(form, () => form.Viewer.CurrentView.Mode) == ViewMode.Order));
        Assert.Equal("Order subtotal: $0.00", subtotal());
        Func<string, Button> button = text => On(form, () => panel.Controls.OfType<Button>().Single(b => b.Text == text));
        form.Invoke(new MethodInvoker(button("Add to All").PerformClick));
        // Add to All puts one print on each of the two Holiday photos.
        Assert.Equal("Order subtotal: $0.58", subtotal());
        form.Invoke(new MethodInvoker(button("Clear").PerformClick));
        Assert.Equal("Order subtotal: $0.00", subtotal());
        form.Invoke(new MethodInvoker(button("Add to All").PerformClick));
        // BeginInvoke, since Check Out opens a dialog and a blocking call would wait on it.
        form.BeginInvoke(new MethodInvoker(button("Check Out").PerformClick));
        Form checkout = null;
        Assert.True(Until(() => (checkout = On(form, () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Order Prints"))) != null));
        form.Invoke(new MethodInvoker(((Button)checkout.CancelButton).PerformClick));
        // Cancelling the checkout keeps the order as it was.
        Assert.Equal("Order subtotal: $0.58", subtotal());
        form.Invoke(new MethodInvoker(ToolButton("Back").PerformClick));
        Assert.True(Until(() => On(form, () => form.Viewer.CurrentView.Mode == ViewMode.ItemBrowse && Find(form, "controlPanel").Controls.Count == 0)));
      }
      finally { AppDomain.Unload(server); }
    }

    [Fact]
    public void FolderMenuMakesANewFolderThatTheWatcherShowsAndRemovesIt()
    {
      Start();
      TreeNode holiday = Folder("Pictures", "Holiday");
      // Holiday is expanded first, so the new folder's node comes from the folder watcher alone
      form.Invoke(new MethodInvoker(holiday.Expand));
      Click(Tree(form), MouseButtons.Right, On(form, () => holiday.Bounds));
      form.BeginInvoke(new MethodInvoker(Popup("New Folder").PerformClick));
      Form dialog = null;
      Assert.True(Until(() => (dialog = Dialog(form)) != null));
      form.Invoke(new MethodInvoker(() => { dialog.Controls.OfType<TextBox>().Single().Text = "Trip"; ((Button)dialog.AcceptButton).PerformClick(); }));
      // The folder node's Tag holds its path on disk.
      string trip = Path.Combine((string)On(form, () => holiday.Tag), "Trip");
      Assert.True(Until(() => Directory.Exists(trip) && Children(holiday).Contains("Trip")));
      Click(Tree(form), MouseButtons.Right, On(form, () => Folder("Pictures", "Holiday", "Trip").Bounds));
      form.Invoke(new MethodInvoker(Popup("Remove Folder").PerformClick));
      Assert.DoesNotContain("Trip", Children(holiday));
      // Removing the folder records its path in ExcludedPaths.
      Assert.Contains(trip, FileProviderConfig.OpenFrom(Path.Combine(form.ConfigPath, "fileProviderConfig.xml")).ExcludedPaths);
    }

    [Fact]
    public void DroppingAPhotoOfAStackOnAFolderCopiesOneImageOrTheEntireStack()
    {
      Start(home => { Directory.CreateDirectory(Path.Combine(home, "Pictures", "Party")); Directory.CreateDirectory(Path.Combine(home, "Pictures", "Trip")); });
      ViewCollectionItem photo = OpenHoliday();
      foreach (string folder in new[] { "Party", "Trip" })
      {
        TreeNode target = Folder("Pictures", folder);
        form.Invoke(new MethodInvoker(() =>
        {
          // Builds drag data as the viewer would, adds the item itself under the
          // ViewCollectionItem type, and calls the protected OnDragDrop at a screen point 2 pixels
          // inside the target node.
          DataObject data = form.GetContentProvider(photo.ProviderID).GetDataObject(photo);
          data.SetData(typeof(ViewCollectionItem), photo);
          Point at = Tree(form).PointToScreen(new Point(target.Bounds.X + 2, target.Bounds.Y + 2));
          typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Tree(form), new object[] { new DragEventArgs(data, 0, at.X, at.Y, DragDropEffects.Copy, DragDropEffects.Copy) });
        }));
        // The drop shows a pop-up asking whether to copy one image or the whole stack.
        form.Invoke(new MethodInvoker(Popup(folder == "Party" ? "Copy One Image" : "Copy Entire Stack").PerformClick));
        string path = (string)On(form, () => target.Tag); // one image beside, the stack in a folder of its own
        // Paths are compared relative to the folder, keeping their leading separator. One image
        // lands directly in Party; the stack lands in a Holiday folder inside Trip.
        Assert.True(Until(() => Directory.GetFiles(path, "*", SearchOption.AllDirectories).Select(f => f.Substring(path.Length))
          .OrderBy(f => f).SequenceEqual(folder == "Party" ? new[] { "/" + Path.GetFileName(((FileEntry)photo).Name) } : new[] { "/Holiday/0.jpg", "/Holiday/1.jpg" })));
      }
    }

    [Fact]
    public void ImportThatClearsItsSourcesKeepsTwoPhotosOfOneName()
    {
      Start(home => new Bitmap(48, 64).Save(Path.Combine(Directory.CreateDirectory(Path.Combine(home, "Pictures", "Party")).FullName, "0.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg));
      ViewCollection stack = Stack("Holiday");
      ViewCollectionItem holiday = On(form, () => stack.Items.Single(i => i.Name.EndsWith("0.jpg")));
      stack = Stack("Party");
      ViewCollectionItem party = On(form, () => stack.Items.Single());
      string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      // Both sources are named 0.jpg; passing true clears the sources once they are imported.
      form.ItemImporter.ImportCollections(new[] { holiday, party }, target, true);
      Assert.True(Until(() => !File.Exists(((FileEntry)holiday).Name) && !File.Exists(((FileEntry)party).Name)));
      // Widths of 48 and 64 show that both photos were kept under different names.
      Assert.Equal(new[] { 48, 64 }, Directory.GetFiles(target).Select(f => { using (Image i = Image.FromFile(f)) return i.Width; }).OrderBy(w => w));
    }

    [Fact]
    public void AFolderShowsItsPhotoFoldersAsStacksAndTakesInNewPhotos()
    {
      Start();
      TreeNode pictures = Folder("Pictures");
      Select(pictures);
      // The text before the first space is the group title, which is dropped.
      Assert.Equal(new[] { "Holiday(2)" }, Shown(pictures).Select(g => g.Substring(g.IndexOf(' ') + 1)).ToArray());
      // A third photo written into Holiday must show up without any further action.
      new System.Drawing.Bitmap(64, 48).Save(Path.Combine((string)On(form, () => pictures.Tag), "Holiday", "2.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
      Assert.True(Until(() => Shown(pictures).Single().EndsWith("Holiday(3)")));
    }

    // A card with a PNG icon (a palette image) in its picMeDevice.xml, loop-mounted under /media (needs root)
    [Fact]
    public void CardWithAPngIconIsListedUnderCamerasAndDevicesAndGoesWhenUnmounted()
    {
      Start();
      // src holds the card's files, img is the disk image built from them, and card is the mount
      // point under /media.
      string src = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), img = src + ".img", card = "/media/" + Path.GetFileName(src);
      Directory.CreateDirectory(src);
      MemoryStream png = new MemoryStream();
      // A 4-bit indexed bitmap saves as a palette PNG.
      new Bitmap(32, 32, System.Drawing.Imaging.PixelFormat.Format4bppIndexed).Save(png, System.Drawing.Imaging.ImageFormat.Png);
      new DeviceProvider.PicMeDevice { DefaultName = "Frame", Icon = png.ToArray() }.SaveAs(Path.Combine(src, "picMeDevice.xml"));
      TreeNode devices = On(form, () => Tree(form).Nodes.Cast<TreeNode>().First(n => n.Text == "Cameras and Devices"));
      Func<bool> listed = () => Children(devices).Contains("Frame");
      // Makes a 2 MB ext2 image filled from src and mounts it as a loop device at card.
      DeviceTests.Sh("truncate -s 2M " + img + " && mkfs.ext2 -q -d " + src + " " + img + " && mkdir " + card + " && mount -o loop " + img + " " + card);
      try { Assert.True(Until(listed)); }
      finally { DeviceTests.Sh("umount " + card + "; rm -r " + img + " " + card); }
      Assert.True(Until(() => !listed()));
    }
  }
}
