/*
 * End-to-end checks of the basket, voucher, payment, order tracking and order history flows, each
 * run as a scripted PhoneRun whose output is cut at a given command, or at its nth repeat, before
 * asserting. Customer gives the id for a phone number, and Api sets up addresses or orders on the
 * stub servers before the app starts, so the app loads them at login. The amounts asserted follow
 * from the menu prices, such as ₹59.00 and ₹249.00, and from a voucher minimum of ₹300.00 and a
 * delivery minimum of ₹149.00.
 */
using System.IO;
using System.Net.Http;
using Xunit;
using static TalviRen.Tests.PhoneRun;

namespace TalviRen.Tests
{
    /// <summary>
    /// J18–J22: basket, payment and orders.
    /// </summary>
    public class BasketOrderJobTests
    {
        [Fact]
        public void J18_basket_changes_lines_takes_a_known_voucher_and_delivers_picks_up_or_serves_in_car()
        {
            int id = Customer("9000000318");
            // The default address is posted before login, so the basket opens already set to
            // deliver to it.
            Api(HttpMethod.Post, "https://api.ixriza.example/api/ACustomerAddress", "{\"CustomerId\":" + id + ",\"AddressType\":\"Home\",\"Floor\":\"Flat 2\","
                + "\"CompleteAddress\":\"Phase 7, Mohali\",\"Latitude\":30.7105,\"Longitude\":76.72,\"IsDefault\":true}");
            // One script covers the whole basket: it adds two lines, doubles the first, applies a
            // wrong voucher and then a known one, removes the second line, and switches between
            // delivery, pickup and in car.
            var text = new PhoneRun().LogIn("9000000318").Send("tap tabLabelMenu", "row listMenu 13", "tap Add to order", "row listMenu 1", "tap Add to order",
                "tap frameCheckOut", "row listBasket 0", "tap Add one more", "type entryVoucher NOPE", "tap Apply", "type entryVoucher FLAT50", "tap Apply",
                "row listBasket 1", "tap Remove item", "tap Proceed to pay", "tap Pickup", "tap In car", "type entryCarNumber PB65 1234",
                "type entryCarModel Swift", "type entryCarColour Red", "tap Save car", "tap Delivery", "tap In car", "tap Proceed to pay", "back", "back").Quit();
            var basket = After(text, "tap frameCheckOut");
            // These are the two lines before any change: Masala Chaas at ₹59.00 and Paneer Tikka
            // at ₹249.00.
            Assert.Contains(" 0. 1 x | Masala Chaas | ₹59.00\n 1. 1 x | Paneer Tikka | ₹249.00", basket);
            Assert.Contains("Deliver to Home: Flat 2, Phase 7, Mohali", basket);
            // Add one more on row 0 doubles it: 2 x ₹59.00 = ₹118.00.
            Assert.Contains(" 0. 2 x | Masala Chaas | ₹118.00", After(text, "tap Add one more"));
            Assert.Contains("Invalid voucher code", After(text, "tap Apply"));
            // The second Apply is the one with FLAT50; the first, with NOPE, gave the invalid-code
            // message.
            var voucher = After(text, "tap Apply", 2);
            Assert.Contains("FLAT50 applied", voucher);
            // With both lines the basket holds 118 + 249 = 367, above the voucher minimum, so
            // ₹50.00 comes off.
            Assert.Contains("Voucher FLAT50\n-₹50.00\nDelivery Fee\n₹20.00", voucher);
            var removed = After(text, "tap Remove item");
            Assert.DoesNotContain("Paneer Tikka", removed);
            // Only ₹118.00 is left after Paneer Tikka is removed, so 300 − 118 = 182 more is
            // needed before FLAT50 applies again.
            Assert.Contains("Add ₹182.00 more to use FLAT50", removed);
            // ₹118.00 is also below the ₹149.00 delivery minimum, so Proceed to pay is refused
            // while delivery is chosen.
            Assert.Contains("Minimum order for delivery is ₹149.00", After(text, "tap Proceed to pay"));
            // Pickup drops both the delivery fee and the minimum-order check.
            Assert.DoesNotContain("Delivery Fee", After(text, "tap Pickup"));
            Assert.DoesNotContain("Minimum order", After(text, "tap Pickup"));
            Assert.Contains("Enter car details", After(text, "tap In car"));
            Assert.Contains("Car PB65 1234, Swift, Red", After(text, "tap Save car"));
            Assert.Contains("Deliver to Home: Flat 2, Phase 7, Mohali", After(text, "tap Delivery"));
            // The second Proceed to pay comes after switching back to delivery with In car, so the
            // payment page must keep the in-car choice.
            Assert.Contains("In car", After(text, "tap Proceed to pay", 2));
            // After two backs the basket bar still holds 2 units worth ₹118.00.
            Assert.Contains("[2]\n* ₹118.00\n* Ready to checkout", After(text, "back", 2));
        }

