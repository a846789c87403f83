/*
 * Holds order data. An Order holds its lines, and each OrderItem holds one OrderModel for each
 * option group with picks. Each OrderModel of an extras group lists its OrderModelExtras. Amounts
 * are decimal, apart from the double tax fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TalviRen.CustomModels;

namespace OD.Data
{
    public class Order
    {
        public int ID { get; set; }
        public int CustomerID { get; set; }
        public int BusinessDetailID { get; set; }
        public int? CustomerAddressID { get; set; }
        public DateTime? OrderDate { get; set; }
        public string Status { get; set; }
        public string PrinterStatus { get; set; }
        public string PaymentType { get; set; }
        public string DeliveryType { get; set; }
        public string DeliveryTime { get; set; }
        public string AppType { get; set; }
        public string SessionId { get; set; }
        public string ClientIP { get; set; }
        public string FirstName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public bool Acknowledged { get; set; }
        public bool Printed { get; set; }
        public bool TrackingDisable { get; set; }
        public bool ValidForLoyality { get; set; }
        public bool? Cancelled { get; set; }
        public int? DiscountID { get; set; }
        public decimal? DiscountPercentage { get; set; }
        public decimal? Discount { get; set; }
        public decimal? VoucherCodeDiscount { get; set; }
        public decimal? ServiceCharge { get; set; }
        public decimal? ShippingFee { get; set; }
        public double? TotalTax { get; set; }
        public decimal? OrderTotal { get; set; }
        public decimal? SubTotal { get; set; }
        /// <summary>
        /// Starts as an empty collection, so AddToBasket can add a line to a new Order straight
        /// away.
        /// </summary>
        public ObservableCollection<OrderItem> OrderItems { get; set; } = new ObservableCollection<OrderItem>();
    }

    public class OrderItem
    {
        public int ID { get; set; }
        public int OrderID { get; set; }
        public string ItemType { get; set; }
        public int? MenuItemId { get; set; }
        public int? MenuItemPropertyId { get; set; }
        public string Name { get; set; }
        public string OrderText { get; set; }
        public string DontAddToppings { get; set; }
        /// <summary>
        /// Unit price including options, e.g. 259. Total is Price × Qta, and is set to 0 for the
        /// free line of a BOGO pair.
        /// </summary>
        public decimal? Price { get; set; }
        /// <summary>
        /// Nullable, so a sum of it is an int? and AddToBasket reads it through .Value.
        /// </summary>
        public int? Qta { get; set; }
        public decimal? Total { get; set; }
        public double TotalTax { get; set; }
        public bool? NoTax { get; set; }
        public bool? IsBogo { get; set; }
        public int? BogoId { get; set; }
        /// <summary>
        /// Set for BOGO lines and for items whose DiscountOff is "true".
        /// </summary>
        public bool? IsDiscountNotAllowed { get; set; }
        /// <summary>
        /// The option sheet builds a fresh list for each line, while AddOrderAgain assigns the past
        /// line's list to the new line.
        /// </summary>
        public List<OrderModel> OrderModels { get; set; } = new List<OrderModel>();
        public List<OrderItemTax> OrderItemTaxes { get; set; }
    }

    /// <summary>
    /// One option group of an order item: the chosen option, or the extras picked in it.
    /// </summary>
    public class OrderModel
    {
        public int Id { get; set; }
        public int OrderItemID { get; set; }
        /// <summary>
        /// Id of the chosen topping in an Option group; null for extras groups.
        /// </summary>
        public int? OptionID { get; set; }
        public int? DisplayOrder { get; set; }
        public string ItemName { get; set; }
        public string ItemType { get; set; }
        /// <summary>
        /// Quantity as text; the option sheet writes "1" for every group.
        /// </summary>
        public string Qty { get; set; }
        /// <summary>
        /// Sum of the group's picks, each price times its count, e.g. 2 × 30 = 60.
        /// </summary>
        public decimal? Price { get; set; }
        public List<OrderModelExtra> OrderModelExtras { get; set; } = new List<OrderModelExtra>();
    }

    public class OrderModelExtra
    {
        public int Id { get; set; }
        public int OrderModelId { get; set; }
        public int ExtraId { get; set; }
        public int? DisplayOrder { get; set; }
        public string ItemName { get; set; }
        /// <summary>
        /// Number of times this extra was picked, as text.
        /// </summary>
        public string Qty { get; set; }
        /// <summary>
        /// Already multiplied by the count, so this is the extra's total and not its unit price.
        /// </summary>
        public decimal? Price { get; set; }
    }
}
