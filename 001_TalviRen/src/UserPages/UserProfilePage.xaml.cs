/*
 * Fills its labels once, in the constructor, from StaticFields.CurrentCustomer and the cached
 * address list, so it shows the values as they were when the page was created.
 */
using System;
using TalviRen.CustomModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    /// <summary>
    /// The logged-in customer's details.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfilePage : ContentPage
    {
        public UserProfilePage()
        {
            InitializeComponent();
            var customer = StaticFields.CurrentCustomer;
            lblName.Text = "Name: " + customer.FirstName;
            lblPhone.Text = "Phone: +91-" + customer.Phone;
            lblEmail.Text = "Email: " + customer.Email;
            // A null address list is shown as zero saved addresses.
            lblAddresses.Text = "Saved addresses: " + (StaticFields.CustomerAddresses?.Count ?? 0);
        }

        async void btnClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
