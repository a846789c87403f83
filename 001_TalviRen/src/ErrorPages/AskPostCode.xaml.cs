using TalviRen.CustomModels;
using TalviRen.Helper;
using System;
using System.Threading.Tasks;
using System.Timers;
using TalviRen.UserPages;
using TalviRen.APIPost;
using TalviRen.TrialPages;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using TalviRen.MenuPages;

namespace TalviRen.ErrorPages
{
    public partial class AskPostCode : ContentView
    {

        private LocationHelper locationHelper = new LocationHelper();
        bool isScrolling;
        Position position;
        private LocationAddress address;
        private CustomerAddress _customerAddress = null;
        StoreListHelpers storeListHelpers = new StoreListHelpers();
        System.Timers.Timer mapScrollTimer;
        private int _tapCount;
        StoreInfoHelper storeInfoHelper = new StoreInfoHelper();


        /// <summary>
        /// Initializes a new instance of the <see cref="AskPostCode"/> class.
        /// </summary>
        public AskPostCode(CustomerAddress customerAddress = null)
        {
            InitializeComponent();
            // Wired once the page is built: the map changes while it is built, before the views its handler uses exist.
            mapMain.PropertyChanged += MapMain_PropertyChanged;
            if (customerAddress != null)
            {
                if (customerAddress.Id > 0)
                {
                    _customerAddress = customerAddress;
                }
            }
            MessagingCenter.Subscribe<SelectLocationListView, int>(this, "LocationSelected", LocationSelected);

            if (customerAddress != null)
            {
                position = new Position(customerAddress.Latitude, customerAddress.Longitude.Value);
                MoveMap(position);
            }
            else
            {
                if (StaticFields.CustomerLocation != null)
                {
                    position = new Position(StaticFields.CustomerLocation.Latitude, StaticFields.CustomerLocation.Longitude);
                    MoveMap(position);
                }
                else
                {
                    position = new Position(StaticFields.CurrentStoreInfo.Lat.Value, StaticFields.CurrentStoreInfo.Long.Value);
                    MoveMap(position);
                }
            }

            mapScrollTimer = new System.Timers.Timer(1000);
            mapScrollTimer.Elapsed += MapScrollTimer_Elapsed;
            mapScrollTimer.Start();
            frameTop.IsVisible = true;
            Loader.IsVisible = false;

        }

