/*
 * Builds one row of the order view for an OrderItem: a thumbnail from the framework's cache, then
 * a label and a quantity spinner for each default product of the order provider. Each spinner
 * change is written into OrderItem.ProductQuantities under that product's ID and then raises
 * ValueChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PicMeFramework;

namespace ContactProvider.UI
{
	/// <summary>
	/// One photo of the cart: its thumbnail and a quantity for each product, written straight into
	/// the OrderItem.
	/// </summary>
	public class OrderItemControl : Control
	{
		public delegate void ValueChangedDelegate();

		public event ValueChangedDelegate ValueChanged;

		private OrderItem _orderItem;

		public OrderItemControl(IFramework framework, IOrderProvider orderProvider, OrderItem orderItem)
		{
			_orderItem = orderItem;
			PictureBox picture = new PictureBox();
			picture.Location = new Point(4, 4);
			picture.Size = new Size(64, 64);
			picture.SizeMode = PictureBoxSizeMode.Zoom;
			picture.Image = framework.ThumbnailCache.GetThumbnail(orderItem.Item, false);
			this.Controls.Add(picture);

			int y = 4;
			foreach (PrintProduct product in orderProvider.DefaultProducts)
			{
				Label label = new Label();
				label.ForeColor = Color.White;
				label.Location = new Point(74, y + 2);
				label.Size = new Size(150, 20);
				label.Text = product.Name + " " + product.Price.ToString(orderProvider.CurrencyFormat, orderProvider.Culture);
				NumericUpDown quantity = new NumericUpDown();
				quantity.Location = new Point(228, y);
				quantity.Size = new Size(50, 20);
				quantity.Maximum = 999;
				int count;
				// A product absent from ProductQuantities leaves its spinner at 0; the value is
				// set before the handler is attached, so filling in raises no ValueChanged.
				if (orderItem.ProductQuantities.TryGetValue(product.ProductID, out count))
					quantity.Value = count;
				quantity.Tag = product.ProductID;
				quantity.ValueChanged += new EventHandler(quantity_ValueChanged);
				this.Controls.Add(label);
				this.Controls.Add(quantity);
				y += 24;
			}
			// Rows are 24 pixels apart from y=4: two products leave y at 52 and a height of 72,
			// which fits the 64-pixel thumbnail, while three give 80.
			this.Height = Math.Max(72, y + 4);
		}

		void quantity_ValueChanged(object sender, EventArgs e)
		{
			NumericUpDown quantity = (NumericUpDown)sender;
			_orderItem.ProductQuantities[(string)quantity.Tag] = (int)quantity.Value;
			if (ValueChanged != null)
				ValueChanged();
		}
	}
}
