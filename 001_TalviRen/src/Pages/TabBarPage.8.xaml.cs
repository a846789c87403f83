using System;
using TalviRen.Common;
using TalviRen.Models.CalvoLin;
using TalviRen.Utilities;
using TalviRen.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabBarPage : ContentPage
    {
        private TabBarViewModel viewModel;

        public TabBarPage()
        {
            InitializeComponent();
            BindingContext = new TabBarViewModel();
            viewModel = BindingContext as TabBarViewModel;
        }

        private DataTemplate CreateMenuBrowseTemplate()
        {
            return new DataTemplate(() =>
            {
                var idLabel = new Label
                {
                    IsVisible = false
                };
                idLabel.SetBinding(Label.TextProperty, "ID");

                var nameLabel = new Label
                {
                    TextColor = Color.FromRgb(40, 39, 40),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontFamily = "Inter-Medium",
                    HorizontalTextAlignment = TextAlignment.Start
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var countLabel = new Label
                {
                    TextColor = Color.FromRgb(40, 39, 40),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontFamily = "Inter-Medium",
                    HorizontalTextAlignment = TextAlignment.End
                };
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
            });
        }

        private void menuBrowseViewCell_Tapped(object sender, EventArgs e)
        {
            if ((sender as ViewCell).BindingContext is MenuItemModel menuItem)
            {
                if (menuItem != null)
                {
                    var memuSubmodule = Configurations.AppModel.SelectedConfiguration.Submodule.Find(x => x.Module.ID == menuItem.SubModule.Module.ID);
                    if (memuSubmodule != null)
                    {
                        menuItem.SubModule = memuSubmodule;
                        viewModel.SelectSubMenu(menuItem);
                    }
                    else
                    {
                        if (CrossPlatformUtilities.IsOnline)
                        {
                            viewModel.MenuSelectedCommand.Execute(menuItem);
                        }
                        else
                        {
                            viewModel.ShowInternetWarning();
                        }
                    }
                }
            }
        }
    }
}
