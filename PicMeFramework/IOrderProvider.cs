/*
 * Contract for an order back end. It offers the product list, both as an array and keyed by
 * string, and totals for a set of OrderItems and a shipping address. It also handles validating
 * and completing an order with addresses, shipping option and card, and the culture and currency
 * format for its decimal amounts.
 */
using System.Collections.Generic;
using System.Globalization;

namespace PicMeFramework
{
    public interface IOrderProvider
    {
        PrintProduct[] DefaultProducts { get; }
        SortedList<string, PrintProduct> SortedProducts { get; }
        /// <summary>
        /// The three amounts and the shipping code come back as out parameters, and the bool
        /// carries whether the call succeeded.
        /// </summary>
        bool Totals(OrderItem[] orderItems, AddressInfo shippingAddress,
                    out decimal shipping, out decimal tax, out decimal total, out string shippingCode);
        bool PlaceOrder(OrderItem[] orderItems);
        bool ValidateOrder(OrderItem[] orderItems, AddressInfo billing, AddressInfo shipping, string shippingOption,
                           CreditCard card, out string response);
        /// <summary>
        /// Takes the same inputs as ValidateOrder plus a transaction ID, and also returns a text
        /// response.
        /// </summary>
        bool CompleteOrder(string transactionID, OrderItem[] orderItems,
                           AddressInfo billing, AddressInfo shipping, string shippingOption,
                           CreditCard card, out string response);
        string CurrencyFormat
        {
            get;
        }
        CultureInfo Culture
        {
            get;
        }

    }
}
