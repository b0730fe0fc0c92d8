/*
 * Draws, hit-tests and edits a print order for each image in the selected ViewCollection. It keeps
 * one OrderItem per image in _orderList, keyed by the image's hash code. SelectedCollection must
 * be assigned first, because it creates those entries. PaintOrder and HitTest then lay out the
 * same rows: each image gets a name and price line and a quantity line with plus and minus buttons
 * for the first _onscreenProducts products in sorted ProductID order, then a "More Products"
 * column and a subtotal. Click maps a point to a hit and changes quantities through
 * ModifyItemQuantity, or opens OrderForm for the other products, and afterwards refreshes the
 * subtotal on _orderPrintsPanel and redraws the viewer.
 */
using System.Drawing;
using PicMeFramework;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Text;

namespace PicMeViewer.UI
{
    /// <summary>
    /// OrderRender houses all the UI used to modify and view an order for the currently selected set of images.
    /// So, this ui lives "under" the ViewerControl and list the products and their prices.
    /// </summary>
    public class OrderRenderer
    {
        /// <summary>
        /// Says which part of a row a click landed on; None means no button or link was hit.
        /// </summary>
        private enum OrderRendererHitType { None, Plus, Minus, MoreProducts }

        /// <summary>
        /// Holds the result of HitTest: the hit kind, the image whose row was hit, and for Plus or
        /// Minus the ProductID of that column.
        /// </summary>
        private class OrderRendererHitResult
        {
            public OrderRendererHitType Type;
            public ViewCollectionItem Item;
            public string ProductID;
        }

        Image _buttonMinus;
        Image _buttonPlus;
        IFramework _framework;
        IOrderProvider _orderProvider;
        ViewCollection _selectedCollection;
        /// <summary>
        /// Holds one order per image, keyed by ViewCollectionItem.GetHashCode(); entries are added
        /// in SelectedCollection and are never removed.
        /// </summary>
        SortedList<int, OrderItem> _orderList;
        PicMeViewerControl _viewerControl;

        /// <summary>
        /// The same products keyed by ProductID; its sorted key order decides which products get
        /// on-screen columns and in what order.
        /// </summary>
        SortedList<string, PrintProduct> _sortedProducts;
        PrintProduct[] _products;

        Font _font, _underlineFont, _secondaryFont;

        OrderPrintsPanel _orderPrintsPanel;

        /// <summary>
        /// Serves both as the link text drawn by PaintOrder and as the text HitTest measures to
        /// find that link.
        /// </summary>
        string _strMoreProdcuts = "More Products";
        /// <summary>
        /// Number of products shown with their own plus and minus buttons; PaintOrder and HitTest
        /// both do nothing when fewer products exist.
        /// </summary>
        int _onscreenProducts = 2;
        /// <summary>
        /// Horizontal gap in pixels between one product column and the next.
        /// </summary>
        int _columnBuffer = 30;

        public OrderRenderer(IFramework framework, IOrderProvider orderProvider)
        {
            _framework = framework;
            _orderProvider = orderProvider;

            // The cast gives null if the viewer is another type, and the font setup below would
            // then throw.
            _viewerControl = _framework.Viewer as PicMeViewerControl;

            // The button images are embedded resources found through the OrderRenderer type's
            // namespace.
            _buttonMinus = new Bitmap(typeof(OrderRenderer), "button_minus.gif");
            _buttonPlus = new Bitmap(typeof(OrderRenderer), "button_plus.gif");

            _products = _orderProvider.DefaultProducts;

            _sortedProducts = new SortedList<string, PrintProduct>(_orderProvider.DefaultProducts.Length);
            foreach (PrintProduct product in _products)
            {
                // SortedList.Add throws on a duplicate key, so every default product must have a
                // distinct ProductID.
                _sortedProducts.Add(product.ProductID, product);
            }

            // The main font is five points larger than the viewer font; for an 8.25 pt viewer font
            // it is 13.25 pt.
            _font = new Font(_viewerControl.Font.FontFamily, _viewerControl.Font.Size + 5);
            _underlineFont = new Font(_font, FontStyle.Underline);
            _secondaryFont = new Font(_viewerControl.Font.FontFamily, _viewerControl.Font.Size);

            _orderPrintsPanel = new OrderPrintsPanel(_framework, this);
        }

