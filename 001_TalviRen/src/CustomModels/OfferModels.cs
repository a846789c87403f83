/*
 * Plain data shapes for vouchers, daily offers, payment-mode limits, disabled items, order
 * feedback, item taxes, and the payment and sign-in data that pages pass around.
 */
using System;

namespace TalviRen.CustomModels
{
    public class VoucherCode
    {
        public int ID { get; set; }
        public string VoucherCodeText { get; set; }
        /// <summary>
        /// A flat amount taken off the basket total whole, not a percentage.
        /// </summary>
        public decimal VoucherCodeDiscount { get; set; }
        /// <summary>
        /// Compared with the plain item total before the loyalty discount; below it, the basket
        /// drops the voucher and shows the shortfall.
        /// </summary>
        public decimal MinOrderAmount { get; set; }
    }

    public class DailyOfferModel
    {
        public DayOfWeek DayOfWeek { get; set; }
        public string imagePath { get; set; }
        public bool? IsFirstUserOfeer { get; set; }
    }

    public class PaymentModeSetting
    {
        public int NumberOfOrders { get; set; }
        public double OrderAmount { get; set; }
    }

    public class RushHour
    {
    }

    public class DisabledItem
    {
        public string ItemType { get; set; }
        public int ItemId { get; set; }
    }

    public class OrderFeedback
    {
        public int RatingStart { get; set; }
        public string Feedbacktype { get; set; }
        public string Comments { get; set; }
        public int CustomerId { get; set; }
        public int OrderId { get; set; }
        public bool Publish { get; set; }
        public DateTime TimeAt { get; set; }
    }

    public class OrderItemTax
    {
        public double Amount { get; set; }
        public double TaxFactor { get; set; }
        public int TaxId { get; set; }
        public string TaxName { get; set; }
        public string TaxType { get; set; }
    }

    /// <summary>
    /// What the app hands to the platform's Razorpay checkout ("PayNow").
    /// </summary>
    public class RazorPayload
    {
        /// <summary>
        /// A whole number, so any fraction of the order total must be dropped or converted before
        /// it is set here.
        /// </summary>
        public int amount { get; set; }
        public string currency { get; set; }
        public string receipt { get; set; }
        public string busName { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerName { get; set; }
        public string CustomerPhone { get; set; }
        public string RazorUserName { get; set; }
        public string RazorPassword { get; set; }
    }

    /// <summary>
    /// The platform checkout's answer ("PaymentResponse").
    /// </summary>
    public class RazorResp
    {
        /// <summary>
        /// The payment id and status the checkout hands back to the app.
        /// </summary>
        public string id { get; set; }
        public string status { get; set; }
    }

    public class AuthNetwork
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Foreground { get; set; }
        public string Background { get; set; }
    }

    public class NetworkAuthData
    {
        public string Id { get; set; }
        public string Logo { get; set; }
        public string Picture { get; set; }
        public string Background { get; set; }
        public string Foreground { get; set; }
        public string Name { get; set; }
    }
}
