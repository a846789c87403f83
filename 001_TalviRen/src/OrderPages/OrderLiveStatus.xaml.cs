/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.OrderPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderLiveStatus : ContentPage
    {
        public OrderLiveStatus()
        {
            // Builds the XAML-declared controls; named elements stay null before this call.
            InitializeComponent();
        }
    }
}
