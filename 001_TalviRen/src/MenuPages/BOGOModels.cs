/*
 * Shows a menu item's option groups as tappable topping rows inside a popup, counts how many of
 * each topping the user picks, keeps a running price and, on confirm, turns the picks into an
 * order item added to the shared current order. The constructor sorts the item's models into the
 * static Models list and builds the rows. Taps on a row go to ExtraTapped and delete buttons go to
 * DeleteBtn_ClickedModel. Both change the toppings' Selected counts, Price and the header labels,
 * and they find controls by fixed child positions. UpdateBottomBar and AddToOrderClicked are
 * enabled only once the groups at Models positions 0 and 4 each have a choice, and of those two
 * choices only the higher price is charged.
 */
using TalviRen.Helper;
using OD.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MenuItem = OD.Data.MenuItem;

namespace TalviRen.MenuPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BOGOModels : ContentView
    {
        /// <summary>
        /// Wires the view to one menu item. The price argument is filled from the converter when
        /// empty. Name and Desc become the visible titles. Rows are built only after Models is set,
        /// so the tap handlers can look up groups in it.
        /// </summary>
        public BOGOModels(MenuItem menuItem, string Name, string Desc, string price = "")
        {
            InitializeComponent();
            _menuItem = menuItem;
            // bottomInset starts at zero, so the branch below always sets it to 20, which gives a
            // bottom padding of 25 on the add-to-order frame.
            double bottomInset = 0.0;
            if (bottomInset == 0.0)
            {
                bottomInset = 20;
            }
            FrameAddToOrder.Padding = new Thickness(20, 10, 20, bottomInset + 5);
            scroll.Scrolled += Scroll_Scrolled;
            if (string.IsNullOrEmpty(price))
            {
                // When no price is passed, the converter is called with the item Id alone, and its
                // result is turned into text.
                price = priceConverter.Convert(_menuItem.Id, null, null, null).ToString();
            }
            stackAddToOrder.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    AddToOrderClicked();
                })
            });

            CloseFrame.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    closePopup();
                })
            });
            // Price starts at the item's base price, and the toppings picked later are added to it
            // or taken from it. Price is Nullable, so Value throws if the item has no price.
            Price = _menuItem.Price.Value;
            lblMenuName.Text = Name;
            lblTopMenuName.Text = Name;
            lblMenuDesc.Text = Desc;
            if (!string.IsNullOrEmpty(_menuItem.ImagePath))
            {
                // The path is parsed as an absolute URI here, so a value that is not a full URI
                // throws instead of being skipped.
                imgMenu.Source = ImageSource.FromUri(new Uri(_menuItem.ImagePath));
            }
            else
            {
                imgMenu.IsVisible = false;
            }
            IsAProperty = false;
            SelectedProperty = null;
            // The list is sorted by DisplayOrder in the same way as AddMenuModelOptions sorts it.
            // A position in Models therefore matches the order of the groups on screen, and the
            // price rules for positions 0 and 4 depend on this.
            Models = _menuItem.MenuItemModels.OrderBy(x => x.DisplayOrder).ToList();
            AddMenuModelOptions();
            // Passing false keeps the missed-items notice hidden when the popup first opens, even
            // though nothing is selected yet.
            UpdateBottomBar(false);
        }

        /// <summary>
        /// Holds the current Price, and the two chosen toppings that FirstPizzaSelected and
        /// SecondPizzaSelected point to. Models, IsAProperty and basePrice are static, so every
        /// instance shares them and the last one built sets them.
        /// </summary>
        private MenuItemProperty SelectedProperty;
        private PriceConverter priceConverter = new PriceConverter();
        MenuItem _menuItem = new MenuItem();
        OrderHelper orderHelper = new OrderHelper();
        TaxHelper taxHelper = new TaxHelper();
        private decimal Price;
        private static List<MenuItemModel> Models;
        private static bool IsAProperty;
        private static decimal basePrice;

        /// <summary>
        /// The topping last chosen in the group at Models position 0. IfAllSelected and the paired
        /// pricing read it.
        /// </summary>
        private MenuTopping FirstPizzaSelected;

        /// <summary>
        /// The topping last chosen in the group at Models position 4, paired with
        /// FirstPizzaSelected when the price is worked out.
        /// </summary>
        private MenuTopping SecondPizzaSelected;

        private int TotalPizzaSelected;

        private void AddMenuModelOptions()
        {
            // The first pass makes one empty container per group, so that the second pass can give
            // each group's taps a reference to the next group's container, which ExtraTapped
            // scrolls to.
            List<StackLayout> stackList = new List<StackLayout>();
            foreach (var item in _menuItem.MenuItemModels.OrderBy(x => x.DisplayOrder).ToList())
            {
                StackLayout ItemModelStack = new StackLayout
                {
                    Padding = new Thickness(0,0)
                };
                stackList.Add(ItemModelStack);
            }
            var i = 0;
            var count = _menuItem.MenuItemModels.Count;
            foreach (var item in _menuItem.MenuItemModels.OrderBy(x => x.DisplayOrder).ToList())
            {
                var ItemModelStack = stackList.ElementAt(i);
                // i is incremented before use, so inside the loop body it is the 1-based position
                // of the current group. For example, the third group sees i = 3, and nextStack is
                // the fourth container, or null for the last group.
                i++;
                StackLayout nextStack = null;
                if (i < count)
                {
                    nextStack = stackList.ElementAt(i);
                }
                StackLayout ItemStack = new StackLayout()
                {
                    BackgroundColor = Color.FromHex("F6F6F6"),
                    Padding = new Thickness(20, 5)
                };
                StackLayout labelStack = new StackLayout()
                {
                    Padding = new Thickness(0),
                    Orientation = StackOrientation.Horizontal
                };
                // Header row layout, read by position elsewhere: [0] group label, [1] hidden
                // extras-total label, and, only when MinQty > 0, [2] hidden check image and [3]
                // hidden info image. ExtraTapped, DeleteBtn_ClickedModel and MissedItem_Clicked
                // all index these children.
                labelStack.Children.Add(new Label
                {
                    Text = item.Label,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = "Inter-Bold"
                });

                labelStack.Children.Add(new Label
                {
                    Text = "",
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.End,
                    IsVisible = false,
                    TextColor = Color.FromHex("006824"),
                    FontFamily = "Inter-ExtraLight"
                });

                if (item.MinQty > 0)
                {
                    labelStack.Children.Add(new Image
                    {
                        Source = ImageSource.FromFile("check.png"),
                        HeightRequest = 20,
                        IsVisible = false,
                        Margin = new Thickness(10, 0, 0, 0)
                    });
                    labelStack.Children.Add(new Image
                    {
                        Source = ImageSource.FromFile("info.png"),
                        HeightRequest = 20,
                        IsVisible = false
                    });
                }
                ItemStack.Children.Add(labelStack);
                string HeaderMenu = "";
                // The hint reads 'Select upto 2 options' when the cap equals the topping count.
                // With a cap of 2 and 5 toppings it reads 'Select upto 2 out of 5 options'. With
                // no cap it falls back to the model's DisplayName.
                if (item.MaxQty != null)
                {
                    if (item.MaxQty == item.ExtraItem.MenuToppings.Count)
                    {
                        HeaderMenu = $"Select upto {item.MaxQty} options";
                    }
                    else
                    {
                        HeaderMenu = $"Select upto {item.MaxQty} out of {item.ExtraItem.MenuToppings.Count} options";
                    }
                }
                else
                {
                    HeaderMenu = item.DisplayName;
                }
                ItemStack.Children.Add(new Label
                {
                    Text = HeaderMenu,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start
                });
                // Each group container holds the header at [0] and a divider at [1], then a row
                // and a divider for each topping. The handlers climb from a row to
                // Parent.Children[0] to reach this header.
                ItemModelStack.Children.Add(ItemStack);
                // Topping stack
                ItemModelStack.Children.Add(new BoxView());
                foreach (var topping in item.ExtraItem.MenuToppings)
                {
                    // Counts are reset whenever the rows are built, because Selected lives on the
                    // shared MenuTopping objects and could still hold picks from an earlier popup.
                    topping.Selected = 0;
                    StackLayout toppingRow = new StackLayout
                    {
                        Padding = new Thickness(20, 15),
                        Orientation = StackOrientation.Horizontal
                    };
                    // Row children by position: [0] dot image, [1] hidden count button, [2] name
                    // label, [3] price label, [4] hidden delete button, [5] hidden topping ID, [6]
                    // hidden group ItemId. The delete handler reads [5] and [6] back with
                    // Convert.ToInt32.
                    toppingRow.Children.Add(
                        new Image()
                        {
                            Source = ImageSource.FromFile("circleGray.png"),
                            HorizontalOptions = LayoutOptions.Start,
                            Margin = new Thickness(-5, 0, 5, 0),
                            HeightRequest=10
                        });
                    toppingRow.Children.Add
                        (new Button()
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = 24,
                            HeightRequest = 24,
                            CornerRadius = 12,
                            BorderWidth = 0,
                            TextColor = Color.White,
                            BackgroundColor = Color.FromHex("006824"),
                            FontSize = 14,
                            Margin = new Thickness(0, 0, 10, 0),
                            IsVisible = false,
                            Padding = 0
                        });
                    toppingRow.Children.Add(new Label()
                    {
                        Text = topping.Topping,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontFamily = "Inter-ExtraLight"
                    }
                    );
                    // The price shows as '+₹' with two decimals, for example 45.5 becomes
                    // '+₹45.50'. A null price gives an empty string.
                    string toppingPriceText = topping.ToppingPrice != null ? ("+" + "₹" + ((decimal)topping.ToppingPrice).ToString("F2")) : "";
                    // i values 1 and 5 are the groups at Models positions 0 and 4, the paired
                    // groups. Their prices show without the plus sign, for example '₹250.00'.
                    if (i == 1 || i == 5)
                    {
                        toppingPriceText = toppingPriceText.Replace("+", "");
                    }
                    // A price of exactly zero shows no text at all, rather than '+₹0.00'.
                    if (topping.ToppingPrice == 0.00)
                    {
                        toppingPriceText = "";
                    }
                    toppingRow.Children.Add(new Label()
                    {
                        Text = toppingPriceText,
                        HorizontalOptions = LayoutOptions.End,
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontFamily = "Inter-ExtraLight"
                    }
                    );

                    ImageButton DeleteBtn = new ImageButton
                    {
                        Source = ImageSource.FromFile("delete.png"),
                        HorizontalOptions = LayoutOptions.End,
                        HeightRequest = 20,
                        WidthRequest = 40,
                        Padding = new Thickness(10, 0),
                        IsVisible = false,
                        BackgroundColor = Color.Transparent

                    };

                    DeleteBtn.Clicked += DeleteBtn_ClickedModel;
                    toppingRow.Children.Add(DeleteBtn);


                    toppingRow.Children.Add(new Label()
                    {
                        Text = topping.ID.ToString(),
                        HorizontalOptions = LayoutOptions.End,
                        HorizontalTextAlignment = TextAlignment.Start,
                        IsVisible = false,
                        FontFamily = "Inter-ExtraLight"
                    }
                    );
                    toppingRow.Children.Add(new Label()
                    {
                        Text = item.ItemId.ToString(),
                        HorizontalOptions = LayoutOptions.End,
                        HorizontalTextAlignment = TextAlignment.Start,
                        IsVisible = false,
                        FontFamily = "Inter-ExtraLight"
                    }
                    );
                    // The lambda captures this topping, its row and the next group's container, so
                    // each row's tap reaches ExtraTapped with its own context.
                    toppingRow.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(() =>
                        {
                            ExtraTapped(topping, toppingRow, nextStack);
                        })
                    });
                    ItemModelStack.Children.Add(toppingRow);
                    ItemModelStack.Children.Add(new BoxView());
                }

                stackOptions.Children.Add(ItemModelStack);
            }
        }

        /// <summary>
        /// Shows the compact top frame once the view has scrolled more than 190 units. The second
        /// check pulls back an overscroll past the content's end.
        /// </summary>
        private async void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (scroll.ScrollY > 190)
            {
                frameTop.IsVisible = true;
            }
            else
            {
                frameTop.IsVisible = false;
            }

            // For example, with content 1000 high, a viewport 600 high and ScrollY 450, the bottom
            // edge reaches 1050 > 1000, so the view jumps to 400 with no animation.
            if (scroll.Height + scroll.ScrollY > (scroll.Content as StackLayout).Height)
            {
                await scroll.ScrollToAsync(0, (scroll.Content as StackLayout).Height - scroll.Height, false);
            }
        }

        private async void btnBack_Clicked(object sender, EventArgs e)
        {
            // Both the back handler and closePopup pop the top page from the Rg.Plugins.Popup
            // stack, which closes this popup.
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }

        async void closePopup()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }

        /// <summary>
        /// Removes one unit of a topping. It finds the group and topping through the hidden labels
        /// at row positions 5 and 6, then undoes the price step that ExtraTapped made and refreshes
        /// the row and the header.
        /// </summary>
        private void DeleteBtn_ClickedModel(object sender, EventArgs e)
        {
            var toppingRow = (((sender as ImageButton).Parent) as StackLayout);
            var toppingId = Convert.ToInt32((toppingRow.Children[5] as Label).Text);
            var ModelId = Convert.ToInt32((toppingRow.Children[6] as Label).Text);
            double extraTotalPrice = 0.0;
            // The delete button's ClassId is never set by the shown code, so this reads the
            // default.
            int extraId = Convert.ToInt32((sender as ImageButton).ClassId);
            // Throws if no group in Models has that ItemId and the type 'Extra'.
            var itemModel = Models.FirstOrDefault(x => x.ItemId == ModelId && x.ItemType == "Extra");
            var extraItem = itemModel.ExtraItem.MenuToppings.FirstOrDefault(x => x.ID == toppingId);
            extraItem.Selected--;
            var itemsToDisplay = itemModel.ExtraItem.MenuToppings.Where(x => x.Selected > 0);
            if (itemsToDisplay.Count() > 0)
            {
                // Rebuilds the summary from the counts that are left, for example 'Cheese x 2
                // ,Olive x 1 ,', and then cuts the trailing ' ,'. Only the counts left after the
                // decrement go into the extras total.
                string selectedMenu = "";
                foreach (var extra in itemsToDisplay)
                {
                    selectedMenu = selectedMenu + extra.Topping + " x " + extra.Selected + " ,";
                    extraTotalPrice = extraTotalPrice + (extra.ToppingPrice ?? 0) * extra.Selected;
                }
                itemModel.DisplayName = selectedMenu.Substring(0, selectedMenu.Length - 2);
            }
            else
            {
                itemModel.DisplayName = "Select Extras";
            }

            var index = Models.IndexOf(itemModel);

            // Position 0 pairs with position 4, and only the dearer of the two choices is charged.
            // If the removed topping was the one charged (for example 300 against 200), the price
            // swaps from 300 to 200. If it was the cheaper one, Price does not change.
            if (index == 0)
            {
                if (SecondPizzaSelected == null)
                {
                    Price = Price - (decimal)(extraItem.ToppingPrice ?? 0);
                }
                else
                {
                    if (extraItem.ToppingPrice > SecondPizzaSelected.ToppingPrice)
                    {
                        Price = Price - (decimal)(extraItem.ToppingPrice ?? 0);
                        Price = Price + (decimal)(SecondPizzaSelected.ToppingPrice ?? 0);
                    }
                }
                // The pick is cleared even when the count is still above zero, so IfAllSelected
                // fails until this group is tapped again.
                FirstPizzaSelected = null;
            }
            else if (index == 4)
            {
                if (FirstPizzaSelected == null)
                {
                    Price = Price - (decimal)(extraItem.ToppingPrice ?? 0);
                }
                else
                {
                    if (extraItem.ToppingPrice > FirstPizzaSelected.ToppingPrice)
                    {
                        Price = Price - (decimal)(extraItem.ToppingPrice ?? 0);
                        Price = Price + (decimal)(FirstPizzaSelected.ToppingPrice ?? 0);
                    }
                }
                SecondPizzaSelected = null;
            }
            else
            {
                // Other groups charge each unit, so each delete takes off one unit price.
                Price = Price - (decimal)(extraItem.ToppingPrice ?? 0);
            }


            // A count still above zero keeps the badge, the delete button and the green dot. Zero
            // hides them and returns the fonts and the gray dot to the unselected look.
            if (extraItem.Selected > 0)
            {
                var selected_btn = (toppingRow.Children[1] as Button);
                selected_btn.Text = extraItem.Selected.ToString();
                selected_btn.IsVisible = true;
                (toppingRow.Children[4] as ImageButton).IsVisible = true;
                (toppingRow.Children[0] as Image).Source = ImageSource.FromFile("GreenDot");
            }
            else
            {
                var selected_btn = (toppingRow.Children[1] as Button);
                selected_btn.Text = "";
                selected_btn.IsVisible = false;
                (toppingRow.Children[4] as ImageButton).IsVisible = false;
                (toppingRow.Children[3] as Label).FontFamily = "Inter-ExtraLight";
                (toppingRow.Children[2] as Label).FontFamily = "Inter-ExtraLight";
                (toppingRow.Children[0] as Image).Source = ImageSource.FromFile("circleGray");
            }
            // Goes from the row to its group container and then to the header row, whose child [1]
            // is the extras-total label.
            var stack = (((toppingRow.Parent) as StackLayout).Children[0] as StackLayout);
            var extrasPriceLabel = ((stack.Children[0] as StackLayout).Children[1] as Label);
            if (extraTotalPrice > 0)
            {
                extrasPriceLabel.Text = "+" + "₹" + extraTotalPrice.ToString("F2");
                extrasPriceLabel.IsVisible = true;
            }
            else
            {
                extrasPriceLabel.Text = "";
                extrasPriceLabel.IsVisible = false;
            }
            // Hides the check image once a required group has no picks left. The info image at [3]
            // is left alone here.
            if (itemModel.MinQty > 0)
            {
                if (!itemModel.ExtraItem.MenuToppings.Any(x => x.Selected > 0))
                {
                    ((((toppingRow.Parent) as StackLayout).Children[0] as StackLayout).Children[0] as StackLayout).Children[2].IsVisible = false;
                }
            }
            // true lets the missed-items notice show again while the paired groups are incomplete.
            UpdateBottomBar(true);
        }

        /// <summary>
        /// Adds one unit of a topping after two caps are checked, applies the pricing rule for the
        /// group's position, updates the row and header, and scrolls to the next group when the cap
        /// is reached.
        /// </summary>
        async void ExtraTapped(MenuTopping topping, StackLayout stack, StackLayout nextStack = null)
        {
            double extraTotalPrice = 0.0;

            // The group is matched through the topping's MenuToppingsGroupID, which is compared to
            // the model's ItemId.
            var itemModel = Models.FirstOrDefault(x => x.ItemId == topping.MenuToppingsGroupID && x.ItemType == "Extra");
            var extraItem = itemModel.ExtraItem.MenuToppings.FirstOrDefault(x => x.ID == topping.ID);

            // When a limit is reached, the error banner shows for one second and the tap is
            // ignored. A null limit never equals a count, so it does not block.
            if (extraItem.Selected == itemModel.MaxSelectionPerItem)
            {
                lblError.Text = string.Format("Max {0} quantity allowed per item", itemModel.MaxSelectionPerItem);
                ItemError.IsVisible = true;
                await Task.Delay(1000);
                ItemError.IsVisible = false;
                return;
            }

            // qty sums the units across the whole group. For example, with MaxQty 3 and picks of 2
            // and 1, the next tap is refused.
            var qty = itemModel.ExtraItem.MenuToppings.Sum(x => x.Selected);
            if (qty == itemModel.MaxQty)
            {
                lblError.Text = string.Format("You can choose only max {0} {1}", itemModel.MaxQty, itemModel.Label);
                ItemError.IsVisible = true;
                await Task.Delay(1000);
                ItemError.IsVisible = false;
                return;
            }
            extraItem.Selected++;

            var itemsToDisplay = itemModel.ExtraItem.MenuToppings.Where(x => x.Selected > 0);
            if (itemsToDisplay.Count() > 0)
            {
                // The summary format here is 'Extras :Cheese x 1,Olive x 2', with the final comma
                // cut. This differs from the format rebuilt on delete.
                string selectedMenu = "Extras :";
                foreach (var extra in itemsToDisplay)
                {
                    extraTotalPrice = extraTotalPrice + (extra.ToppingPrice ?? 0) * extra.Selected;
                    selectedMenu = selectedMenu + extra.Topping + " x " + extra.Selected + ",";
                }
                itemModel.DisplayName = selectedMenu.Substring(0, selectedMenu.Length - 1);
            }
            else
            {
                itemModel.DisplayName = "Select Extras";
            }

            var index = Models.IndexOf(itemModel);

            // For position 0, the price is added in full if the partner group at position 4 is
            // empty. Otherwise it replaces the partner's price only when it is higher. For
            // example, a partner at 200 and a tap at 300 give Price −200 +300, while a tap at 150
            // adds nothing.
            if (index == 0)
            {
                if (SecondPizzaSelected == null)
                {
                    Price = Price + (decimal)(topping.ToppingPrice ?? 0);
                }
                else
                {
                    if (topping.ToppingPrice > SecondPizzaSelected.ToppingPrice)
                    {
                        Price = Price - (decimal)(SecondPizzaSelected.ToppingPrice ?? 0);
                        Price = Price + (decimal)(topping.ToppingPrice ?? 0);
                    }
                }
                // The pick is overwritten on every tap, so a second topping in the same group
                // becomes the one compared on later taps.
                FirstPizzaSelected = topping;
            }
            else if (index == 4)
            {
                if (FirstPizzaSelected == null)
                {
                    Price = Price + (decimal)(topping.ToppingPrice ?? 0);
                }
                else
                {
                    if (topping.ToppingPrice > FirstPizzaSelected.ToppingPrice)
                    {
                        Price = Price - (decimal)(FirstPizzaSelected.ToppingPrice ?? 0);
                        Price = Price + (decimal)(topping.ToppingPrice ?? 0);
                    }
                }
                SecondPizzaSelected = topping;
            }
            else
            {
                // Groups other than positions 0 and 4 add the full unit price for each tap.
                Price = Price + (decimal)(topping.ToppingPrice ?? 0);
            }

            if (extraItem.Selected > 0)
            {
                var selected_btn = (stack.Children[1] as Button);
                selected_btn.Text = extraItem.Selected.ToString();
                selected_btn.IsVisible = true;
                (stack.Children[4] as ImageButton).IsVisible = true;

                (stack.Children[3] as Label).FontFamily = "Inter-Light";
                (stack.Children[2] as Label).FontFamily = "Inter-Light";
                (stack.Children[0] as Image).Source = ImageSource.FromFile("GreenDot");
            }

            // A group counts as satisfied when its total units reach MinQty. Only groups with
            // MinQty > 0 have the check and info images at header positions 2 and 3, hence the
            // inner test.
            if (itemModel.ExtraItem.MenuToppings.Sum(x => x.Selected) >= itemModel.MinQty)
            {
                if (itemModel.MinQty > 0)
                {
                    var labelStack = ((((stack.Parent as StackLayout).Children[0] as StackLayout).Children[0] as StackLayout));
                    var checkImage = (labelStack.Children[2] as Image);
                    (labelStack.Children[3] as Image).IsVisible = false;
                    (labelStack.Children[0] as Label).TextColor = Color.FromHex("2E3032");
                    checkImage.IsVisible = true;
                }
            }

            // The check uses this topping's count, not the group total. With MaxQty 1, the first
            // tap on any topping scrolls to the next group. The last group has no next container,
            // so it never scrolls.
            if(extraItem.Selected== itemModel.MaxQty && nextStack!=null)
            await scroll.ScrollToAsync(nextStack, ScrollToPosition.Start, true);

            // extraTotalPrice counts every selected unit at full price, so for the paired groups
            // this label can differ from what Price charges.
            var extrasPriceLabel = ((((stack.Parent as StackLayout).Children[0] as StackLayout).Children[0] as StackLayout).Children[1] as Label);
            if (extraTotalPrice > 0)
            {
                extrasPriceLabel.Text = "+" + "₹" + extraTotalPrice.ToString("F2");
                extrasPriceLabel.IsVisible = true;
            }
            else
            {
                extrasPriceLabel.Text = "";
                extrasPriceLabel.IsVisible = false;
            }
            UpdateBottomBar(true);
        }

        /// <summary>
        /// Refreshes the price label and the button's look. missedVisible decides whether the
        /// missed-items notice shows while the paired groups are incomplete.
        /// </summary>
        void UpdateBottomBar(bool missedVisible = true)
        {
            var isAllSelected = IfAllSelected();
            lblPrice.Text = "₹" + Price.ToString("F2");
            if (isAllSelected)
            {
                stackMissedItems.IsVisible = false;
                stackAddToOrder.BackgroundColor = Color.FromHex("a6130c");
                btnAddToOrder.TextColor = Color.White;
                lblPrice.TextColor = Color.White;
            }
            else
            {
                stackAddToOrder.BackgroundColor = Color.FromHex("f1edef");
                btnAddToOrder.TextColor = Color.FromHex("B0B2B2");
                lblPrice.TextColor = Color.FromHex("B0B2B2");
                stackMissedItems.IsVisible = missedVisible;
            }
        }

        /// <summary>
        /// Only the groups at Models positions 0 and 4 gate the order. The MinQty of other groups
        /// is not checked here.
        /// </summary>
        bool IfAllSelected()
        {
            return (FirstPizzaSelected != null && SecondPizzaSelected != null);
        }

        /// <summary>
        /// Stops and points at the missed-items notice until both paired groups have a pick. It
        /// then builds an OrderItem from the base price plus the charged extras, adds it to the
        /// current order and the category, resets the counts, tells listeners and closes the popup.
        /// </summary>
        async void AddToOrderClicked()
        {
            var quantity = 1;
            if (!IfAllSelected())
            {
                stackMissedItems.IsVisible = true;
                await scroll.ScrollToAsync(stackMissedItems, ScrollToPosition.Start, true);
                return;
            }
            var orderItem = new OrderItem();
            int Id = orderHelper.GetNewOrderItemId(_menuItem);
            // The order starts at the item's base price with quantity 1. OrderText starts as
            // 'Name, ' and the extras are appended to it.
            orderItem = new OrderItem()
            {
                ID = Id,
                ItemType = "MenuItem",
                MenuItemId = _menuItem.Id,
                MenuItemPropertyId = null,
                Name = _menuItem.Name,
                OrderID = 0,
                Price = _menuItem.Price,
                Qta = 1,
                Total = _menuItem.Price * quantity,
                OrderText = _menuItem.Name + ", ",
                IsDiscountNotAllowed = _menuItem.DiscountOff == "true" ? true : false,
                IsBogo = _menuItem.IsBogo,
                BogoId = _menuItem.BogoId
            };

            // Each model becomes one OrderModel, named by the summary that ExtraTapped or the
            // delete handler last wrote into DisplayName.
            foreach (var item in _menuItem.MenuItemModels)
            {
                var orderModel = new OrderModel()
                {
                    DisplayOrder = item.DisplayOrder,
                    ItemName = item.DisplayName,
                    ItemType = "Extra",
                    Id = 0,
                    OptionID = null,
                    OrderItemID = 0,
                    Qty = "1",
                    Price = 00
                };
                // The position is looked up in the sorted Models list, so the position rules apply
                // even though this loop walks the unsorted list.
                var index = Models.IndexOf(item);
                foreach (var extra in item.ExtraItem.MenuToppings.Where(x => x.Selected > 0))
                {
                    decimal? extraPrice = new decimal();

                    // Both partners are set here because of the IfAllSelected guard above.
                    // Position 0 is charged when its price is at least the partner's, and position
                    // 4 only when strictly higher. So exactly one is charged, and a tie of 250 and
                    // 250 charges the position 0 choice.
                    if (index == 0)
                    {
                        if (extra.ToppingPrice >= SecondPizzaSelected.ToppingPrice)
                        {
                            extraPrice = (decimal?)extra.ToppingPrice;
                        }
                    }
                    else if (index == 4)
                    {
                        if (extra.ToppingPrice > FirstPizzaSelected.ToppingPrice)
                        {
                            extraPrice = (decimal?)extra.ToppingPrice;
                        }
                    }
                    else
                    {
                        // Other groups charge the price times the count. The paired groups above
                        // charge a single unit price whatever their count.
                        extraPrice = (decimal?)extra.ToppingPrice * (decimal)extra.Selected;
                    }

                    var orderExtra = new OrderModelExtra()
                    {
                        DisplayOrder = 0,
                        ExtraId = extra.ID,
                        Id = 0,
                        ItemName = extra.Topping,
                        OrderModelId = 0,
                        Price = extraPrice * orderItem.Qta,
                        Qty = extra.Selected.ToString()
                    };
                    // The text gets '2 x Olive, ' when more than one unit is chosen, and 'Olive, '
                    // otherwise.
                    if (extra.Selected > 1)
                        orderItem.OrderText = orderItem.OrderText + orderExtra.Qty + " x " + orderExtra.ItemName + ", ";
                    else
                        orderItem.OrderText = orderItem.OrderText + orderExtra.ItemName + ", ";
                    orderModel.OrderModelExtras.Add(orderExtra);
                    orderModel.Price = orderModel.Price + orderExtra.Price;
                    // Price gains the extra's price for one order quantity, while Total gains each
                    // model's summed extras.
                    orderItem.Price = orderItem.Price + extraPrice;
                }
                orderItem.Total = orderItem.Total + orderModel.Price;
                orderItem.OrderModels.Add(orderModel);
            }
            // Cuts the trailing ', ', so 'Combo, Margherita, Coke, ' becomes 'Combo, Margherita,
            // Coke'.
            var len = orderItem.OrderText.Length - 2;
            orderItem.OrderText = orderItem.OrderText.Remove(len, 2);
            orderItem.DontAddToppings = "";
            var category = MenuCatHelper.MenuCategories.FirstOrDefault(x => x.ID == _menuItem.MenuCategoryID);
            if (category != null)
            {
                category.SelectedQty = category.SelectedQty + 1;
            }
            if (CustomModels.StaticFields.CurrentOrder == null)
            {
                CustomModels.StaticFields.CurrentOrder = new Order();
            }
            CustomModels.StaticFields.CurrentOrder.OrderItems.Add(orderItem);
            // BOGO items are marked as not discountable before BogoHelper is told about them.
            if (orderItem.IsBogo == true)
            {
                orderItem.IsDiscountNotAllowed = true;
                BogoHelper.setItemtoBogoList();
            }
            var menu = category?.MenuItems.FirstOrDefault(x => x.Id == _menuItem.Id);
            menu?.OrderItems.Add(orderItem);
            // The counts are reset after the order item holds copies of the counts as text, so the
            // next popup on the same menu item starts empty.
            ClearOrder();
            MessagingCenter.Send<BOGOModels, MenuItem>(this, "AddOrderItem", _menuItem);
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }

        /// <summary>
        /// Resets every topping's Selected count in the shared Models list. It is static because
        /// Models is static.
        /// </summary>
        private static void ClearOrder()
        {
            foreach (var item in Models)
            {
                foreach (var extra in item.ExtraItem.MenuToppings)
                {
                    extra.Selected = 0;
                }
            }
        }

        /// <summary>
        /// Marks every required group that has no check mark, by showing its info icon and turning
        /// its label red, and scrolls to the first such group only. Groups that now have a check
        /// get their info icon hidden.
        /// </summary>
        private void MissedItem_Clicked(object sender, EventArgs e)
        {
            var isScrollUsed = false;
            foreach (var groupStack in stackOptions.Children)
            {
                if (typeof(StackLayout) == groupStack.GetType())
                {
                    // Children[0] of a group container is the header stack that
                    // AddMenuModelOptions builds.
                    var headerStack = (groupStack as StackLayout).Children[0];
                    if (typeof(StackLayout) == headerStack.GetType())
                    {
                        var count = (headerStack as StackLayout).Children.Count;
                        // This branch handles a header that holds the images directly, with three
                        // or more children. The headers built here hold two children, the label
                        // row and the hint, so they take the else branch.
                        if (count >= 3)
                        {
                            var checkImage = (headerStack as StackLayout).Children[count - 2];
                            if (typeof(Image) == checkImage.GetType())
                            {
                                if (checkImage.IsVisible == false)
                                {
                                    ((headerStack as StackLayout).Children[count - 1] as Image).IsVisible = true;
                                    ((headerStack as StackLayout).Children[0] as Label).TextColor = Color.FromHex("E65051");
                                    if (isScrollUsed == false)
                                    {
                                        scroll.ScrollToAsync(headerStack, ScrollToPosition.Start, true);
                                        isScrollUsed = true;
                                    }
                                }
                                else
                                {
                                    ((headerStack as StackLayout).Children[count - 1] as Image).IsVisible = false;
                                }
                            }
                        }
                        else
                        {
                            var labelStack = (headerStack as StackLayout).Children[0];
                            if (typeof(StackLayout) == labelStack.GetType())
                            {
                                count = (labelStack as StackLayout).Children.Count;
                                // Only label rows of groups with MinQty > 0 have four children:
                                // [count-2] is the check image and [count-1] is the info image.
                                if (count >= 4)
                                {
                                    var checkImage = (labelStack as StackLayout).Children[count - 2];
                                    if (typeof(Image) == checkImage.GetType())
                                    {
                                        if (checkImage.IsVisible == false)
                                        {
                                            ((labelStack as StackLayout).Children[count - 1] as Image).IsVisible = true;
                                            ((labelStack as StackLayout).Children[0] as Label).TextColor = Color.FromHex("E65051");
                                            if (isScrollUsed == false)
                                            {
                                                scroll.ScrollToAsync(labelStack, ScrollToPosition.Start, true);
                                                isScrollUsed = true;
                                            }
                                        }
                                        else
                                        {
                                            ((labelStack as StackLayout).Children[count - 1] as Image).IsVisible = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
