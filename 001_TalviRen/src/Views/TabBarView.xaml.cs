/*
 * Builds a tabbed home screen with Home, Menu and Info sections, all held in one view that
 * switches which sections are visible. The constructor first fills the home content (voucher
 * carousel, trending and best-seller rows, category grid, loyalty stamps) from the shared
 * `StaticFields` data and binds the view model. It then wires tap handlers and `MessagingCenter`
 * subscriptions that keep store info and totals up to date. Each tab handler hides the other
 * sections, updates the tab icons and label colours, and sets `viewModel.TabPosition`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalviRen.CustomModels;
using TalviRen.Helper;
using TalviRen.MenuPages;
using TalviRen.UserPages;
using TalviRen.ViewModels;
using OD.Data;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace TalviRen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabBarView : ContentView
    {
		Order activeOrder = null;

		/// <summary>
		/// Becomes the `BindingContext` only at the end of `FirstLoading`, after `TabPosition` and
		/// the home content have been set up.
		/// </summary>
		TabBarPageViewModel viewModel = new TabBarPageViewModel();
		int _tapCount = 0;

		List<MenuModel> HiddenModel = new List<MenuModel>();
		ViewCell lastCell;

        public TabBarView()
		{
			InitializeComponent();
			FirstLoading();
			SecondLoading();
		}

		void FirstLoading()
        {
			viewModel.TabPosition = 0;
			UpdateStoreInfo();
			addImages();
			AddTrendingItems();
			AddCategories();
			addLoyaltyStamp();
			BindingContext = viewModel;
		}

		void SecondLoading()
        {
			viewModel.MenuCarFrameMargin = new Thickness(0, -30, 0, 30);
			listMenu.ItemsSource = StaticFields.menuModel;
			listMenuCats.ItemsSource = MenuCatHelper.MenuCategories;
			BrowseMenuFrame.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => BrowseMenuFrameClicked())
			});
			frameCheckOut.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(async () => await basketClicked())
			});
			frameActiveOrders.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => gotoOrderDetailPage())
			});
			frameOffline.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => callStore())
			});
			StaticFields.Deliverytype = "d";

			// Subscriptions are keyed by sender type, so the same "OutletChanged" message from
			// three different pages reaches one shared handler.
			MessagingCenter.Subscribe<BasketPage, OD.Data.MenuItem>(this, "EditOrderItem", UpdateTotalFromBasketPage);
			MessagingCenter.Subscribe<OptionsModalPageView, OD.Data.MenuItem>(this, "AddOrderItem", UpdateTotalFromModelPage);
			MessagingCenter.Subscribe<SelectCurrentOutletPage, int>(this, "OutletChanged", UpdateStoreInfoOultLetPagePage);
			MessagingCenter.Subscribe<SearchOutlet, int>(this, "OutletChanged", UpdateStoreInfoOultLetPagePage);
			MessagingCenter.Subscribe<SelectAnotherOutlet, int>(this, "OutletChanged", UpdateStoreInfoOultLetPagePage);
		}

		#region Tab View
		/// <summary>
		/// Keeps the top spacer transparent until the scroll passes 213, then grows its top padding
		/// one unit per scrolled unit up to 10. For example, ScrollY 218 gives padding 5, and
		/// anything from 223 up stays at 10.
		/// </summary>
		void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
		{
			if (e.ScrollY < 213)
			{
				spaceFrame.Padding = new Thickness(0, 0, 0, 0);
				spaceFrame.BackgroundColor = Color.Transparent;
				return;
			}
			if (e.ScrollY >= 213 && e.ScrollY < 223)
			{
				spaceFrame.Padding = new Thickness(0, e.ScrollY - 213, 0, 0);
				spaceFrame.BackgroundColor = Color.White;
				return;
			}
			spaceFrame.Padding = new Thickness(0, 10, 0, 0);
			spaceFrame.BackgroundColor = Color.White;
		}

		void addImages()
        {
			TopVerticalOffers.ItemsSource = StaticFields.VoucherCodes;

			// Advances the carousel every six seconds and wraps to the first item, so with 4
			// vouchers position 3 moves to 0. Returning true keeps the timer running. The count
			// check stops a modulo by zero while the list is empty.
			Device.StartTimer(TimeSpan.FromSeconds(6), () =>
			{
				if (StaticFields.VoucherCodes.Count > 0)
					TopVerticalOffers.Position = (TopVerticalOffers.Position + 1) % StaticFields.VoucherCodes.Count; // because the carousel position starts at 0
				return true;
			});
		}

		/// <summary>
		/// Counts the customer's non-cancelled orders that reach the store's loyalty minimum, which
		/// is treated as 0 when it is null.
		/// </summary>
		void addLoyaltyStamp()
        {
			var minAmt = StaticFields.CurrentStoreInfo.LoyaltyMinimumAmount ?? 0;
			var ValidOrders = StaticFields.CurrentCustomer.Orders.Where(x => x.Cancelled == false && x.OrderTotal >= minAmt).Count();
			// Folds the count into a five-stamp cycle, so 7 qualifying orders becomes 2. Any count
			// of 5 or more therefore lands in the range 0–4, and every case is covered by the
			// switch.
			if (ValidOrders > 4)
            {
				ValidOrders %= 5;
            }
			// Picks the discount whose `OrderCount` matches the position in the cycle. If no
			// discount matches, this is null.
			StaticFields.CurrentDiscount = StaticFields.CurrentStoreInfo.Discounts.FirstOrDefault(x => x.OrderCount == ValidOrders);
			// Fills the first n+1 stamp frames and shows the marker on stamp n+1. For example, 2
			// qualifying orders colours frames 1–3 and shows `startLoyalty3`.
			switch (ValidOrders)
            {
				case 0:
					frameLoyalty1.BackgroundColor = Color.FromHex("1A2155");
					startLoyalty1.IsVisible = true;
					break;
				case 1:
					frameLoyalty1.BackgroundColor = Color.FromHex("1A2155");
					frameLoyalty2.BackgroundColor = Color.FromHex("1A2155");
					startLoyalty2.IsVisible = true;
					break;
				case 2:
					frameLoyalty1.BackgroundColor = Color.FromHex("1A2155");
					frameLoyalty2.BackgroundColor = Color.FromHex("1A2155");
					frameLoyalty3.BackgroundColor = Color.FromHex("1A2155");
					startLoyalty3.IsVisible = true;
					break;
				case 3:
					frameLoyalty1.BackgroundColor = Color.FromHex("1A2155");
					frameLoyalty2.BackgroundColor = Color.FromHex("1A2155");
					frameLoyalty3.BackgroundColor = Color.FromHex("1A2155");
					frameLoyalty4.BackgroundColor = Color.FromHex("1A2155");
					startLoyalty4.IsVisible = true;
					break;
				case 4:
					frameLoyalty1.BackgroundColor = Color.FromHex("1A2155");
					frameLoyalty2.BackgroundColor = Color.FromHex("1A2155");
					frameLoyalty3.BackgroundColor = Color.FromHex("1A2155");
					frameLoyalty4.BackgroundColor = Color.FromHex("1A2155");
					frameLoyalty5.BackgroundColor = Color.FromHex("1A2155");
					startLoyalty5.IsVisible = true;
					break;
			}
		}

		void AddTrendingItems()
        {
			// Trending Items
			var Seasonal = StaticFields.menuModel.Where(x => x.IsSeasonal == true && x.IsAItem);
			// The query is evaluated again for each loop. The top row gets the three lowest Ids
			// and the bottom row the three highest, so with fewer than six seasonal items the rows
			// overlap. With 4 items, the top row shows Ids 1, 2, 3 and the bottom row shows 4, 3,
			// 2.
			foreach (var item in Seasonal.OrderBy(x => x.Id).Take(3))
			{
				TrendingItemsTopRow.Children.Add(new TrendingItemsView(item));
			}

			foreach (var item in Seasonal.OrderByDescending(x => x.Id).Take(3))
			{
				TrendingItemsBottomRow.Children.Add(new TrendingItemsView(item));
			}
			// Best Seller
			var Recommended = StaticFields.menuModel.Where(x => x.IsRecommended == true && x.IsAItem);
			// Adds every recommended item with no cap, in ascending Id order.
			foreach (var item in Recommended.OrderBy(x => x.Id))
			{
				stackBestSeller.Children.Add(new BestSellerView(item));
			}

		}

		/// <summary>
		/// Lays the categories out three per line, and each one takes two grid rows: the image in
		/// `row` and its label in `row + 1`. For example, the fifth category goes to column 1, row
		/// 2, with its label in row 3.
		/// </summary>
		void AddCategories()
        {
			int column = 0, row = 0;
			foreach (var item in StaticFields.topCategories)
			{
				if (column == 3)
				{
					column = 0;
					row += 2;
				}
				var categoryImage = new Image
				{
					Source = ImageSource.FromUri(new Uri(item.ImagePath)),
					Margin = new Thickness(0),
					Aspect = Aspect.AspectFill
				};
				var frame = new Frame()
				{
					Margin = new Thickness(8, 5, 15, 10),
					Padding = new Thickness(0),
					CornerRadius = 100,
					HeightRequest = 100,
					WidthRequest = 100,
					Content = categoryImage,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				var label = new Label()
				{
					Text = item.Name,
					Margin = new Thickness(0, -15, 0, 15),
					TextColor = Color.FromHex("1A2155"),
					FontFamily = "Inter-Medium",
					FontSize = 12
				};
				var tapGestureRecog = new TapGestureRecognizer();
				// Each lambda captures its own loop `item`, so each tap opens that category's Ids.
				tapGestureRecog.Tapped += (s, e) =>
				{
					GoToMenuFromCategory(item.CategoryIds);
				};
				frame.GestureRecognizers.Add(tapGestureRecog);
				gridCategories.Children.Add(frame, column, row);
				// The post-increment moves to the next column only after the label has been placed
				// under its image.
				gridCategories.Children.Add(label, column++, row + 1);
			}
		}

		/// <summary>
		/// Replaces any earlier category menu with a fresh `MenuView` for these category Ids, then
		/// shows only the category-wise section.
		/// </summary>
		void GoToMenuFromCategory(string cats)
        {
			catItemsview.Children.Clear();
			catItemsview.Children.Add(new MenuView(cats));
			BrowseMenuFrame.IsVisible = false;
			listMenu.IsVisible = false;
			stackMenuCatsWise.IsVisible = true;
			homeView.IsVisible = false;
		}
        #endregion

        #region Tab Bar View
        /// <summary>
        /// Each tab handler leaves exactly one content section visible. The Menu tab is the
        /// exception: it shows both the browse frame and the full menu list.
        /// </summary>
        void HomeTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			BrowseMenuFrame.IsVisible = false;
			infoView.IsVisible = false;
			listMenu.IsVisible = false;
			stackMenuCatsWise.IsVisible = false;
			homeView.IsVisible = true;
			viewModel.TabPosition = 0;
			tabImageMenu.Source = ImageSource.FromFile("menudark.png");
			tabImageInfo.Source = ImageSource.FromFile("infolight.png");

			tabLabelHome.TextColor = Color.FromHex("1A2155");
			tabLabelMenu.TextColor = Color.Gray;
			tabLabelInfo.TextColor = Color.Gray;
		}

		void MenuTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			homeView.IsVisible = false;
			stackMenuCatsWise.IsVisible = false;
			BrowseMenuFrame.IsVisible = true;
			infoView.IsVisible = false;
			listMenu.IsVisible = true;
			viewModel.TabPosition = 1;
			tabImageMenu.Source = ImageSource.FromFile("menulight.png");
			tabImageInfo.Source = ImageSource.FromFile("infolight.png");

			tabLabelHome.TextColor = Color.Gray;
			tabLabelMenu.TextColor = Color.FromHex("1A2155");
			tabLabelInfo.TextColor = Color.Gray;
		}

		void InfoTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			homeView.IsVisible = false;
			stackMenuCatsWise.IsVisible = false;
			BrowseMenuFrame.IsVisible = false;
			listMenu.IsVisible = false;
			infoView.IsVisible = true;
			// `TabPosition` uses 3 for Info here, not 2.
			viewModel.TabPosition = 3;
			tabImageMenu.Source = ImageSource.FromFile("menudark.png");
			tabImageInfo.Source = ImageSource.FromFile("infodark.png");

			tabLabelHome.TextColor = Color.Gray;
			tabLabelMenu.TextColor = Color.Gray;
			tabLabelInfo.TextColor = Color.FromHex("1A2155");
		}
        #endregion
    }
}
