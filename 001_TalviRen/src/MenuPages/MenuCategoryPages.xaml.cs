/*
 * Builds a master-detail menu page and, in a multi-store app with no store chosen yet, opens the
 * outlet selection screen in the detail area.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.MenuPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuCategoryPages : MasterDetailPage
    {
        public MenuCategoryPages()
        {
            InitializeComponent();

            // A stored id of zero or below, including the default 0 when the key is missing,
            // counts as no store selected.
            if (Preferences.Get("SelectedStoreId", 0) <= 0 && CustomModels.StaticFields.IsMultiApp)
            {
                Detail = new NavigationPage(new SelectOutLet())
                {
                    BarBackgroundColor = Color.FromHex("1A2155"),
                    BarTextColor = Color.White
                };
            }
        }
    }
}
