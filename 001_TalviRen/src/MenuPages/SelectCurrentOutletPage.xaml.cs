/*
 * Lists the outlets of one city and lets the user show an outlet on the map, make it the current
 * store, or open the search page. On appearing, it fills the shared StaticFields.AllOutlets cache
 * if needed and binds a filtered, sorted view of it. Selecting an outlet fetches its details,
 * stores the id in shared static state and in Preferences, navigates, and then broadcasts
 * "OutletChanged".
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
    public partial class SelectCurrentOutletPage : ContentPage
    { 
        /// <summary>
        /// Guards the tap handler: a second tap while the first push is still awaited resets the
        /// count and returns, so a double tap opens only one search page.
        /// </summary>
        int _tapCount;
        public SelectCurrentOutletPage(string cityName)
        {
            InitializeComponent();
            _cityName = cityName;
            Title = cityName;
        }
        StoreInfoHelper storeInfoHelper = new StoreInfoHelper();
        string _cityName = "";
        protected async override void OnAppearing()
        {
            if (StaticFields.AllOutlets == null || StaticFields.AllOutlets.Count == 0)
            {
                // The cache is fetched only when it is null or empty, so later visits and other
                // pages reuse the same list.
                StaticFields.AllOutlets =await storeInfoHelper.GetMultiStores(28);
            }
            // Outlets with an empty City or State are dropped. The query is deferred and runs each
            // time the list enumerates it.
            var cityOutlets = StaticFields.AllOutlets.Where(x => !string.IsNullOrEmpty(x.City) &&!string.IsNullOrEmpty(x.State)&& x.City == _cityName).OrderBy(x => x.Place);
            cityList.ItemsSource = cityOutlets;
            base.OnAppearing();
        }
        
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Convert.ToInt32 turns a null CommandParameter into 0.
            var storeId = Convert.ToInt32((sender as Button).CommandParameter);
            var info = await storeInfoHelper.GetStoreInfo(storeId);
            Location location = new Location((double)info.Lat, (double)info.Long);
            var options = new MapLaunchOptions
            {
                Name = info.BusinessName
            };
            await Map.OpenAsync(location, options);
        }
        private async void btnSelectOutlet_Clicked(object sender, EventArgs e)
        {
            try
            {
                Loader.IsVisible = true;
                cityList.IsVisible = false;
                var storeId = Convert.ToInt32((sender as Button).CommandParameter);
                // A null result is turned into an exception, so the catch block restores the list
                // and shows the alert.
                StaticFields.CurrentStoreInfo = await storeInfoHelper.GetStoreInfo(storeId) ?? throw new InvalidOperationException("Outlet not found");
                if(StaticFields.CurrentStore==null)
                {
                    StaticFields.CurrentStore = new Store();
                }
                StaticFields.CurrentStore.ID =StaticFields.CurrentStoreInfo.ID;
                StaticFields.StoreId = StaticFields.CurrentStoreInfo.ID;
                // A missing key marks the first selection ever made. The app root is replaced with
                // CheckIfAllok; on later selections this modal page is popped instead.
                if (!Preferences.ContainsKey("SelectedStoreId"))
                {
                    Preferences.Set("SelectedStoreId", StaticFields.StoreId);
                    Application.Current.MainPage = new CheckIfAllok();
                }
                else
                {
                    Preferences.Set("SelectedStoreId", StaticFields.StoreId);
                    await Navigation.PopModalAsync();
                }
                // Subscribers are notified only after the navigation above has finished.
                MessagingCenter.Send<SelectCurrentOutletPage, int>(this, "OutletChanged", 1);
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

        /// <summary>
        /// Focusing the search bar does not allow typing here. It opens the separate SearchOutlet
        /// page instead.
        /// </summary>
        private async void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            await Navigation.PushAsync(new SearchOutlet());
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0; return;
            }
            await Navigation.PushAsync(new SearchOutlet());
            _tapCount = 0;
        }
    }
}
