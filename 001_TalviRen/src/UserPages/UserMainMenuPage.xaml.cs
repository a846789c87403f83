/*
 * Shows the customer's main menu for the current store and switches its login area between
 * logged-in and logged-out states based on StaticFields.CurrentCustomer. Three login and menu page
 * types send "UserLoggedInChanged" messages, and each is routed to an overload that redraws the
 * user sections. Tapping the login area either opens a login modal or clears the customer state,
 * signs out of Google and Facebook, and replaces the app's main page. The remaining handlers open
 * pages modally, or launch the maps app or the phone dialer using StaticFields.CurrentStoreInfo.
 */
using System.Threading.Tasks;
using TalviRen.CustomModels;
using TalviRen.MenuPages;
using TalviRen.OrderPages;
using Plugin.GoogleClient;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserMainMenuPage : ContentPage
    {

        public UserMainMenuPage()
        {
            InitializeComponent();

            // MessagingCenter matches subscriptions by sender type, so each sender class needs its
            // own Subscribe call. The int payload is ignored by all three overloads.
            MessagingCenter.Subscribe<LoginPage, int>(this, "UserLoggedInChanged", Updatestack);
            MessagingCenter.Subscribe<UserLoginPage, int>(this, "UserLoggedInChanged", Updatestack);
            MessagingCenter.Subscribe<MenuPage, int>(this, "UserLoggedInChanged", Updatestack);


            // The command calls HandleLogin without awaiting it, so the returned Task is
            // discarded.
            stackLogin.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { HandleLogin(); }) });
            Preferences.ContainsKey("FromSearchPage");
        }

        protected override void OnAppearing()
        {
            // Updatestack runs synchronously, so the loader and the main stack switch back within
            // this same call.
            Loader.IsVisible = true;
            stackMain.IsVisible = false;

            Updatestack();

            stackMain.IsVisible = true;
            Loader.IsVisible = false;

            // When no store info is set, the outlet label keeps whatever text it already had.
            if (StaticFields.CurrentStoreInfo != null)
            {
                lblOutlet.Text = StaticFields.CurrentStoreInfo.BusinessName + ", " + StaticFields.CurrentStoreInfo.City;

            }
            base.OnAppearing();
        }
        void callStore()
        {
            Device.OpenUri(new System.Uri("tel:" + StaticFields.CurrentStoreInfo.Phone));
        }

        async Task HandleLogin()
        {
            if (StaticFields.CurrentCustomer == null)
            {
                // The login page is wrapped in a NavigationPage so the modal gets its own
                // navigation bar.
                await Navigation.PushModalAsync(new NavigationPage(new LoginPage(true))
                {
                    BarTextColor = Color.FromHex("a6130c")
                }, true);
            }
            else
            {
                // Clears the in-memory customer, discount and order, and removes the stored
                // customer id and phone.
                StaticFields.CurrentCustomer = null;
                StaticFields.CurrentDiscount = null;
                StaticFields.CurrentOrder = null;
                Preferences.Remove("CustomerId");
                Preferences.Remove("CustomerPhone");
                Updatestack();
                // The logout message carries the payload 1 and is sent only after this page's UI
                // has been redrawn as logged out.
                MessagingCenter.Send<UserMainMenuPage, int>(this, "UserLoggedOutChanged", 1);
                // Any sign-out exception is swallowed so that the main page is still replaced
                // afterwards.
                try
                {
                    CrossGoogleClient.Current.Logout();
                    (Application.Current as App).FacebookLoginService.Logout();
                }
                catch
                {

                }
                // Assigning MainPage replaces the whole navigation stack, including this page.
                Application.Current.MainPage = new NavigationPage(new LoginPageForStart(false))
                {
                    BarBackgroundColor = Color.FromHex("1A2155"),
                    BarTextColor = Color.White
                };
            }
        }

        /// <summary>
        /// A null CurrentCustomer hides the details and history sections and shows the login label
        /// and icon. Otherwise it fills in the first name and email and shows both sections.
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
        }

        /// <summary>
        /// These overloads only adapt the MessagingCenter callback signature, so that each sender
        /// type can reuse the same parameterless redraw.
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

        /// <summary>
        /// Uses a normal push onto the stack, unlike the modal pushes in the handlers below.
        /// </summary>
        async Task PushAction(Page page)
        {
            await Navigation.PushAsync(page);
        }

        async void Direction_Tapped(object sender, System.EventArgs e)
        {
            // Lat and Long are cast to double for the Location, and the map pin is labelled with
            // the business name.
            var location = new Xamarin.Essentials.Location((double)StaticFields.CurrentStoreInfo.Lat,
                (double)StaticFields.CurrentStoreInfo.Long);

            var options = new MapLaunchOptions { Name = StaticFields.CurrentStoreInfo.BusinessName };
            await Xamarin.Essentials.Map.OpenAsync(location, options);
        }

       async void UserOrderHistory(object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new OrderHistoryPage());
        }

        async void Profile(object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new UserProfilePage());
        }

        async void SavedCards(object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new SavedCardsPage());
        }

        async void Info(object sender, System.EventArgs e)
        {
            // The info page address is built by appending the current store's ClientId as a query
            // value.
            await Navigation.PushModalAsync(new PaymentWebView("https://partners.ixriza.com/info.asp?id_c=" + StaticFields.CurrentStoreInfo.ClientId));
        }

     async   void CallRestaurant(object sender, System.EventArgs e)
        {
            // Dials the store through a tel: URI built from CurrentStoreInfo.Phone.
            callStore();
        }

        async void Termsconditions(object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new PaymentWebView("https://www.ixriza.com/terms/"));
        }


        async void PrivacyPolicy(object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new PaymentWebView("https://www.ixriza.com/privacypolicy/"));
        }

        async void EULA(object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new PaymentWebView("https://www.ixriza.com/privacypolicy/"));
        }

        async void CookiesPolicy(object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new PaymentWebView("https://www.ixriza.com/privacypolicy/"));
        }

        async void ChangeOutlet_Clicked(object sender, System.EventArgs e)
        {
            // SelectOutLet is wrapped in a NavigationPage so it can navigate further inside the
            // modal.
            await Navigation.PushModalAsync(new NavigationPage(new SelectOutLet()));
        }
    }

}
