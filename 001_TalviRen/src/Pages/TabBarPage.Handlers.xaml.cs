/*
 * Handles TabBarPage's taps, scrolling and timed updates. Tab switches toggle which of homeView,
 * listMenu, stackMenuCatsWise, infoViewStack and BrowseMenuFrame are visible and record the tab in
 * viewModel.TabPosition. UpdateBottomBar turns the basket in StaticFields.CurrentOrder into the
 * checkout bar, the discount or loyalty hint and the active-order frame. Each of these writes
 * viewModel.MenuCarFrameMargin, so the last one to run sets the final margin. Item taps resolve a
 * row to a MenuItem in MenuCatHelper.MenuCategories and open a popup. Popup and basket callbacks
 * return through the UpdateTotalFrom overloads, which refresh counts and the bar.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TalviRen.CustomModels;
using TalviRen.Views;
using OD.Data;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MenuItem = OD.Data.MenuItem;

namespace TalviRen.Pages
{
    public partial class TabBarPage : ContentPage
    {
        async void SelectOutLetTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Shared tap guard. The first tap raises _tapCount to 1 and goes ahead. Any further
            // tap that arrives before the counter is cleared raises it to 2, is dropped, and
            // resets it to 0. The counter is shared across handlers, so a tap on a different
            // control during an awaited push is dropped as well.
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0; return;
            }
            // The outlet picker is shown modally inside its own NavigationPage so it gets a
            // coloured navigation bar.
            await Navigation.PushModalAsync(new NavigationPage(new MenuPages.SelectOutLet())
            {
                BarBackgroundColor = Color.FromHex("1A2155"),
                BarTextColor = Color.White
            });
            _tapCount = 0;
        }

        async void Searchclicked(object sender, EventArgs e)
        {
            try
            {
                _tapCount++;
                if (_tapCount > 1)
                {
                    _tapCount = 0; return;
                }
                await Navigation.PushAsync(new SearchMenuPage());
                _tapCount = 0;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Starts a timer that repeats every 6 seconds to rotate the offers, then fills the
        /// best-seller strip once.
        /// </summary>
        void addOffers()
        {
            try
            {
                // Captured by the timer lambda, so the value persists between ticks. It starts at
                // 0, the first tick shows image 1, the next shows image 0, and so on.
                int offerImageIndex = 0;
                Device.StartTimer(TimeSpan.FromSeconds(6), () =>
                {
                    try
                    {
                        // The top offer image alternates only when there are exactly two. With any
                        // other count the shown image stays as it is.
                        if (viewModel.TopOfferImages.Count == 2)
                        {
                            if (offerImageIndex == 1)
                            {
                                offerImageIndex = 0;
                            }
                            else
                            {
                                offerImageIndex = 1;
                            }
                            viewModel.offerImageToShow = viewModel.TopOfferImages[offerImageIndex].imageItem;
                        }

                        // Advances the carousel one step and wraps around. With 3 voucher codes
                        // the positions run 1, 2, 0, 1. With no codes the modulo throws, the empty
                        // catch absorbs the exception, and the timer keeps running.
                        TopVerticalOffers.Position = (TopVerticalOffers.Position + 1) % StaticFields.VoucherCodes.Count;
                    }
                    catch
                    {
                    }
                    // Each call to addOffers starts another repeating timer of its own.
                    return true; // True = Repeat again, False = Stop the timer
                });
                AddBestSellers();
            }
            catch
            {
            }
        }
        void AddBestSellers()
        {
            // Clearing the strip first means repeated calls rebuild it rather than appending
            // duplicates.
            stackBestSeller.Children.Clear();
            // Only rows flagged IsRecommended that are items (IsAItem) are shown, ordered by Id.
            foreach (var i in StaticFields.menuModel.Where(x => x.IsRecommended == true && x.IsAItem).OrderBy(x => x.Id))
            {
                stackBestSeller.Children.Add(new BestSellerView(i));
            }
        }
        /// <summary>
        /// The scroll offset picks one of three states for the header spacer: below 210, between
        /// 210 and 223, and 223 or more.
        /// </summary>
        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (e.ScrollY < 210)
            {
                spaceFrame.Padding = new Thickness(0, 0, 0, 0);
                spaceFrame.BackgroundColor = Color.Transparent;
                boxUpper.IsVisible = false;
                boxLower.IsVisible = true;
            }
            else if (e.ScrollY >= 210 && e.ScrollY < 223)
            {
                // The padding grows with the scroll. For example, ScrollY 215 gives a top padding
                // of 5.
                spaceFrame.Padding = new Thickness(0, e.ScrollY - 210, 0, 0);
                spaceFrame.BackgroundColor = Color.White;
                boxUpper.IsVisible = true;
                boxLower.IsVisible = false;
            }
            else
            {
                // 13 equals 223 - 210, so the padding holds at the value the middle band reached
                // and does not jump.
                spaceFrame.Padding = new Thickness(0, 13, 0, 0);
                spaceFrame.BackgroundColor = Color.White;
                boxUpper.IsVisible = true;
                boxLower.IsVisible = false;
            }
        }
        /// <summary>
        /// Toggles the category browse panel. Opening it also switches to the menu tab through
        /// menuTabTapped. The label and icon swap between Close and Menu.
        /// </summary>
        void BrowseMenuFrameClicked()
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0; return;
            }
            _tapCount = 0;
            if (!MenuCatsFrame.IsVisible)
            {
                MenuCatsFrame.IsVisible = true;
                lblBrowseMenu.Text = "Close";
                imgBrowseMenu.Source = ImageSource.FromFile("closeWhite.png");
                imgBrowseMenu.HeightRequest = 12;
                menuTabTapped();
            }
            else
            {
                MenuCatsFrame.IsVisible = false;
                lblBrowseMenu.Text = "Menu";
                imgBrowseMenu.Source = ImageSource.FromFile("chefGray.png");
                imgBrowseMenu.HeightRequest = 20;
            }
            _tapCount = 0;
        }
        /// <summary>
        /// A signed-in customer goes to the basket. Otherwise the login page is shown modally,
        /// passed false.
        /// </summary>
        async Task basketClicked()
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0; return;
            }
            if (StaticFields.CurrentCustomer != null)
            {
                await Navigation.PushAsync(new BasketPage());
            }
            else
            {
                await Navigation.PushModalAsync(new NavigationPage(new UserPages.LoginPageForStart(false)));
            }
            _tapCount = 0;
        }

        async void gotoOrderDetailPage()
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0; return;
            }
            // The active-order frame is disabled while the modal push is awaited and enabled again
            // once the push completes. activeOrder comes from checkActiveOrders.
            frameActiveOrders.IsEnabled = false;
            _tapCount = 0;
            await Navigation.PushModalAsync(new NavigationPage(new UserPages.OrderDetailPage(activeOrder, false)));
            frameActiveOrders.IsEnabled = true;
        }
        void callStore()
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0; return;
            }
            // Dials the store's phone number through a tel: URI. The launch is not awaited.
            Xamarin.Essentials.Launcher.OpenAsync(new Uri("tel:" + StaticFields.CurrentStoreInfo.Phone));
            _tapCount = 0;
        }
        void PartnerWithUs()
        {
            Xamarin.Essentials.Launcher.OpenAsync("https://www.foodpartner.example/PartnerWithUs");
        }
        /// <summary>
        /// The tapped MenuModel is mapped to its MenuItem by finding the category by MenuCategoryID
        /// and then the item by Id. The category must exist in MenuCatHelper.MenuCategories.
        /// </summary>
        void TrendingItemTapped(object sender, EventArgs e)
        {
            var item = ((TappedEventArgs)e).Parameter as MenuModel;
            var catId = item.MenuCategoryID;
            var menuItem = Helper.MenuCatHelper.MenuCategories.Where(x => x.ID == catId).FirstOrDefault().MenuItems.Where(x => x.Id == item.Id).FirstOrDefault();
            ItemSelectedHandle(menuItem);
        }

        /// <summary>
        /// Opens the item as a popup that slides in from the bottom. Two item names use the
        /// buy-one-get-one view and every other item uses the options view. For a null item nothing
        /// opens, but the guard counter is still reset.
        /// </summary>
        async void ItemSelectedHandle(MenuItem item)
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }
            if (item != null)
            {
                // This is an exact, case-sensitive name match.
                if (item.Name == "Large Size Pizza" || item.Name == "Medium Size Pizza")
                {
                    await Navigation.PushPopupAsync(new TrialPages.TransparentModel(new TalviRen.MenuPages.BOGOModels(item, item.Name, item.Description, ""), Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom), true);
                }
                else
                {
                    await Navigation.PushPopupAsync(new TrialPages.TransparentModel(new TalviRen.MenuPages.OptionsModalPageView(item, item.Name, item.Description, ""), Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom), true);
                }

            }
            _tapCount = 0;
        }
        /// <summary>
        /// The tapped TopCategory's CategoryIds string drives the category menu view.
        /// topCategoryShowing stays true until MenuCatBackGestureRecognizer_Tapped clears it.
        /// </summary>
        void TopCategoryTapped(object sender, EventArgs e)
        {
            var item = ((TappedEventArgs)e).Parameter as TopCategory;
            GoToMenuFromCategory(item.CategoryIds);
            StaticFields.topCategoryShowing = true;
        }
        /// <summary>
        /// Replaces whatever was in catItemsview with one MenuView for the given category ids and
        /// shows only that section.
        /// </summary>
        void GoToMenuFromCategory(string cats)
        {
            catItemsview.Children.Clear();
            catItemsview.Children.Add(new MenuView(cats));
            BrowseMenuFrame.IsVisible = false;
            listMenu.IsVisible = false;
            stackMenuCatsWise.IsVisible = true;
            homeView.IsVisible = false;
        }
        /// <summary>
        /// Resets the previously tapped cell's background and remembers this one. The row id comes
        /// from the hidden Label that is the cell's first child.
        /// </summary>
        void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
                lastCell.View.BackgroundColor = Color.White;
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = Color.White;
                lastCell = viewCell;
            }
            var Id = System.Convert.ToInt32(((((sender as ViewCell).View as StackLayout).Children[0]) as Label).Text);
            // Only item rows have Id > 0. Category header rows carry Id 0, as the header lookups
            // elsewhere on this page assume.
            if (Id > 0)
            {
                var menuRow = StaticFields.menuModel.Where(x => x.Id == Id).FirstOrDefault();
                var menucat = Helper.MenuCatHelper.MenuCategories.Where(x => x.ID == menuRow.MenuCategoryID).FirstOrDefault();
                var menuItem = menucat.MenuItems.Where(x => x.Id == Id).FirstOrDefault();
                // The list row's buy-one-get-one flags are copied onto the category MenuItem
                // before the popup opens, so the popup sees them.
                menuItem.IsBogo = menuRow.IsBogo;
                menuItem.BogoId = menuRow.BogoId;
                ItemSelectedHandle(menuItem);
            }
        }
        void HomeTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            homeTapped();
        }
        void homeTapped()
        {
            // Tapping Home while already on Home (position 0) scrolls to the top with animation.
            // Otherwise it restores the home layout and tab styling.
            if (viewModel.TabPosition == 0)
            {
                scrollView.ScrollToAsync(0, 0, true);
            }
            else
            {
                BrowseMenuFrame.IsVisible = true;
                infoViewStack.IsVisible = false;
                listMenu.IsVisible = false;
                stackMenuCatsWise.IsVisible = false;
                homeView.IsVisible = true;
                viewModel.TabPosition = 0;
                tabImageMenu.Source = ImageSource.FromFile("menudark.png");
                tabImageInfo.Source = ImageSource.FromFile("infolight.png");
                tabLabelHome.TextColor = Color.FromHex("1A2155");
                tabLabelMenu.TextColor = Color.Gray;
                tabLabelInfo.TextColor = Color.Gray;
            }
        }

        void MenuCatBackGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            HideTopCategory();
            StaticFields.topCategoryShowing = false;
        }

        /// <summary>
        /// Gives the same view state as homeTapped when switching from another tab.
        /// </summary>
        void HideTopCategory()
        {
            BrowseMenuFrame.IsVisible = true;
            infoViewStack.IsVisible = false;
            listMenu.IsVisible = false;
            stackMenuCatsWise.IsVisible = false;
            homeView.IsVisible = true;
            viewModel.TabPosition = 0;
            tabImageMenu.Source = ImageSource.FromFile("menudark.png");
            tabImageInfo.Source = ImageSource.FromFile("infolight.png");
            tabLabelHome.TextColor = Color.FromHex("1A2155");
            tabLabelMenu.TextColor = Color.Gray;
            tabLabelInfo.TextColor = Color.Gray;
        }

        void MenuTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            menuTabTapped();
        }
        async void LoyaltyMoreInfoTapped(object sender, EventArgs e)
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0; return;
            }
            await Navigation.PushPopupAsync(new TrialPages.TransparentModel(new TalviRen.Pages.LoyaltyProgramView(), Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom), true);
            _tapCount = 0;
        }
        /// <summary>
        /// Shows the flat menu list along with the browse frame and marks tab position 1.
        /// </summary>
        void menuTabTapped()
        {
            homeView.IsVisible = false;
            stackMenuCatsWise.IsVisible = false;
            BrowseMenuFrame.IsVisible = true;
            infoViewStack.IsVisible = false;
            listMenu.IsVisible = true;
            viewModel.TabPosition = 1;
            tabImageMenu.Source = ImageSource.FromFile("menulight.png");
            tabImageInfo.Source = ImageSource.FromFile("infolight.png");
            tabLabelHome.TextColor = Color.Gray;
            tabLabelMenu.TextColor = Color.FromHex("1A2155");
            tabLabelInfo.TextColor = Color.Gray;
        }
        /// <summary>
        /// Builds a fresh InfoView on each tap and marks tab position 3.
        /// </summary>
        void InfoTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            homeView.IsVisible = false;
            stackMenuCatsWise.IsVisible = false;
            BrowseMenuFrame.IsVisible = false;
            listMenu.IsVisible = false;
            infoViewStack.Children.Clear();
            var newInfoView = new InfoView();
            infoViewStack.Children.Add(newInfoView);
            infoViewStack.IsVisible = true;
            infoViewStack.Children.Clear();
            infoViewStack.Children.Add(newInfoView);
            infoViewStack.IsVisible = true;
            viewModel.TabPosition = 3;
            tabImageMenu.Source = ImageSource.FromFile("menudark.png");
            tabImageInfo.Source = ImageSource.FromFile("infodark.png");
            tabLabelHome.TextColor = Color.Gray;
            tabLabelMenu.TextColor = Color.Gray;
            tabLabelInfo.TextColor = Color.FromHex("1A2155");
        }
        /// <summary>
        /// Totals the basket and lays out the bottom bar. The order of steps matters. The bar, then
        /// updateDiscountLessText, then checkActiveOrders each write MenuCarFrameMargin, so a
        /// discount hint (-110) overrides the bar's -80, and an open order today (-60) overrides
        /// both.
        /// </summary>
        void UpdateBottomBar()
        {
            decimal basketCount = 0;
            if (Helper.MenuCatHelper.MenuCategories != null)
            {
                int orderCount = 0;
                if (StaticFields.CurrentOrder != null)
                {
                    // Basket value is the sum of the line totals, and item count is the sum of the
                    // line quantities.
                    basketCount += StaticFields.CurrentOrder.OrderItems.Sum(x => x.Total).Value;
                    orderCount += StaticFields.CurrentOrder.OrderItems.Sum(x => x.Qta).Value;
                }
                // An empty basket hides the checkout bar and the count badge.
                if (orderCount == 0)
                {
                    frameCheckOut.IsVisible = false;
                    frameCartCount.IsVisible = false;
                    viewModel.MenuCarFrameMargin = new Thickness(0, -30, 0, 30);
                    scrolll.Padding = new Thickness(0);
                }
                else
                {
                    lblBasket.Text = "₹" + basketCount.ToString("F2");
                    btnOrderCount.Text = orderCount.ToString();
                    lblCartcount.Text = orderCount.ToString();
                    if (StaticFields.CurrentDeliveryFee != null)
                    {
                        // For delivery (type "d") below the minimum, the gap is shown. With a
                        // minimum of 200 and a basket of 150.50, it reads "Delivery is ₹49.50
                        // away".
                        if (StaticFields.Deliverytype == "d" && basketCount < (decimal)StaticFields.CurrentDeliveryFee.MinimumOrderAmount)
                        {
                            lblDeliveryMessage.Text = "Delivery is ₹" + ((decimal)StaticFields.CurrentDeliveryFee.MinimumOrderAmount - basketCount).ToString("F2") + " away";
                            frameCheckOut.BackgroundColor = Color.FromHex("fcf1f0");
                            btnOrderCount.TextColor = Color.FromHex("fcf1f0");
                            btnOrderCount.BackgroundColor = Color.Black;
                            btnOrderCount.BorderColor = Color.Black;
                            imageBasket.Source = ImageSource.FromFile("BasketBlack.png");
                            lblBasket.TextColor = Color.Black;
                            lblDeliveryMessage.TextColor = Color.Black;
                        }
                        else
                        {
                            lblDeliveryMessage.Text = "Ready to checkout";
                            frameCheckOut.BackgroundColor = Color.FromHex("a6130c");
                            btnOrderCount.TextColor = Color.FromHex("a6130c");
                            btnOrderCount.BackgroundColor = Color.White;
                            btnOrderCount.BorderColor = Color.FromHex("a6130c");
                            imageBasket.Source = ImageSource.FromFile("BasketWhite.png");
                            lblBasket.TextColor = Color.White;
                            lblDeliveryMessage.TextColor = Color.White;
                        }
                    }
                    else
                    {
                        lblDeliveryMessage.Text = "Ready to checkout";
                        frameCheckOut.BackgroundColor = Color.FromHex("a6130c");
                        btnOrderCount.TextColor = Color.FromHex("a6130c");
                        btnOrderCount.BackgroundColor = Color.White;
                        btnOrderCount.BorderColor = Color.FromHex("a6130c");
                        imageBasket.Source = ImageSource.FromFile("BasketWhite.png"); 
                        lblBasket.TextColor = Color.White;
                        lblDeliveryMessage.TextColor = Color.White;
                    }
                    frameCheckOut.IsVisible = true;
                    frameCartCount.IsVisible = true;
                    viewModel.MenuCarFrameMargin = new Thickness(0, -80, 0, 80);
                    scrolll.Padding = new Thickness(0, 0, 0, 60);
                }
            }
            else
            {
                viewModel.MenuCarFrameMargin = new Thickness(0, -30, 0, 30);
                frameCheckOut.IsVisible = false;
                frameCartCount.IsVisible = false;
                scrolll.Padding = new Thickness(0);
            }
            updateDiscountLessText(basketCount);
            // This overwrites the padding set in the branches above, so only these two values
            // remain.
            if (frameCheckOut.IsVisible)
            {
                scrolll.Padding = new Thickness(0, 0, 0, -100);

            }
            else
            {
                scrolll.Padding = new Thickness(0, 0, 0, -160);
            }
            checkActiveOrders();
        }
        /// <summary>
        /// A current discount takes precedence. A loyalty-stamp hint appears only when there is no
        /// discount, store info and a customer are present, and the total is positive. Every other
        /// case clears and hides the hint.
        /// </summary>
        void updateDiscountLessText(decimal TotalPrice)
        {
            if (StaticFields.CurrentDiscount != null && TotalPrice > 0)
            {
                if (StaticFields.CurrentDiscount.MinimumAmount > TotalPrice)
                {
                    frameDiscountLess.IsVisible = true;
                    viewModel.MenuCarFrameMargin = new Thickness(0, -110, 0, 110);
                    // The shortfall uses default decimal formatting, not F2. With a minimum of 500
                    // and a total of 420, the text begins "Spend ₹80 more".
                    lblDiscountLess.Text = "Spend ₹" + (StaticFields.CurrentDiscount.MinimumAmount - TotalPrice) + " more to get " + StaticFields.CurrentDiscount.DiscountPercentage + "% discount";
                }
                else
                {
                    lblDiscountLess.Text = "";
                    frameDiscountLess.IsVisible = false;
                }
            }
            else if (StaticFields.CurrentDiscount == null && StaticFields.CurrentStoreInfo != null && StaticFields.CurrentCustomer != null && TotalPrice > 0)
            {
                if (StaticFields.CurrentStoreInfo.LoyaltyMinimumAmount != null)
                {
                    if (StaticFields.CurrentStoreInfo.LoyaltyMinimumAmount > TotalPrice)
                    {
                        frameDiscountLess.IsVisible = true;
                        lblDiscountLess.Text = "Spend ₹" + (StaticFields.CurrentStoreInfo.LoyaltyMinimumAmount - TotalPrice) + " more to earn a loyalty stamp";
                    }
                    else
                    {
                        lblDiscountLess.Text = "";
                        frameDiscountLess.IsVisible = false;
                    }
                }
                else
                {
                    lblDiscountLess.Text = "";
                    frameDiscountLess.IsVisible = false;
                }
            }
            else
            {
                lblDiscountLess.Text = "";
                frameDiscountLess.IsVisible = false;
            }

        }
        /// <summary>
        /// Looks at the open order with the highest ID, skipping Completed and Cancelled orders and
        /// those without a date. The frame is shown only if that order's date is today on the
        /// device clock. With no customer, neither the frame nor activeOrder changes.
        /// </summary>
        void checkActiveOrders()
        {
            if (StaticFields.CurrentCustomer != null)
            {
                var todate = DateTime.Now.Date;
                var latestOpenOrder = StaticFields.CurrentCustomer.Orders?.OrderByDescending(x => x.ID).FirstOrDefault(x => x.PrinterStatus != "Completed" && x.PrinterStatus != "Cancelled" && x.OrderDate != null);
                if (latestOpenOrder != null)
                {
                    if (Convert.ToDateTime(latestOpenOrder.OrderDate).Date == todate)
                    {
                        frameActiveOrders.IsVisible = true;
                        viewModel.MenuCarFrameMargin = new Thickness(0, -60, 0, 60);
                        activeOrder = latestOpenOrder;
                    }
                    else
                    {
                        frameActiveOrders.IsVisible = false;
                        activeOrder = null;
                    }
                }
                else
                {
                    frameActiveOrders.IsVisible = false;
                    activeOrder = null;
                }
            }

        }
        /// <summary>
        /// Callback from the options popup. It refreshes the item's count badge and the bottom bar,
        /// and any exception is swallowed.
        /// </summary>
        void UpdateTotalFromModelPage(MenuPages.OptionsModalPageView sender, MenuItem i)
        {
            try
            {
                AddOrderCountButton(i);
                UpdateBottomBar();
            }
            catch (Exception ex)
            {
            }


        }
        void UpdateTotalFromModelPage(MenuPages.BOGOModels sender, MenuItem i)
        {
            try
            {
                AddOrderCountButton(i);
                UpdateBottomBar();
            }
            catch (Exception ex)
            {
            }


        }
        void UpdateTotalFromBasketPage(BasketPage sender, MenuItem i)
        {
            try
            {
                AddOrderCountButton(i);
                UpdateBottomBar();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Writes the item's total ordered quantity onto the first menuModel row with the same Id.
        /// Order lines of 2 and 1 give 3.
        /// </summary>
        void AddOrderCountButton(MenuItem i)
        {
            StaticFields.menuModel.FirstOrDefault(x => x.Id == i.Id).OrderItemsCount = i.OrderItems.Sum(x => x.Qta).Value;
        }
    }
}
