using System;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.OrderPages
{
    /// <summary>
    /// A web page inside the app: the web payment, or the outlet's and the legal pages.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentWebView : ContentPage
    {
        public PaymentWebView(string url)
        {
            InitializeComponent();
            webView.Source = url;
        }

        /// <summary>
        /// The web payment ends on an address holding "PaymentFailed" with the reason in "msg"; the
        /// payment page shows the reason.
        /// </summary>
        async void webView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("PaymentFailed"))
            {
                e.Cancel = true;
                MessagingCenter.Send(this, "FailedPayment", HttpUtility.ParseQueryString(new Uri(e.Url).Query)["msg"] ?? "Payment failed");
                await Navigation.PopAsync();
            }
        }
    }
}
