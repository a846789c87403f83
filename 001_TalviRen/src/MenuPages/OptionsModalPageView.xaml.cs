/*
 * Builds the sheet of one menu item at runtime and turns the choices into a basket line. The
 * constructor renders each option group in DisplayOrder with one tappable row per topping. The
 * Selected counts on the shared topping objects are the only record of the picks. ToppingTapped
 * applies the group limits and refreshes the counts and the price. AddToOrderClicked checks the
 * minimums, builds an OrderItem with one OrderModel per group that has picks, hands it to
 * AddToBasket, announces it through MessagingCenter and closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalviRen.Helper;
using OD.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MenuItem = OD.Data.MenuItem;

namespace TalviRen.MenuPages
{
    /// <summary>
    /// The sheet of a menu item: its option groups ("Option": exactly one choice, "Extra": add-ons up
    /// to MaxQty, each at most MaxSelectionPerItem times), the quantity and the price. BOGOModels is
    /// its variant for the two-pizza deal.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsModalPageView : ContentView
    {
        MenuItem _menuItem;
        List<MenuItemModel> Models;
        OrderHelper orderHelper = new OrderHelper();
        int quantity = 1;
        /// <summary>
        /// Maps each topping to its count label, so a tap can redraw the labels of its whole group.
        /// </summary>
        Dictionary<MenuTopping, Label> countLabels = new Dictionary<MenuTopping, Label>();

        public OptionsModalPageView(MenuItem menuItem, string Name, string Desc, string price = "")
        {
            InitializeComponent();
            _menuItem = menuItem;
            lblMenuName.Text = Name;
            lblMenuDesc.Text = Desc;
            if (!string.IsNullOrEmpty(_menuItem.ImagePath))
            {
                imgMenu.Source = ImageSource.FromUri(new Uri(_menuItem.ImagePath));
            }
            else
            {
                imgMenu.IsVisible = false;
            }
            CloseFrame.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => closePopup()) });
            stackAddToOrder.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => AddToOrderClicked()) });
            // This sorted copy fixes the order of the groups both on screen and in the OrderModels
            // built later.
            Models = _menuItem.MenuItemModels.OrderBy(x => x.DisplayOrder).ToList();
            foreach (var group in Models)
            {
                AddGroup(group);
            }
            UpdatePrice();
        }

        void AddGroup(MenuItemModel group)
        {
            // In the group header, an Extra group without MaxQty shows the number of its toppings
            // as the limit, e.g. 5 toppings gives "Select upto 5 options".
            stackOptions.Children.Add(new StackLayout
            {
                BackgroundColor = Color.FromHex("F6F6F6"),
                Padding = new Thickness(20, 5),
                Children =
                {
                    new Label { Text = group.Label, FontFamily = "Inter-Bold", HorizontalOptions = LayoutOptions.Start },
                    new Label { Text = group.ItemType == "Option" ? "Choose 1" : $"Select upto {group.MaxQty ?? group.ExtraItem.MenuToppings.Count} options", HorizontalOptions = LayoutOptions.Start }
                }
            });
            foreach (var topping in group.ExtraItem.MenuToppings)
            {
                // Clears counts left on the shared topping objects by an earlier sheet of the same
                // item, so the picks and the price start from the base price.
                topping.Selected = 0;
                var countLabel = new Label { TextColor = Color.FromHex("006824"), FontFamily = "Inter-Bold", IsVisible = false };
                var row = new StackLayout
                {
                    Padding = new Thickness(20, 15),
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        countLabel,
                        new Label { Text = topping.Topping, HorizontalOptions = LayoutOptions.StartAndExpand },
                        new Label { Text = topping.ToppingPrice > 0 ? "+₹" + ((decimal)topping.ToppingPrice).ToString("F2") : "", HorizontalOptions = LayoutOptions.End }
                    }
                };
                row.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ToppingTapped(group, topping)) });
                countLabels[topping] = countLabel;
                stackOptions.Children.Add(row);
            }
        }

        void ToppingTapped(MenuItemModel group, MenuTopping topping)
        {
            lblError.IsVisible = false;
            // Option groups act as radio buttons: every topping is cleared and the tapped one set
            // to 1, so tapping the same one again keeps it chosen.
            if (group.ItemType == "Option")
            {
                foreach (var other in group.ExtraItem.MenuToppings)
                {
                    other.Selected = 0;
                }
                topping.Selected = 1;
            }
            else if (topping.Selected == group.MaxSelectionPerItem)
            {
                // The per-topping cap is checked before the group cap. A null MaxSelectionPerItem
                // never equals an int, so it sets no per-topping limit.
                ShowError(string.Format("Max {0} quantity allowed per item", group.MaxSelectionPerItem));
                return;
            }
            else if (group.ExtraItem.MenuToppings.Sum(x => x.Selected) == group.MaxQty)
            {
                // Reached when the group total already equals MaxQty, e.g. MaxQty 3 with picks of
                // 2 and 1. A null MaxQty never matches, so it leaves the group open.
                ShowError(string.Format("You can choose only max {0} {1}", group.MaxQty, group.Label));
                return;
            }
            else
            {
                topping.Selected++;
            }
            foreach (var each in group.ExtraItem.MenuToppings)
            {
                // Redraws the whole group, because an Option tap can clear a neighbour. Option
                // picks show a tick and Extra picks a count such as "2 x".
                countLabels[each].Text = group.ItemType == "Option" ? "✓" : each.Selected + " x";
                countLabels[each].IsVisible = each.Selected > 0;
            }
            UpdatePrice();
        }

        void ShowError(string text)
        {
            lblError.Text = text;
            lblError.IsVisible = true;
        }

        decimal UnitPrice()
        {
            // Adds each topping's price times its count over all groups to the base price, e.g.
            // 199 + 30×2 = 259. Null prices count as 0, and each double price is converted to
            // decimal.
            return (_menuItem.Price ?? 0) + Models.SelectMany(x => x.ExtraItem.MenuToppings).Sum(x => (decimal)(x.ToppingPrice ?? 0) * x.Selected);
        }

        void UpdatePrice()
        {
            lblQuantity.Text = quantity.ToString();
            lblPrice.Text = "₹" + (UnitPrice() * quantity).ToString("F2");
        }

        void btnLess_Clicked(object sender, EventArgs e)
        {
            if (quantity > 1)
            {
                quantity--;
                UpdatePrice();
            }
        }

        void btnMore_Clicked(object sender, EventArgs e)
        {
            quantity++;
            UpdatePrice();
        }

        async void closePopup()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }

        async void AddToOrderClicked()
        {
            // A group with MinQty needs at least that many picks in total. A null MinQty never
            // compares above 0, so such groups are optional. Only the first group short of picks
            // is reported.
            var missing = Models.FirstOrDefault(x => x.MinQty > 0 && x.ExtraItem.MenuToppings.Sum(t => t.Selected) < x.MinQty);
            if (missing != null)
            {
                ShowError("Please choose " + missing.Label);
                return;
            }
            // The unit price already includes every pick, so Total is that times the quantity,
            // e.g. 259 × 2 = 518.
            decimal unitPrice = UnitPrice();
            var orderItem = new OrderItem
            {
                ID = orderHelper.GetNewOrderItemId(_menuItem),
                ItemType = "MenuItem",
                MenuItemId = _menuItem.Id,
                Name = _menuItem.Name,
                Price = unitPrice,
                Qta = quantity,
                Total = unitPrice * quantity,
                OrderText = _menuItem.Name,
                IsDiscountNotAllowed = _menuItem.DiscountOff == "true",
                IsBogo = _menuItem.IsBogo,
                BogoId = _menuItem.BogoId
            };
            foreach (var group in Models.Where(x => x.ExtraItem.MenuToppings.Any(t => t.Selected > 0)))
            {
                var chosen = group.ExtraItem.MenuToppings.Where(t => t.Selected > 0).ToList();
                // An Option group records its one chosen topping by name and OptionID. Any other
                // group is named by its label and lists its picks as OrderModelExtras. Price is
                // the group's share of the unit price.
                var orderModel = new OrderModel
                {
                    DisplayOrder = group.DisplayOrder,
                    ItemType = group.ItemType,
                    ItemName = group.ItemType == "Option" ? chosen[0].Topping : group.Label,
                    OptionID = group.ItemType == "Option" ? chosen[0].ID : (int?)null,
                    Qty = "1",
                    Price = chosen.Sum(t => (decimal)(t.ToppingPrice ?? 0) * t.Selected)
                };
                if (group.ItemType != "Option")
                {
                    orderModel.OrderModelExtras.AddRange(chosen.Select(t => new OrderModelExtra { ExtraId = t.ID, ItemName = t.Topping, Qty = t.Selected.ToString(), Price = (decimal)(t.ToppingPrice ?? 0) * t.Selected }));
                }
                // OrderText grows from the item name to a list of every pick, e.g. "Pizza, Large,
                // 2 x Olives".
                orderItem.OrderText += ", " + string.Join(", ", chosen.Select(t => t.Selected > 1 ? t.Selected + " x " + t.Topping : t.Topping));
                orderItem.OrderModels.Add(orderModel);
            }
            // AddToBasket adds the line to the current order and to the item's own list, and
            // reprices BOGO offers when IsBogo is true.
            orderHelper.AddToBasket(_menuItem, orderItem);
            MessagingCenter.Send(this, "AddOrderItem", _menuItem);
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }
    }
}
