using System.Collections.Generic;
using System.Linq;
using OD.Data;
using TalviRen.CustomModels;
using MenuItem = OD.Data.MenuItem;

namespace TalviRen.Helper
{
    public class OrderHelper
    {
        /// <summary>
        /// The price shown on a menu row, e.g. "₹199.00". Empty for an id not on the menu.
        /// </summary>
        public string GetPriceForMenuItemPage(int menuItemId)
        {
            var item = FindMenuItem(menuItemId);
            return item == null ? "" : "₹" + (item.Price ?? 0).ToString("F2");
        }

        /// <summary>
        /// An id for a new basket line, one above the highest in the basket.
        /// </summary>
        public int GetNewOrderItemId(MenuItem menuItem)
        {
            var items = StaticFields.CurrentOrder?.OrderItems;
            return items == null || items.Count == 0 ? 1 : items.Max(x => x.ID) + 1;
        }

        public static MenuItem FindMenuItem(int? menuItemId)
        {
            return MenuCatHelper.MenuCategories?.SelectMany(x => x.MenuItems).FirstOrDefault(x => x.Id == menuItemId);
        }

        /// <summary>
        /// Puts a line of a menu item into the basket, where the item's row counts it too.
        /// </summary>
        public void AddToBasket(MenuItem menuItem, OrderItem orderItem)
        {
            var category = MenuCatHelper.MenuCategories.FirstOrDefault(x => x.ID == menuItem.MenuCategoryID);
            if (category != null)
            {
                category.SelectedQty = category.SelectedQty + 1;
            }
            if (StaticFields.CurrentOrder == null)
            {
                StaticFields.CurrentOrder = new Order();
            }
            StaticFields.CurrentOrder.OrderItems.Add(orderItem);
            menuItem.OrderItems.Add(orderItem);
            if (orderItem.IsBogo == true)
            {
                orderItem.IsDiscountNotAllowed = true;
                BogoHelper.setItemtoBogoList();
            }
            var row = StaticFields.menuModel?.FirstOrDefault(x => x.Id == menuItem.Id);
            if (row != null)
            {
                row.OrderItemsCount = menuItem.OrderItems.Sum(x => x.Qta).Value;
            }
        }

        /// <summary>
        /// Orders again the lines of a past order whose items are still on the menu, with the
        /// current prices; returns the menu items put in the basket.
        /// </summary>
        public List<MenuItem> AddOrderAgain(Order order)
        {
            var added = new List<MenuItem>();
            foreach (var line in order.OrderItems)
            {
                var menuItem = FindMenuItem(line.MenuItemId);
                if (menuItem == null || StaticFields.DisabledMenuItemIds?.Contains(menuItem.Id) == true)
                {
                    continue;
                }
                decimal price = (menuItem.Price ?? 0) + line.OrderModels.Sum(x => x.Price ?? 0);
                AddToBasket(menuItem, new OrderItem
                {
                    ID = GetNewOrderItemId(menuItem),
                    ItemType = line.ItemType,
                    MenuItemId = menuItem.Id,
                    Name = menuItem.Name,
                    OrderText = line.OrderText,
                    DontAddToppings = line.DontAddToppings,
                    Price = price,
                    Qta = line.Qta,
                    Total = price * line.Qta,
                    IsDiscountNotAllowed = menuItem.DiscountOff == "true",
                    OrderModels = line.OrderModels
                });
                added.Add(menuItem);
            }
            return added;
        }
    }
}
