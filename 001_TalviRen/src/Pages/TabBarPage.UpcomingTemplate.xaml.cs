/*
 * Builds the template of the upcoming list: each entry is a bordered card holding an icon beside
 * its City and Place labels, with 20 of space below it. The method is static and reads nothing
 * from the page, so the template depends only on the two bound properties of each item.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace TalviRen.Pages
{
    public partial class TabBarPage : ContentPage
    {
        #region DataTemplate

        private static DataTemplate CreateUpcomingItemTemplate()
        {
            // The factory builds new views for each realized item, so no view is shared between
            // rows.
            return new DataTemplate(() =>
            {
                // The same colour is used for both labels and for the frame border.
                var accentColor = Color.FromRgb(26, 33, 85);

                var icon = new Image
                {
                    Source = "upcoming.png",
                    HeightRequest = 40,
                    WidthRequest = 40,
                    HorizontalOptions = LayoutOptions.Start
                };

                var cityLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = accentColor,
                    FontFamily = "Inter-Bold"
                };
                cityLabel.SetBinding(Label.TextProperty, "City");

                var placeLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = accentColor,
                    FontFamily = "Inter-Medium"
                };
                placeLabel.SetBinding(Label.TextProperty, "Place");

                var textStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Children = { cityLabel, placeLabel }
                };

                var rowStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    Children = { icon, textStack }
                };

                // The 50 height fits the 40-high icon plus 5 of padding above and below: 40 + 5 +
                // 5 = 50.
                var frame = new Frame
                {
                    CornerRadius = 4,
                    HeightRequest = 50,
                    Padding = new Thickness(5),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BorderColor = accentColor,
                    Margin = new Thickness(5),
                    Content = rowStack
                };

                // The outer stack's bottom margin of 20 keeps the cards apart in the list.
                return new StackLayout
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, 20),
                    Children = { frame }
                };
            });
        }

        #endregion

    }
}
