/*
 * Drives a menu screen: on each appearance it wires a static item-added event, shows the cart
 * overview when the current order has items, shows at most one queued notification popup, and
 * loads categories. Tapping a category fills up to four item lists with that category's menu items
 * in pages of four, shows only the first list and sets a per-category flag. Those flags change the
 * back button: while any is set, back resets the item lists; when none is set, back logs the
 * customer out. A code-built ViewCell template renders each row as either a category header or an
 * item, and further handlers open the basket, an external checkout page, the promotions page or
 * shell routes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


using Rg.Plugins.Popup.Extensions;


namespace TalviRen.MenuPages
{
    /// <summary>
    /// Signature for the static OnItemAdded event below; subscribers receive only the EventArgs,
    /// not the sender.
    /// </summary>
    public delegate void ItemAddedHandler(EventArgs e);

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every MenuPage instance; OnAppearing and OnDisappearing add
        /// and remove this page's handler.
        /// </summary>
        public static event ItemAddedHandler OnItemAdded;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribes only when the event has no handlers at all, so appearing again does not
            // stack duplicate subscriptions; another page's handler would block this one from
            // subscribing.
            if (OnItemAdded == null)
                OnItemAdded += MenuPage_OnItemAdded;

            // Only ever sets the overview visible here; a missing order or a zero count leaves the
            // current visibility unchanged.
            if ((CustomModels.StaticFields.CurrentOrder?.OrderItems.Count ?? 0) > 0)
                LLCartOverview.IsVisible = true;

            // Shows one notification per appearance, counting down: with HomeCount 3 it shows
            // entry index 2 and leaves HomeCount at 2, so the next appearance shows index 1, and
            // at 0 nothing is shown.
            if(MyCart.HomeCount > 0)
            {
                NotificationPopPage notificationPopup = new NotificationPopPage(MyCart.notificationListGlobal[MyCart.HomeCount-1].Title, MyCart.notificationListGlobal[MyCart.HomeCount-1].SubTitle);
                // Decrementing before the push means the same entry is not shown twice, even
                // though the popup push is not awaited and the method carries on at once.
                MyCart.HomeCount--;
                Navigation.PushPopupAsync(notificationPopup);
            }

            // Hidden on every appearance, before the categories are reloaded.
            btnGotoTableOrdering.IsVisible = false;
            loadCategories();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscription in OnAppearing so the static event keeps no reference to
            // a page that is off screen.
            OnItemAdded -= MenuPage_OnItemAdded;
        }

        /// <summary>
        /// One flag per recognised category name, set in ViewCell_Tapped when that category has
        /// items; all start false.
        /// </summary>
        bool cat1, cat2, cat3, cat4, cat5, cat6 = false;
        /// <summary>
        /// Returning true in both branches consumes the hardware back press, so the platform never
        /// pops this page itself.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // No category has been opened, so back acts as log out: the stored credentials are
            // dropped, the customer is cleared and the login page becomes the new root.
            if (!cat1 && !cat2 && !cat3 && !cat4 && !cat5 && !cat6)
            {
                Preferences.Remove("Email");
                Preferences.Remove("password");
                // Clears every stored preference, not just the two removed above; the two keys are
                // then written back as empty strings.
                Preferences.Clear();
                Preferences.Set("Email", "");
                Preferences.Set("password", "");
                CustomModels.StaticFields.CurrentCustomer = null;
                // Replacing MainPage discards the whole current navigation stack rather than
                // pushing onto it.
                Application.Current.MainPage = new NavigationPage(new UserPages.LoginPageForStart(false));
                return true;
            }
            else {
                // A category was opened: back returns to the first list only and clears every
                // flag, so the next back press logs out.
                CV_itemsList1.IsVisible = true;
                CV_itemsList2.IsVisible = false;
                CV_itemsList3.IsVisible = false;
                CV_itemsList4.IsVisible = false;
                CV_itemsList5.IsVisible = false;
                CV_itemsList6.IsVisible = false;

                cat1 = false;
                cat2 = false;
                cat3 = false;
                cat4 = false;
                cat5 = false;
                cat6 = false;

                return true;
            }
        }

        #region Category items selecting
        /// <summary>
        /// Expects the sender to be a StackLayout whose first child is a label holding a numeric
        /// category ID that matches an entry in MenuCategories, and whose second child is a label
        /// holding the category name.
        /// </summary>
        async void ViewCell_Tapped(object sender, EventArgs e)
        {
            StackLayout sl = (StackLayout)sender;
            var catId = sl.Children[0] as Label;
            // Converts the hidden label text to an int and picks the first category with that ID.
            var cat = Helper.MenuCatHelper.MenuCategories.Where(c => c.ID == Convert.ToInt32(catId.Text)).FirstOrDefault();

            var catText = sl.Children[1] as Label;
            lblSubCat.Text = catText.Text;

            // The first list always receives items 0 to 3, or fewer when the category is short.
            CV_itemsList1.ItemsSource = cat.MenuItems.Take(4).ToList();

            // Each later list takes the next block of four. With 10 items, list 2 gets items 4 to
            // 7 because 10 - 4 = 6 >= 4, and list 3 gets the remaining 2 because 10 - 8 = 2 but 10
            // >= 9. List 4 is left with whatever source it already had, because 10 is less than
            // 13.
            if ((cat.MenuItems.Count - (0 + 4)) >= 4)
                CV_itemsList2.ItemsSource = cat.MenuItems.Skip(0 + 4).Take(4).ToList();
            else
                if(cat.MenuItems.Count >= 5)
                    CV_itemsList2.ItemsSource = cat.MenuItems.Skip(0 + 4).Take(cat.MenuItems.Count - 4).ToList();

            // Same paging rule as list 2, shifted by eight items; it fires only when the category
            // has at least 9 items.
            if ((cat.MenuItems.Count - (0 + 4 + 4)) >= 4)
                CV_itemsList3.ItemsSource = cat.MenuItems.Skip(0 + 4 + 4).Take(4).ToList();
            else
                if(cat.MenuItems.Count >= 9)
                    CV_itemsList3.ItemsSource = cat.MenuItems.Skip(0 + 4 + 4).Take(cat.MenuItems.Count - 8).ToList();

            // Same paging rule, shifted by twelve items; items past the sixteenth are not placed
            // in any list, and lists 5 and 6 are never filled here.
            if ((cat.MenuItems.Count - (0 + 4 + 4 + 4)) >= 4)
                CV_itemsList4.ItemsSource = cat.MenuItems.Skip(0 + 4 + 4 + 4).Take(4).ToList();
            else
                if(cat.MenuItems.Count >= 13)
                    CV_itemsList4.ItemsSource = cat.MenuItems.Skip(0 + 4 + 4 + 4).Take(cat.MenuItems.Count - 12).ToList();

            lblSubCat.TextColor = Color.FromHex("#464949");

            CV_itemsList1.IsVisible = true;
            CV_itemsList2.IsVisible = false;
            CV_itemsList3.IsVisible = false;
            CV_itemsList4.IsVisible = false;
            CV_itemsList5.IsVisible = false;
            CV_itemsList6.IsVisible = false;

            // Counts through the non-generic ItemsSource; an empty first list means the category
            // has no items, so the alert is shown and no flag is set.
            if (CV_itemsList1.ItemsSource.Cast<object>().Count<object>() == 0)
            {
                await DisplayAlert(
                "Alert",
                "No items in this category",
                "OK");
            } else {
                // Matches the displayed category name exactly; any other name sets no flag, so
                // back from that category still logs out.
                switch (lblSubCat.Text)
                {
                    //Chana Masalas
                    case "Chana Masalas":
                        cat1 = true;
                        break;

                    //Paneer Main Dishes
                    case "Paneer Main Dishes":
                        cat2 = true;
                        break;

                    //Naan
                    case "Naan":
                        cat3 = true;
                        break;

                    //Indo-Chinese Starters
                    case "Indo-Chinese Starters":
                        cat4 = true;
                        break;

                    //Chicken Main Dishes
                    case "Chicken Main Dishes":
                        cat5 = true;
                        break;

                    //Salads & More
                    case "Salads & More":
                        cat6 = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Used by both expand and collapse buttons in the row template; either way it shows only
        /// the first list.
        /// </summary>
        protected void btnHideItems_Clicked(object sender, EventArgs e)
        {
            CV_itemsList1.IsVisible = true;
            CV_itemsList2.IsVisible = false;
            CV_itemsList3.IsVisible = false;
            CV_itemsList4.IsVisible = false;
            CV_itemsList5.IsVisible = false;
            CV_itemsList6.IsVisible = false;
        }
        #endregion

        #region Item template
        /// <summary>
        /// Looks in the page's resources first and falls back to the application's; when neither
        /// has the key the out value stays null and null is returned.
        /// </summary>
        IValueConverter FindConverter(string key)
        {
            if (Resources.TryGetValue(key, out object converter))
                return (IValueConverter)converter;
            Application.Current.Resources.TryGetValue(key, out converter);
            return (IValueConverter)converter;
        }

        /// <summary>
        /// Builds the row template in code. Each row holds both a category header and an item
        /// layout, and bindings on IsACategory and IsAItem decide which one is visible for the
        /// bound object.
        /// </summary>
        ViewCell LoadDataTemplate()
        {
            //Hidden label with the row id
            Label labelId = new Label
            {
                IsVisible = false,
            };
            // Kept invisible; the row only carries its Id here.
            labelId.SetBinding(Label.TextProperty, "Id");

            //Category header
            Label labelCategoryId = new Label
            {
                IsVisible = false,
            };
            labelCategoryId.SetBinding(Label.TextProperty, "MenuCategoryID");

            Label labelCategory = new Label
            {
                TextColor = Color.FromHex("#282728"),
                FontSize = 15,
                FontFamily = "Inter-Bold",
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            labelCategory.SetBinding(Label.TextProperty, "CatText");
            Grid.SetColumn(labelCategory, 0);
            Grid.SetRow(labelCategory, 0);

            ImageButton btnExpand = new ImageButton
            {
                Source = "left",
                BackgroundColor = Color.White,
                Rotation = 90,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,
            };
            // Collapse is visible when ItemExpanded is true; expand goes through the
            // ReverseVisibilityConverter resource looked up by FindConverter.
            btnExpand.SetBinding(VisualElement.IsVisibleProperty, new Binding("ItemExpanded", converter: FindConverter("ReverseVisibilityConverter")));
            btnExpand.Clicked += btnHideItems_Clicked;

            ImageButton btnCollapse = new ImageButton
            {
                Source = "left",
                BackgroundColor = Color.White,
                Rotation = 270,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,
            };
            btnCollapse.SetBinding(VisualElement.IsVisibleProperty, "ItemExpanded");
            btnCollapse.Clicked += btnHideItems_Clicked;

            Grid categoryGrid = new Grid
            {
                Padding = new Thickness(0, 8),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    labelCategoryId,
                    labelCategory,
                    btnExpand,
                    btnCollapse,
                },
            };
            // The whole header grid, including both buttons, shows only for category rows.
            categoryGrid.SetBinding(VisualElement.IsVisibleProperty, "IsACategory");

            //Veg / non-veg marks and badges
            Image imageVeg = new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Source = "veg.png",
            };
            imageVeg.SetBinding(VisualElement.IsVisibleProperty, "Vegetarian");

            Image imageNonVeg = new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Source = "nonveg.png",
            };
            // Veg and non-veg icons read the same Vegetarian property, the second through the
            // ReverseVisibilityConverter resource.
            imageNonVeg.SetBinding(VisualElement.IsVisibleProperty, new Binding("Vegetarian", converter: FindConverter("ReverseVisibilityConverter")));

            Frame mustTryFrame = new Frame {
                WidthRequest = 50,
                HeightRequest = 20,
                Padding = new Thickness(8,0),
                BackgroundColor = Color.FromHex("#538cee"),
                CornerRadius = 3,
                Content = new Label {
                    Text = "Must Try",
                    FontFamily = "Inter-Light",
                    FontSize = 10,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                },
            };
            mustTryFrame.SetBinding(VisualElement.IsVisibleProperty, "IsMustTry");

            Frame chefSpecialFrame = new Frame {
                WidthRequest = 75,
                HeightRequest = 20,
                Padding = new Thickness(8,0),
                BackgroundColor = Color.FromHex("#e9b501"),
                CornerRadius = 3,
                Content = new Label {
                    Text = "Chef Special",
                    FontFamily = "Inter-Regular",
                    FontSize = 10,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                },
            };
            chefSpecialFrame.SetBinding(VisualElement.IsVisibleProperty, "IsChefSpecial");

            StackLayout stackVegMark = new StackLayout() {
                Children = {
                    imageVeg,
                    imageNonVeg,
                    mustTryFrame,
                    chefSpecialFrame,
                },
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Spacing = 10,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
            };
            // Badges row and the spicy/seasonal row below both show only for item rows.
            stackVegMark.SetBinding(VisualElement.IsVisibleProperty, "IsAItem");

            Frame seasonalFrame = new Frame {
                WidthRequest = 50,
                HeightRequest = 20,
                Padding = new Thickness(8,0),
                HorizontalOptions = LayoutOptions.End,
                IsVisible = false,
                BackgroundColor = Color.FromHex("#e9b501"),
                CornerRadius = 3,
                Content = new Label {
                    Text = "Seasonal",
                    FontFamily = "Inter-Regular",
                    FontSize = 10,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                },
            };

            Frame spicyFrame = new Frame 
            {
                Padding = new Thickness(8,0),
                WidthRequest = 50,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.FromHex("#e03546"),
                CornerRadius = 3,
                Content = new Label {
                    Text = "Spicy",
                    FontFamily = "Inter-Regular",
                    FontSize = 10,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                },
            };
            // Visibility comes from the Spicyness value passed through the
            // CountToVisibilityConverter resource rather than from a boolean.
            spicyFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("Spicyness", converter: FindConverter("CountToVisibilityConverter")));

            StackLayout seasonalAndSpicyLayout = new StackLayout() {
                Children = {
                    seasonalFrame,
                    spicyFrame,
                },
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Spacing = 10,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
            };
            seasonalAndSpicyLayout.SetBinding(VisualElement.IsVisibleProperty, "IsAItem");

            //Item details
            Label itemName = new Label {
                TextColor = Color.FromHex("#282728"),
                FontSize = 15,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = "Inter-Bold",
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            itemName.SetBinding(Label.TextProperty, "Name");

            Label itemPrice = new Label
            {
                TextColor = Color.Black,
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.End,
                FontFamily = "Inter-Bold",
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            itemPrice.SetBinding(Label.TextProperty, "PriceText");

            Label itemTradeOffer = new Label {
                Text = "* Loyalty discounts not applicable on this item",
                TextColor = Color.FromHex("#ef4f5f"),
                FontSize = 10,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = "Inter-Italic",
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            // The fixed warning text shows depending on DiscountOff passed through the
            // StringToVisibilityConverter resource.
            itemTradeOffer.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiscountOff", converter: FindConverter("StringToVisibilityConverter")));

            Label itemDescription = new Label
            {
                TextColor = Color.FromHex("#4f4f4f"),
                MaxLines = 3,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Start,
                FontFamily = "Inter-Bold",
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            itemDescription.SetBinding(Label.TextProperty, "Description");

            StackLayout stack1 = new StackLayout {
                Children = {
                    stackVegMark,
                    seasonalAndSpicyLayout,
                    itemName,
                    itemPrice,
                    itemTradeOffer,
                    itemDescription,
                },
                Padding = new Thickness(0),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0),
            };

            //Item image and add button
            Image itemImage = new Image {
                WidthRequest = 120,
                HeightRequest = 120,
                Aspect = Aspect.AspectFill,
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            itemImage.SetBinding(Image.SourceProperty, "ImagePath");

            Frame itemImageFrame = new Frame {
                CornerRadius = 20,
                BackgroundColor = Color.White,
                HasShadow = false,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = itemImage,
            };

            // The -125 top margin pulls the button up over the 120-unit image frame placed above
            // it in stack2.
            Button btnAdd = new Button {
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0,-125,0,0),
                VerticalOptions = LayoutOptions.Start,
                BorderWidth = 0,
                FontSize = 14,
                Padding = new Thickness(0),
                WidthRequest = 36,
                HeightRequest = 36,
                CornerRadius = 18,
            };
            // Background and text colour both come from OrderItems.Count through separate
            // converter resources, while the label text binds OrderItemsCount.
            btnAdd.SetBinding(VisualElement.BackgroundColorProperty, new Binding("OrderItems.Count", converter: FindConverter("CountToGreenColorConverter")));
            btnAdd.SetBinding(Button.TextColorProperty, new Binding("OrderItems.Count", converter: FindConverter("CountToWhiteColorConverter")));
            btnAdd.SetBinding(Button.TextProperty, "OrderItemsCount");

            var btnFrame = new Frame {
                CornerRadius = 10,
                Padding = new Thickness(30,10),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BorderColor = Color.FromHex("#ef4f5f"),
                Margin = new Thickness(0,60,0,0),
                BackgroundColor = Color.FromHex("#fff0f2"),
                Content = new Label {
                    Text = "ADD",
                    TextColor = Color.FromHex("#ef4f5f"),
                    FontFamily = "Inter-Bold",
                },
            };

            StackLayout stack2 = new StackLayout {
                Children = {
                    itemImageFrame,
                    btnAdd,
                    btnFrame,
                },
                Padding = new Thickness(0),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0),
            };

            StackLayout stackTop = new StackLayout {
                Children = {
                    stack1,
                    stack2,
                },
                Padding = new Thickness(0, 20),
                Spacing = 15,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
            };
            // The item layout, separator stripe and expand stripe are each bound separately, so a
            // row can show the expand stripe without the item content.
            stackTop.SetBinding(VisualElement.IsVisibleProperty, "IsAItem");

            BoxView colorStripe = new BoxView
            {
                Margin = new Thickness(-20,0),
            };
            colorStripe.SetBinding(VisualElement.IsVisibleProperty, "IsAItem");

            BoxView itemExpandColorStripe = new BoxView
            {
                HeightRequest = 20,
                Margin = new Thickness(-20,0),
            };
            itemExpandColorStripe.SetBinding(VisualElement.IsVisibleProperty, "ItemExpanded");

            StackLayout fullStackLayout = new StackLayout {
                Children = {
                    labelId,
                    categoryGrid,
                    stackTop,
                    colorStripe,
                    itemExpandColorStripe,
                },
                Padding = new Thickness(20, 0),
                Spacing = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
            };

            // The tap handler is attached to every cell this template creates.
            ViewCell viewCell = new ViewCell
            {
                View = fullStackLayout,
            };
            viewCell.Tapped += ViewCell_Tapped;

            return viewCell;
        }
        #endregion

        #region Order button action
        /// <summary>
        /// The button's caption decides the action: the exact text VIEW CART opens the basket, and
        /// any other caption goes to checkout.
        /// </summary>
        void BtnOrdering_Clicked(System.Object sender, System.EventArgs e)
        {
            if (btnGotoTableOrdering.Text == "VIEW CART")
            {
                Navigation.PushAsync(new BasketPage());
            }
            else
            {
                checkout();
            }
        }

        void BtnOrdering_Clicked1(System.Object sender, System.EventArgs e)
        {
            checkout();
        }

        /// <summary>
        /// Opens checkout outside the app through Launcher, passing the store ID, the customer ID
        /// and the fixed title Checkout as query parameters; a null customer leaves the customer ID
        /// empty.
        /// </summary>
        async void checkout()
        {
            string tabTitle = "Checkout";
            string url = $"https://ordering.example/client/Web/confirm.aspx?restaurantid={CustomModels.StaticFields.StoreId}&customerid={CustomModels.StaticFields.CurrentCustomer?.ID}&tabletitle={tabTitle}";
            await Launcher.OpenAsync(new Uri(url));
        }

        /// <summary>
        /// Chooses the route from the text of the tapped frame's HorizontalOptions: a match for
        /// Start after position 0 goes to ForexPage, otherwise a match for Center goes to
        /// NotificationsPage, and anything else does nothing.
        /// </summary>
        async void gotoOtherPage(object sender, EventArgs e) {
            Frame button = (Frame)sender;

            if (button.HorizontalOptions.ToString().IndexOf("Start") > 0)
                await Shell.Current.GoToAsync($"{nameof(ForexPage)}");
            else if (button.HorizontalOptions.ToString().IndexOf("Center") > 0)
                await Shell.Current.GoToAsync($"{nameof(NotificationsPage)}");
        }
        #endregion

        /// <summary>
        /// Shown modally inside its own NavigationPage, so the promotions page gets its own
        /// navigation bar and stack.
        /// </summary>
        private void btnOffers_Click(object sender, System.EventArgs e)
        {
            this.Navigation.PushModalAsync(new NavigationPage(new Promotions()));
        }
    }
}
