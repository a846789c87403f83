/*
 * Runs the app end to end through PhoneRun for address and outlet journeys: each test logs in a
 * phone number, sends a script of taps, list rows, typed text, back and wait steps, and checks the
 * output that follows chosen steps. Addresses are seeded through the app's REST API with Customer
 * and Api before the run. Some tests read the API back afterwards to confirm what the app saved or
 * deleted. AtBasket is the shared start that puts one menu item in the basket and opens checkout,
 * so delivery checks begin at the basket.
 */
using System.IO;
using System.Net.Http;
using Xunit;
using static TalviRen.Tests.PhoneRun;

namespace TalviRen.Tests
{
    /// <summary>
    /// J23–J30: addresses and outlets.
    /// </summary>
    public class AddressOutletJobTests
    {
        /// <summary>
        /// Builds the JSON body by concatenation: lat and lon go in unquoted, so they must already
        /// be valid JSON number text such as "30.7105", and only a Home address is sent with
        /// IsDefault true.
        /// </summary>
        static void AddAddress(int customerId, string type, string floor, string area, string lat, string lon)
        {
            Api(HttpMethod.Post, "https://api.ixriza.example/api/ACustomerAddress", "{\"CustomerId\":" + customerId + ",\"AddressType\":\"" + type + "\",\"Floor\":\""
                + floor + "\",\"CompleteAddress\":\"" + area + "\",\"Latitude\":" + lat + ",\"Longitude\":" + lon + ",\"IsDefault\":" + (type == "Home" ? "true" : "false") + "}");
        }

        /// <summary>
        /// Opens the menu tab, adds the item in row 1 and taps checkout, leaving the run on the
        /// basket with the delivery address shown; location defaults to NearPhase7 and can be moved
        /// for outlet-distance cases.
        /// </summary>
        static PhoneRun AtBasket(string phone, string location = NearPhase7)
        {
            return new PhoneRun(location: location).LogIn(phone).Send("tap tabLabelMenu", "row listMenu 1", "tap Add to order", "tap frameCheckOut");
        }

        [Fact]
        public void J23_the_address_list_chooses_an_address_and_deletes_one()
        {
            // Three addresses are seeded, two of them at the same Phase 7 coordinates, so the list
            // has rows to choose from and one to delete without touching the chosen one.
            int id = Customer("9000000423");
            AddAddress(id, "Home", "Flat 1", "Phase 7, Mohali", "30.7105", "76.72");
            AddAddress(id, "Work", "Plot 9", "Sector 70, Mohali", "30.696", "76.7125");
            AddAddress(id, "Hotel", "Room 12", "Phase 7, Mohali", "30.7105", "76.72");
            // Row 2 chooses Work; the list is then reopened and delete.png#2 removes the Hotel
            // address, and closing the list must keep Work as the delivery address.
            var text = AtBasket("9000000423").Send("tap Change address", "row listViewAddresses 2", "tap Change address", "tap delete.png#2", "tap CloseFrame").Quit();
            Assert.Contains(" 2. Work | Plot 9 | Sector 70, Mohali | 1.85 kms |  - Deliver here", After(text, "tap Change address"));
            Assert.Contains("Deliver to Work: Plot 9, Sector 70, Mohali", After(text, "row listViewAddresses 2"));
            Assert.DoesNotContain("Room 12", After(text, "tap delete.png#2"));
            Assert.Contains("Deliver to Work: Plot 9, Sector 70, Mohali", After(text, "tap CloseFrame"));
            // The delete has to reach the server, not only the screen, so the API listing is
            // checked too.
            Assert.DoesNotContain("Room 12", Api(HttpMethod.Get, "https://api.ixriza.example/api/ACustomerAddress?customerId=" + id));
        }

