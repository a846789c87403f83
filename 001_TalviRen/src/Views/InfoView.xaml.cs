/*
 * Side panel view that shows the login state, the signed-in user's details and the current store,
 * and starts actions such as login or logout, calling the store, opening maps, opening links and
 * pushing account pages. Everything it shows comes from the shared static state in StaticFields,
 * which Updatestack reads and turns into labels and visibility. Login-change messages from three
 * page types and outlet-change messages from three page types lead back to Updatestack. Tapping
 * the login area works as a toggle: with no customer it opens a modal login page, and with a
 * customer it clears the session, sends a logout message and replaces the app's main page.
 */
using TalviRen.CustomModels;
using TalviRen.MenuPages;
using TalviRen.UserPages;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TalviRen.OrderPages;
using TalviRen.Pages;

namespace TalviRen.Views
{
    public partial class InfoView : ContentView
    {
        public InfoView()
        {
            InitializeComponent();
            // Each subscription is tied to one sender type, so a message with the same name from
            // any other type does not reach this view; the same holds for the three outlet
            // subscriptions.
            MessagingCenter.Subscribe<LoginPage, int>(this, "UserLoggedInChanged", Updatestack);
            MessagingCenter.Subscribe<UserLoginPage, int>(this, "UserLoggedInChanged", Updatestack);
            MessagingCenter.Subscribe<MenuPage, int>(this, "UserLoggedInChanged", Updatestack);

            // The outlet handlers redraw only when CurrentStore is set, while Updatestack itself
            // reads CurrentStoreInfo.
            MessagingCenter.Subscribe<SelectCurrentOutletPage, int>(this, "OutletChanged", UpdateStoreInfoOultLetPagePage);
            MessagingCenter.Subscribe<SearchOutlet, int>(this, "OutletChanged", UpdateStoreInfoOultLetPagePage);
            MessagingCenter.Subscribe<SelectAnotherOutlet, int>(this, "OutletChanged", UpdateStoreInfoOultLetPagePage);


            // The tap command calls HandleLogin without awaiting it, so the returned task runs on
            // its own.
            stackLogin.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { HandleLogin(); })
            });


            Preferences.ContainsKey("FromSearchPage");
            // The first render reflects whatever customer and store StaticFields hold when the
            // view is built; only then is the main stack shown and the loader hidden.
            Updatestack();
            stackMain.IsVisible = true;
            Loader.IsVisible = false;


        }




        void callStore()
        {
            // The tel: scheme passes the store's phone number to the platform dialer.
            Device.OpenUri(new Uri("tel:" + StaticFields.CurrentStoreInfo.Phone));
        }

        private void UpdateStoreInfoOultLetPagePage(SelectCurrentOutletPage sender, int i)
        {
            if(StaticFields.CurrentStore!=null)
                Updatestack();
        }

        private void UpdateStoreInfoOultLetPagePage(SearchOutlet sender, int i)
        {
            if (StaticFields.CurrentStore != null)
                Updatestack();
        }
         
        private void UpdateStoreInfoOultLetPagePage(SelectAnotherOutlet sender, int i)
        {
            if (StaticFields.CurrentStore != null)
                Updatestack();
        }

        async Task HandleLogin()
        {

            if (StaticFields.CurrentCustomer == null)
            {
                // The login page is wrapped in a NavigationPage so it gets a styled bar; this path
                // passes true to LoginPageForStart, and the logout path passes false.
                NavigationPage navigationPage = new NavigationPage(new LoginPageForStart(true))
                {
                    BarBackgroundColor = Color.FromHex("1A2155"),
                    BarTextColor = Color.White

                };
                await Navigation.PushModalAsync(navigationPage, true);
            }
            else
            {
                // Customer, discount and order are cleared together, so nothing from the old
                // session stays in the shared state.
                StaticFields.CurrentCustomer = null;
                StaticFields.CurrentDiscount = null;
                StaticFields.CurrentOrder = null;

                // The stored customer keys are removed along with the in-memory state.
                Preferences.Remove("CustomerId");
                Preferences.Remove("CustomerPhone");
                Updatestack();
                // Subscribers to UserLoggedOutChanged are told of the logout, with 1 as the
                // payload.
                MessagingCenter.Send(this, "UserLoggedOutChanged", 1);
                // Any exception from the Facebook logout is swallowed, including one from a failed
                // cast to App, so the page switch below still runs.
                try
                {
                    var app = Xamarin.Forms.Application.Current as App;
                    app.FacebookLoginService.Logout();
                }
                catch { }
                // Setting MainPage drops the current navigation stack and starts again from a
                // fresh login page.
                Application.Current.MainPage = new NavigationPage(new LoginPageForStart(false))
                {
                    BarBackgroundColor = Color.FromHex("1A2155"),
                    BarTextColor = Color.White

                };


            }
        }

        /// <summary>
        /// Recomputes the labels from StaticFields on every call, so calling it again after any
        /// change simply redraws.
        /// </summary>
        void Updatestack()
        {
            if (StaticFields.CurrentCustomer == null)
            {
                lblLogin.Text = "Login";
                imgLogin.Source = ImageSource.FromFile("enter.png");
                stackUserDetails.IsVisible = false;
                stackUserHistory.IsVisible = false;
            }
            else
            {
                lblLogin.Text = "Logout";
                imgLogin.Source = ImageSource.FromFile("logout.png");
                lblUserName.Text = StaticFields.CurrentCustomer.FirstName;
                lblUserEmail.Text = StaticFields.CurrentCustomer.Email;

                stackUserDetails.IsVisible = true;
                stackUserHistory.IsVisible = true;

            }
            // With no store info the store labels keep their previous text. For BusinessName
            // "Cafe" and City "Leeds" this gives "Cafe, Leeds" and "(Cafe, Leeds)".
            if (StaticFields.CurrentStoreInfo != null)
            {
                lblOutlet.Text = StaticFields.CurrentStoreInfo.BusinessName + ", " + StaticFields.CurrentStoreInfo.City;

                lblStoreNameDirection.Text = "(" + StaticFields.CurrentStoreInfo.BusinessName + ", " + StaticFields.CurrentStoreInfo.City + ")";
                lblStoreNameCall.Text = "(" + StaticFields.CurrentStoreInfo.BusinessName + ", " + StaticFields.CurrentStoreInfo.City + ")";

            }

        }

        /// <summary>
        /// One overload per sender type matches the MessagingCenter callback signatures; the int
        /// payload is ignored.
        /// </summary>
        void Updatestack(LoginPage sender, int i)
        {
            Updatestack();
        }

        void Updatestack(UserLoginPage sender, int i)
        {
            Updatestack();
        }

        void Updatestack(MenuPage sender, int i)
        {
            Updatestack();
        }

        async Task PushAction(Page page)
        {
            await Navigation.PushAsync(page);
        }

        async void Direction_Tapped(object sender, EventArgs e)
        {
            // Lat and Long are cast to double to build the Location.
            var location = new Location((double)StaticFields.CurrentStoreInfo.Lat, (double)StaticFields.CurrentStoreInfo.Long);

            var options = new MapLaunchOptions { Name = StaticFields.CurrentStoreInfo.BusinessName };
            // If the Google Maps URL scheme can be opened, the app gets a query of the form
            // lat,long(name); otherwise Map.OpenAsync opens the platform map with the business
            // name as its label.
            if (await Launcher.CanOpenAsync("comgooglemaps://"))
            {
                await Launcher.OpenAsync(string.Format("comgooglemaps://?q={0},{1}({2})", location.Latitude, location.Longitude, StaticFields.CurrentStoreInfo.BusinessName));
            }
            else
            {
                await Map.OpenAsync(location, options);
            }     
        }

        /// <summary>
        /// Order history, profile and saved cards open modally, while DeleteAccount is pushed onto
        /// the navigation stack.
        /// </summary>
        async void UserOrderHistory(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new OrderHistoryPage());
        }
        async void Profile(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new UserProfilePage());
        }

        async void SavedCards(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new SavedCardsPage());
        }


        async void Info(object sender, EventArgs e)
        {
            // The store's ClientId is added to the query string of the info page.
            await Navigation.PushModalAsync(new PaymentWebView("https://partners.ordering.example/info.asp?id_c=" + StaticFields.CurrentStoreInfo.ClientId));
        }

        async void CallRestaurant(object sender, EventArgs e)
        {
            callStore();
        }

        async void Termsconditions(object sender, EventArgs e)
        {
            await Launcher.OpenAsync("https://restaurant.example/termsandconditions");
        }

        async void PrivacyPolicy(object sender, EventArgs e)
        {
            await Launcher.OpenAsync("https://restaurant.example/privacypolicy");
        }

        async void DeleteAccount(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new DeleteAccountPage());
        }

        async void EULA(object sender, EventArgs e)
        {
            await Launcher.OpenAsync("https://restaurant.example/privacypolicy");
        }

        async void CookiesPolicy(object sender, EventArgs e)
        {
            await Launcher.OpenAsync("https://restaurant.example/privacypolicy");
        }

        async void ChangeOutlet_Clicked(object sender, EventArgs e)
        {
            // Outlet selection opens in a modal NavigationPage with the same bar colours as the
            // login page.
            await Navigation.PushModalAsync(new NavigationPage(new SelectOutLet())
            {
                BarBackgroundColor = Color.FromHex("1A2155"),
                BarTextColor = Color.White

            });
        }
    }
}
