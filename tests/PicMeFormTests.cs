using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LocalFileProvider;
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
      string home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), pictures = Path.Combine(home, "Pictures");
      Directory.CreateDirectory(Path.Combine(pictures, "Holiday"));
      for (int i = 0; i < 2; i++)
        new System.Drawing.Bitmap(64, 48).Save(Path.Combine(pictures, "Holiday", i + ".jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
      Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
      Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", pictures);
      if (setUp != null) setUp(home);
      form = On(UI, () => { PicMeForm f = new PicMeForm(); f.Show(); return f; });
      Form login = null;
      Assert.True(Until(() => (login = Dialog(form)) != null));
      login.Invoke(new MethodInvoker(((Button)login.CancelButton).PerformClick));
    }

    public void Dispose() { if (form != null) ((ThumbnailCache.ThumbnailCache)form.ThumbnailCache).Close(); }

    // The sign-in at start, or the dialog a command opens
    static Form Dialog(PicMeForm form) { return On(form, () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Owner == form && f.Visible)); }

    static T On<T>(Control c, Func<T> f) { return (T)c.Invoke(f); }

    static bool Until(Func<bool> done)
    {
      for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
      return done();
    }

    static TreeView Tree(PicMeForm form) { return (TreeView)form.Controls.Find("treeViewContent", true)[0]; }

    [Fact]
    public void StartRegistersTheProvidersInOrderAndShowsFilesOnThisPC()
    {
      Start();
      TreeView tree = Tree(form);
      Assert.Equal(new[] { "Files on this PC", "", "Friends and Groups", "", "Online Services", "", "Cameras and Devices" },
        On(form, () => tree.Nodes.Cast<TreeNode>().Take(7).Select(n => n.Text).ToArray()));
      Assert.Same(tree.Nodes[0], On(form, () => tree.SelectedNode));
      Assert.True(Until(() => On(form, () => form.Viewer.CurrentView.Node == tree.Nodes[0] &&
        form.Viewer.CurrentView.Groups.SelectMany(g => g.Collections).Any(c => c.Name == "Holiday" && c.Items.Length == 2))));
    }

    [Fact]
    public void FileMenuAddsAFolderOfPhotos()
    {
      string other = null;
      Start(home =>
      {
        other = Directory.CreateDirectory(Path.Combine(home, "Other")).FullName;
        FileProviderConfig c = FileProviderConfig.OpenFrom(Path.Combine(PicMeForm.ConfigurationPath, "fileProviderConfig.xml"));
        c.IncludedPaths = new[] { other };
        c.Save();
      });
      TreeNode files = On(form, () => Tree(form).Nodes[0]);
      ToolStripMenuItem add = On(form, () => ((ToolStripMenuItem)form.MainMenuStrip.Items["fileMenuItem"]).DropDownItems
        .OfType<ToolStripMenuItem>().First(i => i.Text == "Add an existing folder of photos"));
      form.BeginInvoke(new MethodInvoker(add.PerformClick));
      Form dialog = null;
      Assert.True(Until(() => (dialog = Dialog(form)) != null));
      form.Invoke(new MethodInvoker(((Button)dialog.AcceptButton).PerformClick));
      Assert.True(Until(() => On(form, () => files.Nodes.Count) == 2)); // other, then My Pictures
      Assert.Equal(new[] { other, Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) }, FileProviderConfig.OpenFrom(Path.Combine(form.ConfigPath, "fileProviderConfig.xml")).IncludedPaths);
    }

    [Fact]
    public void BackCopyAndShareComeWithOnePhotoAndBackLeavesIt()
    {
      Start();
      Control viewer = (Control)form.Viewer, toolbar = form.Controls.Find("picMeToolBar1", true)[0];
      ToolStripItemCollection menus = form.MainMenuStrip.Items;
      Func<string[]> commands = () => On(form, () => toolbar.Controls.Cast<Control>().Select(b => b.Text)
        .Concat(menus.OfType<ToolStripMenuItem>().Where(i => i.Text == "&Tools").SelectMany(i => i.DropDownItems.Cast<ToolStripItem>()).Select(i => i.Text))
        .Intersect(new[] { "Back", "Copy", "Share", "&Import Photos", "Share Photo" }).OrderBy(t => t).ToArray());
      ViewCollection stack = null;
      Assert.True(Until(() => (stack = On(form, () => form.Viewer.CurrentView.Groups.SelectMany(g => g.Collections)
        .FirstOrDefault(c => c.Name == "Holiday" && !c.Rect.IsEmpty))) != null));
      Assert.Empty(commands());
      form.Invoke(new MethodInvoker(() => typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
        .Invoke(viewer, new object[] { new MouseEventArgs(MouseButtons.Left, 1, stack.Rect.X + stack.Rect.Width / 2, stack.Rect.Y + stack.Rect.Height / 2, 0) })));
      Assert.True(Until(() => On(form, () => form.Viewer.CurrentView.Mode) == ViewMode.ItemBrowse));
      Assert.Equal(new[] { "&Import Photos", "Back", "Copy", "Share", "Share Photo" }, commands());
      form.Invoke(new MethodInvoker(toolbar.Controls.Cast<Button>().First(b => b.Text == "Back").PerformClick));
      Assert.True(Until(() => commands().Length == 0));
      Assert.Equal(ViewMode.CollectionBrowse, On(form, () => form.Viewer.CurrentView.Mode));
    }
  }
}
