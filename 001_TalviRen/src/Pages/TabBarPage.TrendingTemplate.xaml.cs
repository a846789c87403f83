/*
 * Builds the data template for a trending list, where each item renders as a fixed-size shadowed
 * card with its image on the left and its name, price and an "ADD" badge on the right. The factory
 * lambda makes new controls for each item. Image.Source, Name and PriceText bind to the item's
 * properties. A tap anywhere on the card goes to TrendingItemTapped with the item itself as the
 * command parameter.
 */
using Xamarin.Forms;

namespace TalviRen.Pages
{
    public partial class TabBarPage : ContentPage
    {
        private DataTemplate CreateTrendingItemTemplate()
        {
            // The lambda runs for each item the template realizes, so every card gets its own
            // recognizer and controls instead of sharing view instances.
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += TrendingItemTapped;
                // The "." path binds to the whole BindingContext, so the tapped item object
                // reaches the handler through the event's Parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                // AspectFill scales the picture to cover its cell, cropping whatever overflows.
                var image = new Image
                {
                    Aspect = Aspect.AspectFill
                };
                image.SetBinding(Image.SourceProperty, "ImagePath");
                Grid.SetColumn(image, 0);

                var nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    FontFamily = "Inter-Medium",
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var priceLabel = new Label
                {
                    FontFamily = "Inter-Regular",
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                priceLabel.SetBinding(Label.TextProperty, "PriceText");

                // Inside this column the badge frame uses EndAndExpand, which pushes it below the
                // name and price labels toward the bottom.
                var details = new StackLayout
                {
                    Padding = new Thickness(2),
                    Children =
                    {
                        nameLabel,
                        priceLabel,
                        new Frame
                        {
                            CornerRadius = 4,
                            Padding = new Thickness(15, 5, 15, 5),
                            VerticalOptions = LayoutOptions.EndAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BorderColor = Color.FromRgb(239, 79, 95),
                            Margin = new Thickness(0, 5, 10, 5),
                            BackgroundColor = Color.FromRgb(255, 240, 242),
                            Content = new Label
                            {
                                Text = "ADD",
                                TextColor = Color.FromRgb(239, 79, 95),
                                FontFamily = "Inter-Bold"
                            }
                        }
                    }
                };
                Grid.SetColumn(details, 1);

                // The outer layout adds 10 units of padding around the 225 by 100 card and
                // attaches the tap recognizer to the card's frame.
                return new StackLayout
                {
                    Children =
                    {
                        new Frame
                        {
                            Content = new Grid
                            {
                                Children =
                                {
                                    image,
                                    details
                                }
                            },
                            WidthRequest = 225,
                            HeightRequest = 100,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Start,
                            CornerRadius = 10,
                            Padding = new Thickness(0),
                            HasShadow = true,
                            GestureRecognizers = { tapGesture }
                        }
                    },
                    Spacing = 20,
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest = 225,
                    Padding = new Thickness(10),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
            });
        }
    }
}