        [Fact]
        public void J18_logged_out_the_basket_bar_asks_to_log_in_first()
        {
            // A fresh data folder gets a preferences file before the app starts, so the run begins
            // from those saved values instead of a login.
            var data = Directory.CreateTempSubdirectory("talviren-test-").FullName;
            File.WriteAllText(Path.Combine(data, "preferences.json"), "{\"CustomerId\":999999,\"SelectedStoreId\":101}");
            // The basket is filled before LogIn, so tapping the basket bar must lead to the login
            // page first.
            var text = new PhoneRun(data).Send("wait 1", "tap tabLabelMenu", "row listMenu 13", "tap Add to order", "tap frameCheckOut").LogIn("9000000317").Quit();
            Assert.Contains("== LoginPageForStart ==", After(text, "tap frameCheckOut"));
            Assert.Contains("== TabBarPage ==", After(text, "wait 1", 2));
        }
        [Fact]
        public void J19_payment_adds_up_cash_places_the_order_and_online_stays_unpaid()
        {
            int id = Customer("9000000319");
            var text = new PhoneRun().LogIn("9000000319").Send("tap tabLabelMenu", "row listMenu 1", "tap Add to order", "tap frameCheckOut", "tap Pickup",
                "tap Proceed to pay", "tap backleft.png", "tap Proceed to pay", "tap Place my order", "tap COD", "tap Place my order", "tap Close", "tap More info", "back").Quit();
            // 249.00 − 24.90 (10%) + 10.00 platform fee + 12.45 tax = 246.55.
            Assert.Contains("SUBTOTAL\n₹249.00\n10% discount\n-₹24.90\nPlatform fee\n₹10.00\nTax\n₹12.45\nTOTAL\n₹246.55", After(text, "tap Proceed to pay"));
            Assert.Contains("== Basket ==", After(text, "tap backleft.png"));
            Assert.Contains("Platform fee\n₹10.00\nTo pay\n₹246.55", After(text, "tap backleft.png"));
            // The first Place my order uses the default online payment, which is not completed and
            // leaves the button on screen.
            var online = After(text, "tap Place my order");
            Assert.Contains("TOAST Payment of ₹246.55 to Saffron Street Phase 7 was not completed", online);
            Assert.Contains("[Place my order]", online);
            // The customer's status on the server shows that the online attempt did not move past
            // checkout.
            Assert.Contains("\"Status\":\"User Checking Out\"", Api(HttpMethod.Get, "https://api.ixriza.example/api/ACustomer/" + id));
            // The second Place my order, after COD was chosen, is the one sent to the printer.
            Assert.Contains("Status: Sent To Printer", After(text, "tap Place my order", 2));
            Assert.Contains("Payment: Cash On Delivery", After(text, "tap Place my order", 2));
            var home = After(text, "tap Close");
            Assert.Contains("Loyalty stamps", home);
            // After Close the basket bar is gone from home, so placing the order emptied the
            // basket.
            Assert.DoesNotContain("Ready to checkout", home);
            // Back from the More info popup must land straight on the home page, with nothing
            // printed before it.
            Assert.StartsWith("> back\n== TabBarPage ==", After(text, "back"));
        }