        /// <summary>
        /// Returns only the orders that have at least one product quantity; this works because
        /// ModifyItemQuantity removes zero quantities.
        /// </summary>
        public OrderItem[] OrderItems
        {
            get
            {
                List<OrderItem> orders = new List<OrderItem>(_orderList.Count);
                foreach (OrderItem item in _orderList.Values)
                {
                    if (item.ProductQuantities.Count > 0)
                    {
                        orders.Add(item);
                    }
                }
                return orders.ToArray();
            }
        }

        public IOrderProvider OrderProvider
        {
            get { return _orderProvider; }
        }

        /// <summary>
        /// point and yOffset must use the same coordinates PaintOrder drew with, because HitTest
        /// rebuilds that layout to test the point.
        /// </summary>
        internal void Click(Point point, int yOffset, int xPos)
        {
            OrderRendererHitResult result = HitTest(point, yOffset, xPos);
            if (result.Type == OrderRendererHitType.Plus || result.Type == OrderRendererHitType.Minus)
            {
                ViewCollectionItem item = result.Item;
                // The non-silent call also refreshes the subtotal on the prints panel.
                ModifyItemQuantity(item, result.ProductID, (result.Type == OrderRendererHitType.Plus), false);

                // make sure this property is selected when the user hits add / remove
                if (_viewerControl.SelectedItem != item)
                {
                    _viewerControl.SelectedItem = item;
                    _viewerControl.GoToImageBrowseMode();
                }
                _viewerControl.ReDraw();
            }
            else if (result.Type == OrderRendererHitType.MoreProducts)
            {
                // The dialog gets the full product array and the image's current OrderItem, and on
                // OK the returned OrderItem replaces the stored one.
                OrderForm form = new OrderForm(_framework, this, result.Item, _products, _orderList[result.Item.GetHashCode()]);
                if (DialogResult.OK == form.ShowDialog(_viewerControl))
                {
                    _orderList[result.Item.GetHashCode()] = form.OrderItem;
                    _orderPrintsPanel.UpdateSubTotal(this.SubTotal);
                    _framework.Viewer.ReDraw();
                }
            }
        }

