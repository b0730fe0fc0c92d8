/*
 * Checkout dialog for a print order. AddField stacks the labelled inputs down the right side, the
 * Address property reads them back, and ShowTotals prices the cart through the order provider.
 * Place Order runs a fixed sequence: price, validate with the card, upload photos not yet shared,
 * then complete with the validation response. Any failing step shows a message and stops. Editing
 * the cart clears the shown totals.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using PicMeFramework;

namespace ContactProvider.UI
{
	/// <summary>
	/// Checkout of a print order: the cart, the shipping address and the card. Place Order prices
	/// the order, has the card authorized, sends the photos that are not on PicMe yet and completes
	/// the order; the form closes with OK once the receipt is shown.
	/// </summary>
	public class OrderForm : Valdazo.Skins.SkinForm
	{
		/// <summary>
		/// A combo entry pairing the value sent to the service with the name shown; ToString makes
		/// the box display Name.
		/// </summary>
		private class Code
		{
			public string Value, Name;

			public override string ToString()
			{
				return Name;
			}
		}

		private IFramework _framework;
		private IOrderProvider _orderProvider;
		private OrderItem[] _orderItems;
		private ReviewCartControl reviewCartControl1;
		private PictureBox iconPictureBox;
		private Label totalsLabel;
		private TextBox firstName, lastName, address1, address2, city, zip, email, cardNumber, securityCode;
		private ComboBox state, country, expMonth, expYear;
		/// <summary>
		/// Top of the next field row; AddField adds 26 per row, and the buttons and client height
		/// are placed from its final value.
		/// </summary>
		private int _y = 12;

		public OrderForm(IFramework framework, IOrderProvider orderProvider, OrderItem[] orderItems)
		{
			_framework = framework;
			_orderProvider = orderProvider;
			_orderItems = orderItems;
			this.InitializeComponent();
		}

		public Image ImageIcon
		{
			set { iconPictureBox.Image = value; }
		}

		private AddressInfo Address
		{
			get
			{
				AddressInfo address = new AddressInfo();
				address.FirstName = firstName.Text;
				address.LastName = lastName.Text;
				address.Address1 = address1.Text;
				address.Address2 = address2.Text;
				address.City = city.Text;
				// A selected code sends its Value, not the displayed name.
				address.State = state.SelectedItem == null ? state.Text : ((Code)state.SelectedItem).Value;
				address.Zip = zip.Text;
				address.CountryCode = country.SelectedItem == null ? "" : ((Code)country.SelectedItem).Value;
				address.Email = email.Text;
				return address;
			}
		}

		private bool ShowTotals(out string shippingCode)
		{
			decimal shipping, tax, total;
			// The shipping code from pricing is passed on to both validation and completion; on
			// failure the label explains and Place Order stops before the card is used.
			if (!_orderProvider.Totals(_orderItems, Address, out shipping, out tax, out total, out shippingCode))
			{
				totalsLabel.Text = "The order could not be priced. Please check it and try again.";
				return false;
			}
			totalsLabel.Text = "Shipping: " + shipping.ToString(_orderProvider.CurrencyFormat, _orderProvider.Culture) +
				"   Tax: " + tax.ToString(_orderProvider.CurrencyFormat, _orderProvider.Culture) +
				"   Total: " + total.ToString(_orderProvider.CurrencyFormat, _orderProvider.Culture);
			return true;
		}

		private void totalsButton_Click(object sender, EventArgs e)
		{
			string shippingCode;
			ShowTotals(out shippingCode);
		}

		private void placeOrderButton_Click(object sender, EventArgs e)
		{
			string shippingCode, response;
			if (!ShowTotals(out shippingCode))
				return;
			CreditCard card = new CreditCard();
			card.CCN = cardNumber.Text;
			card.SC = securityCode.Text;
			// Items run "01" to "12", so index 6 ("07") gives month 7; years are stored as boxed
			// ints, so the cast holds.
			card.ExpMonth = expMonth.SelectedIndex + 1;
			card.ExpYear = expYear.SelectedItem == null ? 0 : (int)expYear.SelectedItem;

			Cursor.Current = Cursors.WaitCursor;
			// The same address serves as both addresses, and on success the response is handed to
			// CompleteOrder.
			if (!_orderProvider.ValidateOrder(_orderItems, Address, Address, shippingCode, card, out response))
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show(this, response ?? "The order could not be sent. Please try again.", "Order Not Accepted");
				return;
			}
			// The photos go to PicMe first, so that the order names them.
			ContactProvider provider = _orderProvider as ContactProvider;
			foreach (OrderItem orderItem in _orderItems)
			{
				// Only items of a ContactProvider that are not already shared files are sent; each
				// must come back from ShareFiles as exactly one file and upload, or the order is
				// abandoned.
				if (provider == null || orderItem.Item is SharedCollectionItem)
					continue;
				SharedCollectionItem item = provider.GetCollectionItem(orderItem.Item);
				SharedFile[] files = provider.WebService.ShareFiles(new Guid[0], new SharedCollectionItem[] { item });
				bool uploaded, cancel = false;
				if (files == null || files.Length != 1 || !provider.UploadSharedItem(files[0], item, out uploaded, null, ref cancel))
				{
					Cursor.Current = Cursors.Default;
					MessageBox.Show(this, "The photo " + orderItem.Item.Name + " could not be sent. Please try again.", "Order Not Sent");
					return;
				}
			}
			// The validation response goes in and is overwritten by the completion message.
			bool completed = _orderProvider.CompleteOrder(response, _orderItems, Address, Address, shippingCode, card, out response);
			Cursor.Current = Cursors.Default;
			MessageBox.Show(this, response ?? "The order could not be completed. Please try again.", completed ? "Thank You" : "Order Not Completed");
			if (completed)
				this.DialogResult = DialogResult.OK;
		}

		private void securityCodeLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			new SecurityCodeForm().ShowDialog(this);
		}

		private Control AddField(string label, Control field)
		{
			Label l = new Label();
			l.ForeColor = Color.White;
			// Labels sit at x 312 with a 3-pixel drop to align with the field text at x 416.
			l.Location = new Point(312, _y + 3);
			l.Size = new Size(100, 20);
			l.Text = label;
			field.Location = new Point(416, _y);
			field.Width = 200;
			this.Controls.Add(l);
			this.Controls.Add(field);
			_y += 26;
			return field;
		}

		private ComboBox CodeList(StringCollection list)
		{
			ComboBox box = new ComboBox();
			foreach (string entry in list)
			{
				Code code = new Code();
				// Entries read "value,name", split at the first comma: "CA,California" gives Value
				// "CA"; an entry without a comma makes Substring throw.
				code.Value = entry.Substring(0, entry.IndexOf(','));
				code.Name = entry.Substring(entry.IndexOf(',') + 1);
				box.Items.Add(code);
			}
			box.DropDownStyle = ComboBoxStyle.DropDownList;
			// Setting index 0 needs at least one entry, and keeps a selection from the start.
			box.SelectedIndex = 0;
			return box;
		}

		/// <summary>
		/// The security-code link uses _y after that row advanced it, so _y - 23 places it beside
		/// the narrowed field.
		/// </summary>
		private void InitializeComponent()
		{
			this.reviewCartControl1 = new ReviewCartControl(_framework, _orderProvider, _orderItems);
			this.iconPictureBox = new PictureBox();
			this.totalsLabel = new Label();
			LinkLabel securityCodeLink = new LinkLabel();
			Valdazo.Skins.SkinButton totalsButton = new Valdazo.Skins.SkinButton();
			Valdazo.Skins.SkinButton placeOrderButton = new Valdazo.Skins.SkinButton();
			Valdazo.Skins.SkinButton cancelButton = new Valdazo.Skins.SkinButton();
			this.SuspendLayout();
			this.reviewCartControl1.Location = new Point(4, 4);
			this.reviewCartControl1.OrderChanged += delegate { totalsLabel.Text = ""; };
			this.Controls.Add(this.reviewCartControl1);

			firstName = (TextBox)AddField("First name:", new TextBox());
			lastName = (TextBox)AddField("Last name:", new TextBox());
			address1 = (TextBox)AddField("Address:", new TextBox());
			address2 = (TextBox)AddField("", new TextBox());
			city = (TextBox)AddField("City:", new TextBox());
			state = (ComboBox)AddField("State:", CodeList(Settings.Default.States));
			zip = (TextBox)AddField("Zip:", new TextBox());
			country = (ComboBox)AddField("Country:", CodeList(Settings.Default.Countries));
			email = (TextBox)AddField("Email:", new TextBox());
			cardNumber = (TextBox)AddField("Card number:", new TextBox());
			securityCode = (TextBox)AddField("Security code:", new TextBox());
			securityCode.Width = 60;
			securityCodeLink.ForeColor = Color.White;
			securityCodeLink.LinkColor = Color.White;
			securityCodeLink.Location = new Point(484, _y - 23);
			securityCodeLink.Size = new Size(100, 20);
			securityCodeLink.Text = "What is this?";
			securityCodeLink.LinkClicked += new LinkLabelLinkClickedEventHandler(securityCodeLink_LinkClicked);
			this.Controls.Add(securityCodeLink);
			expMonth = (ComboBox)AddField("Expires (month):", new ComboBox());
			expYear = (ComboBox)AddField("Expires (year):", new ComboBox());
			for (int i = 1; i <= 12; i++)
				expMonth.Items.Add(i.ToString("00"));
			for (int i = 0; i < 10; i++)
				expYear.Items.Add(DateTime.Now.Year + i);
			expMonth.DropDownStyle = expYear.DropDownStyle = ComboBoxStyle.DropDownList;
			expMonth.SelectedIndex = expYear.SelectedIndex = 0;

			this.totalsLabel.ForeColor = Color.White;
			this.totalsLabel.Location = new Point(312, _y + 4);
			this.totalsLabel.Size = new Size(304, 32);
			this.iconPictureBox.Location = new Point(312, _y + 44);
			this.iconPictureBox.Size = new Size(16, 16);
			totalsButton.Location = new Point(334, _y + 40);
			totalsButton.Size = new Size(90, 23);
			totalsButton.Text = "&Totals";
			totalsButton.Click += new EventHandler(totalsButton_Click);
			placeOrderButton.Location = new Point(430, _y + 40);
			placeOrderButton.Size = new Size(100, 23);
			placeOrderButton.Text = "&Place Order";
			placeOrderButton.Click += new EventHandler(placeOrderButton_Click);
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(536, _y + 40);
			cancelButton.Size = new Size(80, 23);
			cancelButton.Text = "&Cancel";
			this.Controls.AddRange(new Control[] { this.totalsLabel, this.iconPictureBox, totalsButton, placeOrderButton, cancelButton });
			this.BackColor = Color.FromArgb(45, 62, 90);
			this.CancelButton = cancelButton;
			this.ClientSize = new Size(628, _y + 75);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Order Prints";
			this.ResumeLayout(false);
		}
	}
}
