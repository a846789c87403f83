/*
 * Calls the app's helpers, converters and map service directly against the stub servers and checks
 * the results with the app's own model types. Tests that read or change StaticFields or the
 * selected-outlet preference run inside KeepingAppState. It snapshots every writable public static
 * field of StaticFields and that preference, then writes them back when the test ends, even on
 * failure. DeviceState is not part of the snapshot, so a test that changes location or permission
 * restores those in its own finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OD.Data;
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Helper;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TalviRen.Tests
{
    /// <summary>
    /// The helpers' rules against the stub API, with the app's own models. StaticFields is the app's state, so
    /// these run one at a time with the in-process app of CallerPageTests and give it back as they found it.
    /// </summary>
    [Collection(InProcessPhone.Name)]
    public class HelperRuleTests
    {
        static async Task KeepingAppState(Func<Task> test)
        {
            // Constants and readonly fields are left out because they cannot be written back;
            // every other public static field is captured.
            var fields = typeof(StaticFields).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => !f.IsLiteral && !f.IsInitOnly).ToArray();
            var values = fields.Select(f => f.GetValue(null)).ToArray();
            var storeId = Preferences.Get("SelectedStoreId", 0);
            try
            {
                await test();
            }
            finally
            {
                // Runs whether the test passed or threw, so the next test in the collection starts
                // from the same state.
                for (int i = 0; i < fields.Length; i++)
                {
                    fields[i].SetValue(null, values[i]);
                }
                Preferences.Set("SelectedStoreId", storeId);
            }
        }

        [Fact]
        public Task Outlets_split_into_open_and_upcoming_and_the_nearest_becomes_current_once_location_is_allowed() => KeepingAppState(async () =>
        {
            var open = await new StoreInfoHelper().GetMultiStores(28);
            // Outlets 101 to 104 come back as open, while the call puts 105 into upComingOutlets.
            Assert.Equal(new[] { 101, 102, 103, 104 }, open.Select(x => x.ID));
            Assert.Equal(105, Assert.Single(StaticFields.upComingOutlets).ID);

            // Outlet 101 is made current, the outlet list is cleared and the attempt count is
            // zeroed, so GetLocation starts from a known state.
            StaticFields.CurrentStoreInfo = await new StoreInfoHelper().GetStoreInfo(101);
            StaticFields.AllOutlets = null;
            StaticFields.locationAttempts = 0;
            // The new point lies east of the collection's usual location, and outlet 104 is
            // expected to be the nearest to it.
            DeviceState.Location = new Location(30.70, 76.85);
            DeviceState.LocationPermissionGranted = false;
            try
            {
                await new LocationHelper().GetLocation();
                await new LocationHelper().GetLocation();
                // Without permission each call counts one attempt and leaves the current outlet
                // alone.
                Assert.Equal(2, StaticFields.locationAttempts);
                Assert.Equal(101, StaticFields.CurrentStoreInfo.ID);

                DeviceState.LocationPermissionGranted = true;
                await new LocationHelper().GetLocation();
                // Once permission is granted, the nearest outlet, 104, replaces 101, is saved as
                // SelectedStoreId and sets the flag for the outlet-changed message.
                Assert.Equal(104, StaticFields.CurrentStoreInfo.ID);
                Assert.Equal(104, Preferences.Get("SelectedStoreId", 0));
                Assert.True(StaticFields.showOutletChangedMessage);
                // Distances are filled in on AllOutlets, and outlet 101 is more than 10 away from
                // the new point.
                Assert.True(StaticFields.AllOutlets.Single(x => x.ID == 101).DistanceFromCurrentLocation > 10);
            }
            finally
            {
                // Restores the location and permission that InProcessPhone set up, which
                // KeepingAppState does not cover.
                DeviceState.Location = new Location(30.7105, 76.72);
                DeviceState.LocationPermissionGranted = true;
            }
        });

        [Fact]
        public Task A_voucher_is_found_by_its_code_for_the_outlets_chain_and_an_unknown_code_is_null() => KeepingAppState(async () =>
        {
            StaticFields.CurrentStoreInfo = new StoreInfo { ID = 102 };
            // The padded lower-case code still finds FLAT50, so the lookup trims the code and
            // ignores case.
            var voucher = await new VoucherPostHelper().GetVoucher(" flat50 ");
            Assert.Equal(50, voucher.VoucherCodeDiscount);
            Assert.Equal(300, voucher.MinOrderAmount);
            // An unknown code gives null rather than an error.
            Assert.Null(await new VoucherPostHelper().GetVoucher("NOSUCHCODE"));
        });

        [Fact]
        public void A_restricted_area_holds_its_edges_and_nothing_outside()
        {
            var area = new RestrictedLocation { minLat = 30.665, maxLat = 30.675, minLon = 76.78, maxLon = 76.8 };
            Assert.True(RestrictedAreaHelper.IsWithinBoundingBox(30.67, 76.79, area));
            // 30.675 is maxLat and 76.78 is minLon, so points on the edges count as inside.
            Assert.True(RestrictedAreaHelper.IsWithinBoundingBox(30.675, 76.78, area));
            // 76.81 is past maxLon, and the next point's 30.66 is below minLat.
            Assert.False(RestrictedAreaHelper.IsWithinBoundingBox(30.67, 76.81, area));
            Assert.False(RestrictedAreaHelper.IsWithinBoundingBox(30.66, 76.79, area));
        }

        [Fact]
        public void Converters_give_the_bindings_of_App_xaml_their_values()
        {
            // Calls each converter the way a binding would, with object as the target type and no
            // culture.
            object Convert(IValueConverter converter, object value, object parameter = null) => converter.Convert(value, typeof(object), parameter, null);
            Assert.Equal(true, Convert(new ReverseVisibilityConverter(), false));
            Assert.Equal(false, Convert(new ReverseVisibilityConverter(), true));
            Assert.Equal(true, Convert(new StringToVisibilityConverter(), "True"));
            // Only the text True gives true; other text, such as 10%, gives false.
            Assert.Equal(false, Convert(new StringToVisibilityConverter(), "10%"));
            Assert.Equal(false, Convert(new NullStringToVisibilityConverter(), ""));
            Assert.Equal(new Thickness(0), Convert(new NullStringToMarginConverter(), null));
            Assert.Equal(false, Convert(new BoolNullToVisibilityConverter(), null));
            Assert.Equal(false, Convert(new CountToVisibilityConverter(), 0));
            // Three rows give 120 by default, i.e. 40 each; a parameter of 50 sets the row height,
            // so 3 × 50 = 150.
            Assert.Equal(120.0, Convert(new CountToHeightConvertor(), 3));
            Assert.Equal(150.0, Convert(new CountToHeightConvertor(), 3, "50"));
            Assert.Equal(Color.Transparent, Convert(new CountToGreenColorConverter(), 0));
            Assert.Equal(Color.White, Convert(new CountToWhiteColorConverter(), 2));
            // A zero count shows ADD, and any other count shows its number.
            Assert.Equal("ADD", Convert(new CountToButtonTextConverter(), 0));
            Assert.Equal("2", Convert(new CountToButtonTextConverter(), 2));
            // Quantities are summed across the lines: 1 + 2 = 3.
            Assert.Equal("3", Convert(new OrderItemToCountTextConverter(), new ObservableCollection<OrderItem> { new OrderItem { Qta = 1 }, new OrderItem { Qta = 2 } }));
        }

        [Fact]
        public Task A_new_number_signs_up_once_and_its_addresses_are_saved_changed_and_deleted() => KeepingAppState(async () =>
        {
            var helper = new CustomerPostHelper();
            // An 8 followed by the low nine digits of the clock's ticks gives a ten-digit number
            // that changes with every run.
            var phone = "8" + (DateTime.Now.Ticks % 1000000000).ToString("D9");
            var customer = await helper.GetCustomerFromPhone(phone);
            Assert.True(customer.ID > 1);
            // Looking up the same number again returns the same customer instead of signing up a
            // second one.
            Assert.Equal(customer.ID, (await helper.GetCustomerFromPhone(phone)).ID);

            // GetCustomerAddresses takes no customer, so the current customer is set before the
            // address calls.
            StaticFields.CurrentCustomer = customer;
            var saved = await helper.PostCustomerAddress(new CustomerAddress { CustomerId = customer.ID, AddressType = "Home", CompleteAddress = "House 7, Sector 70", Latitude = 30.69, Longitude = 76.71 });
            saved.Landmark = "Opposite the park";
            // The update sends the same saved address, with its Id, changed only in Landmark.
            await helper.UpdateCustomerAddress(saved);
            Assert.Equal("Opposite the park", Assert.Single(await helper.GetCustomerAddresses()).Landmark);
            Assert.True(await helper.DeleteCustomerAddress(saved.Id));
            Assert.Empty(await helper.GetCustomerAddresses());
            // Deleting an address that is already gone returns false.
            Assert.False(await helper.DeleteCustomerAddress(saved.Id));
        });

        [Fact]
        public async Task A_posted_order_gets_a_new_id_and_keeps_its_status()
        {
            var helper = new OrderPostHelper();
            // PostOrder returns the new id as text.
            var id = int.Parse(await helper.PostOrder(new Order { BusinessDetailID = 101, Status = "Pending", OrderTotal = 348 }));
            Assert.True(id > 1);
            // Changes the status and passes a payment reference, while the total stays as posted.
            await helper.UpdatedOrder(id, "SentToPrinter", "pay_7");
            var order = await helper.GetOrder(id);
            Assert.Equal("SentToPrinter", order.Status);
            Assert.Equal(348, order.OrderTotal);
            // An id with no order gives null.
            Assert.Null(await helper.GetOrder(999999));
        }

        [Fact]
        public async Task The_menu_of_a_rate_set_has_its_categories_items_and_toppings()
        {
            var helper = new MenuCatHelper();
            // GetMenu returns JSON text, which is parsed here into the app's category models.
            var menu = JsonConvert.DeserializeObject<List<MenuCategory>>(await helper.GetMenu(1));
            Assert.Equal(new[] { "Starters", "Burgers", "Pizza", "Beverages", "Desserts" }, menu.Select(x => x.Name));
            var pizza = menu[2].MenuItems.First();
            Assert.Equal("Margherita Pizza", pizza.Name);
            // The Option model of the first pizza carries its sizes, Regular and Large, as
            // toppings.
            Assert.Equal(new[] { "Regular", "Large" }, pizza.MenuItemModels.First(x => x.ItemType == "Option").ExtraItem.MenuToppings.Select(x => x.Topping));
            Assert.Equal("Thalis", JsonConvert.DeserializeObject<List<MenuCategory>>(await helper.GetMenu(2))[0].Name);
            // A rate set with no menu gives null rather than an empty list.
            Assert.Null(await helper.GetMenu(99));
        }

        [Fact]
        public async Task Places_are_found_by_name_and_give_their_position()
        {
            var maps = new GoogleMapsApiService();
            var found = await maps.GetPlaces("Phase 7");
            // A name search returns autocomplete places with their ids; unmatched text gives an
            // empty list, not null.
            Assert.Equal("plc-101", found.AutoCompletePlaces.First().PlaceId);
            Assert.Empty((await maps.GetPlaces("zzzz")).AutoCompletePlaces);
            // Place details turn a place id into a latitude and longitude.
            var place = await maps.GetPlaceDetails("plc-101");
            Assert.Equal(30.711, place.Latitude);
            Assert.Equal(76.7185, place.Longitude);
        }
    }
}
