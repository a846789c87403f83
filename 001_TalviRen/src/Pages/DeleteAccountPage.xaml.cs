/*
 * Lets a signed-in customer confirm or cancel account deletion. Confirming rewrites the current
 * customer's email, phone and first name with a "-deleted" suffix, passing empty strings for four
 * other arguments. It then clears the shared session fields and stored preferences, announces the
 * logout, and shows a fresh login page.
 */
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.UserPages;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccountPage : ContentPage
    {
        public DeleteAccountPage()
        {
            InitializeComponent();
        }
      
        private async void deleteAccount()
        {
            CustomerPostHelper post = new CustomerPostHelper();
            await post.UpdateCustomer(StaticFields.CurrentCustomer.ID, $"{StaticFields.CurrentCustomer.Email}-deleted", $"{StaticFields.CurrentCustomer.Phone}-deleted", "", "", "", "", $"{StaticFields.CurrentCustomer.FirstName}-deleted");
            // Clearing the customer must come after the update, because the update's arguments
            // read from CurrentCustomer.
            StaticFields.CurrentCustomer = null;
            StaticFields.CurrentDiscount = null;
            StaticFields.CurrentOrder = null;

            Preferences.Remove("CustomerId");
            Preferences.Remove("CustomerPhone");
            MessagingCenter.Send(this, "UserLoggedOutChanged", 1);

            // Any logout exception is swallowed, so the page switch below still runs.
            try
            {
                (Application.Current as App).FacebookLoginService.Logout();
            }
            catch
            {

            }

            // Replacing MainPage drops the old navigation stack, so Back cannot return here.
            Application.Current.MainPage = new NavigationPage(new LoginPageForStart(false))
            {
                BarBackgroundColor = Color.FromHex("1A2155"),
                BarTextColor = Color.White
            };
        }

        private void btnConfirm_Clicked(object sender, EventArgs e)
        {
            // Because deleteAccount is async void, this handler returns before the update
            // finishes.
            deleteAccount();
        }

        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
