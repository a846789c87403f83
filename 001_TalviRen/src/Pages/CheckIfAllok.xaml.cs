/*
 * Startup page that fetches store info and location, then moves to the tabbed menu. A 500 ms timer
 * keeps polling until StaticFields.loadingDone is set and StaticFields.CurrentStoreInfo is not
 * null. At that point it replaces the main page and checks location permission. A denied
 * permission shows the error view, and a granted one starts the menu update on a background task.
 * The Retry and Settings buttons reset the location attempt counter and run the permission check
 * again.
 */
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Helper;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckIfAllok : ContentPage
    {
        /// <summary>
        /// One shared instance serves both the location requests and the LocationGranted check.
        /// </summary>
        LocationHelper locationHelper=new LocationHelper();
        MainLoadingHelper mainLoadingHelper = new MainLoadingHelper();
        StoreInfoHelper storeInfoHelper = new StoreInfoHelper();   
        bool permissionGranted;
        public CheckIfAllok()
        {
            InitializeComponent();
            try
            {
           
               if(Xamarin.Forms.Device.RuntimePlatform =="Android")
                    Xamarin.Forms.DependencyService.Get<IStatusBar>().HideStatusBar();

                // Queued on the main thread, this fetch is what sets the CurrentStoreInfo value
                // the timer waits on.
                MainThread.BeginInvokeOnMainThread(async()=>await updateStoreInfo());
                // Returning true keeps the timer firing, and returning false stops it, so
                // navigation happens at most once.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    if (StaticFields.loadingDone && StaticFields.CurrentStoreInfo!=null)
                    {

                        Loader.IsVisible=true;
                        LocationError.IsVisible = false;
                        GoToMenuPage();
                        CheckLocationPermission();
                        return false;
                    }


                    return true;
                });
            }
            catch(Exception ex)
            {

            }
        }
        private async Task updateStoreInfo()
        {
            // For store ID 28 nothing is fetched, so CurrentStoreInfo keeps whatever value it
            // already has.
            if(StaticFields.StoreId!=28)
            {
                // This refetches only when nothing is cached or the cache belongs to another
                // store, e.g. a cached ID of 5 with StoreId 7 triggers a fetch.
                if(StaticFields.CurrentStoreInfo==null || StaticFields.CurrentStoreInfo.ID!=StaticFields.StoreId)
                    StaticFields.CurrentStoreInfo = await storeInfoHelper.GetStoreInfo(StaticFields.StoreId);
            }

            await locationHelper.GetLocation();
            CheckLocationPermission();
        }
        private async void RunAllCheck()
        {
            
              CheckLocationPermission();

        }
        private void GoToMenuPage()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = new NavigationPage(new TabBarPage())
                {
                    BarBackgroundColor = Color.FromHex("1A2155"),
                    BarTextColor = Color.White
                };
            });

        }

        private async void CheckLocationPermission()
        {
            permissionGranted = await locationHelper.LocationGranted;
            if (!permissionGranted)
            {
                Loader.IsVisible = false;
                LocationError.IsVisible = true;
                return;
            }
            else
            {
                Loader.IsVisible = true;
                LocationError.IsVisible = false;
                // The menu update runs on a thread pool thread, away from the UI thread.
                await Task.Run(async () => await mainLoadingHelper.UpdateAllMenu(false));
            }
        }

        private void Retry_Clicked(object sender, EventArgs e)
        {
            StaticFields.locationAttempts = 0;
            // The location request is queued without being awaited, so the permission check below
            // starts at once.
            MainThread.BeginInvokeOnMainThread(async()=>await locationHelper.GetLocation());
            RunAllCheck();
        }

        private void GoToSettingClicked(object sender, EventArgs e)
        {
            StaticFields.locationAttempts = 0;
            // This opens the platform settings screen, then re-checks the permission.
            DependencyService.Get<IShowSettings>().ShowSettingsToUser();
            RunAllCheck();
        }



    }
}
