/*
 * Xamarin.Forms page code-behind whose constructor only loads the layout declared in its XAML.
 */
using TalviRen.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.OrderPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostCodePage : ContentPage
    {
        public PostCodePage()
        {
            // Without this call, none of the XAML-declared content is created.
            InitializeComponent();
        }
    }
}