        [Fact]
        public void J24_a_new_address_is_found_on_the_map_completed_and_saved()
        {
            int id = Customer("9000000424");
            // Typing "sec" alone gives an empty place list; "sector 11" gives the Panchkula result
            // picked from row 0. The first Save address is rejected because the house address is
            // still empty; after Flat 7 and the Other type Gym are entered, the second one saves.
            var text = AtBasket("9000000424").Send("tap Change address", "tap Add Address", "tap searchBarFrame", "type searchText sec", "type searchText sector 11",
                "row locationsListView 0", "tap searchBarFrame", "back", "tap Enter complete address", "tap Save address", "type entryAddress Flat 7", "tap Other",
                "type entryAddressType Gym", "tap Save address").Quit();
            Assert.EndsWith("list locationsListView:", After(text, "type searchText sec"));
            Assert.Contains(" 0. Sector 11 Market Sector 11, Panchkula, Haryana, India", After(text, "type searchText sector 11"));
            Assert.Contains("Sector 11\nPanchkula, Haryana", After(text, "row locationsListView 0"));
            Assert.Contains("{searchText: (", After(text, "tap searchBarFrame", 2));
            // The complete-address form starts with the place picked on the map already filled in.
            Assert.Contains("{entryAddress1: Sector 11, Panchkula, Haryana}", After(text, "tap Enter complete address"));
            Assert.Contains("Please enter your house address", After(text, "tap Save address"));
            Assert.Contains("Deliver to Gym: Flat 7, Sector 11, Panchkula, Haryana", After(text, "tap Save address", 2));
            var saved = Api(HttpMethod.Get, "https://api.ixriza.example/api/ACustomerAddress?customerId=" + id);
            Assert.Contains("\"Floor\":\"Flat 7\"", saved);
            Assert.Contains("\"AddressType\":\"Gym\"", saved);
        }

        [Fact]
        public void J25_car_details_need_all_fields_and_are_saved()
        {
            int id = Customer("9000000425");
            // Save car is tapped before the colour is typed, so the first tap must be refused and
            // the second accepted.
            var text = AtBasket("9000000425").Send("tap In car", "type entryCarNumber PB65 1234", "type entryCarModel Swift", "tap Save car",
                "type entryCarColour Red", "tap Save car").Quit();
            Assert.Contains("Please enter your car colour", After(text, "tap Save car"));
            Assert.Contains("Car PB65 1234, Swift, Red", After(text, "tap Save car", 2));
            // A car is kept as an address of type Car with its number in Floor.
            Assert.Contains("\"AddressType\":\"Car\",\"Floor\":\"PB65 1234\"", Api(HttpMethod.Get, "https://api.ixriza.example/api/ACustomerAddress?customerId=" + id));
        }

        [Fact]
        public void J26_another_outlet_that_delivers_to_the_address_takes_over()
        {
            // The only address is in Panchkula while the basket is at the Phase 7 outlet, so
            // checkout must say the outlet does not deliver there and offer another outlet.
            AddAddress(Customer("9000000426"), "Home", "Flat 3", "Sector 11, Panchkula", "30.6965", "76.8495");
            var text = AtBasket("9000000426").Send("tap Order from another outlet", "tap Select for ordering", "back", "tap tabLabelMenu").Quit();
            Assert.Contains("This outlet does not deliver to this address", After(text, "tap frameCheckOut"));
            Assert.Contains(" 0. Saffron Street Sector 11 | Sector 11 | 0.08 Km | [Select for ordering]", After(text, "tap Order from another outlet"));
            // Taking over with the Sector 11 outlet empties the basket, and the menu then starts
            // with that outlet's Veg Thali.
            Assert.Contains("Saffron Street Sector 11\nYour basket is empty", After(text, "tap Select for ordering"));
            Assert.Contains(" 1. Veg Thali | ₹199.00", After(text, "tap tabLabelMenu", 2));
        }

