/*
 * Shows the cities of the state passed to the constructor, each with its outlet count, and opens
 * that city's outlet page or the outlet search on tap. Each appearance filters the shared
 * StaticFields.AllOutlets list, loading it first if it is null or empty. It then orders and groups
 * the outlets by city and binds the rows to cityList. All three tap handlers share one _tapCount
 * counter.
 */
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Helper;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;
using OneSignalSDK.Xamarin;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using Xamarin.Essentials;

namespace TalviRen.MenuPages
{
	public class PageTypeGroup : List<StoreInfo>
	{
		public string Title { get; set; }
		public string ShortName { get; set; }

		public PageTypeGroup(string title, string shortName)
		{
			Title = title;
			ShortName = shortName;
		}

		public List<PageTypeGroup> All { get; set; }

	}

	public class StateListData
	{
		public string StateName { get; set; }
		public string DetailText { get; set; }
	}
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectOutletCitiesPage : ContentPage
	{
		int _tapCount = 0;

		StoreInfoHelper storeInfoHelper = new StoreInfoHelper();

		string _stateName = "";
		public SelectOutletCitiesPage(string stateName)
		{
			InitializeComponent();
			_stateName = stateName;
			Title = _stateName;
		}

		protected override async void OnAppearing()
		{
			var cityItems = new List<CityListData>();

			// Later appearances reuse the loaded list rather than fetching again.
			if (StaticFields.AllOutlets == null || StaticFields.AllOutlets.Count == 0)
				StaticFields.AllOutlets = await storeInfoHelper.GetMultiStores(28);

			// Outlets with an empty City or State are skipped, and each group holds the city name
			// once per outlet, so three outlets in city A give a group of three entries.
			var citiesGrouped = StaticFields.AllOutlets.Where(x => !string.IsNullOrEmpty(x.City) && !string.IsNullOrEmpty(x.State) && x.State == _stateName).OrderBy(x => x.City).GroupBy(x => x.City, x => x.City);

			foreach (var cityGroup in citiesGrouped)
			{
				var cityItem = new CityListData { CityName = cityGroup.First() };
				var outletsCount = cityGroup.Count();
				cityItem.DetailText = $"{outletsCount} outlets";

				cityItems.Add(cityItem);
			}

			cityList.ItemsSource = cityItems;

			base.OnAppearing();
		}

		async void cityList_ItemTapped(object sender, ItemTappedEventArgs e)
		{

			_tapCount++;
			// A second tap while the earlier push is still awaited raises the count to 2 and is
			// dropped, which also resets the counter to 0.
			if (_tapCount > 1)
			{
				_tapCount = 0;
				return;
			}

			CityListData SelectedCity = e.Item as CityListData;

			await Navigation.PushAsync(new SelectCurrentOutletPage(SelectedCity.CityName));
			_tapCount = 0;

		}

		async void SearchBar_Focused(object sender, FocusEventArgs e)
		{
			// Because the counter is shared, a focus while another handler's push is still pending
			// is dropped.
			_tapCount++;
			if (_tapCount > 1)
			{
				_tapCount = 0;
				return;
			}
			await Navigation.PushAsync(new SearchOutlet());
			_tapCount = 0;
		}

		private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			_tapCount++;
			if (_tapCount > 1)
			{
				_tapCount = 0;
				return;
			}
			// Reset once navigated so the next tap here is not dropped.
			await Navigation.PushAsync(new SearchOutlet());
			_tapCount = 0;
		}
	}

	public class CityListData
	{
		public string CityName { get; set; }
		public string DetailText { get; set; }
	}
}
