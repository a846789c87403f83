/*
 * Builds the bound state for a tab page from the shared StaticFields cache: store status and
 * announcement text, five loyalty stamps with their discount labels, offer images, trending items,
 * the menu list, categories and outlet lists. The constructor starts UpdateStoreInfo on the main
 * thread without waiting for it, then fills vouchers, stamps and lists from whatever the cache
 * holds at that moment. Later refreshes come through MessagingCenter: "OutletChanged" from several
 * senders and "OrderCompleted" each run UpdateStoreInfo first and only then rebuild stamps and
 * lists. Run in that order, the lists read a menu that UpdateStoreInfo may have just reloaded.
 * Collapsing a menu category moves its item rows between StaticFields.menuModel and HiddenModel.
 */
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Helper;
using TalviRen.MenuPages;
using TalviRen.UserPages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OD.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TalviRen.ViewModels
{
    public class TabBarPageViewModel : BaseViewModel
    {
        #region InitVar
        
        int _tabPosition;
        double _upcomingHeight;
        ImageSource _offerImageToShow;
        bool _frameOffline;
        bool _boxviewAnnoucement;
        string _storeName;
        string _lblAnnoucementAboveMenu;
        string _lblOfflineStoreName;
        Thickness _MenuCarFrameMargin;
        ObservableCollection<VoucherCode> _TopVerticalOffers;
        Color _frameLoyalty1, _frameLoyalty2, _frameLoyalty3, _frameLoyalty4, _frameLoyalty5;
        bool _startLoyalty1, _startLoyalty2, _startLoyalty3, _startLoyalty4, _startLoyalty5;
        ObservableCollection<StoreInfo> _newOultLets;
        ObservableCollection<StoreInfo> _upcomingOultLets;
        public Command HideItemClicked { get; private set; }
        ObservableCollection<MenuModel> _TrendingItems;
        ObservableCollection<TopCategory> _TopCategories;
        ObservableCollection<MenuModel> _AllItems;
        ObservableCollection<MenuCategory> _MenuCategories;
        string _lblDiscount5, _lblDiscount4, _lblDiscount3, _lblDiscount2, _lblDiscount1;
        ObservableCollection<offerImage> _topOfferImages;
        /// <summary>
        /// Replaced with a new instance whenever UpdateStoreInfo reloads the menu after a store
        /// change.
        /// </summary>
        MainLoadingHelper mainLoadingHelper = new MainLoadingHelper();
        DailyOffersHelper dailyOffersHelper = new DailyOffersHelper();
        string MenuUpdatedOn = "";
        /// <summary>
        /// Holds the item rows of collapsed categories while they are taken out of
        /// StaticFields.menuModel; it is cleared on a menu reload because those rows belong to the
        /// old store's menu.
        /// </summary>
        List<MenuModel> HiddenModel = new List<MenuModel>();
        #endregion

        public TabBarPageViewModel()
        {
           
            // The lambda is not awaited, so addLoyaltyStamp and AddTrendingItems below can run
            // before the store update and any menu reload have finished.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await UpdateStoreInfo();

            });


            TopVerticalOffers = StaticFields.VoucherCodes;

            addLoyaltyStamp();
            AddTrendingItems();

            // Four subscriptions share the "OutletChanged" name and differ only by sender type, so
            // each fires only for messages from that sender type; every overload of
            // UpdateStoreInfoOultLetPagePage has the same body, so the refresh is the same
            // whichever overload is chosen.
            MessagingCenter.Subscribe<SelectCurrentOutletPage, int>(this, "OutletChanged", async (sender, i) =>
            {
                await UpdateStoreInfoOultLetPagePage(sender, i);

            });

            MessagingCenter.Subscribe<SearchOutlet, int>(this, "OutletChanged", async (sender, i) =>
            {

                await UpdateStoreInfoOultLetPagePage(sender, i);

            });
            MessagingCenter.Subscribe<SelectOutLet, int>(this, "OutletChanged", async (sender, i) =>
            {
                await UpdateStoreInfoOultLetPagePage(sender, i);
            });
            MessagingCenter.Subscribe<SelectAnotherOutlet, int>(this, "OutletChanged", async (sender, i) =>
            {

                await UpdateStoreInfoOultLetPagePage(sender, i);

            });
            this.HideItemClicked = new Command<MenuModel>(btnHideItems_Clicked);
            // A completed order changes the customer's valid order count, so this handler clears
            // the basket counts and recomputes the loyalty stamps.
            MessagingCenter.Subscribe<OrderDetailPage, int>(this, "OrderCompleted", OrderCompleted);

            // MainLoadingHelper sends the same message name; its handler likewise does nothing
            // while StaticFields.CurrentStore is null.
            MessagingCenter.Subscribe<MainLoadingHelper, int>(this, "OutletChanged", async (sender, i) =>
            {

                await UpdateStoreInfoMainLoading(sender, i);

            });





        }

        private async void OrderCompleted(OrderDetailPage sender, int OrderId)
        {
            // Counts are cleared both in the shared menu and in the bound AllItems list, so
            // neither one still shows quantities from the finished order.
            foreach (var i in StaticFields.menuModel.Where(x => x.OrderItemsCount > 0))
            {
                i.OrderItemsCount = 0;
            }
            foreach (var i in AllItems.Where(x => x.OrderItemsCount > 0))
            {
                i.OrderItemsCount = 0;
            }
            // Without a current store there is no store info to refresh and no discounts to read,
            // so the refresh is skipped.
            if (StaticFields.CurrentStore != null)
            {
                await UpdateStoreInfo();
                addLoyaltyStamp();
            }
        }

        /// <summary>
        /// Category header rows are MenuModel entries with Id 0, and their item rows have Id above
        /// 0 with the same MenuCategoryID. Each click flips the header's ItemExpanded flag. When
        /// the flag was false, the item rows are moved into HiddenModel. When it was true, they are
        /// put back in HiddenModel order directly after the clicked row. For example, a clicked row
        /// at index 3 gets its items back at index 4 onward. If no header is found, the
        /// NullReferenceException is swallowed before anything changes.
        /// </summary>
        private void btnHideItems_Clicked(MenuModel selectedCatModel)
        {
            try
            {
                int catId = selectedCatModel.MenuCategoryID;
                var categoryHeader = StaticFields.menuModel.FirstOrDefault(x => x.Id == 0 && x.MenuCategoryID == catId);
                bool expanded = categoryHeader.ItemExpanded;
                categoryHeader.ItemExpanded = !expanded;

                if (!expanded)
                {
                    HiddenModel.AddRange(StaticFields.menuModel.Where(x => x.MenuCategoryID == catId && x.Id > 0));
                    StaticFields.menuModel.RemoveAll(x => x.MenuCategoryID == catId && x.Id > 0);
                }
                else
                {
                    int index = StaticFields.menuModel.IndexOf(selectedCatModel);
                    StaticFields.menuModel.InsertRange(index + 1, HiddenModel.Where(x => x.MenuCategoryID == catId && x.Id > 0));
                    HiddenModel.RemoveAll(x => x.MenuCategoryID == catId && x.Id > 0);
                }
                // StaticFields.menuModel is a plain List whose edits raise no notifications, so a
                // new collection is assigned to make the page redraw.
                AllItems = new ObservableCollection<MenuModel>(StaticFields.menuModel);
            }
            catch (Exception)
            {
            }
        }

        private async Task UpdateStoreInfoOultLetPagePage(SelectCurrentOutletPage sender, int i)
        {
            // UpdateStoreInfo is awaited first because it may clear and reload
            // StaticFields.menuModel and topCategories, which AddTrendingItems copies into the
            // bound lists.
            if (StaticFields.CurrentStore != null)
            {
                await UpdateStoreInfo();
                TopVerticalOffers = StaticFields.VoucherCodes;

                addLoyaltyStamp();

                AddTrendingItems();
            }
        }
        private async Task UpdateStoreInfoOultLetPagePage(object sender, int i)
        {
            if (StaticFields.CurrentStore != null)
            {
                await UpdateStoreInfo();
                TopVerticalOffers = StaticFields.VoucherCodes;
                addLoyaltyStamp();
                AddTrendingItems();
            }
        }
        private async Task UpdateStoreInfoOultLetPagePage(SelectAnotherOutlet sender, int i)
        {
            if (StaticFields.CurrentStore != null)
            {
                await UpdateStoreInfo();
                TopVerticalOffers = StaticFields.VoucherCodes;

                addLoyaltyStamp();

                AddTrendingItems();
            }
        }

        private async Task UpdateStoreInfoMainLoading(MainLoadingHelper sender, int i)
        {
            if (StaticFields.CurrentStore != null)
            {
                await UpdateStoreInfo();
                TopVerticalOffers = StaticFields.VoucherCodes;

                addLoyaltyStamp();

                AddTrendingItems();
            }
        }




        #region Commands

        /// <summary>
        /// The bindable properties below all store through BaseViewModel.SetProperty, and each list
        /// property is replaced as a whole rather than edited in place.
        /// </summary>
        public int TabPosition
        {
            get { return _tabPosition; }
            set => SetProperty(ref _tabPosition, value);
        }
        public double upcomingHeight
        {
            get { return _upcomingHeight; }
            set => SetProperty(ref _upcomingHeight, value);
        }
        public ImageSource offerImageToShow { get { return _offerImageToShow; } set => SetProperty(ref _offerImageToShow, value); }
        public bool frameOffline { get { return _frameOffline; } set => SetProperty(ref _frameOffline, value); }
        public bool boxviewAnnoucement { get { return _boxviewAnnoucement; } set => SetProperty(ref _boxviewAnnoucement, value); }
        public string StoreName { get { return _storeName; } set => SetProperty(ref _storeName, value); }
        public string lblAnnoucementAboveMenu { get { return _lblAnnoucementAboveMenu; } set => SetProperty(ref _lblAnnoucementAboveMenu, value); }
        public string lblOfflineStoreName { get { return _lblOfflineStoreName; } set => SetProperty(ref _lblOfflineStoreName, value); }
        public Thickness MenuCarFrameMargin { get { return _MenuCarFrameMargin; } set => SetProperty(ref _MenuCarFrameMargin, value); }

        public ObservableCollection<VoucherCode> TopVerticalOffers
        {
            get { return _TopVerticalOffers; }
            set => SetProperty(ref _TopVerticalOffers, value);
        }
        public Color frameLoyalty1
        {
            get { return _frameLoyalty1; }
            set => SetProperty(ref _frameLoyalty1, value);
        }
        public Color frameLoyalty2
        {
            get { return _frameLoyalty2; }
            set => SetProperty(ref _frameLoyalty2, value);
        }
        public Color frameLoyalty3
        {
            get { return _frameLoyalty3; }
            set => SetProperty(ref _frameLoyalty3, value);
        }
        public Color frameLoyalty4
        {
            get { return _frameLoyalty4; }
            set => SetProperty(ref _frameLoyalty4, value);
        }
        public Color frameLoyalty5
        {
            get { return _frameLoyalty5; }
            set => SetProperty(ref _frameLoyalty5, value);
        }
        public bool startLoyalty1
        {
            get { return _startLoyalty1; }
            set => SetProperty(ref _startLoyalty1, value);
        }
        public bool startLoyalty2
        {
            get { return _startLoyalty2; }
            set => SetProperty(ref _startLoyalty2, value);
        }
        public bool startLoyalty3
        {
            get { return _startLoyalty3; }
            set => SetProperty(ref _startLoyalty3, value);
        }
        public bool startLoyalty4
        {
            get { return _startLoyalty4; }
            set => SetProperty(ref _startLoyalty4, value);
        }
        public bool startLoyalty5
        {
            get { return _startLoyalty5; }
            set => SetProperty(ref _startLoyalty5, value);
        }
        public ObservableCollection<StoreInfo> newOultLets
        {
            get { return _newOultLets; }
            set => SetProperty(ref _newOultLets, value);
        }
        public ObservableCollection<StoreInfo> upcomingOultLets
        {
            get { return _upcomingOultLets; }
            set => SetProperty(ref _upcomingOultLets, value);
        }
        public ObservableCollection<MenuModel> TrendingItems
        {
            get { return _TrendingItems; }
            set => SetProperty(ref _TrendingItems, value);
        }

        public ObservableCollection<TopCategory> TopCategories
        {
            get { return _TopCategories; }
            set => SetProperty(ref _TopCategories, value);
        }
        public ObservableCollection<MenuModel> AllItems
        {
            get { return _AllItems; }
            set => SetProperty(ref _AllItems, value);
        }
        public ObservableCollection<MenuCategory> MenuCategories
        {
            get { return _MenuCategories; }
            set => SetProperty(ref _MenuCategories, value);
        }
        public string lblDiscount5
        {
            get { return _lblDiscount5; }
            set => SetProperty(ref _lblDiscount5, value);
        }
        public string lblDiscount4
        {
            get { return _lblDiscount4; }
            set => SetProperty(ref _lblDiscount4, value);
        }
        public string lblDiscount3
        {
            get { return _lblDiscount3; }
            set => SetProperty(ref _lblDiscount3, value);
        }
        public string lblDiscount2
        {
            get { return _lblDiscount2; }
            set => SetProperty(ref _lblDiscount2, value);
        }
        public string lblDiscount1
        {
            get { return _lblDiscount1; }
            set => SetProperty(ref _lblDiscount1, value);
        }
        #endregion Commands

        public ObservableCollection<offerImage> TopOfferImages
        {
            get { return _topOfferImages; }
            set => SetProperty(ref _topOfferImages, value);
        }

        public async Task UpdateStoreInfo()
        {
            // A store change drops the cached order, menu and categories, and blanks their saved
            // copies in Preferences. The flag is reset before the reload, so a second call made
            // during or after it does not reload again.
            if (StaticFields.updateMenuOnStoreChange)
            {
                StaticFields.CurrentOrder = null;
                MenuCatHelper.MenuCategories = null;
                StaticFields.menuModel = null;
                StaticFields.topCategories = null;
                StaticFields.updateMenuOnStoreChange = false;
                Preferences.Set("MainMenu", "");
                Preferences.Set("TopCategories", "");
                mainLoadingHelper = new MainLoadingHelper();
                HiddenModel.Clear();
                // Awaited so that the store status below and the caller's list rebuild see the
                // newly loaded menu.
                await mainLoadingHelper.UpdateAllMenu(false);

            }
            if (StaticFields.CurrentStoreInfo != null)
            {
                // A store that does not allow delivery forces the shared delivery type to "c".
                if (!StaticFields.CurrentStoreInfo.DeliveryAllowed)
                {
                    StaticFields.Deliverytype = "c";
                }
                StoreName = StaticFields.CurrentStoreInfo.BusinessName;
                // The key is written only when it is absent, so the first stored menu date is kept
                // and later store infos do not overwrite it.
                if (!Preferences.ContainsKey("MenuUpdateDate"))
                {
                    Preferences.Set("MenuUpdateDate", StaticFields.CurrentStoreInfo.MenuUpdatedOn.ToString());
                }
                // There are three display states. A closed business shows the offline frame with a
                // call prompt and the announcement. A business that is open for ordering but
                // currently not open shows only the announcement. Otherwise both are hidden. When
                // CurrentStoreInfo is null, none of these bound values change.
                if (StaticFields.CurrentStoreInfo.BusinessClosed)
                {
                    frameOffline = true;
                    lblAnnoucementAboveMenu = "Restaurant is not available for online ordering. Kindly call to activate.";
                    boxviewAnnoucement = true;
                    lblOfflineStoreName = "Call " + StaticFields.CurrentStoreInfo.BusinessName + ", " + StaticFields.CurrentStoreInfo.Place;
                }
                else
                {
                    if (!StaticFields.CurrentStoreInfo.IsOpen)
                    {
                        boxviewAnnoucement = true;
                        frameOffline = false;
                        lblAnnoucementAboveMenu = "Restaurant is offline";


                    }
                    else
                    {
                        boxviewAnnoucement = false;
                        frameOffline = false;
                    }
                }

            }

        }

        /// <summary>
        /// Resets all five stamps to grey with no star, and fills the discount labels from store
        /// discounts keyed by OrderCount 0 to 4. It counts the customer's valid orders, builds the
        /// offer images, then wraps the count into a cycle of five to colour the stamps and pick
        /// StaticFields.CurrentDiscount. It reads StaticFields.CurrentStoreInfo without a null
        /// check.
        /// </summary>
        private async void addLoyaltyStamp()
        {
            int ValidOrders;
            frameLoyalty1 = Color.FromHex("dedede");
            frameLoyalty2 = Color.FromHex("dedede");
            frameLoyalty3 = Color.FromHex("dedede");
            frameLoyalty4 = Color.FromHex("dedede");
            frameLoyalty5 = Color.FromHex("dedede");
            startLoyalty1 = startLoyalty2 = startLoyalty3 = startLoyalty4 = startLoyalty5 = false;
            // A missing loyalty minimum becomes 0, so every non-cancelled order counts.
            decimal minAmt= StaticFields.CurrentStoreInfo.LoyaltyMinimumAmount ?? 0;


            for (int i = 0; i < 5; i++)
            {
                // A tier missing for some position leaves that label as it was, because labels are
                // not cleared at the start.
                var discount = StaticFields.CurrentStoreInfo.Discounts.FirstOrDefault(x => x.OrderCount == i);
                if (discount != null)
                {
                    switch (i)
                    {
                        case 0:
                            lblDiscount1 = discount.DiscountPercentage + "% off";
                            break;
                        case 1:
                            lblDiscount2 = discount.DiscountPercentage + "% off";
                            break;
                        case 2:
                            lblDiscount3 = discount.DiscountPercentage + "% off";
                            break;
                        case 3:
                            lblDiscount4 = discount.DiscountPercentage + "% off";
                            break;
                        case 4:
                            lblDiscount5 = discount.DiscountPercentage + "% off";
                            break;
                    }
                }
            }
            var dailyOffers = await dailyOffersHelper.GetDailyOffer(28);


            ValidOrders = 0;
           
                if (StaticFields.CurrentCustomer != null)
                {
                    // An order counts when it is not cancelled and its total reaches the minimum.
                    // For example, with a minimum of 10, orders of 12, 8 and 15 give a count of 2.
                    ValidOrders = StaticFields.CurrentCustomer.Orders.Where(x => x.Cancelled == false && x.OrderTotal>=minAmt).Count();

                    if (StaticFields.CurrentCustomer.OnboardedBusinessId == null || StaticFields.CurrentCustomer.OnboardedBusinessId == 28)
                    {
                        CustomerPostHelper customerPostHelper = new CustomerPostHelper();
                        // Runs on the thread pool but is still awaited, so the stamps below are
                        // set only after this call returns.
                        await Task.Run(async () => await customerPostHelper.updateRefBusId(StaticFields.CurrentCustomer.ID));

                    }
                }
                // Stores the raw count, before the wrap into the five-stamp cycle below.
                StaticFields.NumberOfTotalOrderByCustomer = ValidOrders;

                // A new empty collection is assigned first, so offers from a previous store or
                // customer do not remain.
                TopOfferImages = new ObservableCollection<offerImage>(new List<offerImage>());

                if (ValidOrders == 0)
                {
                    // A customer with no valid orders sees the discount stored under OrderCount 99
                    // on the first stamp's label, in place of the tier 0 label set above.
                    var firstOrderDiscount = StaticFields.CurrentStoreInfo.Discounts.FirstOrDefault(x => x.OrderCount == 99);

                    if (firstOrderDiscount != null)
                    {
                        lblDiscount1 = firstOrderDiscount.DiscountPercentage + "% off";
                    }
                    // The "== true" comparison handles a null offer list. Added before the day
                    // offer, the first-user image becomes the one shown.
                    if (dailyOffers?.Any(x => x.IsFirstUserOfeer == true) == true)
                    TopOfferImages.Add(new offerImage
                    {

                        imageItem = ImageSource.FromUri(new Uri(dailyOffers.FirstOrDefault(x => x.IsFirstUserOfeer == true).imagePath))
                    });

                }

                // Matches the day of the week in device local time.
                if (dailyOffers?.Any(x => x.DayOfWeek == DateTime.Now.DayOfWeek) == true)
                TopOfferImages.Add(new offerImage
                {

                    imageItem = ImageSource.FromUri(new Uri(dailyOffers.FirstOrDefault(x => x.DayOfWeek == DateTime.Now.DayOfWeek).imagePath))
                });

            // Shows the first collected image, or null when no offer applies.
            offerImageToShow = TopOfferImages.FirstOrDefault()?.imageItem;




            // The stamps repeat every five valid orders: 7 wraps to 2, and 5 wraps to 0.
            if (ValidOrders > 4)
            {
                ValidOrders = ValidOrders % 5;
            }

            // The tier is looked up with the wrapped count, so the OrderCount 99 first-order entry
            // is never chosen here; with no matching tier, CurrentDiscount becomes null.
            StaticFields.CurrentDiscount = StaticFields.CurrentStoreInfo.Discounts.FirstOrDefault(x => x.OrderCount == ValidOrders);

            // With n wrapped orders, stamps 1 to n+1 take the dark colour and stamp n+1 gets the
            // star. For example, 2 orders darken stamps 1 to 3 and put the star on stamp 3.
            switch (ValidOrders)
            {
                case 0:
                    frameLoyalty1 = Color.FromHex("1A2155");
                    startLoyalty1 = true;
                    break;
                case 1:
                    frameLoyalty1 = Color.FromHex("1A2155");
                    frameLoyalty2 = Color.FromHex("1A2155");
                    startLoyalty2 = true;

                    break;
                case 2:
                    frameLoyalty1 = Color.FromHex("1A2155");
                    frameLoyalty2 = Color.FromHex("1A2155");
                    frameLoyalty3 = Color.FromHex("1A2155");
                    startLoyalty3 = true;
                    break;
                case 3:
                    frameLoyalty1 = Color.FromHex("1A2155");
                    frameLoyalty2 = Color.FromHex("1A2155");
                    frameLoyalty3 = Color.FromHex("1A2155");
                    frameLoyalty4 = Color.FromHex("1A2155");
                    startLoyalty4 = true;
                    break;
                case 4:
                    frameLoyalty1 = Color.FromHex("1A2155");
                    frameLoyalty2 = Color.FromHex("1A2155");
                    frameLoyalty3 = Color.FromHex("1A2155");
                    frameLoyalty4 = Color.FromHex("1A2155");
                    frameLoyalty5 = Color.FromHex("1A2155");
                    startLoyalty5 = true;
                    break;
            }
        }

        private void AddTrendingItems()
        {
            // Kept in its own try block, so a failure in the trending list does not stop the other
            // lists from loading.
            try
            {
                // Trending items are the seasonal rows flagged as items, which leaves out category
                // headers that are not flagged; they are ordered by Id.
                var seasonalItems = StaticFields.menuModel.Where(x => x.IsSeasonal == true && x.IsAItem == true).OrderBy(x => x.Id);
                TrendingItems = new ObservableCollection<MenuModel>(seasonalItems);

            }

            catch { }
            // Any exception in this block, for example from a null cached list, skips every
            // assignment after the failing line, and those properties keep their old values.
            try
            {
                TopCategories = new ObservableCollection<TopCategory>(StaticFields.topCategories);

                AllItems = new ObservableCollection<MenuModel>(StaticFields.menuModel);

                MenuCategories = new ObservableCollection<MenuCategory>(MenuCatHelper.MenuCategories);
                // Shows at most eight non-upcoming outlets, highest ClientId first.
                newOultLets = new ObservableCollection<StoreInfo>(StaticFields.AllOutlets.Where(x => x.IsUpcoming == false).OrderByDescending(x => x.ClientId).Take(8));
                upcomingOultLets = new ObservableCollection<StoreInfo>(StaticFields.upComingOutlets.Where(x => x.IsUpcoming == true));
                // Upcoming outlets are laid out two per row at 70 units each, plus 70 extra. For
                // example, 5 outlets give (2 + 1) * 70 + 70 = 280, and 0 outlets give 70.
                upcomingHeight = ((upcomingOultLets.Count/2)+(upcomingOultLets.Count%2)) * 70+70;
            }
            catch { }
        }
        /// <summary>
        /// Wraps an ImageSource so that TopOfferImages items expose an imageItem property for
        /// binding.
        /// </summary>
        public class offerImage
        {
            public ImageSource imageItem { get; set; }
        }


    }

}
