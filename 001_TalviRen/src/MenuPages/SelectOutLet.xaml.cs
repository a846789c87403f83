/*
 * Lists outlet states so the user can pick an outlet, and also offers selection by location and by
 * search. On appearing it fills the shared StaticFields.AllOutlets cache if it is empty, then
 * groups the outlets by state into StateListData rows that show city and outlet counts. Tapping a
 * state pushes SelectOutletCitiesPage; the search bar and another tap target push SearchOutlet.
 * The location tap refreshes the menus and closes the modal. The three push handlers share
 * _tapCount so that overlapping taps cause one navigation.
 */
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TalviRen.MenuPages
{
    public partial class SelectOutLet : ContentPage
    {
        private List<PageTypeGroup> data;
        /// <summary>
        /// Shared by three handlers: the first tap raises it to 1 and navigates, while a tap that
        /// arrives before that push completes reaches 2, resets it to 0 and is dropped.
        /// </summary>
        private int _tapCount;
        StoreInfoHelper storeInfoHelper=new StoreInfoHelper();
        LocationHelper locationHelper = new LocationHelper();
        public SelectOutLet()
        {
            InitializeComponent();            
        }

        protected async override void OnAppearing()
        {
            List<StateListData> stateList = new List<StateListData>();
            // The list is fetched only when the cache is null or empty, so later appearances reuse
            // the stored list.
            if (StaticFields.AllOutlets==null||StaticFields.AllOutlets.Count==0)
            {
                StaticFields.AllOutlets = await storeInfoHelper.GetMultiStores(28); 
            }
            // Outlets without a city or state are skipped, and the groups follow state order. For
            // example, a state with three outlets across two cities shows "2 Cities, 3 outlets".
            foreach (var stateGroup in StaticFields.AllOutlets.Where(x=>!string.IsNullOrEmpty(x.City)&&!string.IsNullOrEmpty(x.State)).OrderBy(x=>x.State).GroupBy(x=>x.State))        
            {   
                var stateItem = new StateListData() { StateName = stateGroup.First().State};
                int cityCount=stateGroup.GroupBy(x => x.City).Count();
                int outletCount= stateGroup.Count();
                stateItem.DetailText = $"{cityCount} Cities, {outletCount} outlets";
                stateList.Add(stateItem);
            }            
            this.cityList.ItemsSource = stateList;
            
            base.OnAppearing();

        }

        private async void LocationTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                Loader.IsVisible = true;
                MainStack.IsVisible = false;
                await locationHelper.GetLocation();
                var mainLoadingHelper = new MainLoadingHelper();          
                   await mainLoadingHelper.UpdateAllMenu(true);                
             
                await Navigation.PopModalAsync();
                // The message is sent only after the modal is closed. Any exception in the steps
                // above instead restores the page and shows an alert.
                MessagingCenter.Send(this, "OutletChanged", 1);

            }
            catch
            {
                Loader.IsVisible = false;
                MainStack.IsVisible = true;
                await DisplayAlert("Something went wrong", "Please try again", "Ok");
            }
            

        }

        private async void cityList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            _tapCount++;

            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }

            var item = e.Item as StateListData;
            await Navigation.PushAsync(new SelectOutletCitiesPage(item.StateName));
            _tapCount = 0;
        }

        private async void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            _tapCount++;

            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }           
            await Navigation.PushAsync(new SearchOutlet());
            _tapCount = 0;
        }

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            // Closes the modal without refreshing menus or sending OutletChanged.
            await Navigation.PopModalAsync();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            _tapCount++;

            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }

            await Navigation.PushAsync(new SearchOutlet());
            _tapCount = 0;

        }
    }
}
