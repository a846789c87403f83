/*
 * Builds the row template for a list of menu groups: each row shows the group's name on the left
 * and its item count on the right, and taps go to a handler on the tab bar.
 */
using Xamarin.Forms;
using Lottie.Forms;
using TalviRen.Views;

namespace TalviRen.Views
{
    public partial class TabBarView : ContentView
    {
        private DataTemplate CreateMenuBrowseItemTemplate()
        {
            // The list runs this factory once per cell it creates, so each cell gets its own
            // layout, labels and Tapped subscription.
            return new DataTemplate(() =>
            {
                var menuBrowseViewCell = new ViewCell();
                menuBrowseViewCell.Tapped += menuBrowseViewCell_Tapped;

                var layout = new StackLayout
                {
                    Padding = new Thickness(8),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    BackgroundColor = Color.White
                };

                // This hidden label keeps the bound ID inside the cell's view tree without showing
                // it.
                var idLabel = new Label
                {
                    IsVisible = false
                };
                idLabel.SetBinding(Label.TextProperty, "ID");
                layout.Children.Add(idLabel);

                var nameLabel = new Label
                {
                    TextColor = Color.FromRgb(40, 39, 40),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontFamily = "Inter-Medium",
                    HorizontalTextAlignment = TextAlignment.Start
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                layout.Children.Add(nameLabel);

                // StartAndExpand on the name and EndAndExpand here share the spare width, which
                // pushes the count to the right edge.
                var countLabel = new Label
                {
                    TextColor = Color.FromRgb(40, 39, 40),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontFamily = "Inter-Medium",
                    HorizontalTextAlignment = TextAlignment.End
                };
                // The binding path reads the Count of the item's MenuItems collection, so a group
                // with three items shows "3".
                countLabel.SetBinding(Label.TextProperty, "MenuItems.Count");
                layout.Children.Add(countLabel);

                menuBrowseViewCell.View = layout;
                return menuBrowseViewCell;
            });
        }
    }
}
