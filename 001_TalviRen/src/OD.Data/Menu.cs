/*
 * Holds the menu as the app keeps it. Categories contain items, each item carries option groups,
 * and each group holds toppings offered as choices or add-ons. MenuModel is a flat, bindable row
 * of the menu list. The option sheet writes MenuTopping.Selected, and AddToBasket writes
 * MenuItem.OrderItems and the category's SelectedQty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TalviRen.ViewModels;

namespace OD.Data
{
    public class MenuCategory
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int? DisplayOrder { get; set; }
        public string ImagePath { get; set; }
        /// <summary>
        /// AddToBasket raises this by one for each line it adds, whatever that line's quantity.
        /// </summary>
        public int SelectedQty { get; set; }
        public ObservableCollection<MenuItem> MenuItems { get; set; } = new ObservableCollection<MenuItem>();
    }

    public class MenuItem
    {
        public int Id { get; set; }
        public int MenuCategoryID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A null price counts as 0 wherever a price is computed.
        /// </summary>
        public decimal? Price { get; set; }
        public int? DisplayOrder { get; set; }
        public string ImagePath { get; set; }
        public int? Spicyness { get; set; }
        public bool? ContainEggs { get; set; }
        public bool? IsChefSpecial { get; set; }
        public bool? IsMustTry { get; set; }
        public bool? IsRecommended { get; set; }
        public bool? IsSeasonal { get; set; }
        public bool Vegetarian { get; set; }
        public bool? IsDisabled { get; set; }
        public DateTime? DisabledUpto { get; set; }
        /// <summary>
        /// Compared with the string "true" to set IsDiscountNotAllowed on new basket lines.
        /// </summary>
        public string DiscountOff { get; set; }
        /// <summary>
        /// Basket lines with IsBogo true are grouped by BogoId for buy-one-get-one pricing.
        /// </summary>
        public bool? IsBogo { get; set; }
        public int? BogoId { get; set; }
        public List<MenuItemModel> MenuItemModels { get; set; } = new List<MenuItemModel>();
        /// <summary>
        /// Lines of this item in the basket; their summed Qta becomes the row's OrderItemsCount.
        /// </summary>
        public ObservableCollection<OrderItem> OrderItems { get; set; } = new ObservableCollection<OrderItem>();
    }

    /// <summary>
    /// An option group of a menu item: "Option" groups take one choice, "Extra" groups add-ons.
    /// </summary>
    public class MenuItemModel
    {
        public int ItemId { get; set; }
        /// <summary>
        /// The sheet treats "Option" as a single-choice group and any other value as an extras
        /// group.
        /// </summary>
        public string ItemType { get; set; }
        public string Label { get; set; }
        public string DisplayName { get; set; }
        public int? DisplayOrder { get; set; }
        /// <summary>
        /// Fewest picks the group needs in total before the item can be added; null or 0 means
        /// none.
        /// </summary>
        public int? MinQty { get; set; }
        /// <summary>
        /// Cap on the group's total picks; null leaves it open.
        /// </summary>
        public int? MaxQty { get; set; }
        /// <summary>
        /// Cap on the count of any one topping; null leaves it open.
        /// </summary>
        public int? MaxSelectionPerItem { get; set; }
        public ExtraItem ExtraItem { get; set; } = new ExtraItem();
    }

    public class ExtraItem
    {
        public List<MenuTopping> MenuToppings { get; set; } = new List<MenuTopping>();
    }

    public class MenuTopping
    {
        public int ID { get; set; }
        public int MenuToppingsGroupID { get; set; }
        public string Topping { get; set; }
        /// <summary>
        /// Converted to decimal before any price arithmetic; null counts as 0.
        /// </summary>
        public double? ToppingPrice { get; set; }
        /// <summary>
        /// Number of times this topping is picked on the open sheet; it stays 0 or 1 in Option
        /// groups.
        /// </summary>
        public int Selected { get; set; }
    }

    public class MenuItemProperty
    {
    }

    public class TopCategory
    {
        public string Name { get; set; }
        public string ImagePath { get; set; }
        public string CategoryIds { get; set; }
    }

    /// <summary>
    /// A row of the menu list: a category header (Id 0) or one of its items.
    /// </summary>
    public class MenuModel : BaseViewModel
    {
        bool _itemExpanded;
        int _orderItemsCount;
        ObservableCollection<OrderItem> _orderItems;

        public int Id { get; set; }
        public int MenuCategoryID { get; set; }
        public string Name { get; set; }
        public string CatText { get; set; }
        public string Description { get; set; }
        public decimal? Price { get; set; }
        public string PriceText { get; set; }
        public int? DisplayOrder { get; set; }
        public string ImagePath { get; set; }
        public bool HasImage { get; set; }
        public int? Spicyness { get; set; }
        public bool ContainEggs { get; set; }
        public bool IsChefSpecial { get; set; }
        public bool IsMustTry { get; set; }
        public bool IsRecommended { get; set; }
        public bool IsSeasonal { get; set; }
        public bool Vegetarian { get; set; }
        public bool NonVegiterian { get; set; }
        public bool IsDisabled { get; set; }
        public DateTime? DisabledUpto { get; set; }
        public string DiscountOff { get; set; }
        public bool? IsBogo { get; set; }
        public int? BogoId { get; set; }
        public bool IsACategory { get; set; }
        public bool IsAItem { get; set; }
        public List<MenuItemModel> MenuItemModels { get; set; }
        /// <summary>
        /// Only these three properties raise change notifications through SetProperty, so the row
        /// redraws when they change; the plain properties do not notify.
        /// </summary>
        public bool ItemExpanded { get => _itemExpanded; set => SetProperty(ref _itemExpanded, value); }
        /// <summary>
        /// AddToBasket sets this to the summed quantity of the item's basket lines.
        /// </summary>
        public int OrderItemsCount { get => _orderItemsCount; set => SetProperty(ref _orderItemsCount, value); }
        public ObservableCollection<OrderItem> OrderItems { get => _orderItems; set => SetProperty(ref _orderItems, value); }
    }
}
