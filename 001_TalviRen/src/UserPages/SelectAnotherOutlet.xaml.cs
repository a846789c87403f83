/*
 * Lists the given outlets and lets the user either open one outlet's location in the device map
 * app or make it the current outlet. Both buttons read the store id from their CommandParameter
 * and fetch the store through the same StoreInfoHelper. Selecting fills the shared StaticFields,
 * saves the id to Preferences, sends "OutletChanged" and then pops the top popup.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using TalviRen.APIPost;
using TalviRen.CustomModels;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace TalviRen.UserPages
{
    public partial class SelectAnotherOutlet : ContentView
    {
        private StoreInfoHelper storeInfoHelper = new StoreInfoHelper();
        public SelectAnotherOutlet(List<StoreInfo> outlets)
        {
            InitializeComponent();
            cityList.ItemsSource = outlets;
            // A tap on the close frame pops the top popup without changing the selected store.
            CloseFrame.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => closePopup()) });
        }

        private async void closePopup()
        {
            await PopupNavigation.PopAsync(true);
        }



        private async void Button_Clicked(object sender, EventArgs e)
        {
            int storeId = Convert.ToInt32((sender as Button).CommandParameter);
            var store = await storeInfoHelper.GetStoreInfo(storeId);
            // Lat and Long are cast to double because Xamarin.Essentials Location takes doubles.
            var position = new Location((double)store.Lat, (double)store.Long);
            var options = new MapLaunchOptions { Name = store.BusinessName };
            await Map.OpenAsync(position, options);
        }

        private async void btnSelectOutlet_Clicked(object sender, EventArgs e)
        {
            try
            {
                Loader.IsVisible = true;
                cityList.IsVisible = false;

                int storeId = Convert.ToInt32((sender as Button).CommandParameter);
                // A null lookup result throws here, so the catch block restores the list and shows
                // an alert instead of selecting nothing.
                StaticFields.CurrentStoreInfo = await storeInfoHelper.GetStoreInfo(storeId) ?? throw new InvalidOperationException("Outlet not found");
                if (StaticFields.CurrentStore == null)
                {
                    StaticFields.CurrentStore = new Store();
                }
                // CurrentStore is created above when null, so the ID can always be set here.
                StaticFields.CurrentStore.ID = StaticFields.CurrentStoreInfo.ID;
                // Set StaticField and setting to new selected store
                StaticFields.StoreId = StaticFields.CurrentStoreInfo.ID;
                Preferences.Set("SelectedStoreId", StaticFields.StoreId);


                // Subscribers are notified before the popup closes.
                MessagingCenter.Send(this, "OutletChanged", 1);

                await PopupNavigation.PopAsync(true);

                Loader.IsVisible = false;
                cityList.IsVisible = true;
            }
            catch {
                // Undoes the loader swap made at the start, so the list is usable again after any
                // failure.
                Loader.IsVisible = false;
                cityList.IsVisible = true;
                await Application.Current.MainPage.DisplayAlert("Something went wrong", "Please try again", "Ok");
            }
        }
    }
}
