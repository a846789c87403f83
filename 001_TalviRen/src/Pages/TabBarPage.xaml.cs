/*
 * Hosts the main tabbed home screen and keeps it in step with the rest of the app through
 * MessagingCenter and the shared StaticFields state. The constructor runs a version check on the
 * main thread, hides the Android status bar, sets the view model as binding context, and calls
 * SecondLoading. SecondLoading wires the tap handlers, subscribes to basket, outlet and order
 * messages, and starts a background refresh. That refresh reloads store info and disabled items
 * every two minutes and loads distance-based delivery fee bands. SetDeliveryFee is static, so it
 * can reprice delivery from any caller once StaticFields.DeliveryFees is filled.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using TalviRen.Helper;
using TalviRen.Pages;
using TalviRen.APIPost;
using System.Linq;
using OD.Data;
using TalviRen.CustomModels;
using TalviRen.ViewModels;
using Newtonsoft.Json;
using TalviRen.MenuPages;
using TalviRen.UserPages;
using System.Threading.Tasks;
using Xamarin.Essentials;
using MenuItem = OD.Data.MenuItem;

namespace TalviRen.Pages
{
    public partial class TabBarPage : ContentPage
    {
        /// <summary>
        /// Becomes the BindingContext, and checkDisabledItems reloads store data through its
        /// UpdateStoreInfo.
        /// </summary>
        TabBarPageViewModel viewModel = new TabBarPageViewModel();
        StoreInfoHelper storeInfoHelper = new StoreInfoHelper();
        MainLoadingHelper LoadingHelper = new MainLoadingHelper();

        int _tapCount = 0;
        Order activeOrder;


        
        List<MenuModel> HiddenModel = new List<MenuModel>();
        ViewCell lastCell;
        public TabBarPage()
        {
            InitializeComponent();
            JoinTemplates();


            try
            {
                // The constructor cannot await, so the version check is posted to the main thread,
                // where DisplayAlert has to run.
                Device.BeginInvokeOnMainThread(async () =>
                {

                    await checkVersion();

                });



                if (Device.RuntimePlatform == "Android")
                {
                    DependencyService.Get<IStatusBar>().HideStatusBar();
                }
                    


                // Set before SecondLoading changes viewModel properties such as
                // MenuCarFrameMargin.
                BindingContext = viewModel;

                addOffers();

               

                SecondLoading();

            }
            catch (Exception e)
            { }


        }

        /// <summary>
        /// Runs each time the page shows again, for example after returning from another page, so
        /// the bottom bar matches the current basket.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            UpdateBottomBar();

        }



        private async Task checkVersion()
        {
            // Prompts only when the server reports a version above 21 and flags the platform the
            // app is running on.
            if (21 < StaticFields.CurrentServerVerion.version)
            {
                if ((StaticFields.CurrentServerVerion.isAndroid && Device.RuntimePlatform == "Android") || (StaticFields.CurrentServerVerion.isIOS && Device.RuntimePlatform == "iOS"))
                {
                 
                    // A compulsory update shows a single-button alert and then always opens the
                    // update link. The optional path opens it only when DisplayAlert returns true
                    // for "Update now".
                    if (StaticFields.CurrentServerVerion.updateCompulsory)
                    {
                        await DisplayAlert("Update Vaialable", "App needs to be updated", "Update now");
                        await Launcher.OpenAsync(new Uri("https://foods.example/ApiMigrate/QRRedirect?id=28"));
                    }
                    else
                    {
                        if (await DisplayAlert("Update Vaialable", "Please update your app to get latest offers", "Update now", "Later"))
                        {
                            await Launcher.OpenAsync(new Uri("https://foods.example/ApiMigrate/QRRedirect?id=28"));
                        }
                    }


                   

                  
                }
                    
            }

            
        }

        void SecondLoading()
        {
            // Thickness is (left, top, right, bottom), so the frame moves up 30 and keeps 30 of
            // space below.
            viewModel.MenuCarFrameMargin = new Thickness(0, -30, 0, 30);




            BrowseMenuFrame.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                  
                    BrowseMenuFrameClicked();
                })

            });



            frameCheckOut.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await basketClicked();

                })

            });


            frameActiveOrders.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    gotoOrderDetailPage();

                })

            });

            frameOffline.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    callStore();

                })

            });



            FramePartner.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                   PartnerWithUs();

                })

            });



            // Starts on "d". RunTimer can later switch it to "c" when the store disallows
            // delivery.
            StaticFields.Deliverytype = "d";



            // MessagingCenter matches on both sender type and message name, so each page that
            // sends "AddOrderItem" or "EditOrderItem" needs its own Subscribe even when the
            // handler is shared.
            MessagingCenter.Subscribe<BasketPage, MenuItem>(this, "EditOrderItem", UpdateTotalFromBasketPage);
            MessagingCenter.Subscribe<OptionsModalPageView, MenuItem>(this, "AddOrderItem", UpdateTotalFromModelPage);
            MessagingCenter.Subscribe<BOGOModels, MenuItem>(this, "AddOrderItem", UpdateTotalFromModelPage);


            // Outlet changes from four selection pages all end in the same handler.
            MessagingCenter.Subscribe<SelectCurrentOutletPage, int>(this, "OutletChanged", UpdateStoreInfoOultLetPagePage);

            MessagingCenter.Subscribe<SearchOutlet, int>(this, "OutletChanged", UpdateStoreInfoOultLetPagePage);
            MessagingCenter.Subscribe<SelectAnotherOutlet, int>(this, "OutletChanged", UpdateStoreInfoOultLetPagePage);
            MessagingCenter.Subscribe<SelectOutLet, int>(this, "OutletChanged", UpdateStoreInfoOultLetPagePage);

            MessagingCenter.Subscribe<OrderDetailPage, int>(this, "OrderCompleted", OrderCompleted);


            MessagingCenter.Subscribe<SearchMenuPage, MenuItem>(this, "AddOrderItem", UpdateTotalText);
            MessagingCenter.Subscribe<OrderHistoryPage, MenuItem>(this, "AddOrderItem", UpdateTotalText);
            // OrderDetailPage sends an int rather than a MenuItem under "AddOrderItem", which is
            // handled by the int overload of UpdateTotalText.
            MessagingCenter.Subscribe<OrderDetailPage, int>(this, "AddOrderItem", UpdateTotalText);



            MessagingCenter.Subscribe<App>(this, "HideTopCategory", HideTopCategory);


            // MainLoadingHelper sends the same message name but is routed to a separate handler.
            MessagingCenter.Subscribe<MainLoadingHelper, int>(this, "OutletChanged", UpdateStoreInfoMainLoading);


            showOutletChangeMessage();

            // Both jobs are started with Task.Run so that neither the timer setup nor the
            // delivery-fee request holds up the constructor.
            Task.Run(() =>
            {
                RunTimer();
            });

            Task.Run(() =>
            {
                updateDeliveryFee();
            });

        }

        private void HideTopCategory(App app)
        {
            HideTopCategory();
            StaticFields.topCategoryShowing = false;
        }

     



        void RunTimer()
        {

            Device.StartTimer(TimeSpan.FromMinutes(2), () =>
            {

                // This fetch is started but not awaited, so the checks below read whatever
                // CurrentStoreInfo held when the tick fired, which is usually the result of the
                // previous fetch.
                Task.Factory.StartNew(async () => {


                    StaticFields.CurrentStoreInfo = await storeInfoHelper.GetStoreInfo(StaticFields.StoreId);

                    checkDisabledItems();



                });


                if (StaticFields.CurrentStoreInfo != null)
                {
                    // If a store allows neither delivery nor collection, the second check runs
                    // last and leaves the type at "d".
                    if (!StaticFields.CurrentStoreInfo.DeliveryAllowed)
                    {
                        StaticFields.Deliverytype = "c";
                    }

                    if (!StaticFields.CurrentStoreInfo.CollectionAllowed)
                    {
                        StaticFields.Deliverytype = "d";
                    }
                }


                return true; // True = Repeat again, False = Stop the timer
            });
        }

        async void checkDisabledItems()
        {
            try
            {
                var DisabledItems = await DisabledItemAPIHelper.GetDisabledItems(StaticFields.CurrentStoreInfo.ID);

                // Only entries of type "MenuItem" are compared with the cached ids.
                DisabledItems = DisabledItems.Where(x => x.ItemType == "MenuItem").ToList();

                

                // Set when the two id sets differ in either direction. For example, cached {5, 7}
                // and server {5} gives a reset because 7 is no longer disabled. Duplicate ids do
                // not change the outcome.
                bool MenuReset = false;

                foreach (var item in DisabledItems)
                {
                    if (!StaticFields.DisabledMenuItemIds.Any(x => x == item.ItemId))
                    {
                        MenuReset = true;
                    }
                }


                foreach (var item in StaticFields.DisabledMenuItemIds)
                {
                    if (!DisabledItems.Any(x => x.ItemId == item))
                    {
                        MenuReset = true;
                    }
                }


                if (MenuReset)
                {
                    // The flag is raised before UpdateStoreInfo, and that call is made on the main
                    // thread because it updates the bound view model.
                    StaticFields.updateMenuOnStoreChange = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await viewModel.UpdateStoreInfo();
                    });
                }

            }
            catch (Exception e)
            {

            }

        }


        async void updateDeliveryFee()
        {
            var data = await StoreInfoHelper.GetDeliveryInfo(StaticFields.StoreId);

            // Reset to an empty list first, so a null or empty response leaves no bands from an
            // earlier store.
            StaticFields.DeliveryFees = new List<DeliveryFee>();

            if (data != null && data.Count > 0)
            {
                StaticFields.DeliveryFees = data;

                // The delivery limit is the largest upper bound among the bands. For example,
                // bands 0–3 and 3–6 km give 6.
                StaticFields.CurrentStoreInfo.DeliveryMaxDistance = data.OrderByDescending(x => x.DistaneTo).FirstOrDefault().DistaneTo;

                SetDeliveryFee(StaticFields.CustomerLocation);
            }
        }

        /// <summary>
        /// Prices delivery (fee, minimum order, free-delivery amount) with the band of StaticFields.DeliveryFees
        /// for the distance from the outlet to where the order goes.
        /// </summary>
        public static void SetDeliveryFee(Location location)
        {
            if (location != null && StaticFields.DeliveryFees != null)
            {
                // Requires the store's Lat and Long to have values. The distance is the
                // straight-line distance in kilometres.
                double distance = Location.CalculateDistance(StaticFields.CurrentStoreInfo.Lat.Value, StaticFields.CurrentStoreInfo.Long.Value, location.Latitude, location.Longitude, DistanceUnits.Kilometers);

                // Both ends of a band are inclusive. On a shared boundary such as 3 km with bands
                // 0–3 and 3–6, the first band in list order wins. If no band matches, the previous
                // fee values stay in place.
                var eligibleDeliveryFee = StaticFields.DeliveryFees.FirstOrDefault(x => x.DistanceFrom <= distance && x.DistaneTo >= distance);

                if (eligibleDeliveryFee != null)
                {
                    StaticFields.CurrentDeliveryFee = eligibleDeliveryFee;
                    // The free-delivery amount is replaced only by a positive value.
                    // Convert.ToInt32 rounds to the nearest whole number with halves going to
                    // even, so 12.5 becomes 12.
                    if (eligibleDeliveryFee.FreeOrderAmount != null && eligibleDeliveryFee.FreeOrderAmount > 0)
                    {
                        StaticFields.CurrentStoreInfo.FreeDeliveryAmount = Convert.ToInt32(eligibleDeliveryFee.FreeOrderAmount);
                    }
                    StaticFields.CurrentStoreInfo.DeliveryFee = eligibleDeliveryFee.DeliveryFee1;
                    StaticFields.CurrentStoreInfo.MinimumDeliveryAmount = (decimal)eligibleDeliveryFee.MinimumOrderAmount;
                }
            }
        }


        /// <summary>
        /// Both overloads bump the item's count button and then refresh the bottom bar totals.
        /// </summary>
        void UpdateTotalText(SearchMenuPage sender, MenuItem i)
        {
            AddOrderCountButton(i);
            UpdateBottomBar();


        }

        void UpdateTotalText(OrderHistoryPage sender, MenuItem i)
        {
            AddOrderCountButton(i);
            UpdateBottomBar();


        }

        /// <summary>
        /// Returns to the home tab after an order finishes: it clears the navigation stack, shows
        /// only the home view, marks tab 0 with its icons and label colours, and scrolls to the
        /// top.
        /// </summary>
        async void OrderCompleted(OrderDetailPage sender, int OrderId)
        {


            await Navigation.PopToRootAsync();
            StaticFields.canGoBack = true;
            BrowseMenuFrame.IsVisible = true;
            infoViewStack.IsVisible = true;

            infoViewStack.IsVisible = false;
            listMenu.IsVisible = false;
            stackMenuCatsWise.IsVisible = false;
            homeView.IsVisible = true;

            viewModel.TabPosition = 0;

            tabImageMenu.Source = "menudark.png";
            tabImageInfo.Source = "infolight.png";

            tabLabelHome.TextColor = Color.FromHex("1A2155");
            tabLabelMenu.TextColor = Color.Gray;
            tabLabelInfo.TextColor = Color.Gray;


            await scrollView.ScrollToAsync(0, 0, false);


        }

        async void UpdateTotalText(OrderDetailPage sender, int i)
        {
            // Only the value 99 is acted on. It hides the checkout frame and refreshes the bottom
            // bar while the header and layout are hidden, then shows the header and layout again.
            if (i == 99)
            {
                frameCheckOut.IsVisible = false;
                stackHeader.IsVisible = false;
                relativeLayout.IsVisible = false;
                UpdateBottomBar();

                stackHeader.IsVisible = true;
                relativeLayout.IsVisible = true;
            }

        }

        void showOutletChangeMessage()
        {
            // The flag is cleared after the banner is shown, so the outlet-changed notice appears
            // only once for each change.
            if (StaticFields.showOutletChangedMessage)
            {
                UpdateStoreInfo();
                frameLocationChanged.IsVisible = true;
                StaticFields.showOutletChangedMessage = false;
            }
            else
            {
                frameLocationChanged.IsVisible = false;
            }
        }

    }
}
