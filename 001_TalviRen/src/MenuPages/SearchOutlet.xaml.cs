/*
 * Lets the user search the cached outlet list, open an outlet on the device map, or choose it as
 * the current store. The outlet list is held in StaticFields.AllOutlets and is fetched only when
 * that cache is empty. Choosing an outlet fetches its details and stores its ID in StaticFields
 * and in Preferences. The first choice restarts the app at CheckIfAllok; later choices send
 * "OutletChanged" and close this modal page.
 */
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Pages;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.MenuPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchOutlet : ContentPage
    {

        StoreInfoHelper storeInfoHelper = new StoreInfoHelper();
        public SearchOutlet()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // Skips the fetch when another page or an earlier visit has already filled the shared
            // cache.
            if (StaticFields.AllOutlets == null || StaticFields.AllOutlets.Count == 0)
            {
                StaticFields.AllOutlets = await storeInfoHelper.GetMultiStores(28);


            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Each row's button carries its outlet ID in CommandParameter, so one handler serves
            // every row.
            int storeId = Convert.ToInt32((sender as Button).CommandParameter);
            var storeInfo = await storeInfoHelper.GetStoreInfo(storeId);
            Location location = new Location((double)storeInfo.Lat, (double)storeInfo.Long);

            MapLaunchOptions options = new MapLaunchOptions { Name = storeInfo.BusinessName };

            await Map.OpenAsync(location, options);
        }

        private async void btnSelectOutlet_Clicked(object sender, EventArgs e)
        {
            try
            {
                Loader.IsVisible = true;
                cityList.IsVisible = false;
                int storeId = Convert.ToInt32((sender as Button).CommandParameter);
                // A null result is turned into an exception, so the catch block restores the list
                // and shows the alert.
                StaticFields.CurrentStoreInfo = await storeInfoHelper.GetStoreInfo(storeId) ?? throw new InvalidOperationException("Outlet not found");

                if (StaticFields.CurrentStore == null)
                {
                    StaticFields.CurrentStore = new Store();
                }
                StaticFields.CurrentStore.ID = StaticFields.CurrentStoreInfo.ID;
                StaticFields.StoreId = StaticFields.CurrentStoreInfo.ID;
                // The key is missing only before the first saved choice, which decides between
                // restarting the app and returning to the previous page.
                if (!Preferences.ContainsKey("SelectedStoreId"))
                {
                    Preferences.Set("SelectedStoreId", StaticFields.StoreId);
                    Application.Current.MainPage = new CheckIfAllok();
                }
                else
                {
                    Preferences.Set("SelectedStoreId", StaticFields.StoreId);
                    // Other pages can subscribe to this message to reload for the new outlet.
                    MessagingCenter.Send(this, "OutletChanged", 1);
                    await Navigation.PopModalAsync();
                }
                Loader.IsVisible = false;
                cityList.IsVisible = true;
            }
            catch
            {
                Loader.IsVisible = false;
                cityList.IsVisible = true;
                await DisplayAlert("Something went wrong", "Please try again", "Ok");
            }

        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing first means an empty search box shows no outlets at all.
            cityList.ItemsSource = null;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                return;
            }

            string search = e.NewTextValue.ToLower();
            var filteredOutlets = StaticFields.AllOutlets.Where(x => !string.IsNullOrEmpty(x.City) && !string.IsNullOrEmpty(x.State) && !string.IsNullOrEmpty(x.Place));
            // Matching is a case-insensitive substring test, so "pun" matches a City of "Pune".
            filteredOutlets = filteredOutlets.Where(p => p.Place.ToLower().Contains(search) || p.City.ToLower().Contains(search) || p.State.ToLower().Contains(search) || p.BusinessName.ToLower().Contains(search));
            cityList.ItemsSource = filteredOutlets;
        }
    }
}
