/*
 * Handlers of the menu tab keep the bottom checkout bar, the discount or loyalty hint and the
 * active-order banner in line with StaticFields.CurrentOrder. They also collapse and expand
 * categories, open item popups and the basket, search and user pages, and refresh store details
 * after an outlet is chosen. Most of them share StaticFields.menuModel, a flat list in which a row
 * with Id 0 is a category header and rows with Id above 0 are its items; HiddenModel holds the
 * items of collapsed categories. Navigation handlers share _tapCount as a re-entry guard, and
 * several steps write viewModel.MenuCarFrameMargin, so the last write wins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using TalviRen.Helper;
using TalviRen.MenuPages;
using TalviRen.UserPages;
using TalviRen.CustomModels;
using OD.Data;
using Rg.Plugins.Popup.Extensions;
using TalviRen.ViewModels;
using MenuItem = OD.Data.MenuItem;

namespace TalviRen.Views
{
    public partial class TabBarView : ContentView
    {
        /// <summary>
        /// Sums the current order's item totals and quantities, then shows or hides the checkout
        /// frame. The order of calls matters: updateDiscountLessText and checkActiveOrders may
        /// overwrite MenuCarFrameMargin after it is set here. The scrolll.Padding set in the
        /// branches is replaced at the end according to whether frameCheckOut is visible.
        /// </summary>
        private void UpdateBottomBar()
        {
            decimal BasketTotal = 0;
            int ProductQtyCount = 0;
            if (MenuCatHelper.MenuCategories != null)
            {
                if (StaticFields.CurrentOrder != null)
                {
                    // Summing nullable values skips nulls and gives 0 for an empty list, so .Value
                    // has a value here.
                    BasketTotal = BasketTotal + StaticFields.CurrentOrder.OrderItems.Sum(x => x.Total).Value;
                    ProductQtyCount = ProductQtyCount + StaticFields.CurrentOrder.OrderItems.Sum(x => x.Qta).Value;
                }
                // A basket with items shows the total and the summed quantity; for example, lines
                // of ₹120 and ₹80 with quantities 1 each give "₹200.00" and "2".
                if (ProductQtyCount != 0)
                {
                    viewModel.MenuCarFrameMargin = new Thickness(0, -80, 0, 80);
                frameCheckOut.IsVisible = true;
                    scrolll.Padding = new Thickness(0, 0, 0, 60);
                    lblBasket.Text = "₹" + BasketTotal.ToString("F2");
                    btnOrderCount.Text = ProductQtyCount.ToString();
                    if (StaticFields.CurrentDeliveryFee != null)
                    {
                        // When Deliverytype is "d" and the basket is below the minimum, the
                        // shortfall shows in the light scheme; for example, a minimum of 300 and a
                        // basket of 200 give "Delivery is ₹100.00 away". Any other type, or a
                        // basket at the minimum or above, gets the ready scheme.
                        if (StaticFields.Deliverytype == "d" && BasketTotal < (decimal)StaticFields.CurrentDeliveryFee.MinimumOrderAmount)
                        {
                            lblDeliveryMessage.Text = "Delivery is ₹" + ((decimal)StaticFields.CurrentDeliveryFee.MinimumOrderAmount - BasketTotal).ToString("F2") + " away";
                            frameCheckOut.BackgroundColor = Color.FromHex("fcf1f0");
                            btnOrderCount.TextColor = Color.FromHex("fcf1f0");
                            btnOrderCount.BackgroundColor = Color.Black;
                            btnOrderCount.BorderColor = Color.Black;
                            imageBasket.Source = Xamarin.Forms.ImageSource.FromFile("BasketBlack.png");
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
                            imageBasket.Source = Xamarin.Forms.ImageSource.FromFile("BasketWhite.png");
                            lblBasket.TextColor = Color.White;
                            lblDeliveryMessage.TextColor = Color.White;
                        }
                    }
                    else
                    {
                        // Without delivery-fee data there is no minimum to check, so the ready
                        // scheme is used.
                        lblDeliveryMessage.Text = "Ready to checkout";
                        frameCheckOut.BackgroundColor = Color.FromHex("a6130c");
                        btnOrderCount.TextColor = Color.FromHex("a6130c");
                        btnOrderCount.BackgroundColor = Color.White;
                        btnOrderCount.BorderColor = Color.FromHex("a6130c");
                        imageBasket.Source = Xamarin.Forms.ImageSource.FromFile("BasketWhite.png");
                        lblBasket.TextColor = Color.White;
                        lblDeliveryMessage.TextColor = Color.White;
                    }
                }
                else
                {
                    // An empty basket hides the checkout frame and sets the smaller margin.
                    viewModel.MenuCarFrameMargin = new Thickness(0, -30, 0, 30);
                    frameCheckOut.IsVisible = false;
                    scrolll.Padding = new Thickness(0, 0, 0, 0);
                }
                
            }
            else
            {
                // With no menu loaded, the checkout frame stays hidden even if an order exists,
                // and BasketTotal stays 0.
                viewModel.MenuCarFrameMargin = new Thickness(0, -30, 0, 30);
                frameCheckOut.IsVisible = false;
                scrolll.Padding = new Thickness(0, 0, 0, 0);
            }
            // Gets 0 when the basket is empty or the menu is missing, and 0 hides the discount
            // hint.
            updateDiscountLessText(BasketTotal);

            // This padding replaces whatever the branches above set.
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
        /// Shows how much more the customer must spend. A store discount comes first; without one,
        /// a customer with store info sees the loyalty threshold. For example, MinimumAmount 500, a
        /// total of 350 and 10% give "Spend ₹150 more to get 10% discount". The number uses default
        /// decimal formatting, so its digits after the point follow the values. A zero total hides
        /// the hint in every branch.
        /// </summary>
        private void updateDiscountLessText(decimal TotalPrice)
        {
            if (StaticFields.CurrentDiscount != null && TotalPrice > 0)
            {
                if (StaticFields.CurrentDiscount.MinimumAmount > TotalPrice)
                {
                    frameDiscountLess.IsVisible = true;
                    // Only the discount case moves MenuCarFrameMargin; the loyalty case keeps the
                    // margin set earlier.
                    viewModel.MenuCarFrameMargin = new Thickness(0, -110, 0, 110);
                    lblDiscountLess.Text = "Spend ₹" + (StaticFields.CurrentDiscount.MinimumAmount
                        - (TotalPrice)).ToString() + " more to get "+ StaticFields.CurrentDiscount.DiscountPercentage.ToString()+"% discount";
                }
                else
                {
                    lblDiscountLess.Text = "";
                    frameDiscountLess.IsVisible = false;
                }
            }
            else if (StaticFields.CurrentDiscount == null && StaticFields.CurrentStoreInfo != null && StaticFields.CurrentCustomer != null && TotalPrice > 0)
            {
                // A null loyalty minimum means no stamp hint is shown.
                if (StaticFields.CurrentStoreInfo.LoyaltyMinimumAmount != null)
                {
                    if ((StaticFields.CurrentStoreInfo.LoyaltyMinimumAmount) > TotalPrice)
                    {
                        frameDiscountLess.IsVisible = true;
                        lblDiscountLess.Text = "Spend ₹" + (StaticFields.CurrentStoreInfo.LoyaltyMinimumAmount
                            - (TotalPrice)).ToString() + " more to earn a loyalty stamp";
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
        /// Takes the highest-ID order that has a date and whose PrinterStatus is neither Completed
        /// nor Cancelled; a null PrinterStatus also counts as active. The banner shows only if that
        /// order is dated today by the device's clock. With no customer nothing changes, so the
        /// banner and activeOrder keep their earlier state.
        /// </summary>
        private void checkActiveOrders()
        {
            if (StaticFields.CurrentCustomer != null)
            {
                DateTime Today = DateTime.Now.Date;
                Order ActiveOrder = StaticFields.CurrentCustomer.Orders?.OrderByDescending(x => x.ID).FirstOrDefault(x => x.PrinterStatus != "Completed" && x.PrinterStatus != "Cancelled" && x.OrderDate != null);
                if (ActiveOrder != null)
                {
                    if (Convert.ToDateTime(ActiveOrder.OrderDate).Date == Today)
                    {
                        frameActiveOrders.IsVisible = true;
                        viewModel.MenuCarFrameMargin = new Thickness(0, -60, 0, 60);
                        // Stored for gotoOrderDetailPage, which opens this order.
                        activeOrder = ActiveOrder;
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
        /// Gets the item changed in the options popup, refreshes its count on the menu row and
        /// redraws the bar; any exception ends the update here.
        /// </summary>
        private void UpdateTotalFromModelPage(OptionsModalPageView sender, MenuItem i)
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
        /// Same as above, for changes made on the basket page.
        /// </summary>
        private void UpdateTotalFromBasketPage(BasketPage sender, MenuItem i)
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
        /// Writes the item's summed line quantity to its menuModel row, matched by Id; if no row
        /// matches, the assignment throws into the caller's catch.
        /// </summary>
        private void AddOrderCountButton(MenuItem i)
        {
            StaticFields.menuModel.FirstOrDefault(x => x.Id == i.Id).OrderItemsCount = i.OrderItems.Sum(x => x.Qta).Value;
        }

        /// <summary>
        /// Reads the category ID from the hidden first label in the button's parent Grid, then
        /// flips ItemExpanded on that category's header row. If the items were shown, they move
        /// from menuModel to HiddenModel; otherwise they go back right after the header.
        /// </summary>
        private void btnHideItems_Clicked(object sender, EventArgs e)
        {
            try
            {
                int catId = Convert.ToInt32(((((sender as ImageButton).Parent as Grid).Children[0]) as Label).Text);
                MenuModel Headeritem = StaticFields.menuModel.FirstOrDefault(x => x.Id == 0 && x.MenuCategoryID == catId);
                bool IsExpanded = StaticFields.menuModel.FirstOrDefault(x => x.Id == 0 && x.MenuCategoryID == catId).ItemExpanded;
                StaticFields.menuModel.FirstOrDefault(x => x.Id == 0 && x.MenuCategoryID == catId).ItemExpanded = !IsExpanded;
                // A false flag before the flip means the items are showing, so this branch hides
                // them. ItemExpanded true therefore marks a category whose items sit in
                // HiddenModel.
                if (IsExpanded == false)
                {
                    // Remove 
                    HiddenModel.AddRange(StaticFields.menuModel.Where(x => x.MenuCategoryID == catId && x.Id > 0));
                    StaticFields.menuModel.RemoveAll(x => x.MenuCategoryID == catId && x.Id > 0);
                }
                else
                {
                    // Add
                    var index = StaticFields.menuModel.IndexOf(Headeritem);
                    // Putting them back at index + 1 keeps the category's items in their stored
                    // order, directly under the header.
                    StaticFields.menuModel.InsertRange(index + 1, HiddenModel.Where(x => x.MenuCategoryID == catId && x.Id > 0));
                    HiddenModel.RemoveAll(x => x.MenuCategoryID == catId && x.Id > 0);
                }
                // menuModel is a plain List that sends no change events, so ItemsSource is set to
                // null first to force the list to rebuild.
                listMenu.ItemsSource = null;
                listMenu.ItemsSource = StaticFields.menuModel;
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Reads the row Id from the hidden first label; header rows have Id 0 and do nothing. For
        /// an item, it finds the MenuItem in its category, copies the BOGO fields from the row and
        /// opens the options popup.
        /// </summary>
        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            // Both the previous cell and the tapped cell are set to white, so no highlight
            // remains; lastCell only tracks the last cell tapped.
            if (lastCell != null)
            {
                lastCell.View.BackgroundColor = Color.White;
            }
            var vc = (ViewCell)sender;
            if (vc.View != null)
            {
                vc.View.BackgroundColor = Color.White;
                lastCell = (ViewCell)sender;
            }
            var sl = (sender as ViewCell).View as StackLayout;
            var label = sl.Children[0] as Label;
            var Id = Convert.ToInt32(label.Text);
            if (Id > 0)
            {
                MenuModel menumodel = StaticFields.menuModel.FirstOrDefault(x => x.Id == Id);
                int catId = menumodel.MenuCategoryID;
                MenuItem Item = MenuCatHelper.MenuCategories.FirstOrDefault(x => x.ID == catId).MenuItems.FirstOrDefault(x => x.Id == Id);
                Item.IsBogo = menumodel.IsBogo;
                Item.BogoId = menumodel.BogoId;
                ItemSelectedHandle(Item);
            }
        }
        void ListMenu_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // This path takes the item from OrderHelper.FindMenuItem and skips the BOGO copy done
            // in ViewCell_Tapped.
            ItemSelectedHandle(OrderHelper.FindMenuItem((e.Item as MenuModel).Id));
        }

        void ListMenuCats_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Scrolls to the header row of the selected category; First throws if menuModel has no
            // such header.
            listMenu.ScrollTo(StaticFields.menuModel.First(x => x.Id == 0 && x.MenuCategoryID == (e.SelectedItem as MenuCategory).ID), ScrollToPosition.Start, false);
        }

        /// <summary>
        /// Increments _tapCount and returns if it goes above 1, meaning another guarded action is
        /// still running; both ways out reset it to 0. Because the early exit also resets it, a
        /// third quick tap is accepted again.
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
                OptionsModalPageView optionsPage = new OptionsModalPageView(item, item.Name, item.Description,"");
             await Navigation.PushPopupAsync(new TrialPages.TransparentModel(optionsPage, Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom));
            }
            _tapCount = 0;

        }

        /// <summary>
        /// A tap in the category browser toggles the browse frame, then scrolls the menu to the
        /// header whose MenuCategoryID matches the hidden label. If no header matches, FindIndex
        /// gives -1 and ElementAt throws.
        /// </summary>
        private void menuBrowseViewCell_Tapped(object sender, EventArgs e)
        {

            if (lastCell != null)
            {
                lastCell.View.BackgroundColor = Color.White;
            }
            var vc = (ViewCell)sender;
            if (vc.View != null)
            {
                vc.View.BackgroundColor = Color.White;
                lastCell = (ViewCell)sender;
            }

            BrowseMenuFrameClicked();
            var sl = (sender as ViewCell).View as StackLayout;
            var label = sl.Children[0] as Label;
            var categoryId = Convert.ToInt32(label.Text);

            int headerIndex = StaticFields.menuModel.FindIndex(x => x.Id == 0 && x.MenuCategoryID == categoryId);
            var viewToScrollModel = StaticFields.menuModel.ElementAt(headerIndex);
            listMenu.ScrollTo(viewToScrollModel, ScrollToPosition.Start, false);
        }
        /// <summary>
        /// Toggles the category frame and switches the label, icon and icon height between "Close"
        /// (12) and "Menu" (20).
        /// </summary>
        private void BrowseMenuFrameClicked()
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }
            _tapCount = 0;
            if (MenuCatsFrame.IsVisible == false)
            {
                MenuCatsFrame.IsVisible = true;
                lblBrowseMenu.Text = "Close";
                imgBrowseMenu.Source = Xamarin.Forms.ImageSource.FromFile("closeWhite.png");
                imgBrowseMenu.HeightRequest = 12;
            }
            else
            {
                MenuCatsFrame.IsVisible = false;
                lblBrowseMenu.Text = "Menu";
                imgBrowseMenu.Source = Xamarin.Forms.ImageSource.FromFile("chefGray.png");
                imgBrowseMenu.HeightRequest = 20;
            }
            _tapCount = 0;
        }
        /// <summary>
        /// Pushes the basket page, guarded by _tapCount like the other navigation handlers.
        /// </summary>
        private async Task basketClicked()
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }
            await Navigation.PushAsync(new BasketPage());
            _tapCount = 0;
        }

        /// <summary>
        /// The banner is disabled while the modal push is awaited. _tapCount is cleared before the
        /// push, so only IsEnabled blocks a second tap during it. PushModalAsync finishes when the
        /// page has appeared, so the banner is enabled again while the detail page is still open.
        /// </summary>
        private async void gotoOrderDetailPage()
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }
            frameActiveOrders.IsEnabled = false;
            _tapCount = 0;
            await Navigation.PushModalAsync(new NavigationPage(new OrderDetailPage(activeOrder, false)) { BarBackgroundColor = Color.FromHex("1A2155"), BarTextColor = Color.White });
            frameActiveOrders.IsEnabled = true;
        }
        private void callStore()
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }
            // Opens the dialer with the store's phone number through a tel: URI.
            Device.OpenUri(new Uri("tel:" + StaticFields.CurrentStoreInfo.Phone));
            _tapCount = 0;
        }

        private async void SelectOutLetTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }
            await Navigation.PushModalAsync(new NavigationPage(new SelectOutLet()));
            _tapCount = 0;
        }
        /// <summary>
        /// One of three overloads with the same body, one for each page type that reports an outlet
        /// change; each refreshes only when a store is set.
        /// </summary>
        private void UpdateStoreInfoOultLetPagePage(SelectCurrentOutletPage sender, int i)
        {
            if (StaticFields.CurrentStore != null)
            {
                UpdateStoreInfo();
            }
        }
        private void UpdateStoreInfoOultLetPagePage(SearchOutlet sender, int i)
        {
            if (StaticFields.CurrentStore != null)
            {
                UpdateStoreInfo();
            }
        }
        private void UpdateStoreInfoOultLetPagePage(SelectAnotherOutlet sender, int i)
        {
            if (StaticFields.CurrentStore != null)
            {
                UpdateStoreInfo();
            }
        }
        /// <summary>
        /// When updateMenuOnStoreChange is set, the current order and the cached categories are
        /// cleared and nothing else is updated. Otherwise it forces collection if delivery is not
        /// allowed, shows the place and city, stores the menu update time if none is stored yet,
        /// and shows the closed or offline notice.
        /// </summary>
        private void UpdateStoreInfo()
        {
            if (StaticFields.updateMenuOnStoreChange == true)
            {
                StaticFields.CurrentOrder = null;
                MenuCatHelper.MenuCategories = null;
                return;
            }
            if (StaticFields.CurrentStoreInfo != null)
            {
                if (!StaticFields.CurrentStoreInfo.DeliveryAllowed)
                {
                    StaticFields.Deliverytype = "c";
                }
                lblStoreName.Text = StaticFields.CurrentStoreInfo.Place + ", " + StaticFields.CurrentStoreInfo.City;
                if (!Xamarin.Essentials.Preferences.ContainsKey("MenuUpdateDate"))
                {
                    // An existing MenuUpdateDate is never overwritten here.
                    Xamarin.Essentials.Preferences.Set("MenuUpdateDate", StaticFields.CurrentStoreInfo.MenuUpdatedOn.ToString());
                }
                // BusinessClosed is checked before IsOpen, so a closed business shows the call
                // frame whatever IsOpen says.
                if (StaticFields.CurrentStoreInfo.BusinessClosed == true)
                {
                    frameOffline.IsVisible = true;
                    lblAnnoucementAboveMenu.Text = "Restaurant is not available for online ordering. Kindly call to activate.";
                    boxviewAnnoucement.IsVisible = true;
                    lblOfflineStoreName.Text = "Call " + StaticFields.CurrentStoreInfo.BusinessName + ", " + StaticFields.CurrentStoreInfo.Place;
                }
                else if (StaticFields.CurrentStoreInfo.IsOpen == false)
                {
                    boxviewAnnoucement.IsVisible = true;
                    frameOffline.IsVisible = false;
                    lblAnnoucementAboveMenu.Text = "Restaurant is offline";
                }
                else
                {
                    boxviewAnnoucement.IsVisible = false;
                    frameOffline.IsVisible = false;
                }
            }
        }
        private async void CartTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await basketClicked();
        }

        private async void Searchclicked(object sender, EventArgs e)
        {
            // If the push throws, _tapCount stays at 1; the next tap then hits the guard and
            // resets it, and the tap after that navigates.
            try
            {
                _tapCount++;
                if (_tapCount > 1)
                {
                    _tapCount = 0;
                    return;
                }
                await Navigation.PushAsync(new SearchMenuPage());
                _tapCount = 0;
            }
            catch (Exception ex)
            {

            }

        }

        private async void Userclicked(object sender, EventArgs e)
        {
            // Same guard and exception path as Searchclicked.
            try
            {
                _tapCount++;
                if (_tapCount > 1)
                {
                    _tapCount = 0;
                    return;
                }
                await Navigation.PushAsync(new UserMainMenuPage());
                _tapCount = 0;
            }
            catch (Exception ex)
            {

            }

        }
    }
}
