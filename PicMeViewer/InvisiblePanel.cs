using System.Windows.Forms;

namespace PicMeViewer
{
    /// <summary>
    /// Summary description for InvisiblePanel.
    /// 
    /// Invisible panels are used to get around the PNG / Transparency issues in .NET.  There are some
    /// things that can set this panel to be transparent during a BitBlit.
    /// </summary>
    internal class InvisiblePanel : Panel
    {
        public InvisiblePanel()
        {
            this.SetStyle(ControlStyles.UserPaint, true);
            // AllPaintingInWmPaint together with the empty OnPaintBackground means WM_ERASEBKGND
            // never clears the area.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // don't do anything here.
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // don't do anything here.
        }
    }
}
