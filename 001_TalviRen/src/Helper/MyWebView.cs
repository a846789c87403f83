/*
 * Declares a WebView subclass with no added behaviour, followed by property-only classes for card
 * payment, refund, error, 3-D Secure, billing, shipping and merchant session data. None of the
 * classes holds logic, so their property names and types alone define the shape of any serialized
 * form. The types connect only through composition: PaymentMethod wraps a Card.
 */
using System;
using Xamarin.Forms;

namespace TalviRen.Helper
{
	/// <summary>
	/// Adds no members; the empty constructor simply runs the base WebView constructor.
	/// </summary>
	public class MyWebView : WebView
	{
		public MyWebView()
		{
		}
	}

    public class RefundData
    {
        public string transactionType { get; set; }
        public string vendorTxCode { get; set; }
        public string referenceTransactionId { get; set; }
        /// <summary>
        /// Declared as int, so it cannot hold a fractional amount; any conversion has to happen
        /// before assignment.
        /// </summary>
        public int amount { get; set; }
        public string currency { get; set; }
        public string description { get; set; }
    }

    public class errors
    {
        public string description { get; set; }
        public string property { get; set; }
        public string clientMessage { get; set; }
        /// <summary>
        /// Numeric code kept alongside the text fields; no mapping between the two exists here.
        /// </summary>
        public int code { get; set; }
    }

    public class SecureThreeD
    {
        public string statusCode { get; set; }
        public string statusDetail { get; set; }
        public string transactionId { get; set; }
        public string status { get; set; }
        public string acsUrl { get; set; }
        public string paReq { get; set; }
    }

    public class PaymentMethod
    {
        /// <summary>
        /// The card fields sit in their own object rather than directly on PaymentMethod.
        /// </summary>
        public Card card { get; set; }
    }

    public class Card
    {
        public string merchantSessionKey { get; set; }
        public string cardIdentifier { get; set; }
        /// <summary>
        /// Held as a string rather than bool, so whatever text is assigned here is passed on
        /// unchanged, as is save below.
        /// </summary>
        public string reusable { get; set; }
        public string save { get; set; }
    }

    public class cardDetails
    {
        public string cardholderName { get; set; }
        public string cardNumber { get; set; }
        public string expiryDate { get; set; }
        public string securityCode { get; set; }
    }

    public class BillingAddress
    {
        public string address1 { get; set; }
        public string city { get; set; }
        public string postalCode { get; set; }
        public string country { get; set; }
    }

    public class ShippingDetails
    {
        public string recipientFirstName { get; set; }
        public string recipientLastName { get; set; }
        public string shippingAddress1 { get; set; }
        public string shippingCity { get; set; }
        public string shippingPostalCode { get; set; }
        public string shippingCountry { get; set; }
    }

    public class SageOrder
    {
        public string VendorTxCode { get; set; }
        public string SecurityKey { get; set; }
        public string VpsTxId { get; set; }
        public string RedirectUrl { get; set; }
        /// <summary>
        /// A plain DateTime that defaults to DateTime.MinValue when never set.
        /// </summary>
        public DateTime DateInitialised { get; set; }
    }

    public class MerchantKeyDetails
    {
        public string merchantSessionKey { get; set; }
        /// <summary>
        /// Kept as a string; nothing here parses it or checks whether the key has expired.
        /// </summary>
        public string expiry { get; set; }
    }
}
