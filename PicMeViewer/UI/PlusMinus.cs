/*
 * Loads plus and minus images from embedded resources and places them side by side below the
 * centre of a parent rectangle. Draw and HitTest both get their rectangles from GetRects, so what
 * is drawn and what is clickable always match.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace PicMeViewer.UI
{
    public class PlusMinus
    {
        Image _plus;
        Image _minus;

        public enum HitResult
        {
            None,
            Plus,
            Minus
        }

        public PlusMinus ()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            Stream logoStreamPlus = asm.GetManifestResourceStream("PicMeViewer.UI.plus.png");
            Stream logoStreamMinus = asm.GetManifestResourceStream("PicMeViewer.UI.minus.png");

            _plus = Image.FromStream(logoStreamPlus);
            _minus = Image.FromStream(logoStreamMinus);
        }

        public void Draw(Graphics g, Rectangle parentRect)
        {
            Rectangle plusRect = new Rectangle();
            Rectangle minusRect = new Rectangle();
            GetRects(parentRect, out plusRect, out minusRect);

            // Drawn at natural size, so the images are not scaled to fit the parent.
            g.DrawImageUnscaled(_minus, minusRect);
            g.DrawImageUnscaled(_plus, plusRect);
        }

        private void GetRects(Rectangle parentRect, out Rectangle plusRect, out Rectangle minusRect)
        {
            Point centerPoint = new Point(parentRect.Location.X + parentRect.Width / 2, parentRect.Location.Y + parentRect.Height / 2);
            // The pair sits a sixth of the height below the centre; minus ends half its width left
            // of centre and plus starts half its width right of it. With a 120x60 parent at 0,0
            // and 16-pixel images, y is 40, minus spans x 36 to 52 and plus starts at 68.
            int y = centerPoint.Y + parentRect.Height / 6;

            minusRect = new Rectangle(centerPoint.X - _minus.Width - _minus.Width / 2, y, _minus.Width, _minus.Height);
            plusRect = new Rectangle(centerPoint.X + _plus.Width / 2, y, _plus.Width, _plus.Height);
        }

        public HitResult HitTest(Rectangle parentRect, Point point)
        {
            Rectangle plusRect = new Rectangle();
            Rectangle minusRect = new Rectangle();
            GetRects(parentRect, out plusRect, out minusRect);

            if (plusRect.Contains(point))
            {
                return HitResult.Plus;
            }
            if (minusRect.Contains(point))
            {
                return HitResult.Minus;
            }
            // Points outside both images give None.
            return HitResult.None;
        }
    }
}
