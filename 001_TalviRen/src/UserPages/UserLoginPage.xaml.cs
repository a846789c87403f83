/*
 * Checks that both fields are filled and asks the server for a customer with that email and
 * password. On success it stores the customer in StaticFields, saves the ID, email and phone in
 * Preferences and the password in SecureStorage, and registers the ID with the notification
 * service. It then loads the saved addresses and sends messages so other pages refresh their
 * logged-in state. Finally it pops the modal login, or replaces the main page with CheckIfAllok
 * when no modal is open.
 */
using System;
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Pages;
using TalviRen.PushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    /// <summary>
    /// Log in with email and password. Inside the app the login pages close; at the start the
    /// app goes on to load the menu.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserLoginPage : ContentPage
    {
        /// <summary>
        /// Chooses the follow-up message sent after login: the orders message when opened from user
        /// details, the basket message otherwise.
        /// </summary>
        bool _FromUserDetail;
        CustomerPostHelper customerPostHelper = new CustomerPostHelper();

        public UserLoginPage(bool FromUserDetail = false)
        {
            InitializeComponent();
            _FromUserDetail = FromUserDetail;
        }

        async void btnLogin_Clicked(object sender, EventArgs e)
        {
            // Only empty or null fields are rejected; text made of spaces still goes on to the
            // server call.
            if (string.IsNullOrEmpty(entryEmail.Text) || string.IsNullOrEmpty(entryPassword.Text))
            {
                lblError.Text = "Please enter your email and password";
                lblError.IsVisible = true;
                return;
            }
            // The email is trimmed but the password is sent as typed; a null result is treated as
            // a wrong pair.
            var customer = await customerPostHelper.GetCustomerFromEmail(entryEmail.Text.Trim(), entryPassword.Text);
            if (customer == null)
            {
                lblError.Text = "Your email or password is wrong";
                lblError.IsVisible = true;
                return;
            }
            // This is set before the address call, which takes no customer argument.
            StaticFields.CurrentCustomer = customer;
            Preferences.Set("CustomerId", customer.ID);
            NotificationService.CreateExternalUserId(customer.ID.ToString());
            Preferences.Set("CustomerEmail", customer.Email);
            Preferences.Set("CustomerPhone", customer.Phone);
            await SecureStorage.SetAsync("CustomerPassword", customer.Pswd);
            StaticFields.CustomerAddresses = await customerPostHelper.GetCustomerAddresses();
            MessagingCenter.Send(this, "UserLoggedInChanged", 1);
            MessagingCenter.Send(this, _FromUserDetail ? "UserLoggedInChangedOrders" : "UserLoggedInChangedBasket", true);
            // A non-empty modal stack means the login was opened inside the app; an empty one
            // means it is the root page at start-up.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                Application.Current.MainPage = new CheckIfAllok();
            }
        }
    }
}