        /// <summary>
        /// Rebuilds PaintOrder's layout for every image in the collection without drawing, and
        /// stops at the first rectangle that contains the point. yOffset is the vertical scroll
        /// subtracted from each item's rect, and xPos is the left edge of the first column.
        /// </summary>
        private OrderRendererHitResult HitTest(Point point, int yOffset, int xPos)
        {
            OrderRendererHitResult res = new OrderRendererHitResult();
            res.Type = OrderRendererHitType.None;

            // PaintOrder draws nothing with fewer than _onscreenProducts products, so nothing can
            // be hit either.
            if (_sortedProducts == null || _sortedProducts.Count < _onscreenProducts) return res;

            // we'll call these "tracking products" - these are the "on screen" products
            // who's quantity will be used below {XXXX}.
            SortedList<string, PrintProduct> products = _sortedProducts;

            // A temporary Graphics on the main window is used only to measure text so widths match
            // those drawn; it is disposed before returning.
            Graphics g = Graphics.FromHwnd(_framework.MainWindowHandle);
            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            decimal subTotal = 0;
            int adjustedY; // the positioning & size of the text
            int keyXPos = xPos;

            for (int i = 0; i < _selectedCollection.Items.Length && res.Type == OrderRendererHitType.None; i++)
            {
                ViewCollectionItem item = _selectedCollection.Items[i];
                Rectangle boundingRect = item.Rect;
                // adjustedY is the row's vertical midline: text above it is the name line and text
                // below it is the quantity line.
                adjustedY = boundingRect.Y + (boundingRect.Height / 2) - yOffset;

                keyXPos = xPos;
                // for each tracking product...
                for (int k = 0; k < _onscreenProducts && res.Type == OrderRendererHitType.None; k++)
                {
                    int quantity = 0;
                    // Column k shows the k-th product in sorted ProductID order, the same product
                    // PaintOrder draws there.
                    string key = products.Keys[k];
                    PrintProduct product = products[key];

                    // ...get the quantity
                    if (_orderList.ContainsKey(i))
                    {
                        _orderList[i].ProductQuantities.TryGetValue(key, out quantity);
                    }
                    subTotal += (quantity * product.Price);

                    string quantityTextDisplay = "Qty:";

                    string quantityString = quantity.ToString();
                    string priceString = "(" + product.Price.ToString(_orderProvider.CurrencyFormat, _orderProvider.Culture) + ")";
                    float fontHeight = GetAscenderHeight(_font);
                    float smallFontHeight = GetAscenderHeight(_secondaryFont);

                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Far;
                    format.LineAlignment = StringAlignment.Near;

                    float yPos;
                    yPos = adjustedY - 3;

                    SizeF leftTextSize = g.MeasureString(product.Name, _font);
                    SizeF leftTextPriceSize = g.MeasureString(priceString, _secondaryFont);
                    // The price sits right after the product name; its right edge plus
                    // _columnBuffer gives the start of the next column.
                    RectangleF leftTextPriceRect = new RectangleF(keyXPos + leftTextSize.Width, yPos - smallFontHeight, leftTextPriceSize.Width, leftTextPriceSize.Height);

                    yPos = adjustedY + 3;

                    SizeF tSize = g.MeasureString(quantityTextDisplay, _font);
                    // The quantity box is as wide as the "Qty:" label and begins right after it,
                    // so the plus button starts at its right edge. For example, with keyXPos 10
                    // and a label 30 wide, the box covers 40 to 70.
                    RectangleF qtyRect = new RectangleF(keyXPos + tSize.Width, yPos, tSize.Width, tSize.Height);
                    keyXPos = (int)qtyRect.Right;
                    yPos += GetDescentHeight(_font);

                    // The plus button sits at the right edge of the quantity box, lowered by the
                    // font's descent, matching where PaintOrder draws it.
                    RectangleF r = new RectangleF(keyXPos, yPos, _buttonPlus.Width, _buttonPlus.Height);
                    if (r.Contains(point))
                    {
                        res.Type = OrderRendererHitType.Plus;
                        res.ProductID = _sortedProducts.Keys[k];
                        res.Item = item;
                        break;
                    }

                    keyXPos += (int)r.Width + 3;
                    // The minus button sits 3 pixels to the right of the plus button.
                    r = new RectangleF(keyXPos, yPos, _buttonMinus.Width, _buttonMinus.Height);
                    if (r.Contains(point))
                    {
                        res.Type = OrderRendererHitType.Minus;
                        res.ProductID = _sortedProducts.Keys[k];
                        res.Item = item;
                        break;
                    }

                    keyXPos += _buttonPlus.Width + 3;
                    // The next column starts after this column's price text. For example, with the
                    // column at 10, a name 80 wide and a price 40 wide, the price ends at 130 and
                    // the next column starts at 160.
                    keyXPos = (int)leftTextPriceRect.Right + _columnBuffer;
                }

                if (res.Type == OrderRendererHitType.None)
                {
                    SizeF moreProductsSize = g.MeasureString(_strMoreProdcuts, _underlineFont);
                    // The "More Products" link follows the last product column and is measured
                    // with the underlined font it is drawn in.
                    RectangleF moreProductsRect = new RectangleF(keyXPos, adjustedY - 3 - GetAscenderHeight(_underlineFont), moreProductsSize.Width, moreProductsSize.Height);
                    if (moreProductsRect.Contains(point))
                    {
                        res.Type = OrderRendererHitType.MoreProducts;
                        res.Item = item;
                    }
                }
            }

            g.Dispose();
            return res;
        }

