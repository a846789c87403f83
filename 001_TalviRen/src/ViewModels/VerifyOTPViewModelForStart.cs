/*
 * Verifies the phone code on the start-up sign-in path. It checks a typed or SMS-read code against
 * StaticFields, loads the customer for that phone number, saves their details, and then moves on
 * to outlet selection or back to the root page. Incoming message text fills Password and triggers
 * the same submit logic as the button. A one-second timer holds resend off while TimeLeft counts
 * down from 30. Resending replaces the code in StaticFields with a fresh six-digit value and
 * starts the countdown again.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TalviRen.APIPost;
using System.Web;
using System.Net.Http;
using TalviRen.Helper;
using Xamarin.Forms;
using TalviRen.CustomModels;
using Xamarin.Essentials;
using TalviRen.Services;
using TalviRen.PushNotification;

namespace TalviRen.ViewModels
{
    public class VerifyOTPViewModelForStart : BaseViewModel
    {
        /// <summary>
        /// Created with the view model and used only to look up the customer once the code matches.
        /// </summary>
        CustomerPostHelper customerPostHelper = new CustomerPostHelper();
        /// <summary>The _page service.</summary>
        private readonly IPageService _pageService;

        /// <summary>The _password.</summary>
        private string _password;

        /// <summary>Gets the mobile number.</summary>
        public string MobileNumber { get; }

        /// <summary>The _o t p enabled.</summary>
        private bool _oTPEnabled;

        /// <summary>The _time left.</summary>
        private int _timeLeft;

        /// <summary>The _loading.</summary>
        private bool _loading;
        /// <summary>
        /// Grey until a timer tick reaches zero, then the enabled colour; the resend path puts grey
        /// back.
        /// </summary>
        Color otpResendColour = Color.LightGray;
        string errorMessage;
        /// <summary>
        /// Shows failures and also the "resent successfully" notice, so it is the page's status
        /// text.
        /// </summary>
        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }

        /// <summary>Gets the submit command.</summary>
        public Command SubmitCommand { get; }

        /// <summary>Gets the resend o t p command.</summary>
        public Command ResendOTPCommand { get; }

        /// <summary>Gets the back command.</summary>
        public Command BackCommand { get; }

        /// <summary>
        /// True while submit or resend is running, and reset afterwards even when an exception was
        /// caught.
        /// </summary>
        public bool Loading
        {
            get => _loading;
            set => SetProperty(ref _loading, value);
        }

        public Color OtpResendColour
        {
            get => otpResendColour;
            set => SetProperty(ref otpResendColour, value);
        }

        /// <summary>
        /// The password.
        /// </summary>
        public string Password
        {
            // The code being checked; the user or the message handler fills it, and a successful
            // resend empties it.
            get => _password;
            set => SetProperty(ref _password, value);
        }

        /// <summary>
        /// Whether the OTP can be resent.
        /// </summary>
        public bool OTPEnabled
        {
            get => _oTPEnabled;
            set => SetProperty(ref _oTPEnabled, value);
        }

        /// <summary>
        /// The seconds left before the OTP can be resent.
        /// </summary>
        public int TimeLeft
        {
            get => _timeLeft;
            set => SetProperty(ref _timeLeft, value);
        }

        public VerifyOTPViewModelForStart(PageService pageService)
        {
            try
            {
                // Listens for message text from any sender under this key, so an arriving SMS can
                // complete sign-in without a tap.
                MessagingCenter.Subscribe<string>(this, "ReceivedOTP", (message) =>
                {
                    // After the marker is removed, Split() breaks the text on whitespace; a
                    // leading space yields an empty first word, which fails to parse and is
                    // skipped.
                    var words = message.Replace("<#>", "").Split();

                    foreach (string word in words.ToList())
                    {
                        // The first word that parses as an int becomes the code; text with no such
                        // word changes nothing.
                        if (int.TryParse(word, out int i))
                        {
                            Password = word;
                            //A barebone implementation of making sure this runs on the
                            //UI/main thread.
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await ExecuteSubmitCommand();
                            });
                            // Ends the scan so no later number replaces the chosen code.
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                });

                _pageService = pageService;
                // Adds a fixed +91- prefix for display only; the stored phone number without it is
                // what the lookup and SMS use.
                MobileNumber = "+91-" + StaticFields.PhoneNumber;
                SubmitCommand = new Command(async () => await ExecuteSubmitCommand());
                ResendOTPCommand = new Command(async () => await ExecuteResendOTPCommand());
                BackCommand = new Command(async () => await ExecuteBackCommand());
                Loading = false;
                OTPEnabled = false;
                TimeLeft = 30;
                // Each tick either decrements TimeLeft and keeps running, or at 0 enables resend
                // and stops; starting at 30 this takes 31 ticks, about 31 seconds.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (TimeLeft == 0)
                    {
                        OTPEnabled = true;
                        OtpResendColour = Color.FromHex("a6130c");
                        return false;
                    }
                    else
                    {
                        OTPEnabled = false;
                        TimeLeft--;
                        return true;
                    }
                });
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>The execute submit command.</summary>
        private async Task ExecuteSubmitCommand()
        {
            Loading = true;
            try
            {
                // A mismatch, including a null Password, sets the error and returns to the end of
                // the method without any network call.
                if (_password != StaticFields.OTP)
                {
                    ErrorMessage = "OTP is wrong";
                }
                else
                {
                    // The phone number alone selects the customer once the code has matched.
                    Customer theUser = await customerPostHelper.GetCustomerFromPhone(StaticFields.PhoneNumber);
                    if (theUser == null)
                    {
                        // Without a customer nothing is saved and no navigation happens; the
                        // alert's chosen button is ignored.
                        await _pageService.DisplayAlert("We couldn't log you in", "your email or password may be wrong or out of date. Please try again or reset your paasword", "Reset Password", "Ok");
                    }
                    else
                    {
                        // Keeps the customer in StaticFields and saves id, email and phone to
                        // Preferences and the password to SecureStorage.
                        StaticFields.CurrentCustomer = theUser;
                        Preferences.Set("CustomerId", theUser.ID);
                        Preferences.Set("CustomerEmail", theUser.Email);
                        Preferences.Set("CustomerPhone", theUser.Phone);
                        await SecureStorage.SetAsync("CustomerPassword", theUser.Pswd);
                        NotificationService.CreateExternalUserId(theUser.ID.ToString());
                        if (!string.IsNullOrEmpty(theUser.PostalCode))
                        {
                            Preferences.Set("CustomerPostCode", theUser.PostalCode);
                        }
                        if (!string.IsNullOrEmpty(theUser.PostalCode))
                        {
                            Preferences.Set("CustomerPostCode", theUser.PostalCode);
                        }
                        // Sent under three keys so login, orders and basket subscribers each
                        // update; the payload is always 1.
                        MessagingCenter.Send<VerifyOTPViewModelForStart, int>(this, "UserLoggedInChanged", 1);
                        MessagingCenter.Send<VerifyOTPViewModelForStart, int>(this, "UserLoggedInChangedOrders", 1);
                        MessagingCenter.Send<VerifyOTPViewModelForStart, int>(this, "UserLoggedInChangedBasket", 1);

                        // With no SelectedStoreId saved, the new customer is sent to choose an
                        // outlet; otherwise navigation returns to the root page.
                        if (!Preferences.ContainsKey("SelectedStoreId"))
                        {
                            _pageService.RedirectToOutletsPage();
                        }
                        else
                        {
                            _pageService.BackToRoot();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorMessage = "Something went wrong, please try again";
            }
            // Runs after both the normal path and the catch.
            Loading = false;
        }

        /// <summary>The execute back command.</summary>
        private async Task ExecuteBackCommand()
        {
            try
            {
                // Failures while going back are caught and discarded.
                await _pageService.Pop();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The execute re send o t p command.
        /// </summary>
        private async Task ExecuteResendOTPCommand()
        {
            Loading = true;
            try
            {
                // The key from IHashService is URL-encoded and passed with the new code to the SMS
                // sender.
                string hashKey = HttpUtility.UrlEncode(DependencyService.Get<IHashService>().GenerateHashkey());
                var randomBytes = new byte[4];
                using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                }
                // The modulo keeps the offset below 888888, so the code ranges from 111111 to
                // 999998 and always has six digits; e.g. 2000000 % 888888 = 222224, giving 333335.
                var otpNumber = 111111 + (int)(BitConverter.ToUInt32(randomBytes, 0) % 888888);
                // Replaces the expected code before the send, so the earlier code stops matching
                // even if the SMS fails.
                StaticFields.OTP = otpNumber.ToString();
                bool isOtpSent = await SmsHelper.SendOtp(StaticFields.PhoneNumber, StaticFields.OTP, hashKey);
                if (isOtpSent)
                {
                    ErrorMessage = "OTP resent successfully";
                    // The field is emptied only on a confirmed send.
                    Password = "";
                }
                else
                {
                    ErrorMessage = "Something went wrong, please try again";
                }
                Loading = false;
                OTPEnabled = false;
                // The countdown and grey colour are reset on both send outcomes, and a new timer
                // like the constructor's is started.
                TimeLeft = 30;
                OtpResendColour = Color.LightGray;
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (TimeLeft == 0)
                    {
                        OTPEnabled = true;
                        OtpResendColour = Color.FromHex("a6130c");
                        return false;
                    }
                    else
                    {
                        OTPEnabled = false;
                        TimeLeft--;
                        return true;
                    }
                });
            }
            catch (Exception ex)
            {
                // If an exception occurs before the timer restart, OTPEnabled and the colour stay
                // unchanged, so the user can retry at once.
                Loading = false;
                ErrorMessage = "Something went wrong, please try again";
            }
        }
    }
}
