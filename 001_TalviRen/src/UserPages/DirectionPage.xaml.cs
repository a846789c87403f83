/*
 * Shows a modal web view of directions for the current store's client, with an image button that
 * closes the page.
 */
using System;
using TalviRen.CustomModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectionPage : ContentPage
    {
        public DirectionPage()
        {
            InitializeComponent();

            // The client id is appended to the query string, so the current store info must be set
            // before this page is constructed.
            webView.Source = "https://partners.example/direction.asp?id_c=" + StaticFields.CurrentStoreInfo.ClientId;
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Assumes the page was pushed modally.
                Navigation.PopModalAsync();
            }
            catch { }
        }
    }
}
