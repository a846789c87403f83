/*
 * Creates the data template for the category browse list. Each row is a ViewCell holding a hidden
 * category ID label, the category name, and its item count bound through MenuItems.Count. Tapping
 * a row calls menuBrowseViewCell_Tapped, which reads the ID from the row's first child, so idLabel
 * must stay first in the layout.
 */
using Xamarin.Forms;

namespace TalviRen.Pages
{
    public partial class TabBarPage : ContentPage
    {
        private DataTemplate CreateMenuBrowseTemplate()
        {
            return new DataTemplate(() =>
            {
                var idLabel = new Label
                {
                    IsVisible = false
                };
                // The label is invisible and only carries the category ID for the tap handler to
                // parse.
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
                // The binding path follows the nested property, so the count shows how many items
                // the category's MenuItems holds.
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
                // The handler is attached once per created cell, so every row routes to the same
                // method.
                menuBrowseViewCell.Tapped += menuBrowseViewCell_Tapped;
                return menuBrowseViewCell;
            });
        }
    }
}