        public OrderPrintsPanel OrderPrintsPanel
        {
            get { return _orderPrintsPanel; }
            set { _orderPrintsPanel = value; }
        }

        /// <summary>
        /// Modifies the quantity of prints to order.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="productID"></param>
        /// <param name="quantity"></param>
        /// <param name="silent"></param>
        public void ModifyItemQuantity(ViewCollectionItem item, string productID, int quantity, bool silent)
        {
            OrderItem orderItem = _orderList[item.GetHashCode()];

            if (quantity < 0) quantity = 0;

            if (orderItem.ProductQuantities.ContainsKey(productID))
            {
                // Writing before removing is harmless, because at quantity 0 the key is dropped on
                // the next line anyway.
                orderItem.ProductQuantities[productID] = quantity;

                if (quantity == 0)
                {
                    orderItem.ProductQuantities.Remove(productID);
                }
            }
            else
            {
                if (quantity > 0)
                {
                    orderItem.ProductQuantities.Add(productID, quantity);
                }
            }

            if (!silent)
            {
                _orderPrintsPanel.UpdateSubTotal(this.SubTotal);
            }
        }

        /// <summary>
        /// Modifies the quantity of prints to order.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="productID"></param>
        /// <param name="add"></param>
        /// <param name="silent"></param>
        public void ModifyItemQuantity(ViewCollectionItem item, string productID, bool add, bool silent)
        {
            OrderItem orderItem = _orderList[item.GetHashCode()];
            int quantity = 0;
            orderItem.ProductQuantities.TryGetValue(productID, out quantity);

            if (add)
                quantity++;
            else
                quantity--;

            if (quantity < 0)
                quantity = 0;
            
            ModifyItemQuantity(item, productID, quantity, silent);
        }

        /// <summary>
        /// Adds one of the product to every image in the collection, with silent updates inside the
        /// loop and one subtotal refresh and redraw after it.
        /// </summary>
        internal void AddAllProduct(string productID)
        {
            foreach (ViewCollectionItem item in _selectedCollection.Items)
            {
                this.ModifyItemQuantity(item, productID, true, true);
            }
            _orderPrintsPanel.UpdateSubTotal(SubTotal);
            _viewerControl.ReDraw();
        }

        internal void RemoveAll()
        {
            foreach (OrderItem orderItem in _orderList.Values)
            {
                // The keys are copied first because setting a quantity to 0 removes the key, and
                // removing from a dictionary while enumerating its Keys throws.
                string[] keys = new string[orderItem.ProductQuantities.Keys.Count];
                orderItem.ProductQuantities.Keys.CopyTo(keys, 0);

                foreach (string key in keys)
                {
                    // orderItem.Item finds this same entry again through its hash code, and
                    // quantity 0 removes the key.
                    this.ModifyItemQuantity(orderItem.Item, key, 0, true);
                }
            }
            _orderPrintsPanel.UpdateSubTotal(SubTotal);
            _viewerControl.ReDraw();
        }

        /// <summary>
        /// Converts the family's design-unit ascent into the font's size unit. For example, size 12
        /// with an ascent of 1536 and an em height of 2048 gives 12 * 1536 / 2048 = 9.
        /// </summary>
        internal float GetAscenderHeight(Font font)
        {
            return (font.Size * font.FontFamily.GetCellAscent(font.Style) / font.FontFamily.GetEmHeight(font.Style));
        }

        internal float GetDescentHeight(Font font)
        {
            FontFamily fontFamily = font.FontFamily;
            FontStyle fontStyle = font.Style;
            return (font.Size * fontFamily.GetCellDescent(fontStyle) / fontFamily.GetEmHeight(fontStyle));
        }

        /// <summary>
        /// Line spacing in the font's size unit, scaled the same way as the ascent and descent
        /// above.
        /// </summary>
        internal float GetLineHeight(Font font)
        {
            FontFamily fontFamily = font.FontFamily;
            FontStyle fontStyle = font.Style;
            return (font.Size * fontFamily.GetLineSpacing(fontStyle) / fontFamily.GetEmHeight(fontStyle));
        }

