namespace Valdazo.Skins
{
  using System.Drawing;

  /// <summary>
  /// Draws frames of a SkinImage strip and aligns content within a rectangle.
  /// </summary>
  internal class SkinDraw
  {
    private static Rectangle Frame(SkinImage skin, int frame)
    {
      int width = skin.img.Width / skin.frames;
      return new Rectangle((frame - 1) * width, 0, width, skin.img.Height);
    }

    /// <summary>
    /// Draws frame number frame of the strip scaled into r.
    /// </summary>
    public static void DrawScaled(Graphics gr, SkinImage skin, Rectangle r, int frame)
    {
      gr.DrawImage(skin.img, r, Frame(skin, frame), GraphicsUnit.Pixel);
    }

    /// <summary>
    /// Draws frame number frame of the strip into r, keeping its corners and stretching its
    /// edges and middle.
    /// </summary>
    public static void DrawKeepingEdges(Graphics gr, SkinImage skin, Rectangle r, int frame)
    {
      Rectangle src = Frame(skin, frame);
      int e = skin.edge;
      int[] sx = { src.Left, src.Left + e, src.Right - e, src.Right };
      int[] sy = { src.Top, src.Top + e, src.Bottom - e, src.Bottom };
      int[] dx = { r.Left, r.Left + e, r.Right - e, r.Right };
      int[] dy = { r.Top, r.Top + e, r.Bottom - e, r.Bottom };
      for(int y = 0; y < 3; y++)
        for(int x = 0; x < 3; x++)
          if(dx[x + 1] > dx[x] && dy[y + 1] > dy[y])
            gr.DrawImage(skin.img,
              Rectangle.FromLTRB(dx[x], dy[y], dx[x + 1], dy[y + 1]),
              Rectangle.FromLTRB(sx[x], sy[y], sx[x + 1], sy[y + 1]),
              GraphicsUnit.Pixel);
    }

    /// <summary>
    /// Places a box of the given size left, centred or right within r, as the alignment says.
    /// </summary>
    public static Rectangle HAlignWithin(Size size, Rectangle r, ContentAlignment align)
    {
      if((align & (ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter)) != 0)
        r.X += (r.Width - size.Width) / 2;
      else if((align & (ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight)) != 0)
        r.X = r.Right - size.Width;
      r.Width = size.Width;
      return r;
    }

    /// <summary>
    /// Places a box of the given size at the top, middle or bottom of r, as the alignment says.
    /// </summary>
    public static Rectangle VAlignWithin(Size size, Rectangle r, ContentAlignment align)
    {
      if((align & (ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight)) != 0)
        r.Y += (r.Height - size.Height) / 2;
      else if((align & (ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight)) != 0)
        r.Y = r.Bottom - size.Height;
      r.Height = size.Height;
      return r;
    }
  }
}
