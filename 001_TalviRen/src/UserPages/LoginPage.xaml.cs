/*
 * Drives the sign-in screen, which offers three ways in: phone number with a one-time code,
 * Google, or email through a popup. It can also be skipped. For the phone route, a six-digit code
 * is generated on the device and stored in StaticFields, the verification page is opened, and then
 * the code is sent by SMS. A completed Google sign-in fetches the matching customer, stores its
 * identity in Preferences and SecureStorage, and broadcasts login messages through
 * MessagingCenter. The page then closes its modal. The constructor wires every tap handler, so the
 * page works only after construction has finished.
 */
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Helper;
using TalviRen.OrderPages;
using TalviRen.PushNotification;
using TalviRen.Services;
using TalviRen.TrialPages;
using Plugin.GoogleClient;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Chooses which MessagingCenter message a completed Google login sends: the orders message
        /// when true, the basket message when false.
        /// </summary>
        bool _FromUserDetail;
        IGoogleClientManager _googleService = CrossGoogleClient.Current;
        CustomerPostHelper customerPostHelper = new CustomerPostHelper();
        LocationHelper LocationHelper = new LocationHelper();
        public LoginPage(bool FromUserDetail = false)
        {
            InitializeComponent();
            _FromUserDetail = FromUserDetail;
            if (Device.RuntimePlatform == "Android")
            {
                // The status bar is hidden on Android only; other platforms keep it.
                DependencyService.Get<IStatusBar>().HideStatusBar();
            }
            lblStoreName.Text = StaticFields.StoreName;
            lblStoreDetail.Text = StaticFields.WelcomeAddress;
            FrameEmail.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => EmailLogin()) });
            frameSkip.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(async () => await Skip()) });
            // The cookies, privacy and terms labels all push a PaymentWebView with the same
            // address.
            lblCookies.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => PushAction(new PaymentWebView(@"https://www.ixriza.example/privacypolicy/"))) });
            lblPrivacy.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => PushAction(new PaymentWebView(@"https://www.ixriza.example/privacypolicy/"))) });
            lblTerms.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => PushAction(new PaymentWebView(@"https://www.ixriza.example/privacypolicy/"))) });
            FrameGoogle.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(async () => await LoginGoogleAsync()) });
            // The location lookup is queued on the main thread and not awaited, so the constructor
            // returns before it finishes.
            Device.BeginInvokeOnMainThread(async () => await LocationHelper.GetLocation());
        }
        /// <summary>
        /// Returns a value in [minValue, maxValue), because maxValue is exclusive. For example,
        /// with (111111, 999999) the span is 888888, and a random UInt32 of 1000000 gives 1000000 %
        /// 888888 = 111112, which becomes 222223.
        /// </summary>
        static int NextSecureNumber(int minValue, int maxValue)
        {
            var bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return minValue + (int)(BitConverter.ToUInt32(bytes, 0) % (uint)(maxValue - minValue));
        }
        async void Button_Clicked(object sender, EventArgs e)
        {
            // Input that is empty or shorter than 10 characters only moves focus back to the
            // entry. No code is generated and no SMS is sent.
            if (string.IsNullOrEmpty(entryPhone.Text) || entryPhone.Text.Length < 10)
            {
                entryPhone.Focus();
            }
            else
            {
                // The range gives a six-digit code from 111111 to 999998. VerifyOTP reads it from
                // StaticFields, so it must be set before that page is pushed.
                StaticFields.OTP = NextSecureNumber(111111, 999999).ToString();
                StaticFields.PhoneNumber = entryPhone.Text;
                await Navigation.PushAsync(new VerifyOTP());
                // This value is sent when the platform is not Android. On Android it is replaced
                // by the URL-encoded app hash key, after the SMS retriever receiver has been
                // started.
                var hashcode = "--";
                if (Device.RuntimePlatform == "Android")
                {
                    DependencyService.Get<IHashService>().StartSMSRetriverReceiver();
                    hashcode = System.Web.HttpUtility.UrlEncode(DependencyService.Get<IHashService>().GenerateHashkey());
                }
                // The SMS goes out only after the verification page has been pushed.
                await SmsHelper.SendOtp(entryPhone.Text, StaticFields.OTP, hashcode);
            }
        }
        async Task LoginGoogleAsync()
        {
            var authNetwork = new AuthNetwork
            {
                Name = "Google",
                Icon = "ic_google",
                Foreground = "#000000", // text color
                Background = "#F8F8F8" // network background color
            };
            try
            {
                // An existing Google session is signed out first, so LoginAsync always begins a
                // new sign-in.
                if (_googleService.IsLoggedIn)
                    _googleService.Logout();

                // The handler is declared as null before it is assigned so that the lambda can
                // refer to itself and unsubscribe after it has run once. Without this, each tap
                // would add another handler, and a single sign-in would fire all of them.
                EventHandler<GoogleClientResultEventArgs<Plugin.GoogleClient.Shared.GoogleUser>> userLoginDelegate = null;
                userLoginDelegate = async (object sender, GoogleClientResultEventArgs<Plugin.GoogleClient.Shared.GoogleUser> e) =>
                {
                    switch (e.Status)
                    {
                        case Plugin.GoogleClient.GoogleActionStatus.Completed:

                            var networkAuthData = new NetworkAuthData
                            {
                                Id = e.Data.Id,
                                Logo = authNetwork.Icon,
                                Foreground = authNetwork.Foreground,
                                Background = authNetwork.Background,
                                Picture = e.Data.Picture.AbsoluteUri,
                                Name = e.Data.Name

                            };

                            // When Google returns no email, one is built from the account Id so
                            // that GetSocialCustomer always receives an address.
                            if (string.IsNullOrEmpty(e.Data.Email))
                            {
                                e.Data.Email = e.Data.Id + "@gmail.com";
                            }
                            var customer = await customerPostHelper.GetSocialCustomer(networkAuthData.Id, e.Data.Email, e.Data.Name, "", string.IsNullOrEmpty(StaticFields.CurrentPostCode) ? "" : StaticFields.CurrentPostCode, StaticFields.CurrentStoreInfo.ID, true);

                            StaticFields.CurrentCustomer = customer;
                            // The customer Id, email and phone go to Preferences. The password
                            // goes to SecureStorage.
                            Preferences.Set("CustomerId", customer.ID);
                            NotificationService.CreateExternalUserId(customer.ID.ToString());
                            Preferences.Set("CustomerEmail", customer.Email);
                            Preferences.Set("CustomerPhone", customer.Phone);
                            await SecureStorage.SetAsync("CustomerPassword", customer.Pswd);
                            StaticFields.CustomerAddresses = await customerPostHelper.GetCustomerAddresses();
                            // The postcode is written only when the customer has one, so any value
                            // saved earlier is otherwise kept.
                            if (!string.IsNullOrEmpty(customer.PostalCode))
                            {
                                Preferences.Set("CustomerPostCode", customer.PostalCode);
                            }
                            MessagingCenter.Send(this, "UserLoggedInChanged", 1);
                            // Each branch sends a different message and then closes the modal. Any
                            // exception from these steps is caught, so the handler still reaches
                            // the unsubscribe below.
                            if (_FromUserDetail)
                            {
                                try
                                {
                                    Xamarin.Forms.MessagingCenter.Send<LoginPage, bool>(this, "UserLoggedInChangedOrders", true);
                                    await Navigation.PopModalAsync();
                                }
                                catch { }
                            }
                            else
                            {
                                try
                                {
                                    Xamarin.Forms.MessagingCenter.Send<LoginPage, bool>(this, "UserLoggedInChangedBasket", true);
                                    await Navigation.PopModalAsync();
                                }
                                catch { }
                            }
                            break;
                        case Plugin.GoogleClient.GoogleActionStatus.Canceled:
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Google Auth", "Canceled", "Ok");
                            break;
                        case Plugin.GoogleClient.GoogleActionStatus.Error:
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Google Auth", "Error", "Ok");
                            break;
                        case Plugin.GoogleClient.GoogleActionStatus.Unauthorized:
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Google Auth", "Unauthorized", "Ok");
                            break;
                    }

                    _googleService.OnLogin -= userLoginDelegate;
                };

                _googleService.OnLogin += userLoginDelegate;
                // Removing the handler before adding it keeps exactly one error handler attached,
                // however many times login is tapped.
                _googleService.OnError -= _googleService_OnError;
                _googleService.OnError += _googleService_OnError;

                await _googleService.LoginAsync();

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Raised by the Google client's OnError event. It tells the user to choose another way to
        /// sign in.
        /// </summary>
        async void _googleService_OnError(object sender, GoogleClientErrorEventArgs e)
        {
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Service not available", "Google login service not available for the moment. Please use another way to login", "Ok");
        }
        async Task PushAction(Page page)
        {
            await Navigation.PushAsync(page, true);
        }
        async Task EmailLogin()
        {
            // The subscription is made before the popup opens, so a click inside LoginOptionView
            // reaches PushToEmail. That handler removes the subscription again.
            MessagingCenter.Subscribe<LoginOptionView, int>(this, "EmailLoginClicked", PushToEmail);
            await Navigation.PushPopupAsync(new TransparentModel(new LoginOptionView(), Rg.Plugins.Popup.Enums.MoveAnimationOptions.Right), true);
        }
        async Task Skip()
        {
            try
            {
                // Closing the page does nothing else. If the pop fails, for example because there
                // is no modal to close, the exception is ignored.
                await Navigation.PopModalAsync();
            }
            catch
            {

            }
        }
        async private void PushToEmail(LoginOptionView sender, int i)
        {
            // Unsubscribing first means only this message opens the email login page; a later
            // EmailLogin call subscribes again.
            MessagingCenter.Unsubscribe<LoginOptionView, int>(this, "EmailLoginClicked");
            await Navigation.PushAsync(new UserLoginPage(false), true);
        }
    }
}
