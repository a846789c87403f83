/*
 * Modal page that shows store information in a web view, whose address ends with the current
 * store's client id.
 */
using TalviRen.CustomModels;
using TalviRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Info : ContentPage
    {
        public Info()
        {
            InitializeComponent();

            // Reads StaticFields.CurrentStoreInfo when constructed, so it must be set before this
            // page is created.
            webView.Source = "https://partners.storefront.example/info.asp?id_c=" + StaticFields.CurrentStoreInfo.ClientId;
        }

        void ImageButton_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                Navigation.PopModalAsync();
            }
            catch { }
        }
    }
}
