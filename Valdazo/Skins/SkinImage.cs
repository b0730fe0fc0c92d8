namespace Valdazo.Skins
{
  using System.Drawing;

  /// <summary>
  /// A strip of equally wide frames, side by side, that the skinned controls draw from; frame
  /// indices start at 1. Edge is the border width kept unstretched when a frame is stretched.
  /// </summary>
  internal class SkinImage
  {
    public static SkinImage button = new SkinImage("button.png", 5, 3);
    public static SkinImage checkbox = new SkinImage("checkbox.png", 12, 0);
    public static SkinImage radiobutton = new SkinImage("radiobutton.png", 12, 0);

    public Image img;
    public int frames;
    public int edge;

    private SkinImage(string name, int frames, int edge)
    {
      this.img = new Bitmap(typeof(SkinImage), name);
      this.frames = frames;
      this.edge = edge;
    }
  }
}
