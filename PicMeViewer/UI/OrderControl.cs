using System;
using System.Drawing;
using System.Windows.Forms;

using PicMeFramework;

namespace PicMeViewer.UI
{
    /// <summary>
    /// Lists every product with its price and a quantity for one image. The quantities are edited
    /// on a copy of the order item, so the caller's entry changes only if it takes OrderItem back;
    /// a product set to 0 is dropped from the copy.
    /// </summary>
    public class OrderControl : UserControl
    {
        private OrderItem _orderItem;

        public OrderControl()
        {
            this.AutoScroll = true;
        }

        public void Init(OrderRenderer renderer, PrintProduct[] products, OrderItem orderItem)
        {
            _orderItem = new OrderItem(orderItem);
            IOrderProvider provider = renderer.OrderProvider;

            for (int i = 0; i < products.Length; i++)
            {
                Label label = new Label();
                label.AutoSize = true;
                label.Location = new Point(0, i * 28 + 4);
                label.Text = products[i].Name + " (" + products[i].Price.ToString(provider.CurrencyFormat, provider.Culture) + ")";

                int quantity = 0;
                _orderItem.ProductQuantities.TryGetValue(products[i].ProductID, out quantity);

                NumericUpDown count = new NumericUpDown();
                count.Maximum = int.MaxValue;
                count.Value = quantity;
                count.Width = 60;
                count.Location = new Point(Width - count.Width - 20, i * 28);
                count.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                count.Tag = products[i].ProductID;
                count.ValueChanged += new EventHandler(count_ValueChanged);

                this.Controls.Add(label);
                this.Controls.Add(count);
            }
        }

        private void count_ValueChanged(object sender, EventArgs e)
        {
            NumericUpDown count = (NumericUpDown)sender;
            string productID = (string)count.Tag;
            if (count.Value > 0)
            {
                _orderItem.ProductQuantities[productID] = (int)count.Value;
            }
            else
            {
                _orderItem.ProductQuantities.Remove(productID);
            }
        }

        public OrderItem OrderItem
        {
            get { return _orderItem; }
        }
    }
}
