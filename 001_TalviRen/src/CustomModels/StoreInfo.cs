/*
 * Data shapes for an outlet, its loyalty discounts, taxes and delivery fee bands, and the app
 * version the server announces, as the business API sends them.
 */
using System;
using System.Collections.Generic;

namespace TalviRen.CustomModels
{
    /// <summary>
    /// An outlet's details as the business API sends them.
    /// </summary>
    public class StoreInfo
    {
        public int ID { get; set; }
        public int ClientId { get; set; }
        public string BusinessName { get; set; }
        public string Address { get; set; }
        public string Place { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Nullable, but the basket's range check reads both Lat and Long with .Value.
        /// </summary>
        public double? Lat { get; set; }
        public double? Long { get; set; }
        public bool IsOpen { get; set; }
        public bool BusinessClosed { get; set; }
        public bool IsUpcoming { get; set; }
        /// <summary>
        /// Enables the basket's delivery button; CollectionAllowed enables both pickup and car.
        /// </summary>
        public bool DeliveryAllowed { get; set; }
        public bool CollectionAllowed { get; set; }
        public bool CashEnabled { get; set; }
        public bool CardEnabled { get; set; }
        public bool UseNativePayment { get; set; }
        public int MenuRatesId { get; set; }
        public DateTime? MenuUpdatedOn { get; set; }
        public decimal? LoyaltyMinimumAmount { get; set; }
        /// <summary>
        /// Used in the basket only when the order carries no service charge of its own.
        /// </summary>
        public decimal? ServiceCharge { get; set; }
        /// <summary>
        /// When this is null, the basket never marks an address out of range.
        /// </summary>
        public double? DeliveryMaxDistance { get; set; }
        public decimal? DeliveryFee { get; set; }
        /// <summary>
        /// Checked at checkout against the item total before discount and voucher.
        /// </summary>
        public decimal MinimumDeliveryAmount { get; set; }
        /// <summary>
        /// 0 turns free delivery off; otherwise an item total at or above this amount makes the
        /// delivery fee 0.
        /// </summary>
        public int FreeDeliveryAmount { get; set; }
        public string DefaultStampURL { get; set; }
        public double DistanceFromCurrentLocation { get; set; }
        public List<Discount> Discounts { get; set; }
        public List<Tax> Taxes { get; set; }
    }

    public class Store
    {
        public int ID { get; set; }
    }

    /// <summary>
    /// A loyalty discount: OrderCount is the stamp it belongs to, 99 the first order.
    /// </summary>
    public class Discount
    {
        public int OrderCount { get; set; }
        public decimal DiscountPercentage { get; set; }
        /// <summary>
        /// Tested against the whole item total; the percentage then applies only to lines that
        /// allow a discount.
        /// </summary>
        public decimal MinimumAmount { get; set; }
        public bool IsRewarded { get; set; }
    }

    public class Tax
    {
        public int Id { get; set; }
        public double Amount { get; set; }
        public string ChargeName { get; set; }
        public string ChargeType { get; set; }
        public bool? ApplyToMenu { get; set; }
    }

    /// <summary>
    /// A delivery fee band between two distances in km.
    /// </summary>
    public class DeliveryFee
    {
        public double? DistanceFrom { get; set; }
        public double? DistaneTo { get; set; }
        public decimal? DeliveryFee1 { get; set; }
        public double? MinimumOrderAmount { get; set; }
        public decimal? FreeOrderAmount { get; set; }
    }

    public class ServerVersion
    {
        public int version { get; set; }
        public bool isAndroid { get; set; }
        public bool isIOS { get; set; }
        public bool updateCompulsory { get; set; }
    }
}
