using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace PicMeUtils
{
    /// <summary>
    /// Conversions between bytes, images and icons, and fitting of images into rectangles.
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// Null when the bytes are not an image. The stream stays with the image, as GDI+ needs.
        /// </summary>
        public static Image ConvertToImage(byte[] bytes)
        {
            try
            {
                return Image.FromStream(new MemoryStream(bytes));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// PNG for images with an alpha channel, JPEG for the rest.
        /// </summary>
        public static byte[] ConvertToBytes(Image img)
        {
            MemoryStream strm = new MemoryStream();
            img.Save(strm, HasAlpha(img) ? ImageFormat.Png : ImageFormat.Jpeg);
            return strm.ToArray();
        }

        /// <summary>
        /// A .ico file, or any other image made into an icon; null without bytes.
        /// </summary>
        public static Icon ConvertToIcon(byte[] bytes)
        {
            if (bytes == null)
                return null;
            try
            {
                return new Icon(new MemoryStream(bytes));
            }
            catch (ArgumentException)
            {
                // Copied into a 32 bpp bitmap first: under Mono an icon made from an indexed-colour image cannot be drawn.
                using (Bitmap img = new Bitmap(new MemoryStream(bytes)))
                using (Bitmap bmp = new Bitmap(img))
                    return Icon.FromHandle(bmp.GetHicon());
            }
        }

        /// <summary>
        /// The largest size with src's aspect ratio that fits within bounds.
        /// </summary>
        public static Size CompatibleSize(Size src, Size bounds)
        {
            double scale = Math.Min((double)bounds.Width / src.Width, (double)bounds.Height / src.Height);
            return new Size(Math.Max(1, (int)Math.Round(src.Width * scale)), Math.Max(1, (int)Math.Round(src.Height * scale)));
        }

        public static Size CompatibleSize(ref Image img, Size bounds)
        {
            return CompatibleSize(img.Size, bounds);
        }

        public static void ScaleImage(ref Image img, ref Rectangle rect)
        {
            RectangleF r = rect;
            ScaleImage(ref img, ref r, true);
            rect = Rectangle.Round(r);
        }

        public static void ScaleImage(ref Image img, ref RectangleF rect)
        {
            ScaleImage(ref img, ref rect, true);
        }

        /// <summary>
        /// Replaces img with a new image fitted into rect, and rect with the fitted rectangle
        /// centred in it. The caller's image is left as it is. Without enlarge, an image that
        /// already fits keeps its size.
        /// </summary>
        public static void ScaleImage(ref Image img, ref RectangleF rect, bool enlarge)
        {
            Size size = CompatibleSize(img.Size, Size.Round(rect.Size));
            if (!enlarge && size.Width > img.Width)
                size = img.Size;
            img = Redraw(img, size);
            rect = new RectangleF(rect.X + (rect.Width - size.Width) / 2, rect.Y + (rect.Height - size.Height) / 2, size.Width, size.Height);
        }

        /// <summary>
        /// Replaces img with a copy framed in white inside a grey outline.
        /// </summary>
        public static void AddBorder(ref Image img)
        {
            Image framed = Redraw(img, img.Size);
            using (Graphics g = Graphics.FromImage(framed))
            {
                g.DrawRectangle(Pens.Gray, 0, 0, img.Width - 1, img.Height - 1);
                g.DrawRectangle(Pens.White, 1, 1, img.Width - 3, img.Height - 3);
                g.DrawRectangle(Pens.White, 2, 2, img.Width - 5, img.Height - 5);
            }
            img = framed;
        }

        /// <summary>
        /// The image and the open stream it reads from, which the caller closes; null for both
        /// when the file cannot be read as an image.
        /// </summary>
        public static Image GetImage(string path, out Stream stream)
        {
            stream = null;
            try
            {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                return Image.FromStream(stream);
            }
            catch (Exception)
            {
                if (stream != null) stream.Close();
                stream = null;
                return null;
            }
        }

        /// <summary>
        /// The file's image fitted into size, or null when it cannot be read. Every caller passes
        /// 0 for the last argument, whose meaning is unknown, so it is not used.
        /// </summary>
        public static Image GetThumbnailImage(string path, Size size, int unused)
        {
            Stream stream;
            Image img = GetImage(path, out stream);
            if (img == null) return null;
            using (stream)
            using (img)
                return Redraw(img, CompatibleSize(img.Size, size));
        }

        private static Image Redraw(Image img, Size size)
        {
            Bitmap bmp = new Bitmap(size.Width, size.Height,
                HasAlpha(img) ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bmp))
            using (ImageAttributes attr = new ImageAttributes())
            {
                // Tiling stops the edge pixels from being blended with the transparent outside.
                attr.SetWrapMode(WrapMode.TileFlipXY);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(img, new Rectangle(0, 0, size.Width, size.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attr);
            }
            return bmp;
        }

        private static bool HasAlpha(Image img)
        {
            return (img.Flags & (int)ImageFlags.HasAlpha) != 0;
        }
    }
}