        /// <summary>
        /// Draws one image's order row at the midline of item.Rect, shifted up by offset. It gives
        /// the first _onscreenProducts products a column each, then a "More Products" column
        /// summing the other products, then the row subtotal. xPos moves right as each column
        /// finishes. The item must already have an entry in _orderList.
        /// </summary>
        internal void PaintOrder(Graphics g, int offset, int xPos, ViewCollectionItem item)
        {
            if (_sortedProducts == null || _sortedProducts.Count < _onscreenProducts) return;

            // yikes, we're looking for spaces for two, no 3 and a half
            // products.  yeeks.  :)
            SizeF textSize, rightSize;

            // we'll call these "tracking products" - these are the "on screen" products
            // who's quantity will be used below {XXXX}.
            SortedList<string, PrintProduct> products = _sortedProducts;

            Rectangle boundingRect = item.Rect;
            int oneProductHeight = boundingRect.Height;
            int halfProductHeight = oneProductHeight / 2;
            int buttonHalfHeight = _buttonMinus.Height / 2;
            int adjustedY = boundingRect.Y + (boundingRect.Height / 2) - offset;
            OrderItem order = _orderList[item.GetHashCode()];

            g.TextRenderingHint = TextRenderingHint.AntiAlias;

            decimal subTotal = 0;
            int keyXPos = xPos;
            int quantity;
            string key;
            PrintProduct product;
            string quantityTextDisplay;
            string quantityString;
            string priceString;
            float fontHeight;
            float smallFontHeight;
            StringFormat format;
            float yPos;
            SizeF leftTextSize;
            string priceText;
            SizeF leftTextPriceSize;
            RectangleF leftTextPriceRect;
            RectangleF qtyRect;

            for (int k = 0; k < _onscreenProducts; k++)
            {
                keyXPos = xPos;

                quantity = 0;
                key = products.Keys[k];
                product = products[key];
                // A missing product leaves quantity at 0, which TryGetValue also sets on failure.
                order.ProductQuantities.TryGetValue(key, out quantity);
                subTotal += (quantity * product.Price);

                quantityTextDisplay = "Qty:";

                quantityString = quantity.ToString();
                priceString = "(" + product.Price.ToString(_orderProvider.CurrencyFormat, _orderProvider.Culture) + ")";
                fontHeight = GetAscenderHeight(_font);
                smallFontHeight = GetAscenderHeight(_secondaryFont);
                format = new StringFormat();
                format.Alignment = StringAlignment.Far;
                format.LineAlignment = StringAlignment.Near;

                yPos = adjustedY - 3;

                leftTextSize = g.MeasureString(product.Name, _font);
                // Subtracting the ascent lifts the name so its baseline sits about 3 pixels above
                // the midline.
                g.DrawString(product.Name, _font, Brushes.White, keyXPos, yPos - fontHeight);

                keyXPos += (int)leftTextSize.Width;

                priceText = priceString;
                g.DrawString(priceText, _secondaryFont, Brushes.White, keyXPos, (yPos - smallFontHeight));
                leftTextPriceSize = g.MeasureString(priceText, _secondaryFont);
                leftTextPriceRect = new RectangleF(keyXPos, yPos - smallFontHeight, leftTextPriceSize.Width, leftTextPriceSize.Height);

                yPos = adjustedY + 3;
                keyXPos = xPos;

                rightSize = g.MeasureString(quantityTextDisplay, _font);

                g.DrawString(quantityTextDisplay, _font, Brushes.White, keyXPos, yPos);

                qtyRect = new RectangleF(keyXPos + rightSize.Width, yPos, rightSize.Width, rightSize.Height);

                // Far alignment right-aligns the number in the box, so its digits end where the
                // plus button begins.
                g.DrawString(quantityString, _font, Brushes.White, qtyRect, format);
                format.Dispose();

                keyXPos = (int)qtyRect.Right;
                yPos += GetDescentHeight(_font);

                g.DrawImage(_buttonPlus, (float)keyXPos, yPos);
                keyXPos += _buttonPlus.Width + 3;
                g.DrawImage(_buttonMinus, (float)keyXPos, yPos);

                // The next column starts _columnBuffer past the right edge of the price text, as
                // HitTest also computes.
                xPos = (int)leftTextPriceRect.Right + _columnBuffer;
            }

            decimal remainingSubTotal = 0;
            // Products past the on-screen columns have no buttons; their cost is added to the
            // subtotal and shown as a single amount.
            for (int k = _onscreenProducts; k < products.Count; k++)
            {
                int otherQuantity = 0;
                string otherKey = products.Keys[k];
                order.ProductQuantities.TryGetValue(otherKey, out otherQuantity);
                remainingSubTotal += (otherQuantity * products[otherKey].Price);
            }
            subTotal += remainingSubTotal;

            string otherProductsText = remainingSubTotal.ToString(_orderProvider.CurrencyFormat, _orderProvider.Culture) + " of other products selected";

            textSize = g.MeasureString(_strMoreProdcuts, _font);
            rightSize = g.MeasureString(otherProductsText, _secondaryFont);
            float maxWidth = textSize.Width > rightSize.Width ? textSize.Width : rightSize.Width;
           
            g.DrawString(_strMoreProdcuts, _underlineFont, Brushes.White, xPos, adjustedY - 3 - GetAscenderHeight(_underlineFont));

            g.DrawString("Additional products and options", _secondaryFont, Brushes.LightGray,
                xPos, adjustedY + 3);

            SizeF otherSize = g.MeasureString(otherProductsText, _secondaryFont);
            RectangleF otherRemaining = new RectangleF(xPos, adjustedY + 3 + GetLineHeight(_secondaryFont) + GetDescentHeight(_secondaryFont),
                otherSize.Width, otherSize.Height);
            g.DrawString(otherProductsText, _secondaryFont, Brushes.LightGray, otherRemaining.X, otherRemaining.Y);

            // The subtotal column starts after the "other products" line, not after the wider
            // "More Products" text.
            xPos = (int)otherRemaining.Right + _columnBuffer;

            string subTotalText = "Subtotal: " + subTotal.ToString(_orderProvider.CurrencyFormat, _orderProvider.Culture);

            g.DrawString(subTotalText, _secondaryFont, Brushes.White, xPos,
                adjustedY - 3 - GetAscenderHeight(_secondaryFont));
        }

