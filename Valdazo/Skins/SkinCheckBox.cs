/*
 * Draws a CheckBox whose box glyph comes from a shared skin image, while the standard control
 * still paints the rest. Mouse handlers keep a State field and invalidate. OnPaint combines that
 * field with the enabled flag and the check state into an image index, then draws the glyph over a
 * square at the left or right edge.
 */
namespace Valdazo.Skins
{
  using System;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Drawing.Text;
  using System.Windows.Forms;
  
  public class SkinCheckBox : CheckBox
  {
    private State _state = State.Normal;
    
    public SkinCheckBox()
    {
      this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      // A transparent back colour lets the parent show through around the glyph and text.
      this.BackColor = System.Drawing.Color.Transparent;
    }

    protected override void OnMouseEnter(EventArgs e)
    {
      this._state = State.MouseOver;
      this.Invalidate();
      base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      this._state = State.Normal;
      this.Invalidate();
      base.OnMouseLeave(e);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      // Non-left presses return before the base call and leave the state unchanged.
      if((e.Button & MouseButtons.Left) != MouseButtons.Left)
        return;
      this._state = State.MouseDown;
      this.Invalidate();
      base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      if((e.Button & MouseButtons.Left) == MouseButtons.Left)
        this._state = State.Normal;
      this.Invalidate();
      base.OnMouseUp(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      #region Exception Guard
      try
      {
      #endregion
        if(SkinImage.checkbox.img == null)
        {
          base.OnPaint(e);
          return;
        }

        this.InvokePaintBackground(this, new PaintEventArgs(e.Graphics, this.ClientRectangle));

        int i = (int) this._state;
        if(!this.Enabled)
          i = (int) State.Disable;
        // Each check state selects its own block of four images: unchecked 1 to 4, checked 5 to 8,
        // indeterminate 9 to 12; a disabled, checked box gives 4 + 4 = 8.
        if(this.CheckState == CheckState.Checked)
          i += 4;
        if(this.CheckState == CheckState.Indeterminate)
          i += 8;
        Rectangle r = this.ClientRectangle;
        Graphics gr = e.Graphics;
        // Standard painting draws the text and the stock box first, and the skin glyph drawn below
        // then covers the box area.
        base.OnPaint(e);
        int size = SystemInformation.MenuCheckSize.Width;
        // The glyph is a square centred vertically; with a height of 20 and a size of 13, it spans
        // y 3 to 16. Any alignment other than MiddleLeft puts it at the right edge.
        if(this.CheckAlign == ContentAlignment.MiddleLeft)
          r = Rectangle.FromLTRB(0, (r.Height-size)/2, size, (r.Height+size)/2);
        else
          r = Rectangle.FromLTRB(r.Right-size-1, (r.Height-size)/2, r.Right, (r.Height+size)/2);
        SkinDraw.DrawScaled(gr, SkinImage.checkbox, r, i);
      #region Exception Guard
      }
      catch(Exception exception)
      {
        Console.WriteLine(exception.Message);
        base.OnPaint(e);
      }
      #endregion
    }
  }
}
