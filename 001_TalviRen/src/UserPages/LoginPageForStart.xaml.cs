/*
 * Drives the start-up sign-in screen. A phone number gets a locally generated one-time code, sent
 * by SMS after the verification page opens. Google and Apple sign-ins resolve a customer record
 * through CustomerPostHelper.GetSocialCustomer. On success, both social paths store the customer
 * in StaticFields, write its ID, email and phone to Preferences and its password to SecureStorage,
 * load its addresses, broadcast login messages and replace the main page with CheckIfAllok.
 * Skipping goes to the same page without signing in, and the constructor flag only decides which
 * follow-up message a social sign-in sends.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using TalviRen.APIPost;
using TalviRen.Helper;
using TalviRen.CustomModels;
using TalviRen.PushNotification;
using TalviRen.Pages;
using Xamarin.Essentials;
using TalviRen.TrialPages;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using System.Threading.Tasks;

namespace TalviRen.UserPages
{
    public partial class LoginPageForStart : ContentPage
    {
        private readonly IGoogleClientManager _googleService = CrossGoogleClient.Current;
        private CustomerPostHelper customerPostHelper = new CustomerPostHelper();
        private StoreListHelpers storeListHelpers = new StoreListHelpers();
        private LocationHelper locationHelper = new LocationHelper();
        /// <summary>
        /// Set once by the constructor; after a social sign-in, true sends
        /// UserLoggedInChangedOrders and false sends UserLoggedInChangedBasket.
        /// </summary>
        bool _FromUserDetail = false;

        public LoginPageForStart(bool FromUserDetail=false)
        {
            InitializeComponent();
            _FromUserDetail = FromUserDetail;
            // On Android the status bar is hidden through a platform service looked up with
            // DependencyService.
            if (Device.RuntimePlatform == "Android")
            {
               DependencyService.Get<IStatusBar>().HideStatusBar();
            }
            lblStoreName.Text = StaticFields.StoreName;
            lblStoreDetail.Text = StaticFields.WelcomeAddress;
            // The cookies, privacy and terms labels all open the same web page, pushed onto this
            // page's navigation stack.
            lblCookies.GestureRecognizers.Add(new TapGestureRecognizer{Command = new Command(()=> PushAction(new OrderPages.PaymentWebView("https://www.ixriza.example/privacypolicy/")))});
            lblPrivacy.GestureRecognizers.Add(new TapGestureRecognizer{Command = new Command(()=> PushAction(new OrderPages.PaymentWebView("https://www.ixriza.example/privacypolicy/")))});
            lblTerms.GestureRecognizers.Add(new TapGestureRecognizer{Command = new Command(()=> PushAction(new OrderPages.PaymentWebView("https://www.ixriza.example/privacypolicy/")))});

            FrameGoogle.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await LoginGoogleAsync()) });
            Frameapple.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await AppleSignInButton_Clicked()) });
            frameSkip.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await Skip()) });

            // The location lookup is queued on the main thread and not awaited, so the constructor
            // returns before it finishes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await locationHelper.GetLocation();
            });
        }


        private async void Button_Clicked(object sender, EventArgs e)
        {
            // A null, empty or under-ten-character number puts focus back in the field and stops
            // here, so no code is generated or sent.
            if (string.IsNullOrEmpty(entryPhone.Text) || entryPhone.Text.Length < 10)
            {
                entryPhone.Focus();
                return;
            }


            // Four random bytes from the cryptographic generator become an unsigned value. Its
            // remainder by 888888 lies in 0..888887, so adding 111111 gives a six-digit code from
            // 111111 to 999998. Example: a raw value of 1000000 leaves remainder 111112, giving
            // 222223.
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                byte[] bytes = new byte[4];
                rng.GetBytes(bytes);
                StaticFields.OTP = (111111 + (int)(BitConverter.ToUInt32(bytes, 0) % 888888)).ToString();
            }

            // The code and number are stored before the verification page is pushed, and the SMS
            // is sent only after that push completes.
            StaticFields.PhoneNumber = entryPhone.Text;
            await Navigation.PushAsync(new VerifyOTPForStart());
            string urlEncodedToken = "--";
            // On Android the SMS retriever receiver is started before sending, and the app hash
            // key is URL-encoded for the request; other platforms send the token as "--".
            if (Device.RuntimePlatform == "Android")
            {
                DependencyService.Get<Services.IHashService>().StartSMSRetriverReceiver();

                urlEncodedToken = System.Web.HttpUtility.UrlEncode(DependencyService.Get<Services.IHashService>().GenerateHashkey());
            }
            await SmsHelper.SendOtp(entryPhone.Text, StaticFields.OTP, urlEncodedToken);
        }

        private async Task LoginGoogleAsync()
        {
            NetworkAuthData networkAuth;
            AuthNetwork authNetwork = new AuthNetwork
            {
                Name = "Google",
                Icon = "ic_google",
                Foreground = "#000000",
                Background = "#F8F8F8"
            };
            try
            {
                // Any existing Google session is logged out first, so LoginAsync begins from a
                // signed-out state.
                if (_googleService.IsLoggedIn)
                    _googleService.Logout();
                // The handler is declared as null first so the lambda can refer to itself and
                // remove itself from OnLogin after handling one result of any status.
                EventHandler<GoogleClientResultEventArgs<GoogleUser>> userLoginDelegate = null;
                userLoginDelegate = async (object sender, GoogleClientResultEventArgs<GoogleUser> e) =>
                    {
                        switch (e.Status)
                        {
                            case GoogleActionStatus.Completed:
                                // networkAuth is assigned only in the Completed case; its Id, the
                                // Google user Id, is what gets passed as the social identifier.
                                networkAuth = new NetworkAuthData
                                {
                                    Id = e.Data.Id,
                                    Logo = authNetwork.Icon,
                                    Foreground = authNetwork.Foreground,
                                    Background = authNetwork.Background,
                                    Picture = e.Data.Picture.AbsoluteUri,
                                    Name = e.Data.Name
                                };
                                if (string.IsNullOrEmpty(e.Data.Email))
                                {
                                    e.Data.Email = e.Data.Id + "@gmail.com";
                                }
                                // The current postcode is passed as an empty string when it is
                                // unset.
                                Customer customer = await customerPostHelper.GetSocialCustomer(networkAuth.Id, e.Data.Email, e.Data.Name, "", string.IsNullOrEmpty(StaticFields.CurrentPostCode) ? "" : StaticFields.CurrentPostCode, 28, true);
                                StaticFields.CurrentCustomer = customer;

                                // The customer ID also becomes the push-notification external user
                                // ID, and the password is kept in SecureStorage rather than
                                // Preferences.
                                Preferences.Set("CustomerId", customer.ID);
                                NotificationService.CreateExternalUserId(customer.ID.ToString());
                                Preferences.Set("CustomerEmail", customer.Email);
                                Preferences.Set("CustomerPhone", customer.Phone);
                                await SecureStorage.SetAsync("CustomerPassword", customer.Pswd);

                                // Addresses are fetched only after the customer and its stored
                                // values are saved.
                                StaticFields.CustomerAddresses = await customerPostHelper.GetCustomerAddresses();

                                // The saved postcode is overwritten only when the customer has
                                // one, so an empty value leaves the earlier saved postcode in
                                // place.
                                if (!string.IsNullOrEmpty(customer.PostalCode))
                                {
                                    Preferences.Set("CustomerPostCode", customer.PostalCode);
                                }

                                // The general login message goes out before the main page is
                                // replaced; both branches then install CheckIfAllok and differ
                                // only in the follow-up message.
                                MessagingCenter.Send(this, "UserLoggedInChanged", 1);
                                if (_FromUserDetail)
                                {
                                    Xamarin.Forms.Application.Current.MainPage = new CheckIfAllok();
                                    MessagingCenter.Send(this, "UserLoggedInChangedOrders", true);
                                }
                                else
                                {
                                    Xamarin.Forms.Application.Current.MainPage = new CheckIfAllok();
                                    MessagingCenter.Send(this, "UserLoggedInChangedBasket", true);
                                }
                                break;
                            // Cancel, error and unauthorized results only show an alert, and
                            // nothing is saved.
                            case GoogleActionStatus.Canceled:
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Google Auth", "Canceled", "Ok");
                                break;
                            case GoogleActionStatus.Error:
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Google Auth", "Error", "Ok");
                                break;
                            case GoogleActionStatus.Unauthorized:
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Google Auth", "Unauthorized", "Ok");
                                break;
                        }
                        _googleService.OnLogin -= userLoginDelegate;
                    };
                _googleService.OnLogin += userLoginDelegate;
                _googleService.OnError += _googleService_OnError;
                await _googleService.LoginAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows a fixed alert on the current main page for any Google client error.
        /// </summary>
        private async void _googleService_OnError(object sender, GoogleClientErrorEventArgs e)
        {
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Service not available",
                "Google login service not available for the moment. Please use another way to login", "Ok");
        }

        private async Task PushAction(Page page)
        {
            await Navigation.PushAsync(page, true);
        }

        private async Task EmailLogin()
        {
            // The subscription is made before the popup is shown, and PushToEmail removes it when
            // the option view reports a click, so the handler runs once per popup.
            MessagingCenter.Subscribe<LoginOptionView, int>(this, "EmailLoginClicked", PushToEmail);

            await Navigation.PushPopupAsync(new TransparentModel(new LoginOptionView(), MoveAnimationOptions.Bottom), true);
        }

        /// <summary>
        /// Replaces the main page without signing in; any exception from creating CheckIfAllok is
        /// discarded.
        /// </summary>
        async Task Skip()
        {
            try
            {
                Xamarin.Forms.Application.Current.MainPage = new CheckIfAllok();
            }
            catch { }
        }

        async void PushToEmail(LoginOptionView sender, int i)
        {
            // Unsubscribing first keeps later EmailLoginClicked messages from pushing the email
            // page again until EmailLogin subscribes anew.
            MessagingCenter.Unsubscribe<LoginOptionView, int>(this, "EmailLoginClicked");

            await Navigation.PushAsync(new UserLoginPage(false),true);
        }
        /// <summary>
        /// Follows the same save-and-navigate steps as the Google completion path. A null account
        /// from the platform service ends the method with no change.
        /// </summary>
        async Task AppleSignInButton_Clicked()
        {
            var appleSignInService = DependencyService.Get<IAppleSignInService>();
            var account = await appleSignInService.SignInAsync();

            if (account != null)
            {
                // The credential state result is not used, and the method continues regardless of
                // it.
                await appleSignInService.GetCredentialStateAsync(account?.UserId);
                // Dots in the Apple user ID become hyphens before it is used as the social
                // identifier, e.g. 001.abc.9 becomes 001-abc-9.
                Customer customer = await customerPostHelper.GetSocialCustomer(account?.UserId.Replace(".", "-"), account?.Email, account?.Name, "", string.IsNullOrEmpty(StaticFields.CurrentPostCode) ? "" : StaticFields.CurrentPostCode, 28, true);
                // An email containing facebookuser is cleared before the customer is stored, so an
                // empty email is written to Preferences.
                if (customer.Email.Contains("facebookuser"))
                {
                    customer.Email = "";
                }
                StaticFields.CurrentCustomer = customer;

                Preferences.Set("CustomerId", customer.ID);
                NotificationService.CreateExternalUserId(customer.ID.ToString());
                Preferences.Set("CustomerEmail", customer.Email);
                Preferences.Set("CustomerPhone", customer.Phone);
                await SecureStorage.SetAsync("CustomerPassword", customer.Pswd);

                StaticFields.CustomerAddresses = await customerPostHelper.GetCustomerAddresses();

                if (!string.IsNullOrEmpty(customer.PostalCode))
                {
                    Preferences.Set("CustomerPostCode", customer.PostalCode);
                }

                MessagingCenter.Send(this, "UserLoggedInChanged", 1);
                // As in the Google path, only the follow-up message depends on _FromUserDetail.
                if (_FromUserDetail)
                {
                    Xamarin.Forms.Application.Current.MainPage = new CheckIfAllok();
                    MessagingCenter.Send(this, "UserLoggedInChangedOrders", true);
                }
                else
                {
                    Xamarin.Forms.Application.Current.MainPage = new CheckIfAllok();
                    MessagingCenter.Send(this, "UserLoggedInChangedBasket", true);
                }
            }
        }
    }

}
