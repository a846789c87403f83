/*
 * Builds in code the views for two item templates of TabBarPage: a round category tile with an
 * image and a name, and an outlet card with a fixed icon, a city and a place. Each view binds by
 * property name to the item the template is applied to. The category tile's tap goes to the owning
 * page's TopCategoryTapped, so root must be set before LoadDataTemplate runs.
 */
using Xamarin.Forms;

namespace TalviRen.Pages
{
	public partial class TabBarPage : ContentPage
	{
		private sealed partial class TopCategoryTemplate
		{
			/// <summary>
			/// Owning page. It is read when the tap handler is subscribed, so a null root throws
			/// there.
			/// </summary>
			internal TabBarPage root;

			internal object LoadDataTemplate()
			{
				var gridCategories = new Grid
				{
					StyleId = "gridCategories",
					Padding = new Thickness(0),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				};
				// Two rows: 120 for the 100-point icon frame and its spacing, and 20 for the name
				// label.
				gridCategories.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
				gridCategories.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

				var iconFrame = new Frame
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					HeightRequest = 100,
					WidthRequest = 100,
					HasShadow = false,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetRow(iconFrame, 0);
				// On iOS a radius of 50, half the 100-point width, gives a circle. Android uses
				// 100. Other platforms keep the Frame's default radius.
				if (Device.RuntimePlatform == Device.iOS)
					iconFrame.CornerRadius = 50f;
				else if (Device.RuntimePlatform == Device.Android)
					iconFrame.CornerRadius = 100f;

				var tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Tapped += root.TopCategoryTapped;
				// Binding to "." makes the whole bound item the tap parameter, which
				// TopCategoryTapped reads from TappedEventArgs.Parameter and casts to TopCategory.
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				iconFrame.GestureRecognizers.Add(tapGestureRecognizer);

				var categoryImage = new Image { Aspect = Aspect.AspectFill };
				// AspectFill crops the image to fill the frame rather than letterboxing it.
				categoryImage.SetBinding(Image.SourceProperty, "ImagePath");
				iconFrame.Content = categoryImage;
				gridCategories.Children.Add(iconFrame);

				// The -15 top and +15 bottom margin pulls the label up by 15 into row 1 without
				// changing the height it takes.
				var categoryNameLabel = new Label
				{
					Margin = new Thickness(0, -15, 0, 15),
					TextColor = new Color(0.10196078568696976, 0.12941177189350128, 0.3333333432674408, 1),
					FontSize = 12,
					FontFamily = "Inter-Medium"
				};
				categoryNameLabel.SetBinding(Label.TextProperty, "Name");
				Grid.SetRow(categoryNameLabel, 1);
				gridCategories.Children.Add(categoryNameLabel);
				return gridCategories;
			}
		}

		private sealed class OutletTemplate
		{
			internal TabBarPage root;

			internal object LoadDataTemplate()
			{
				var outerStack = new StackLayout
				{
					Padding = new Thickness(0),
					Margin = new Thickness(0)
				};

				var outletFrame = new Frame
				{
					CornerRadius = 4f,
					Padding = new Thickness(5),
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.Start,
					BorderColor = new Color(0.10196078568696976, 0.12941177189350128, 0.3333333432674408, 1),
					Margin = new Thickness(10, 0)
				};

				var rowStack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(0),
					VerticalOptions = LayoutOptions.Center
				};

				// Every outlet shows the same packaged image. Only the two labels vary with the
				// bound item.
				var outletImage = new Image
				{
					Source = ImageSource.FromFile("newOutlet.png"),
					HeightRequest = 40,
					WidthRequest = 40,
					HorizontalOptions = LayoutOptions.Start
				};
				rowStack.Children.Add(outletImage);

				var textStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

				var cityLabel = new Label
				{
					TextColor = new Color(0.10196078568696976, 0.12941177189350128, 0.3333333432674408, 1),
					FontFamily = "Inter-Bold"
				};
				cityLabel.SetBinding(Label.TextProperty, "City");
				textStack.Children.Add(cityLabel);

				var placeLabel = new Label
				{
					TextColor = new Color(0.10196078568696976, 0.12941177189350128, 0.3333333432674408, 1),
					FontFamily = "Inter-Medium"
				};
				placeLabel.SetBinding(Label.TextProperty, "Place");
				textStack.Children.Add(placeLabel);

				rowStack.Children.Add(textStack);
				outletFrame.Content = rowStack;
				outerStack.Children.Add(outletFrame);
				return outerStack;
			}
		}
	}
}
