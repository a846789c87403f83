/*
 * Builds in code the cell used for every entry of the flat menu list. One ViewCell holds both a
 * category header and an item row, shown or hidden by bindings to IsACategory and IsAItem, so the
 * same template serves both kinds of row. Hidden labels bound to Id and MenuCategoryID are read
 * back by TabBarView handlers through child indexes, so the order in which children are added is
 * part of the contract. Tap and button events are wired to root's handlers, and converters are
 * looked up in parentValues and then the application resources.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TalviRen.Views {
	
	
	public partial class TabBarView : ContentView {
		private sealed partial class MenuRowTemplate {
			/// <summary>
			/// The page whose handlers receive the cell's events; it must be set before
			/// LoadDataTemplate runs.
			/// </summary>
			internal TabBarView root;
			/// <summary>
			/// Ancestors searched for resources in order; the first one that holds the key wins.
			/// </summary>
			internal object[] parentValues;

			internal object LoadDataTemplate() {
				var viewCell = new ViewCell();
				var cellLayout = new StackLayout();
				var stackTop = new StackLayout();
				var stack1 = new StackLayout();
				var stackVegMark = new StackLayout();
				var stack2 = new StackLayout();

				// Each cell gets its own name scope, so the four named stacks register without
				// clashing across cells.
				var nameScope = new NameScope();
				NameScope.SetNameScope(viewCell, nameScope);
				((INameScope)nameScope).RegisterName("stackTop", stackTop);
				stackTop.StyleId = "stackTop";
				((INameScope)nameScope).RegisterName("stack1", stack1);
				stack1.StyleId = "stack1";
				((INameScope)nameScope).RegisterName("stackVegMark", stackVegMark);
				stackVegMark.StyleId = "stackVegMark";
				((INameScope)nameScope).RegisterName("stack2", stack2);
				stack2.StyleId = "stack2";

				// ViewCell_Tapped casts View to StackLayout and parses Children[0] as the Id, so
				// cellLayout must stay the View and idLabel its first child.
				viewCell.Tapped += root.ViewCell_Tapped;

				cellLayout.Padding = new Thickness(20, 0);
				cellLayout.Spacing = 2;
				cellLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
				cellLayout.BackgroundColor = Color.White;

				// Header rows carry Id 0, which the tap handler ignores; items carry their own Id.
				var idLabel = new Label { IsVisible = false };
				idLabel.SetBinding(Label.TextProperty, "Id");
				cellLayout.Children.Add(idLabel);

				// Category header
				var categoryGrid = new Grid {
					Padding = new Thickness(0, 8),
					Margin = new Thickness(0),
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				// The header grid is shown only on category rows.
				categoryGrid.SetBinding(VisualElement.IsVisibleProperty, "IsACategory");

				// Must stay at Children[0] of categoryGrid: btnHideItems_Clicked goes from the
				// button to its parent Grid and parses this label's text as the category ID.
				var categoryIdLabel = new Label { IsVisible = false };
				categoryIdLabel.SetBinding(Label.TextProperty, "MenuCategoryID");
				categoryGrid.Children.Add(categoryIdLabel);

				var categoryLabel = new Label {
					TextColor = Color.FromHex("#282728"),
					FontSize = 15,
					FontFamily = "Inter-Bold",
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				categoryLabel.SetBinding(Label.TextProperty, "CatText");
				// No row or column definitions are given, so the label and both buttons share the
				// single cell and are placed by their HorizontalOptions.
				Grid.SetColumn(categoryLabel, 0);
				Grid.SetRow(categoryLabel, 0);
				categoryGrid.Children.Add(categoryLabel);

				// Both buttons use the same image, turned 90 or 270 degrees. This one binds
				// ItemExpanded through ReverseVisibilityConverter, and the other binds it
				// directly.
				var expandButton = new ImageButton {
					Source = "left",
					BackgroundColor = Color.White,
					Rotation = 90,
					HorizontalOptions = LayoutOptions.End,
					WidthRequest = 40
				};
				expandButton.SetBinding(VisualElement.IsVisibleProperty,
					new Binding("ItemExpanded", converter: (IValueConverter)FindResource("ReverseVisibilityConverter")));
				// Both buttons call the same toggle handler, which flips ItemExpanded and rebuilds
				// the list.
				expandButton.Clicked += root.btnHideItems_Clicked;
				categoryGrid.Children.Add(expandButton);

				var collapseButton = new ImageButton {
					Source = "left",
					BackgroundColor = Color.White,
					Rotation = 270,
					HorizontalOptions = LayoutOptions.End,
					WidthRequest = 40
				};
				collapseButton.SetBinding(VisualElement.IsVisibleProperty, "ItemExpanded");
				collapseButton.Clicked += root.btnHideItems_Clicked;
				categoryGrid.Children.Add(collapseButton);
				cellLayout.Children.Add(categoryGrid);

				// Item row
				stackTop.SetBinding(VisualElement.IsVisibleProperty, "IsAItem");
				// stackTop holds the item row, with text column stack1 on the left and image
				// column stack2 on the right; it is hidden on header rows.
				stackTop.Padding = new Thickness(0, 20);
				stackTop.Spacing = 15;
				stackTop.VerticalOptions = LayoutOptions.Center;
				stackTop.Orientation = StackOrientation.Horizontal;
				stackTop.Margin = new Thickness(0);

				stack1.Padding = new Thickness(0);
				stack1.Spacing = 5;
				stack1.HorizontalOptions = LayoutOptions.StartAndExpand;
				stack1.Margin = new Thickness(0);

				stackVegMark.SetBinding(VisualElement.IsVisibleProperty, "IsAItem");
				stackVegMark.Padding = new Thickness(0);
				stackVegMark.Spacing = 10;
				stackVegMark.VerticalOptions = LayoutOptions.Center;
				stackVegMark.Orientation = StackOrientation.Horizontal;
				stackVegMark.Margin = new Thickness(0);

				// The veg and non-veg marks bind the same Vegetarian value, one directly and one
				// through ReverseVisibilityConverter.
				var vegImage = new Image { WidthRequest = 20, HeightRequest = 20, Source = "veg.png" };
				vegImage.SetBinding(VisualElement.IsVisibleProperty, "Vegetarian");
				stackVegMark.Children.Add(vegImage);

				var nonVegImage = new Image { WidthRequest = 20, HeightRequest = 20 };
				nonVegImage.SetBinding(VisualElement.IsVisibleProperty,
					new Binding("Vegetarian", converter: (IValueConverter)FindResource("ReverseVisibilityConverter")));
				nonVegImage.Source = "nonveg.png";
				stackVegMark.Children.Add(nonVegImage);

				var mustTryFrame = new Frame {
					WidthRequest = 50,
					HeightRequest = 20,
					Padding = new Thickness(8, 0),
					BackgroundColor = Color.FromHex("#538CEE"),
					CornerRadius = 3
				};
				// The must-try and chef-special badges sit in stackVegMark next to the veg mark,
				// each bound to its own flag.
				mustTryFrame.SetBinding(VisualElement.IsVisibleProperty, "IsMustTry");
				mustTryFrame.Content = new Label {
					Text = "Must Try",
					FontFamily = "Inter-Light",
					FontSize = 10,
					TextColor = Color.White,
					VerticalTextAlignment = TextAlignment.Center
				};
				stackVegMark.Children.Add(mustTryFrame);

				var chefSpecialFrame = new Frame {
					WidthRequest = 75,
					HeightRequest = 20,
					Padding = new Thickness(8, 0),
					BackgroundColor = Color.FromHex("#E9B501"),
					CornerRadius = 3
				};
				chefSpecialFrame.SetBinding(VisualElement.IsVisibleProperty, "IsChefSpecial");
				chefSpecialFrame.Content = new Label {
					Text = "Chef Special",
					FontFamily = "Inter-Regular",
					FontSize = 10,
					TextColor = Color.White,
					VerticalTextAlignment = TextAlignment.Center
				};
				stackVegMark.Children.Add(chefSpecialFrame);
				stack1.Children.Add(stackVegMark);

				// tagStack sits in stack1 between the mark row and the name, holding the seasonal
				// and spicy tags.
				var tagStack = new StackLayout {
					Padding = new Thickness(0),
					Spacing = 10,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					Orientation = StackOrientation.Horizontal,
					Margin = new Thickness(0)
				};
				tagStack.SetBinding(VisualElement.IsVisibleProperty, "IsAItem");

				var seasonalFrame = new Frame {
					WidthRequest = 50,
					HeightRequest = 20,
					Padding = new Thickness(8, 0),
					HorizontalOptions = LayoutOptions.End,
					IsVisible = false,
					BackgroundColor = Color.FromHex("#E9B501"),
					CornerRadius = 3
				};
				seasonalFrame.Content = new Label {
					Text = "Seasonal",
					FontFamily = "Inter-Regular",
					FontSize = 10,
					TextColor = Color.White,
					VerticalTextAlignment = TextAlignment.Center
				};
				tagStack.Children.Add(seasonalFrame);

				var spicyFrame = new Frame {
					Padding = new Thickness(8, 0),
					WidthRequest = 50
				};
				// The spicy tag's visibility comes from Spicyness through
				// CountToVisibilityConverter.
				spicyFrame.SetBinding(VisualElement.IsVisibleProperty,
					new Binding("Spicyness", converter: (IValueConverter)FindResource("CountToVisibilityConverter")));
				spicyFrame.HeightRequest = 20;
				spicyFrame.HorizontalOptions = LayoutOptions.End;
				spicyFrame.BackgroundColor = Color.FromHex("#E03546");
				spicyFrame.CornerRadius = 3;
				spicyFrame.Content = new Label {
					Text = "Spicy",
					FontFamily = "Inter-Regular",
					FontSize = 10,
					TextColor = Color.White,
					VerticalTextAlignment = TextAlignment.Center
				};
				tagStack.Children.Add(spicyFrame);
				stack1.Children.Add(tagStack);

				var nameLabel = new Label {
					TextColor = Color.FromHex("#282728"),
					FontSize = 15,
					VerticalTextAlignment = TextAlignment.Center,
					FontFamily = "Inter-Bold",
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				nameLabel.SetBinding(Label.TextProperty, "Name");
				stack1.Children.Add(nameLabel);

				var priceLabel = new Label {
					TextColor = Color.Black,
					FontSize = 12,
					HorizontalTextAlignment = TextAlignment.End,
					FontFamily = "Inter-Bold",
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				priceLabel.SetBinding(Label.TextProperty, "PriceText");
				stack1.Children.Add(priceLabel);

				var loyaltyLabel = new Label { Text = "* Loyalty discounts not applicable on this item" };
				// The note's text is fixed; only its visibility depends on DiscountOff, through
				// StringToVisibilityConverter.
				loyaltyLabel.SetBinding(VisualElement.IsVisibleProperty,
					new Binding("DiscountOff", converter: (IValueConverter)FindResource("StringToVisibilityConverter")));
				loyaltyLabel.TextColor = Color.FromHex("#EF4F5F");
				loyaltyLabel.FontSize = 10;
				loyaltyLabel.HorizontalTextAlignment = TextAlignment.Start;
				loyaltyLabel.FontFamily = "Inter-Italic";
				loyaltyLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
				stack1.Children.Add(loyaltyLabel);

				// Long descriptions are cut to three lines and end with truncation.
				var descriptionLabel = new Label {
					TextColor = Color.FromHex("#4F4F4F"),
					MaxLines = 3,
					LineBreakMode = LineBreakMode.TailTruncation,
					FontSize = 12,
					VerticalTextAlignment = TextAlignment.Start,
					FontFamily = "Inter-Bold",
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				descriptionLabel.SetBinding(Label.TextProperty, "Description");
				stack1.Children.Add(descriptionLabel);
				stackTop.Children.Add(stack1);

				stack2.Padding = new Thickness(0);
				stack2.Spacing = 5;
				stack2.HorizontalOptions = LayoutOptions.End;
				stack2.Margin = new Thickness(0);

				var imageFrame = new Frame {
					CornerRadius = 20,
					BackgroundColor = Color.White,
					HasShadow = false,
					Padding = new Thickness(0),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				};
				var itemImage = new Image {
					WidthRequest = 120,
					HeightRequest = 120,
					Aspect = Aspect.AspectFill,
					Margin = new Thickness(0),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				};
				itemImage.SetBinding(Image.SourceProperty, "ImagePath");
				imageFrame.Content = itemImage;
				stack2.Children.Add(imageFrame);

				var orderCountButton = new Button {
					HorizontalOptions = LayoutOptions.End,
					Margin = new Thickness(0, -125, 0, 0),
					VerticalOptions = LayoutOptions.Start,
					BorderWidth = 0,
					FontSize = 14,
					Padding = new Thickness(0)
				};
				// Colors follow OrderItems.Count, but the text follows OrderItemsCount, which
				// AddOrderCountButton sets to the summed quantity. The two can differ: one order
				// line with quantity 3 gives Count 1 and the text 3.
				orderCountButton.SetBinding(VisualElement.BackgroundColorProperty,
					new Binding("OrderItems.Count", converter: (IValueConverter)FindResource("CountToGreenColorConverter")));
				orderCountButton.SetBinding(Button.TextColorProperty,
					new Binding("OrderItems.Count", converter: (IValueConverter)FindResource("CountToWhiteColorConverter")));
				orderCountButton.WidthRequest = 36;
				orderCountButton.HeightRequest = 36;
				// Width and height of 36 with a corner radius of 18 make the badge a circle.
				orderCountButton.CornerRadius = 18;
				orderCountButton.SetBinding(Button.TextProperty, "OrderItemsCount");
				stack2.Children.Add(orderCountButton);

				// The ADD frame has no gesture recognizer attached here.
				var addFrame = new Frame {
					CornerRadius = 10,
					Padding = new Thickness(30, 10),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
					BorderColor = Color.FromHex("#EF4F5F"),
					Margin = new Thickness(0, 60, 0, 0),
					BackgroundColor = Color.FromHex("#FFF0F2")
				};
				addFrame.Content = new Label {
					Text = "ADD",
					TextColor = Color.FromHex("#EF4F5F"),
					FontFamily = "Inter-Bold"
				};
				stack2.Children.Add(addFrame);
				stackTop.Children.Add(stack2);
				cellLayout.Children.Add(stackTop);

				// The separator shows only under items.
				var separator = new BoxView { Margin = new Thickness(-20, 0) };
				separator.SetBinding(VisualElement.IsVisibleProperty, "IsAItem");
				cellLayout.Children.Add(separator);

				// This 20-high spacer shows on rows whose ItemExpanded is true, which TabBarView
				// sets on headers of categories whose items are hidden.
				var expandedSpacer = new BoxView { HeightRequest = 20, Margin = new Thickness(-20, 0) };
				expandedSpacer.SetBinding(VisualElement.IsVisibleProperty, "ItemExpanded");
				cellLayout.Children.Add(expandedSpacer);

				viewCell.View = cellLayout;
				return viewCell;
			}

			/// <summary>
			/// Returns the first matching resource from the VisualElements in parentValues, then
			/// falls back to the application resources. A missing key throws KeyNotFoundException
			/// while the cell is being built.
			/// </summary>
			private object FindResource(string key) {
				foreach (object parent in parentValues) {
					if (parent is VisualElement element && element.Resources.TryGetValue(key, out object value))
						return value;
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
					return appValue;
				throw new KeyNotFoundException("StaticResource not found for key " + key);
			}
		}
	}
}
