/*
 * Builds the order-mode strip in code: a subtotal label, a drop-down of the order provider's
 * default products, and three skinned buttons wired to the OrderRenderer. The renderer holds the
 * order, and the panel only passes the user's choices on to it through AddAllProduct and
 * RemoveAll. At checkout it hands the renderer's OrderItems to the framework. The subtotal shown
 * is whatever the caller last passed to UpdateSubTotal, because the panel computes none itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PicMeFramework;
using Valdazo.Skins;

namespace PicMeViewer.UI
{
    /// <summary>
    /// Control panel of order mode: the subtotal of the whole order, a product to add once to every
    /// image of the collection, clearing the order and checking out.
    /// </summary>
    public class OrderPrintsPanel : UserControl
    {
        private IFramework _framework;
        private OrderRenderer _renderer;
        /// <summary>
        /// Same order as the combo items, so SelectedIndex indexes straight into this array.
        /// </summary>
        private PrintProduct[] _products;

        private Label labelSubTotal = new Label();
        private ComboBox comboProducts = new ComboBox();
        private SkinButton buttonAddAll = new SkinButton();
        private SkinButton buttonClear = new SkinButton();
        private SkinButton buttonCheckOut = new SkinButton();

        public OrderPrintsPanel(IFramework framework, OrderRenderer renderer)
        {
            _framework = framework;
            _renderer = renderer;
            // The product list is taken once here, and the drop-down is never refilled afterwards.
            _products = renderer.OrderProvider.DefaultProducts;

            this.labelSubTotal.AutoSize = true;
            this.labelSubTotal.Font = new Font("Microsoft Sans Serif", 14.25F);
            this.labelSubTotal.ForeColor = Color.White;
            this.labelSubTotal.Location = new Point(9, 3);

            this.comboProducts.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboProducts.Location = new Point(13, 33);
            this.comboProducts.Width = 160;
            foreach (PrintProduct product in _products)
            {
                this.comboProducts.Items.Add(product.Name);
            }
            // With no products nothing is selected, SelectedIndex stays -1, and Add to All does
            // nothing.
            if (_products.Length > 0)
            {
                this.comboProducts.SelectedIndex = 0;
            }

            this.buttonAddAll.ForeColor = Color.Black;
            this.buttonAddAll.Location = new Point(180, 31);
            this.buttonAddAll.Size = new Size(90, 23);
            this.buttonAddAll.Text = "Add to All";
            this.buttonAddAll.Click += new EventHandler(this.buttonAddAll_Click);

            // Clear and Check Out are anchored right so they follow the right edge when the panel
            // is widened, while Add to All stays beside the combo.
            this.buttonClear.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonClear.ForeColor = Color.Black;
            this.buttonClear.Location = new Point(437, 31);
            this.buttonClear.Size = new Size(75, 23);
            this.buttonClear.Text = "Clear";
            this.buttonClear.Click += new EventHandler(this.buttonClear_Click);

            this.buttonCheckOut.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonCheckOut.ForeColor = Color.Black;
            this.buttonCheckOut.Location = new Point(518, 31);
            this.buttonCheckOut.Size = new Size(75, 23);
            this.buttonCheckOut.Text = "Check Out";
            this.buttonCheckOut.Click += new EventHandler(this.buttonCheckOut_Click);

            this.BackColor = Color.Transparent;
            this.Size = new Size(596, 63);
            this.Controls.Add(this.labelSubTotal);
            this.Controls.Add(this.comboProducts);
            this.Controls.Add(this.buttonAddAll);
            this.Controls.Add(this.buttonClear);
            this.Controls.Add(this.buttonCheckOut);

            // Shows a zero subtotal in the provider's currency format before any order exists.
            UpdateSubTotal(0);
        }

        public void UpdateSubTotal(decimal subTotal)
        {
            IOrderProvider provider = _renderer.OrderProvider;
            labelSubTotal.Text = "Order subtotal: " + subTotal.ToString(provider.CurrencyFormat, provider.Culture);
        }

        private void buttonAddAll_Click(object sender, EventArgs e)
        {
            // Guards the -1 index of an empty drop-down.
            if (comboProducts.SelectedIndex >= 0)
            {
                _renderer.AddAllProduct(_products[comboProducts.SelectedIndex].ProductID);
            }
        }

        private void buttonClear_Click(object sender, EventArgs e)
        {
            _renderer.RemoveAll();
        }

        /// <summary>
        /// A placed order is cleared, so it cannot be placed twice.
        /// </summary>
        private void buttonCheckOut_Click(object sender, EventArgs e)
        {
            // Only a successful placement clears the order; on false the items stay for another
            // try.
            if (_framework.PlaceOrder(_renderer.OrderItems))
            {
                _renderer.RemoveAll();
            }
        }
    }
}
