/*
 * Draws a RadioButton whose round glyph comes from a shared skin image over the standard painting.
 * Mouse handlers keep a State field and invalidate. OnPaint combines that field with the enabled
 * and checked flags into an image index and draws the glyph in a square at the left or right edge.
 */
namespace Valdazo.Skins
{
  using System;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Drawing.Text;
  using System.Windows.Forms;
  
  public class SkinRadioButton : RadioButton
  {
    private State state = State.Normal;
    
    public SkinRadioButton()
    {
      this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      // A transparent back colour lets the parent show through around the glyph and text.
      this.BackColor = System.Drawing.Color.Transparent;
    }

    protected override void OnMouseEnter(EventArgs e)
    {
      this.state = State.MouseOver;
      this.Invalidate();
      base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      this.state = State.Normal;
      this.Invalidate();
      base.OnMouseLeave(e);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      // Non-left presses return before the base call and leave the state unchanged.
      if((e.Button & MouseButtons.Left) != MouseButtons.Left)
        return;
      this.state = State.MouseDown;
      this.Invalidate();
      base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      if((e.Button & MouseButtons.Left) == MouseButtons.Left)
        this.state = State.Normal;
      this.Invalidate();
      base.OnMouseUp(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      #region Exception Guard
      try
      {
      #endregion
        if(SkinImage.radiobutton.img == null)
        {
          base.OnPaint(e);
          return;
        }
        int i = (int) this.state;
        if(!this.Enabled)
          i = (int) State.Disable;
        // Checked selects the second block of four images; an enabled, hovered, checked button
        // gives 2 + 4 = 6.
        if(this.Checked == true)
          i += 4;
        Rectangle r = this.ClientRectangle;
        Graphics gr = e.Graphics;
        // The stock painting runs first, so the skin glyph drawn next covers its circle.
        base.OnPaint(e);
        int size = SystemInformation.MenuCheckSize.Width;
        // The glyph square is centred vertically; any alignment other than MiddleLeft places it
        // flush with the right edge.
        if(this.CheckAlign == ContentAlignment.MiddleLeft)
          r = Rectangle.FromLTRB(0, (r.Height-size)/2, size, (r.Height+size)/2);
        else
          r = Rectangle.FromLTRB(r.Right-size-1, (r.Height-size)/2, r.Right, (r.Height+size)/2);
        SkinDraw.DrawScaled(gr, SkinImage.radiobutton, r, i);
      #region Exception Guard
      }
      catch(Exception exception)
      {
        // On any painting error, the message is written to the console and the standard painting
        // is drawn again.
        Console.WriteLine(exception.Message);
        base.OnPaint(e);
      }
      #endregion
    }
  }
}
