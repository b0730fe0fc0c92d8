/*
 * Paints a Panel's background as a linear gradient between two colours at a chosen angle, and
 * repaints whenever any of the three is set.
 */
namespace Valdazo.Skins
{
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Windows.Forms;

  /// <summary>
  /// A panel whose background is a linear gradient from Color1 to Color2 at ColorAngle degrees
  /// (90 runs from top to bottom).
  /// </summary>
  public class GradientPanel : Panel
  {
    private Color _color1 = SystemColors.Control;
    private Color _color2 = SystemColors.Control;
    private float _colorAngle;

    public GradientPanel()
    {
      // ResizeRedraw repaints the whole gradient on resize, since its span follows the client
      // size, and double buffering avoids flicker.
      this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
    }

    public Color Color1
    {
      get { return _color1; }
      set { _color1 = value; this.Invalidate(); }
    }

    public Color Color2
    {
      get { return _color2; }
      set { _color2 = value; this.Invalidate(); }
    }

    public float ColorAngle
    {
      get { return _colorAngle; }
      set { _colorAngle = value; this.Invalidate(); }
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
      // A zero-width or zero-height rectangle cannot make a LinearGradientBrush, so a collapsed
      // panel paints nothing.
      if(this.ClientRectangle.Width == 0 || this.ClientRectangle.Height == 0)
        return;
      using(LinearGradientBrush brush = new LinearGradientBrush(this.ClientRectangle, _color1, _color2, _colorAngle))
        e.Graphics.FillRectangle(brush, this.ClientRectangle);
    }
  }
}
