/*
 * A user control lists the items of an order below a header link and reports when any item
 * changes. The constructor stores the framework, order provider and item array, then builds the
 * designer layout. On Load, a virtual list is placed under the link and builds one item control
 * per row on request; each item control's changes are forwarded through the OrderChanged event.
 * Clicking the link opens a modal information dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PicMeFramework;
using Valdazo.Skins;

namespace ContactProvider.UI {
  public class ReviewCartControl : UserControl {
    public delegate void OrderChangedDelegate();

    private VirtualList _objectList;
    private IFramework _framework;
    private IOrderProvider _orderProvider;
    private OrderItem[] _orderItems;

    private IContainer components = null;
    private LinkLabel linkLabel1;

    public event OrderChangedDelegate OrderChanged;

    public ReviewCartControl(IFramework framework, IOrderProvider orderProvider, OrderItem[] orderItems) {
      this._orderItems = orderItems;
      this._framework = framework;
      this._orderProvider = orderProvider;
      // This must run before Load: it creates linkLabel1, which the Load handler uses for
      // placement, and it hooks that handler.
      InitializeComponent();
    }

    private void ReviewCartControl_Load(object sender, EventArgs e) {
      _objectList = new VirtualList();
      _objectList.Width = this.Width;
      // The list fills the space under the label with a 5-pixel gap: at the designer size of 382,
      // with the label ending at 37 (4 + 33), the list gets height 340 at y 42.
      _objectList.Height = this.Height - linkLabel1.Bottom - 5;
      _objectList.Location = new Point(0, linkLabel1.Bottom + 5);
      // Without a bottom anchor, the width follows resizing but the height stays as set at load.
      _objectList.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
      _objectList.GetVirtualItem += new VirtualList.GetVirtualItemDelegate(_objectList_GetVirtualItem);
      // The row count is taken from the array once, at load.
      _objectList.NumberOfItems = _orderItems.Length;
      this.Controls.Add(_objectList);
    }

    Control _objectList_GetVirtualItem(int nItem) {
      // A new item control is built each time the list requests row nItem, which must lie within
      // the array.
      OrderItemControl oic = new OrderItemControl(_framework, _orderProvider, _orderItems[nItem]);
      oic.ValueChanged += new OrderItemControl.ValueChangedDelegate(orderItemControl_ValueChanged);

      // Even rows, including the first, get the lighter shade; odd rows keep the panel's colour.
      if (nItem % 2 > 0) {
        oic.BackColor = this.BackColor;
      } else {
        Color color = this.BackColor;
        // Lighten each channel by 20, capped at 255, keeping alpha: RGB(100, 200, 250) becomes
        // (120, 220, 255).
        color = Color.FromArgb(color.A, Math.Min(255, color.R + 20), Math.Min(255, color.G + 20), Math.Min(255, color.B + 20));
        oic.BackColor = color;
      }

      return oic;
    }

    void orderItemControl_ValueChanged() {
      // Any item's change is forwarded; with no subscriber nothing happens.
      if (OrderChanged != null) {
        OrderChanged();
      }
      
    }

    private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      // The using block disposes the dialog once ShowDialog returns.
      using (PrintingInfoForm info = new PrintingInfoForm()) {
        info.ShowDialog();
      }
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.linkLabel1 = new LinkLabel();
      this.SuspendLayout();
      // 
      // linkLabel1
      // 
      this.linkLabel1.ActiveLinkColor = Color.White;
      this.linkLabel1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
      this.linkLabel1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.linkLabel1.ForeColor = Color.White;
      this.linkLabel1.LinkArea = new LinkArea(32, 41);
      this.linkLabel1.LinkColor = Color.White;
      this.linkLabel1.Location = new Point(4, 4);
      this.linkLabel1.Name = "linkLabel1";
      this.linkLabel1.Size = new Size(290, 33);
      this.linkLabel1.TabIndex = 0;
      this.linkLabel1.TabStop = true;
      this.linkLabel1.Text = "Review your order for accuracy. The quality of your prints is guaranteed.";
      this.linkLabel1.UseCompatibleTextRendering = true;
      this.linkLabel1.VisitedLinkColor = Color.White;
      this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
      // 
      // ReviewCartControl
      // 
      this.AutoScaleMode = AutoScaleMode.None;
      this.Controls.Add(this.linkLabel1);
      this.Name = "ReviewCartControl";
      this.Size = new Size(297, 382);
      this.Load += new EventHandler(this.ReviewCartControl_Load);
      this.ResumeLayout(false);
    }

  }
}