        [Fact]
        public void J20_the_payment_page_switches_between_pickup_and_delivery()
        {
            int id = Customer("9000000320");
            Api(HttpMethod.Post, "https://api.ixriza.example/api/ACustomerAddress", "{\"CustomerId\":" + id + ",\"AddressType\":\"Work\",\"Floor\":\"Desk 4\","
                + "\"CompleteAddress\":\"Phase 7, Mohali\",\"Latitude\":30.7105,\"Longitude\":76.72,\"IsDefault\":true}");
            var text = new PhoneRun().LogIn("9000000320").Send("tap tabLabelMenu", "row listMenu 1", "tap Add to order", "tap frameCheckOut",
                "tap Proceed to pay", "tap Switch to Pickup", "tap Proceed to pay", "tap Switch to Delivery").Quit();
            // The saved default address makes Delivery the starting order type on the payment
            // page.
            Assert.Contains("Delivery \n[Switch to Pickup]", After(text, "tap Proceed to pay"));
            Assert.DoesNotContain("Delivery Fee", After(text, "tap Switch to Pickup"));
            Assert.Contains("Pickup \n[Switch to Delivery]", After(text, "tap Proceed to pay", 2));
            // Switching back to delivery picks up the Work address posted above.
            Assert.Contains("Deliver to Work: Desk 4, Phase 7, Mohali", After(text, "tap Switch to Delivery"));
        }

        [Fact]
        public void J21_the_active_order_bubble_opens_the_order_and_its_completion_returns_home()
        {
            // The order is placed through the server before the app starts, so home opens with an
            // Active Orders bubble.
            var order = PlaceOrder(Customer("9000000321"));
            // WaitFor on the show echo keeps the completion from being posted before the order
            // page is open.
            var run = new PhoneRun().LogIn("9000000321").Send("tap Active Orders", "show").WaitFor("> show");
            // Marks the order completed on the server while the run is still open.
            Api(HttpMethod.Post, "https://api.orderhub.example/api/AOrder/" + order + "/PrinterStatus?status=Completed");
            var text = run.Send("wait 31").Quit();
            Assert.Contains("* Active Orders", After(text, "wait 1"));
            Assert.Contains("Order #" + order + "\nStatus: Pending", After(text, "tap Active Orders"));
            // The output after the long wait must be home with no order shown, so the open order
            // page reacted to the completion without any tap.
            var home = After(text, "wait 31");
            Assert.Contains("== TabBarPage ==", home);
            Assert.DoesNotContain("Order #", home);
        }

        [Fact]
        public void J22_order_history_rates_an_order_and_orders_it_again()
        {
            // Order 2 belongs to the customer who logs in below and is the first row of that
            // customer's history.
            var order = 2;
            var text = new PhoneRun().LogIn("9876543210").Send("tap tabLabelInfo", "tap Order history", "row listOrders 0", "tap Rate this order",
                "tap Submit", "tap start5", "tap Submit", "row listOrders 0", "tap Order again", "tap frameCheckOut",
                "tap Pickup", "tap Proceed to pay", "tap COD", "tap Place my order", "tap Order again").Quit();
            Assert.Contains(" 0. Order #" + order, After(text, "tap Order history"));
            Assert.Contains("Rate this order", After(text, "tap Order history"));
            Assert.Contains("ACTIONS Order #" + order + ": [Order again] [Rate this order] [Cancel]", After(text, "row listOrders 0"));
            // The second Submit, before any star is tapped, is refused; the third, after start5,
            // saves a rating of 5 out of 5.
            Assert.Contains("Please choose your rating.", After(text, "tap Submit", 2));
            Assert.Contains("Your rating: 5/5", After(text, "tap Submit", 3));
            // The rating is read back from the server, so it must have been stored and not only
            // displayed.
            Assert.Contains("\"RatingStart\":5", Api(HttpMethod.Get, "https://api.orderhub.example/api/OrderFeedbacks?orderId=" + order));
            // Order again refills the basket with two units totalling ₹428.00, of which Margherita
            // Pizza is ₹299.00.
            Assert.Contains("[2]\n* ₹428.00", After(text, "tap Order again"));
            Assert.Contains("1 x | Margherita Pizza | ₹299.00", After(text, "tap frameCheckOut"));
            // The second Order again follows a placed COD order, so it opens a basket that was
            // emptied and refilled, with Margherita Pizza first.
            Assert.Contains("== Basket ==\nSaffron Street Phase 7\nlist listBasket:\n 0. 1 x | Margherita Pizza | ₹299.00", After(text, "tap Order again", 2));
        }
    }
}
