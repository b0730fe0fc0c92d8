/*
 * A dialog that shows a thumbnail of one collection item beside an OrderControl, where the user
 * adds print products to an order. The constructor stores its inputs, builds the controls and
 * initializes the OrderControl. On load the form asks the thumbnail cache for the item's image. OK
 * and Cancel only set DialogResult, and the caller reads the edited order back through OrderItem.
 */
#region using

using System;
using System.Drawing;
using System.Windows.Forms;

using PicMeFramework;
using PicMeUtils;

#endregion

namespace PicMeViewer.UI
{
	public class OrderForm : Valdazo.Skins.SkinForm, IThumbnailConsumer
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		private Valdazo.Skins.SkinButton cancelButton;
		private Valdazo.Skins.SkinButton okButton;
		private OrderControl orderControl1;

		private ViewCollectionItem _item;
		private PrintProduct[] _products;
		private OrderItem _orderItem;
		private OrderRenderer _orderRenderer;
		private IFramework _framework;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.okButton = new Valdazo.Skins.SkinButton();
			this.cancelButton = new Valdazo.Skins.SkinButton();
			this.orderControl1 = new PicMeViewer.UI.OrderControl();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(17, 16);
			this.pictureBox1.Margin = new System.Windows.Forms.Padding(4);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(163, 106);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(188, 17);
			this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(305, 105);
			this.label1.TabIndex = 1;
			this.label1.Text = "Use this form to add additional products to your order. The image displayed on th" +
				"e left will be used for each of these products.";
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.okButton.Location = new System.Drawing.Point(285, 384);
			this.okButton.Margin = new System.Windows.Forms.Padding(4);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(100, 28);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "&OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cancelButton.Location = new System.Drawing.Point(393, 384);
			this.cancelButton.Margin = new System.Windows.Forms.Padding(4);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(100, 28);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "&Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// orderControl1
			// 
			this.orderControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.orderControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.orderControl1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.orderControl1.Location = new System.Drawing.Point(17, 129);
			this.orderControl1.Margin = new System.Windows.Forms.Padding(4);
			this.orderControl1.Name = "orderControl1";
			this.orderControl1.Size = new System.Drawing.Size(479, 247);
			this.orderControl1.TabIndex = 5;
			// 
			// OrderForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(509, 421);
			this.Controls.Add(this.orderControl1);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "OrderForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Order Additional Products";
			this.Load += new System.EventHandler(this.OrderForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		public OrderForm(IFramework framework, OrderRenderer orderRenderer, ViewCollectionItem item, PrintProduct[] products, OrderItem orderItem)
		{
			_framework = framework;
			_item = item;
			_products = products;
			_orderItem = orderItem;
			_orderRenderer = orderRenderer;

			InitializeComponent();

			// This must follow InitializeComponent, because orderControl1 is created there.
			orderControl1.Init(_orderRenderer, products, orderItem);
		}

		private void OrderForm_Load(object sender, EventArgs e)
		{
			// Without an item or framework no thumbnail is requested and the picture box stays
			// empty.
			if (_item != null && _framework != null)
			{
				_framework.ThumbnailCache.RequestThumbnail(_item, this, false);
			}
		}

		#region IThumbnailConsumer Members

		private delegate void ThumbnailAvailableDelegate(ViewCollectionItem item, Image img, ImageSize imageSize);
		
		/// <summary>
		/// Replies for other items are ignored. A call from another thread goes through Invoke, so
		/// the picture box is only touched on the UI thread, after the image is scaled to the box's
		/// bounds.
		/// </summary>
		public void ThumbnailAvailable(ViewCollectionItem item, Image img, ImageSize imageSize)
		{
			if (_item != item) return;

			if (InvokeRequired)
			{
				this.Invoke(new ThumbnailAvailableDelegate(this.ThumbnailAvailable), new object[] {item, img, imageSize});
				return;
			}

			Rectangle r = pictureBox1.Bounds;
			ImageUtils.ScaleImage(ref img, ref r);
			pictureBox1.Image = img;
		}

		/// <summary>
		/// Informational message - not used
		/// </summary>
		void IThumbnailConsumer.ItemChanged(ViewCollectionItem item){}
		#endregion


		private void cancelButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Read from the control, so it reflects the user's edits rather than the constructor's
		/// argument.
		/// </summary>
		public OrderItem OrderItem
		{
			get
			{
				return orderControl1.OrderItem;
			}
		}
	}
}