        public void Hide()
        {
            foreach (OrderItem item in _orderList.Values)
            {
            }
        }

        /// <summary>
        /// Returns the total cost of all selected images.
        /// </summary>
        public decimal SubTotal
        {
            get
            {
                decimal total = 0;

                foreach (OrderItem item in _orderList.Values)
                {
                    foreach (string key in _sortedProducts.Keys)
                    {
                        PrintProduct product = _sortedProducts[key];
                        int quantity = 0;
                        item.ProductQuantities.TryGetValue(key, out quantity);
                        total += quantity * product.Price;
                    }
                }

                return total;
            }
        }

        public ViewCollection SelectedCollection
        {
            get { return _selectedCollection; }

            // The setter creates _orderList on first use and adds an empty OrderItem for each new
            // image. Existing entries keep their quantities, so an image chosen again keeps its
            // order. Two items with equal hash codes share a single entry.
            set
            {
                _selectedCollection = value;

                if (_orderList == null)
                {
                    _orderList = new SortedList<int, OrderItem>();
                }

                foreach (ViewCollectionItem item in _selectedCollection.Items)
                {
                    OrderItem order = new OrderItem();
                    order.Item = item;

                    if (!_orderList.ContainsKey(item.GetHashCode()))
                    {
                        _orderList.Add(item.GetHashCode(), order);
                    }
                }
            }
        }
    }
}
