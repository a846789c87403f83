/*
 * Builds the category browse list of the menu page. The constructor gets its view model from the
 * service locator and points it at the shared menu categories. loadCategories gives the list a row
 * template built in code, and a tap on a row is passed on as the row's view. MenuPage_OnItemAdded
 * makes the cart overview visible.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CommonServiceLocator;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using TalviRen.Services;
using TalviRen.ViewModels;
using TalviRen.Helper;

namespace TalviRen.MenuPages
{
    //Draw sidebad menu from list inside XAML
    public partial class MenuPage : ContentPage
    {
        MenuPageViewModel ViewModel { get; set; }

		public MenuPage()
		{
			InitializeComponent();
            Title = AppResources.NavigationMenu;
                ViewModel = ServiceLocator.Current.GetInstance<MenuPageViewModel>();
            // MenuCatHelper.MenuCategories is a static field read here once. If the menu has not
            // been loaded yet, the view model gets null, and a later load reaches it only through
            // loadCategories.
            ViewModel.MenuCategories = MenuCatHelper.MenuCategories;
            BindingContext = ViewModel;
        }

        // Row of the browse list: hidden id, category name and item count
        private object CreateMenuBrowseCell()
        {
            var textColor = Color.FromHex("#282728");

            var idLabel = new Label
            {
                IsVisible = false
            };
            // The hidden label keeps the category ID inside the row's layout, which is the view
            // handed to ViewCell_Tapped.
            idLabel.SetBinding(Label.TextProperty, "ID");

            var nameLabel = new Label
            {
                TextColor = textColor,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontFamily = "Inter-Medium",
                HorizontalTextAlignment = TextAlignment.Start
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var countLabel = new Label
            {
                TextColor = textColor,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontFamily = "Inter-Medium",
                HorizontalTextAlignment = TextAlignment.End
            };
            // Shows how many items the category holds, not the SelectedQty that AddToBasket
            // raises.
            countLabel.SetBinding(Label.TextProperty, "MenuItems.Count");

            var layout = new StackLayout
            {
                Padding = new Thickness(8),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                BackgroundColor = Color.White
            };
            layout.Children.Add(idLabel);
            layout.Children.Add(nameLabel);
            layout.Children.Add(countLabel);

            var menuBrowseViewCell = new ViewCell
            {
                StyleId = "menuBrowseViewCell",
                View = layout
            };
            menuBrowseViewCell.Tapped += menuBrowseViewCell_Tapped;

            return menuBrowseViewCell;
        }

        void loadCategories()
        {
            // DataTemplate calls CreateMenuBrowseCell for each row, so each row gets its own
            // labels and its own Tapped handler.
            listCategories.ItemTemplate = new DataTemplate(CreateMenuBrowseCell);
            ViewModel.MenuCategories = MenuCatHelper.MenuCategories;
        }

        void menuBrowseViewCell_Tapped(object sender, System.EventArgs e)
        {
            // Passes the cell's StackLayout, with its hidden ID label, instead of the cell itself.
            ViewCell_Tapped((sender as ViewCell).View, e);
        }

        void MenuPage_OnItemAdded(System.EventArgs e)
        {
            LLCartOverview.IsVisible = true;
        }
        }
}
