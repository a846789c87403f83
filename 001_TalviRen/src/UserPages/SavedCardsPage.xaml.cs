using System;
using TalviRen.CustomModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    /// <summary>
    /// Cards are kept by the payment provider at checkout, not by the app, so there are none to list.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SavedCardsPage : ContentPage
    {
        public SavedCardsPage()
        {
            InitializeComponent();
            lblCards.Text = StaticFields.CurrentCustomer.FirstName + ", you have no saved cards. Cards are kept by the payment provider when you pay online.";
        }

        async void btnClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
