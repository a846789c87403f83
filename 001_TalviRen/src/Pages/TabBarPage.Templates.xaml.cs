/*
 * Builds the row templates of the tab bar page's lists in code. JoinTemplates gives each list a
 * DataTemplate. For the menu list, the factory creates a fresh MenuRowTemplate for each realized
 * cell and sets the page as its root. LoadDataTemplate then builds one ViewCell that can show
 * either a category header or a dish, turning its parts on and off through bindings on the row
 * object. Taps go to the page's handler, and the arrow buttons go to a command on the binding
 * context of the element named TabPage. Converters are looked up by key, first in the page's
 * resources and then in the application's.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TalviRen.Pages {

    public partial class TabBarPage : ContentPage {

        /// <summary>
        /// Gives the page's lists their row templates, which the partial files of this page build in code.
        /// </summary>
        void JoinTemplates() {
            // The factory runs once for each cell the list realizes, so every menu row gets its
            // own MenuRowTemplate. root must be set in the initializer, because LoadDataTemplate
            // reads it while wiring the tap handler and the command bindings.
            listMenu.ItemTemplate = new DataTemplate(() => new MenuRowTemplate { root = this }.LoadDataTemplate());
            TopVerticalOffers.ItemTemplate = CreateVoucherTemplate();
            listTrending.ItemTemplate = CreateTrendingItemTemplate();
            // This list and the outlet list below follow the same pattern as the menu list: a new
            // helper per cell, with the page as root.
            listTopCategories.ItemTemplate = new DataTemplate(() => new TopCategoryTemplate { root = this }.LoadDataTemplate());
            listNewOutlets.ItemTemplate = new DataTemplate(() => new OutletTemplate { root = this }.LoadDataTemplate());
            listUpcoming.ItemTemplate = CreateUpcomingItemTemplate();
            listMenuBrowse.ItemTemplate = CreateMenuBrowseTemplate();
        }

        private sealed partial class MenuRowTemplate {
            /// <summary>
            /// The page that owns the cell. Its tap handler, its element named TabPage and its
            /// resources are all reached through this field, so it must be set before
            /// LoadDataTemplate runs.
            /// </summary>
            internal TabBarPage root;

            /// <summary>
            /// Returns a ViewCell whose content is a vertical stack: a hidden Id label, a category
            /// header grid, the dish grid stackTop, then a separator and a spacer. The IsACategory,
            /// IsAItem and ItemExpanded bindings decide which parts show for each row, so one
            /// template serves both kinds of row.
            /// </summary>
            internal object LoadDataTemplate() {
                var viewCell = new ViewCell();
                // Each cell gets its own name scope, so the four names registered below stay
                // unique within a cell even though every cell registers the same names.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(viewCell, nameScope);

                var stackTop = new Grid();
                var stack1 = new StackLayout();
                var stackVegMark = new StackLayout();
                var stack2 = new StackLayout();

                nameScope.RegisterName("stackTop", stackTop);
                // StyleId is filled with the element's name only when it is still null, so an id
                // set earlier is kept.
                if (stackTop.StyleId == null) {
                    stackTop.StyleId = "stackTop";
                }
                nameScope.RegisterName("stack1", stack1);
                if (stack1.StyleId == null) {
                    stack1.StyleId = "stack1";
                }
                nameScope.RegisterName("stackVegMark", stackVegMark);
                if (stackVegMark.StyleId == null) {
                    stackVegMark.StyleId = "stackVegMark";
                }
                nameScope.RegisterName("stack2", stack2);
                if (stack2.StyleId == null) {
                    stack2.StyleId = "stack2";
                }

                // Every cell subscribes to the same page method, so one handler receives taps from
                // all rows and has to tell them apart by the tapped item.
                viewCell.Tapped += root.ViewCell_Tapped;

                var cellLayout = new StackLayout {
                    Padding = new Thickness(20, 0),
                    Spacing = 2,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };

                // This label is never shown; it only carries the row's Id inside the cell's visual
                // tree, as the hidden MenuCategoryID label does in the header.
                var idLabel = new Label { IsVisible = false };
                idLabel.SetBinding(Label.TextProperty, new Binding("Id"));
                cellLayout.Children.Add(idLabel);

                // Category header
                var categoryGrid = new Grid {
                    Padding = new Thickness(0, 8),
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Shown only for rows flagged IsACategory; dish rows hide this grid and show
                // stackTop instead.
                categoryGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsACategory"));

                var menuCategoryIdLabel = new Label { IsVisible = false };
                menuCategoryIdLabel.SetBinding(Label.TextProperty, new Binding("MenuCategoryID"));
                categoryGrid.Children.Add(menuCategoryIdLabel);

                var categoryLabel = new Label {
                    TextColor = Color.FromHex("#282728"),
                    FontSize = 15,
                    FontFamily = "Inter-Bold",
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                categoryLabel.SetBinding(Label.TextProperty, new Binding("CatText"));
                Grid.SetColumn(categoryLabel, 0);
                Grid.SetRow(categoryLabel, 0);
                categoryGrid.Children.Add(categoryLabel);

                var expandButton = new ImageButton {
                    Source = ImageSource.FromFile("left"),
                    BackgroundColor = Color.White,
                    Rotation = 90,
                    HorizontalOptions = LayoutOptions.End,
                    WidthRequest = 40
                };
                // Both buttons use the same arrow image, rotated 90 degrees here and 270 for the
                // other. This one binds ItemExpanded through ReverseVisibilityConverter and the
                // other binds it directly, so one flag drives both buttons.
                expandButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ItemExpanded", converter: FindConverter("ReverseVisibilityConverter")));
                // The binding source is looked up by name on the page when the cell is built. The
                // command parameter "." passes the whole row object, so the command receives the
                // category that was tapped.
                expandButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.HideItemClicked", source: root.FindByName("TabPage")));
                expandButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                categoryGrid.Children.Add(expandButton);

                var collapseButton = new ImageButton {
                    Source = ImageSource.FromFile("left"),
                    BackgroundColor = Color.White,
                    Rotation = 270,
                    HorizontalOptions = LayoutOptions.End,
                    WidthRequest = 40
                };
                collapseButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ItemExpanded"));
                collapseButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.HideItemClicked", source: root.FindByName("TabPage")));
                collapseButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                categoryGrid.Children.Add(collapseButton);

                cellLayout.Children.Add(categoryGrid);

                // Menu item
                stackTop.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAItem"));
                // The two star columns split the width left after the 15 of column spacing in a 3
                // to 2 ratio. On a 335-wide grid, 320 remains, giving the text column 192 and the
                // image column 128.
                stackTop.ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                };
                stackTop.Padding = new Thickness(0, 20);
                stackTop.ColumnSpacing = 15;
                stackTop.VerticalOptions = LayoutOptions.Center;
                stackTop.Margin = new Thickness(0);

                Grid.SetColumn(stack1, 0);
                stack1.Padding = new Thickness(0);
                stack1.Spacing = 5;
                stack1.HorizontalOptions = LayoutOptions.StartAndExpand;
                stack1.Margin = new Thickness(0);

                stackVegMark.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAItem"));
                stackVegMark.Padding = new Thickness(0);
                stackVegMark.Spacing = 10;
                stackVegMark.VerticalOptions = LayoutOptions.Center;
                stackVegMark.Orientation = StackOrientation.Horizontal;
                stackVegMark.Margin = new Thickness(0);

                // The veg and nonVeg icons read the same Vegetarian flag, the second through
                // ReverseVisibilityConverter, so a single value decides which mark the row shows.
                var veg = new Image { WidthRequest = 20, HeightRequest = 20 };
                veg.SetBinding(VisualElement.IsVisibleProperty, new Binding("Vegetarian"));
                veg.Source = ImageSource.FromFile("veg.png");
                stackVegMark.Children.Add(veg);

                var nonVeg = new Image { WidthRequest = 20, HeightRequest = 20 };
                nonVeg.SetBinding(VisualElement.IsVisibleProperty, new Binding("Vegetarian", converter: FindConverter("ReverseVisibilityConverter")));
                nonVeg.Source = ImageSource.FromFile("nonveg.png");
                stackVegMark.Children.Add(nonVeg);

                // Each badge frame is bound to its own flag on the row: IsMustTry here,
                // IsChefSpecial for the next one.
                var mustTryFrame = new Frame {
                    WidthRequest = 50,
                    HeightRequest = 20,
                    Padding = new Thickness(8, 0),
                    BackgroundColor = Color.FromHex("#538CEE"),
                    CornerRadius = 3
                };
                mustTryFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsMustTry"));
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
                chefSpecialFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsChefSpecial"));
                chefSpecialFrame.Content = new Label {
                    Text = "Chef Special",
                    FontFamily = "Inter-Regular",
                    FontSize = 10,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center
                };
                stackVegMark.Children.Add(chefSpecialFrame);

                stack1.Children.Add(stackVegMark);

                var tagStack = new StackLayout {
                    Padding = new Thickness(0),
                    Spacing = 10,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0)
                };
                tagStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAItem"));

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
                // The Spicyness value decides this badge through CountToVisibilityConverter rather
                // than through a boolean flag.
                spicyFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("Spicyness", converter: FindConverter("CountToVisibilityConverter")));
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
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                stack1.Children.Add(nameLabel);

                var priceLabel = new Label {
                    TextColor = Color.Black,
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontFamily = "Inter-Bold",
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                priceLabel.SetBinding(Label.TextProperty, new Binding("PriceText"));
                stack1.Children.Add(priceLabel);

                var loyaltyLabel = new Label { Text = "* Loyalty discounts not applicable on this item" };
                // The warning text is fixed; only its visibility follows the DiscountOff string,
                // through StringToVisibilityConverter.
                loyaltyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiscountOff", converter: FindConverter("StringToVisibilityConverter")));
                loyaltyLabel.TextColor = Color.FromHex("#EF4F5F");
                loyaltyLabel.FontSize = 10;
                loyaltyLabel.HorizontalTextAlignment = TextAlignment.Start;
                loyaltyLabel.FontFamily = "Inter-Italic";
                loyaltyLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                stack1.Children.Add(loyaltyLabel);

                // Long descriptions are cut after three lines with tail truncation, which keeps
                // row heights bounded.
                var descriptionLabel = new Label {
                    TextColor = Color.FromHex("#4F4F4F"),
                    MaxLines = 3,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 12,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontFamily = "Inter-Bold",
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                stack1.Children.Add(descriptionLabel);

                stackTop.Children.Add(stack1);

                Grid.SetColumn(stack2, 1);
                stack2.Padding = new Thickness(0);
                stack2.Spacing = 5;
                stack2.HorizontalOptions = LayoutOptions.End;
                stack2.Margin = new Thickness(0);

                var menuItemImage = new Frame {
                    CornerRadius = 20,
                    BackgroundColor = Color.White,
                    HasShadow = false,
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The CachedImage loads the ImagePath source into a fixed 120 by 120 box, cropping
                // with AspectFill rather than stretching.
                var cachedImage = new CachedImage {
                    WidthRequest = 120,
                    HeightRequest = 120,
                    Aspect = Aspect.AspectFill,
                    Margin = new Thickness(0)
                };
                cachedImage.SetBinding(CachedImage.SourceProperty, new Binding("ImagePath"));
                cachedImage.VerticalOptions = LayoutOptions.Center;
                cachedImage.HorizontalOptions = LayoutOptions.Center;
                menuItemImage.Content = cachedImage;
                stack2.Children.Add(menuItemImage);

                // The top margin of -125 is larger than the 120-high image plus the stack spacing
                // of 5. So the round count badge is drawn up over the image instead of below it.
                var orderCountButton = new Button {
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, -125, 0, 0),
                    VerticalOptions = LayoutOptions.Start,
                    BorderWidth = 0,
                    FontSize = 14,
                    Padding = new Thickness(0)
                };
                // Both colours come from OrderItems.Count through converters, while the text comes
                // from OrderItemsCount, so the badge's look and its number are bound to different
                // properties.
                orderCountButton.SetBinding(VisualElement.BackgroundColorProperty, new Binding("OrderItems.Count", converter: FindConverter("CountToGreenColorConverter")));
                orderCountButton.SetBinding(Button.TextColorProperty, new Binding("OrderItems.Count", converter: FindConverter("CountToWhiteColorConverter")));
                orderCountButton.WidthRequest = 36;
                orderCountButton.HeightRequest = 36;
                // A corner radius of 18, half the 36 width and height, makes the button a circle.
                orderCountButton.CornerRadius = 18;
                orderCountButton.SetBinding(Button.TextProperty, new Binding("OrderItemsCount"));
                stack2.Children.Add(orderCountButton);

                // The top margin of 60 puts this frame below the count badge's box within the
                // image column's stack.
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

                // The margin of -20 on each side cancels the cell's horizontal padding of 20, so
                // the separator spans the full row width; it shows only under dish rows.
                var itemSeparator = new BoxView { Margin = new Thickness(-20, 0) };
                itemSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAItem"));
                cellLayout.Children.Add(itemSeparator);

                // Shown while ItemExpanded is true, this adds 20 of height across the full row
                // width, again widened by the -20 margins.
                var expandedSpacer = new BoxView();
                expandedSpacer.SetBinding(VisualElement.IsVisibleProperty, new Binding("ItemExpanded"));
                expandedSpacer.HeightRequest = 20;
                expandedSpacer.Margin = new Thickness(-20, 0);
                cellLayout.Children.Add(expandedSpacer);

                viewCell.View = cellLayout;
                return viewCell;
            }

            /// <summary>
            /// Looks the key up in the page's own resources first and, when it is absent there, in
            /// the application's resources. The result is cast to IValueConverter, so the key must
            /// name a converter.
            /// </summary>
            private IValueConverter FindConverter(string key) {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return (IValueConverter)value;
                return (IValueConverter)Application.Current.Resources[key];
            }
        }
    }
}
