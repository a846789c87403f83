/*
 * Page that loads its XAML layout, then adds a MenuView built from the includeCats string to
 * stackMain.
 */
using TalviRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPageCats : ContentPage
    {
        public MenuPageCats(string includeCats)
        {
            InitializeComponent();
            // Runs after InitializeComponent, which assigns stackMain from the XAML.
            stackMain.Children.Add(new MenuView(includeCats) );
        }
    }
}