        [Fact]
        public void J27_changing_outlet_by_state_and_city_makes_home_and_menu_the_new_outlets()
        {
            // The outlet is first changed by state and then city to Sector 11; Use current
            // location then has to bring back Phase 7, whose menu holds Paneer Tikka.
            var text = new PhoneRun().LogIn("9000000427").Send("tap Saffron Street Phase 7", "row cityList 0", "row cityList 0", "tap Order Now", "tap tabLabelMenu",
                "tap tabLabelHome", "tap Saffron Street Sector 11", "tap Use current location", "tap tabLabelMenu").Quit();
            Assert.Contains(" 0. Haryana | 1 Cities, 1 outlets\n 1. Punjab | 2 Cities, 3 outlets", After(text, "tap Saffron Street Phase 7"));
            Assert.Contains(" 0. Panchkula | 1 outlets", After(text, "row cityList 0"));
            var home = After(text, "tap Order Now");
            Assert.Contains("== TabBarPage ==\n* Saffron Street Sector 11", home);
            Assert.Contains("* Veg Thali", home);
            // Home must show only the new outlet's dishes, so the Phase 7 dish is absent.
            Assert.DoesNotContain("Paneer Tikka", home);
            Assert.Contains(" 1. Veg Thali | ₹199.00", After(text, "tap tabLabelMenu"));
            Assert.Contains("== SelectOutLet ==", After(text, "tap Saffron Street Sector 11"));
            Assert.Contains("* Saffron Street Phase 7", After(text, "tap Use current location"));
            Assert.Contains(" 1. Spicy | Paneer Tikka | ₹249.00", After(text, "tap tabLabelMenu", 2));
        }

        [Fact]
        public void J28_outlet_search_matches_text_and_finds_nothing_for_zzz()
        {
            var text = new PhoneRun().LogIn("9000000428").Send("tap Saffron Street Phase 7", "tap Search your nearest outlet", "type searchBar zzz", "type searchBar mohali").Quit();
            // A search with no match leaves cityList empty.
            Assert.EndsWith("{searchBar: zzz}\nlist cityList:", After(text, "type searchBar zzz"));
            var found = After(text, "type searchBar mohali");
            Assert.Contains(" 0. Saffron Street Phase 7", found);
            Assert.Contains(" 1. Saffron Street Sector 70", found);
        }

        [Fact]
        public void J29_the_nearest_outlet_becomes_current_with_a_notice_on_home()
        {
            var data = Directory.CreateTempSubdirectory("talviren-test-").FullName;
            File.WriteAllText(Path.Combine(data, "preferences.json"), "{\"CustomerId\":" + Customer("9000000429") + ",\"SelectedStoreId\":104}");
            var text = new PhoneRun(data).Send("wait 1", "tap OK").Quit();
            // After a short wait, the app has switched to the nearest outlet and shows the notice;
            // tapping OK must remove it.
            Assert.Contains("* Saffron Street Phase 7\n* (search.png)\nYour outlet is now Saffron Street Phase 7, the nearest to you\n[OK]", After(text, "wait 1"));
            Assert.DoesNotContain("the nearest to you", After(text, "tap OK"));
        }

        [Fact]
        public void J30_directions_call_legal_pages_and_partner_with_us_open_outside_the_app()
        {
            var text = new PhoneRun().LogIn("9000000430").Send("tap Partner with us", "tap tabLabelInfo", "tap Direction", "tap Call", "tap Terms and conditions",
                "tap Privacy Policy", "tap Saffron Street Phase 7", "tap Search your nearest outlet", "type searchBar sector 70", "tap Get Directions").Quit();
            Assert.Contains("OPENED https://www.foodpartner.example/PartnerWithUs", After(text, "tap Partner with us"));
            // Map entries follow the form Map.OpenAsync records: latitude and longitude in
            // invariant culture, then the outlet name in brackets.
            Assert.Contains("OPENED map 30.7117,76.719 (Saffron Street Phase 7)", After(text, "tap Direction"));
            // Only the tel: scheme is checked, not the number dialled.
            Assert.Contains("OPENED tel:", After(text, "tap Call"));
            Assert.Contains("OPENED https://restaurant.example/termsandconditions", After(text, "tap Terms and conditions"));
            Assert.Contains("OPENED https://restaurant.example/privacypolicy", After(text, "tap Privacy Policy"));
            Assert.Contains("OPENED map 30.6957,76.7114 (Saffron Street Sector 70)", After(text, "tap Get Directions"));
        }
    }
}
