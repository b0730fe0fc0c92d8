using System.Drawing;
using System.Windows.Forms;
using Valdazo.Skins;

namespace PicMe.UI
{
    /// <summary>
    /// The command bar above the viewer. Buttons are added without a position: each is sized to
    /// its image and text and placed in a row, left-aligned ones from the left end, the ones
    /// anchored right from the right end.
    /// </summary>
    class PicMeToolBar : GradientPanel
    {
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            ArrangeButtons();
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            ArrangeButtons();
        }

        private void ArrangeButtons()
        {
            int left = 4;
            int right = Width - 4;
            foreach (Control ctrl in Controls)
            {
                Button btn = ctrl as Button;
                if (btn == null)
                    continue;
                int imageWidth = btn.Image != null ? btn.Image.Width + 4 : 0;
                btn.ImageAlign = ContentAlignment.MiddleLeft;
                btn.TextAlign = imageWidth > 0 ? ContentAlignment.MiddleRight : ContentAlignment.MiddleCenter;
                btn.Size = new Size(imageWidth + TextRenderer.MeasureText(btn.Text, btn.Font).Width + 16, Height - 8);
                if ((btn.Anchor & AnchorStyles.Right) == AnchorStyles.Right)
                {
                    right -= btn.Width + 4;
                    btn.Location = new Point(right, 4);
                }
                else
                {
                    btn.Location = new Point(left, 4);
                    left += btn.Width + 4;
                }
            }
        }
    }
}
