/*
 * Draws a Windows Forms button from a shared skin image in place of the standard look. Mouse
 * handlers record a hover, press or normal State in a field and invalidate. OnPaint turns that
 * field, focus and the enabled flag into an image index, draws the skinned frame, then lays the
 * optional image and the text inside a padded rectangle. When no skin image is loaded, it falls
 * back to standard painting.
 */
namespace Valdazo.Skins
{
  using System;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Drawing.Text;
  using System.Windows.Forms;
  
  public class SkinButton : Button
  {
    /// <summary>
    /// The current mouse state; its integer value becomes the index into the button skin image, so
    /// it must hold one of the State values.
    /// </summary>
    private State _state = State.Normal;
    
    public SkinButton()
    {
      #region Exception Guard
      try
      {
      #endregion
        this.SetStyle(
          ControlStyles.DoubleBuffer |
          ControlStyles.AllPaintingInWmPaint |
          ControlStyles.UserPaint |
          ControlStyles.SupportsTransparentBackColor |
          ControlStyles.StandardDoubleClick |
          ControlStyles.Selectable, 
          true);
        // This second call turns StandardDoubleClick back off, so in the end the button raises no
        // standard double-click.
        this.SetStyle(ControlStyles.StandardDoubleClick, false);
        // The skin is drawn to the full client rectangle, so a resize has to repaint the whole
        // face.
        this.ResizeRedraw = true;
      #region Exception Guard
      }
      catch
      {
      }
      #endregion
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
      // Only a left press shows the pressed image; other buttons return before the base call and
      // so also skip the base handling.
      if((e.Button & MouseButtons.Left) != MouseButtons.Left)
        return;
      this._state = State.MouseDown;
      this.Invalidate();
      base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      // Every release repaints, but only a left release resets the state to Normal.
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
        // With no button skin image loaded, the standard button painting is used instead.
        if(SkinImage.button.img == null)
        {
          base.OnPaint(e);
          return;
        }
        // For example, a focused, enabled button at rest starts at Normal (1) and becomes Default
        // (5); while pressed it stays MouseDown (3); when disabled it is always Disable (4), which
        // overrides both.
        int i = (int) this._state;
        if(this.Focused && this._state != State.MouseDown)
          i = (int) State.Default;
        if(!this.Enabled)
          i = (int) State.Disable;
        Rectangle r = this.ClientRectangle;
        Graphics gr = e.Graphics;
        // The background goes down before the skin image, so the frame is drawn on top of it.
        this.InvokePaintBackground(this, new PaintEventArgs(e.Graphics, this.ClientRectangle));
        SkinDraw.DrawKeepingEdges(gr, SkinImage.button, r, i);

        // Find the image, if possible
        Image img = null;
        // image stays Size.Empty when there is no picture, and the area test below treats that as
        // nothing to draw.
        Size image = Size.Empty, text;

        // The Image property takes precedence over an ImageList entry.
        if(this.Image != null)
          img = this.Image;
        else if(this.ImageList != null && this.ImageIndex != -1)
          img = this.ImageList.Images[this.ImageIndex];

        if( img != null )
        {
          image.Width = img.Width;
          image.Height = img.Height;
        }

        using(StringFormat format = new StringFormat())
        {
          format.HotkeyPrefix = HotkeyPrefix.Show;
          // The text is measured against the full client size with hotkey prefixes shown, matching
          // the format later used to draw it.
          text = Size.Ceiling(gr.MeasureString(this.Text, this.Font, new SizeF((float) r.Width, (float) r.Height), format));
        }

        // This pads the layout area by 5 on the left and right and by 4 on the top and bottom; a
        // 75x23 button leaves a 65x15 area at (5,4).
        r.Inflate(-5, -4);

        // A zero width or height gives a zero product, so the image is skipped.
        if(image.Width*image.Height != 0)
        {
          Rectangle aligner = r;
          aligner = SkinDraw.HAlignWithin(image, aligner, this.ImageAlign);
          aligner = SkinDraw.VAlignWithin(image, aligner, this.ImageAlign);

          if(!this.Enabled)
            ControlPaint.DrawImageDisabled(gr, img, aligner.Left, aligner.Top, this.BackColor);
          else
            gr.DrawImage(img, aligner.Left, aligner.Top, img.Width, img.Height);
        }

        Rectangle textRect = r;
        // Text and image are aligned separately within the same padded area, so they can overlap
        // when their alignments match.
        textRect = SkinDraw.HAlignWithin(text, textRect, this.TextAlign);
        textRect = SkinDraw.VAlignWithin(text, textRect, this.TextAlign);
        StringFormat stringFormat = new StringFormat();
        stringFormat.HotkeyPrefix = HotkeyPrefix.Show;
        if(this.RightToLeft == RightToLeft.Yes)
          stringFormat.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
        Brush textBrush;
        if( !this.Enabled ) 
          textBrush = new SolidBrush( SystemColors.GrayText );
        else
          textBrush = new SolidBrush( this.ForeColor );
        gr.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
        gr.DrawString(this.Text, this.Font, textBrush, textRect, stringFormat);
        textBrush.Dispose();
      #region Exception Guard
      }
      catch(Exception exception)
      {
        // On any painting error, the message goes to the console and the standard button paint is
        // drawn in its place.
        Console.WriteLine(exception.Message);
        base.OnPaint(e);
      }
      #endregion
    }
  }
}
