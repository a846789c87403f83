/*
 * Drives the app end to end through PhoneRun scripts of taps, list rows, typing, waits and back
 * presses, then checks the screen text recorded after a chosen command. Two tests change shared
 * state on the stub servers first, a disabled menu item and a newer app version. Each undoes that
 * change in a finally block so later tests see the usual data. The disabled-item test keeps its
 * run open, changes the server while the app waits, and only then sends the rest of the script.
 */
using System.Net.Http;
using Xunit;
using static TalviRen.Tests.PhoneRun;

namespace TalviRen.Tests
{
    /// <summary>
    /// J31–J34: what runs in the background and the device's own keys and services.
    /// </summary>
    public class BackgroundJobTests
    {
        [Fact]
        public void J31_the_refresh_drops_a_disabled_item_and_the_fee_band_follows_the_distance()
        {
            // The default Home address has the same longitude as the phone's location below, so
            // the distance between them comes only from the latitude gap of 30.7792 against
            // 30.7517.
            Api(HttpMethod.Post, "https://api.ixriza.example/api/ACustomerAddress", "{\"CustomerId\":" + Customer("9000000531") + ",\"AddressType\":\"Home\",\"Floor\":\"Tower 9\","
                + "\"CompleteAddress\":\"Zirakpur road\",\"Latitude\":30.7792,\"Longitude\":76.719,\"IsDefault\":true}");
            // WaitFor on the echoed show holds until the app has been to the basket and back, so
            // the item is disabled only afterwards while the run is still open.
            var run = new PhoneRun(location: "30.7517,76.719").LogIn("9000000531").Send("tap tabLabelMenu", "row listMenu 13", "tap Add to order", "wait 121",
                "tap frameCheckOut", "back", "show").WaitFor("> show");
            Api(HttpMethod.Post, "https://api.orderhub.example/api/DisabledItems/101", "{\"ItemType\":\"MenuItem\",\"ItemId\":1006}");
            string text;
            try
            {
                // This second menu-tab tap comes after the disabling, so its output is the one
                // expected to have lost Veg Cheese Burger.
                text = run.Send("wait 121", "tap tabLabelMenu").Quit();
            }
            finally
            {
                // Re-enables the item even when the run throws, since the disabled list is server
                // state that other tests share.
                Api(HttpMethod.Delete, "https://api.orderhub.example/api/DisabledItems/101/1006", null);
            }
            Assert.Contains("* Delivery is ₹190.00 away", After(text, "tap Add to order"));
            Assert.Contains("Delivery Fee\n₹60.00", After(text, "tap frameCheckOut"));
            Assert.Contains("* Delivery is ₹340.00 away", After(text, "back"));
            Assert.Contains("Veg Cheese Burger", After(text, "tap tabLabelMenu"));
            // Burgers now counts 2 with Veg Cheese Burger absent, so the refresh removed the item
            // from both the list and the category count.
            Assert.Contains(" 4. Burgers (2) | [left]", After(text, "tap tabLabelMenu", 2));
            Assert.DoesNotContain("Veg Cheese Burger", After(text, "tap tabLabelMenu", 2));
        }

        [Fact]
        public void J32_push_is_set_up_at_start_and_told_the_customer_at_login()
        {
            int id = Customer("9000000532");
            var text = new PhoneRun().LogIn("9000000532").Quit();
            // Push set-up is checked in Start(text), while the customer link may appear anywhere
            // after login.
            Assert.Contains("push: initialised for app YOUR_ONESIGNAL_APP_ID", Start(text));
            Assert.Contains("push: this device is customer " + id, text);
        }

        [Fact]
        public void J33_back_closes_a_popup_then_a_top_category_then_a_page()
        {
            // The four backs close, in turn, the More info popup, the first top category, the
            // search menu, and then act on the home page itself.
            var text = new PhoneRun().LogIn("9000000533").Send("tap More info", "back", "row listTopCategories 0", "back", "tap search.png", "back", "back").Quit();
            Assert.Contains("== popup TransparentModel ==", After(text, "tap More info"));
            Assert.Contains("== TabBarPage ==", After(text, "back"));
            Assert.Contains("Loyalty stamps", After(text, "back", 2));
            Assert.Contains("== Search menu ==", After(text, "tap search.png"));
            Assert.Contains("== TabBarPage ==", After(text, "back", 3));
            // The fourth back is pressed on the home page and must not close the app.
            Assert.DoesNotContain("(app closed)", After(text, "back", 4));
        }

        [Fact]
        public void J34_a_newer_app_version_on_the_server_prompts_an_update()
        {
            // Raises the server's version for both platforms with updateCompulsory false, so the
            // alert offers Later as well as Update now.
            Api(HttpMethod.Post, "https://api.ixriza.example/api/AppVersion", "{\"version\":22,\"isAndroid\":true,\"isIOS\":true,\"updateCompulsory\":false}");
            try
            {
                var text = new PhoneRun().LogIn("9000000534").Send("tap Update now").Quit();
                Assert.Contains("ALERT Update Vaialable: Please update your app to get latest offers [Update now] [Later]", After(text, "wait 1"));
                Assert.Contains("OPENED https://foods.example/ApiMigrate/QRRedirect?id=28", After(text, "tap Update now"));
            }
            finally
            {
                // Puts the version back to 21 whatever the assertions did, so later runs start
                // against the usual server version.
                Api(HttpMethod.Post, "https://api.ixriza.example/api/AppVersion", "{\"version\":21,\"isAndroid\":true,\"isIOS\":true,\"updateCompulsory\":false}");
            }
        }
    }
}
