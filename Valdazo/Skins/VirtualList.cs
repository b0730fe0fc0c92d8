/*
 * Shows only the rows that fit. Each fill disposes every row control and asks the GetVirtualItem
 * handler for new ones from the scroll position down until the height is filled. Scrolling,
 * resizing and a new NumberOfItems all refill.
 */
namespace Valdazo.Skins
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// A list of NumberOfItems rows that asks for the control of a row through GetVirtualItem only
  /// while the row is in view; the scroll bar picks the first row shown.
  /// </summary>
  public class VirtualList : Control
  {
    public delegate Control GetVirtualItemDelegate(int nItem);

    public event GetVirtualItemDelegate GetVirtualItem;

    private int _numberOfItems;
    /// <summary>
    /// Blocks re-entry, since setting the scroll bar's Maximum or LargeChange inside FillRows can
    /// move Value and raise ValueChanged.
    /// </summary>
    private bool _filling;
    private VScrollBar _scrollBar = new VScrollBar();

    public VirtualList()
    {
      _scrollBar.Dock = DockStyle.Right;
      _scrollBar.ValueChanged += delegate { this.FillRows(); };
      this.Controls.Add(_scrollBar);
    }

    public int NumberOfItems
    {
      get { return _numberOfItems; }
      set
      {
        _numberOfItems = value;
        _scrollBar.Value = 0;
        this.FillRows();
      }
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      this.FillRows();
    }

    private void FillRows()
    {
      if (_filling || GetVirtualItem == null)
        return;
      _filling = true;
      // Goes backwards because disposing a row removes it from Controls, which shifts later
      // indices; the scroll bar is kept.
      for (int i = this.Controls.Count - 1; i >= 0; i--)
      {
        if (this.Controls[i] != _scrollBar)
          this.Controls[i].Dispose();
      }
      int y = 0;
      int shown = 0;
      for (int n = _scrollBar.Value; n < _numberOfItems && y < this.Height; n++, shown++)
      {
        Control row = GetVirtualItem(n);
        row.Location = new Point(0, y);
        row.Width = this.Width - _scrollBar.Width;
        this.Controls.Add(row);
        y += row.Height;
      }
      _scrollBar.Maximum = Math.Max(0, _numberOfItems - 1);
      // Counts only whole rows. For example, a height of 100 with 30-pixel rows places four rows;
      // y reaches 120, more than 100, so the clipped fourth row is left out and LargeChange is 3.
      _scrollBar.LargeChange = Math.Max(1, y > this.Height ? shown - 1 : shown);
      _filling = false;
    }
  }
}
