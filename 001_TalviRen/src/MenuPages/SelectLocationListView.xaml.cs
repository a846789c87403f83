/*
 * Lets the user pick a location in a popup, either from the device position or from Google place
 * autocomplete results. Typing fetches predictions, and tapping one fetches its details and stores
 * its coordinates in StaticFields.CustomerLocation. Each path that picks a location sends
 * "LocationSelected" with 0 and then pops the popup, while the close frame sends 1. Both tap
 * handlers share one tap counter.
 */
using TalviRen.CustomModels;
using TalviRen.Helper;
using System;
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace TalviRen.MenuPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectLocationListView : ContentView
    {
        public ObservableCollection<GooglePlaceAutoCompletePrediction> Places { get; set; }
        IGoogleMapsApiService googleMapsApi = new GoogleMapsApiService();

        LocationHelper locationHelper = new LocationHelper();

        /// <summary>
        /// Shared by both tap handlers so that alternate taps are ignored: the first tap sets it to
        /// 1 and runs, the second makes it 2, resets it to 0 and returns, and the third runs again.
        /// </summary>
        int _tapCount = 0;
        public SelectLocationListView()
        {
            InitializeComponent();

            CloseFrame.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    closePopup();
                })
            });
        }

        private async void closePopup()
        {
            // The value 1 tells receivers that the popup closed without a new location, unlike the
            // 0 sent by the other handlers.
            MessagingCenter.Send(this, "LocationSelected", 1);
            await PopupNavigation.PopAsync(true);
        }

        private async void LocationTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }

            try
            {
                await locationHelper.GetLocation();
                // The popup closes only if a location is set once GetLocation completes; otherwise
                // it stays open.
                if (StaticFields.CustomerLocation != null)
                {
                    MessagingCenter.Send(this, "LocationSelected", 0);
                    await PopupNavigation.PopAsync(true);
                }
            }
            catch (Exception ex)
            {
               
            }
        }

        private async void searchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Cleared on every edit so that old results never stay visible for short or changed
            // text.
            locationsListView.ItemsSource = null;
            // Searches start at four characters: "Main" queries, "Mai" does not.
            if (string.IsNullOrEmpty(searchText.Text) || e.NewTextValue.Length < 4)
            {
                return;
            }

            var query = searchText.Text;
            var result = await googleMapsApi.GetPlaces(query);
            // A reply for older text is dropped once the text has changed.
            if (query != searchText.Text)
            {
                return;
            }
            locationsListView.ItemsSource = result.AutoCompletePlaces;
        }

        private async void locationsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }
            var prediction = e.Item as GooglePlaceAutoCompletePrediction;
            var place = await googleMapsApi.GetPlaceDetails(prediction.PlaceId);

            // Overwrites the shared location before notifying receivers, so they can read the new
            // value.
            StaticFields.CustomerLocation = new Location(place.Latitude, place.Longitude);
            MessagingCenter.Send(this, "LocationSelected", 0);
            await PopupNavigation.PopAsync(true);
        }
    }
}
