// The Android head of TalviRen as it runs on the stand-in phone (stubs/Device): what MainActivity does on a phone,
// without the Android SDK. It sets the platform up, registers the head's platform services, loads the app, hands
// the back key to App.DoBack, and answers the app's "PayNow" as the Razorpay checkout would.
using System;
using System.Security.Cryptography;
using System.Text;
using StandIn;
using TalviRen.CustomModels;
using TalviRen.Helper;
using TalviRen.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TalviRen.Droid
{
    public class MainActivity
    {
        App app;

        public static void Main(string[] args)
        {
            var activity = new MainActivity();
            new Screen(activity.OnCreate, activity.OnBackPressed).Run(Console.In, Console.Out);
        }

        public Application OnCreate()
        {
            DependencyService.Register<IStatusBar, StatusBarService>();
            DependencyService.Register<IShowSettings, ShowSettingsService>();
            DependencyService.Register<IHashService, HashService>();
            MessagingCenter.Subscribe<RazorPayload>(this, "PayNow", PayNow);
            app = new App();
            return app;
        }

        public void OnBackPressed()
        {
            if (app.DoBack)
            {
                Phone.GoBack();
            }
        }

        /// <summary>
        /// Stand-in for Razorpay's native checkout: no payment can be made on this phone, so the checkout
        /// closes unpaid and says so.
        /// </summary>
        void PayNow(RazorPayload payload)
        {
            Phone.ShowMessage("TOAST", "Payment of ₹" + (payload.amount / 100m).ToString("F2") + " to " + payload.busName + " was not completed");
            MessagingCenter.Send(new RazorResp { status = "failed" }, "PaymentResponse");
        }
    }

    class StatusBarService : IStatusBar
    {
        public static bool Hidden;

        public void HideStatusBar() => Hidden = true;

        public void ShowStatusBar() => Hidden = false;
    }

    /// <summary>
    /// Opens the app's page in the phone's settings, where the user allows the location.
    /// </summary>
    class ShowSettingsService : IShowSettings
    {
        public void ShowSettingsToUser()
        {
            DeviceState.LocationPermissionGranted = true;
            Phone.ShowMessage("OPENED", "app settings: location allowed");
        }
    }

    /// <summary>
    /// The SMS Retriever's app hash: the first 9 bytes of SHA-256 over the package name and signing
    /// certificate, in base64 (11 characters).
    /// </summary>
    class HashService : IHashService
    {
        public static bool ReceiverStarted;

        public string GenerateHashkey()
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes("com.talviren.app " + "debug-certificate"));
            return Convert.ToBase64String(hash, 0, 9).Substring(0, 11);
        }

        public void StartSMSRetriverReceiver() => ReceiverStarted = true;
    }
}