        // The map's address timer runs only while the page that shows this view is on screen.
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent is Page page)
            {
                page.Appearing += (s, e) => mapScrollTimer.Start();
                page.Disappearing += (s, e) => mapScrollTimer.Stop();
            }
        }

        /// <summary>
        /// Locations the selected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="i">The i.</param>
        private void LocationSelected(SelectLocationListView sender, int i)
        {
            if (i == 0)
            {
                position = new Position(StaticFields.CustomerLocation.Latitude, StaticFields.CustomerLocation.Longitude);
                MoveMap(position);
                setAddressText();
            }
            searchBarFrame.IsVisible = true;
        }

        /// <summary>
        /// MAPs the scroll timer elapsed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void MapScrollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            setAddressText();
        }

        /// <summary>
        /// Sets the address text.
        /// </summary>
        private void setAddressText()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (isScrolling && mapMain.VisibleRegion != null)
                    {
                        try
                        {
                            frameMapMessage.IsVisible = true;
                            imgMapMessageArrow.IsVisible = true;
                            double lat = 0;
                            double lng = 0;
                            lat = mapMain.VisibleRegion.Center.Latitude;
                            lng = mapMain.VisibleRegion.Center.Longitude;
                            address = await locationHelper.GetAddress(new Position(lat, lng));
                            stackAddressInfo.IsVisible = true;
                            if (!string.IsNullOrEmpty(address.Address))
                            {
                                lblLocation1.Text = address.Address;
                                lblLocation2.Text = address.City + ", " + address.State;
                            }
                            else
                            {
                                lblLocation1.Text = address.City;
                                lblLocation2.Text = address.State;

                            }
                            btnContinue.IsEnabled = true;
                            StaticFields.Deliverytype = "d";
                            StaticFields.CustomerLocation = new Xamarin.Essentials.Location(lat, lng);
                            StaticFields.CurrentPostCode = lat.ToString() + "|" + lng.ToString();
                            StaticFields.CurrentAddress = address;
                            btnContinue.Text = "Enter complete address";
                        }
                        catch
                        {

                        }

                        isScrolling = false;
                    }
                }
                catch
                {

                }
            });
        }

        /// <summary>
        /// Handles the PropertyChanged event of the MapMain control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void MapMain_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            frameMapMessage.IsVisible = false;
            imgMapMessageArrow.IsVisible = false;
            isScrolling = true;

        }


        /// <summary>
        /// Moves the map.
        /// </summary>
        /// <param name="position">The position.</param>
        private async void MoveMap(Position position)
        {
            try
            {
                var mapSpan = MapSpan.FromCenterAndRadius(position, Distance.FromMeters(100));
                mapMain.MoveToRegion(mapSpan);

                await Task.Delay(2000);

            }
            catch (Exception)
            {

            }
        }



        /// <summary>
        /// Btns the contimueclicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        [Obsolete]
        private async void btnContimueclicked(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<AddCompletedAddressView, int>(this, "UpdateDeliverySwitch");
            MessagingCenter.Subscribe<AddCompletedAddressView, int>(this, "UpdateDeliverySwitch", addressAdded);
            await Navigation.PushPopupAsync(new TransparentModel(new UserPages.AddCompletedAddressView(_customerAddress), MoveAnimationOptions.Bottom), true);
        }

        private async void addressAdded(AddCompletedAddressView sender, int i)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
            MessagingCenter.Send<AskPostCode, int>(this, "UpdateDeliverySwitch", 0);

            MessagingCenter.Unsubscribe<AddCompletedAddressView, int>(this, "UpdateDeliverySwitch");
        }



        /// <summary>
        /// Btns the collection clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        [Obsolete]
        private async void btnCollectionClicked(object sender, EventArgs e)
        {
            StaticFields.Deliverytype = "c";
            MessagingCenter.Send<AskPostCode, int>(this, "UpdateDeliverySwitch", 2);
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
        }

        /// <summary>
        /// Handles the Tapped event of the TapGestureRecognizer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                _tapCount += 1;
                if (_tapCount > 1)
                {
                    _tapCount = 0;
                    return;
                }
                await Navigation.PushPopupAsync(new TransparentModel(new SelectLocationListView(), MoveAnimationOptions.Bottom), true);
                _tapCount = 0;
                searchBarFrame.IsVisible = false;
            }
            catch
            {

            }

        }

        /// <summary>
        /// Handles the Tapped event of the TapGestureRecognizer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void LocationTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                await locationHelper.GetLocation();
                if (StaticFields.CustomerLocation != null)
                {
                    position = new Position(StaticFields.CustomerLocation.Latitude, StaticFields.CustomerLocation.Longitude);
                    MoveMap(position);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Handles the Clicked event of the ImageButton control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        [Obsolete]
        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
        }


        /// <summary>
        /// Cities the list item tapped.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ItemTappedEventArgs"/> instance containing the event data.</param>
        private async void cityList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {

                var selectedStore = e.Item as StoreInfo;
                StaticFields.CurrentStoreInfo = await storeInfoHelper.GetStoreInfo(selectedStore.ID) ?? throw new InvalidOperationException("Outlet not found");
                if (StaticFields.CurrentStore == null)
                {
                    StaticFields.CurrentStore = new Store();
                }
                StaticFields.CurrentStore.ID = StaticFields.CurrentStoreInfo.ID;
                StaticFields.StoreId = StaticFields.CurrentStoreInfo.ID;
                if (!Xamarin.Essentials.Preferences.ContainsKey("SelectedStoreId"))
                {
                    Xamarin.Essentials.Preferences.Set("SelectedStoreId", StaticFields.StoreId);
                    Application.Current.MainPage = new Pages.CheckIfAllok();
                    return;
                }
                else
                {
                    Xamarin.Essentials.Preferences.Set("SelectedStoreId", StaticFields.StoreId);
                    new Pages.CheckIfAllok();
                    MessagingCenter.Send<AskPostCode, int>(this, "OutletChanged", 1);
                }
                await Navigation.PopModalAsync();
            }
            catch
            {
                await Application.Current.MainPage.DisplayAlert("Something went wrong", "Please try again", "Ok");

            }

        }
    }
}
