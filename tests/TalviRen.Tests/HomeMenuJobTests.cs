/*
 * Drives the app through home, the menu tab, category browsing, item options, a two-pizza deal and
 * search. Each test starts its own app process, logs in with its own phone number, writes all its
 * commands at once and asserts on slices of the single transcript that Quit returns. After cuts
 * the text between the nth echo of a command and the next echoed command, so a repeated command
 * such as "tap left" or "tap Add to order" is told apart by its count. LogIn ends with "wait 1",
 * so the first "wait 1" slice is the screen reached right after login.
 */
using Xunit;
using static TalviRen.Tests.PhoneRun;

namespace TalviRen.Tests
{
    /// <summary>
    /// J10–J17: home, menu and adding items.
    /// </summary>
    public class HomeMenuJobTests
    {
        [Fact]
        public void J10_home_shows_outlet_offers_stamps_outlets_trending_and_best_sellers()
        {
            var text = new PhoneRun().LogIn("9000000210").Send("tap tabLabelMenu", "row listMenu 13", "tap Add to order", "tap tabLabelHome").Quit();
            // This slice is home straight after login. The item added from the menu only shows on
            // the later home visit, so the spend-more banner is read from the "tap tabLabelHome"
            // slice instead.
            var home = After(text, "wait 1");
            Assert.Contains("== TabBarPage ==\n* Saffron Street Phase 7", home);
            Assert.Contains("Flat ₹50 off | on order above ₹300, use code | * 👉 FLAT50 👈", home);
            Assert.Contains("image: https://cdn.ixriza.example/offers/first-order.jpg", home);
            Assert.Contains("Loyalty stamps\n* More info\nStart\n40% off\n15% off", home);
            Assert.Contains(" 0. * image: https://cdn.ixriza.example/menu/chicken-65.jpg | * Chicken 65", home);
            Assert.Contains("* Paneer Tikka", home);
            Assert.Contains(" 3. Mohali | Phase 7", home);
            Assert.Contains("list listUpcoming:\n 0. Ambala | Ambala Cantt", home);
            Assert.Contains("Spend ₹141 more to get 10% discount", After(text, "tap tabLabelHome"));
        }

        [Fact]
        public void J11_loyalty_programme_opens_and_closes()
        {
            var text = new PhoneRun().LogIn("9000000211").Send("tap More info", "tap CloseFrame").Quit();
            Assert.Contains("== popup TransparentModel ==", After(text, "tap More info"));
            Assert.Contains("Introducing our Stamp Loyalty Program!", After(text, "tap More info"));
            // StartsWith requires the TabBarPage header to be the very first thing printed after
            // the close command, so any leftover popup text fails the test.
            Assert.StartsWith("> tap CloseFrame\n== TabBarPage ==", After(text, "tap CloseFrame"));
        }

        [Fact]
        public void J12_a_top_category_shows_its_items_and_back_returns_home()
        {
            // After searches for the "> " prefix, so "back" never matches inside "tap Back". The
            // second "back" follows the More info popup, and it must close that popup straight
            // back to TabBarPage.
            var text = new PhoneRun().LogIn("9000000212").Send("row listTopCategories 0", "tap Back", "row listTopCategories 1", "back", "tap More info", "back").Quit();
            var pizza = After(text, "row listTopCategories 0");
            Assert.Contains(" 0. Pizza (3) | [left]\n 1. Margherita Pizza", pizza);
            // A top category narrows the list to its own items, so a dish from another category
            // must be absent.
            Assert.DoesNotContain("Paneer Tikka", pizza);
            Assert.Contains("Loyalty stamps", After(text, "tap Back"));
            Assert.Contains(" 0. Starters (3) | [left]", After(text, "row listTopCategories 1"));
            Assert.Contains("Loyalty stamps", After(text, "back"));
            Assert.StartsWith("> back\n== TabBarPage ==", After(text, "back", 2));
        }

        [Fact]
        public void J13_menu_tab_lists_categories_and_items_with_badges_and_folds_a_category()
        {
            var text = new PhoneRun().LogIn("9000000213").Send("tap tabLabelMenu", "tap left", "tap left").Quit();
            var menu = After(text, "tap tabLabelMenu");
            Assert.Contains(" 0. Starters (3) | [left]\n 1. Spicy | Paneer Tikka | ₹249.00", menu);
            Assert.Contains("Must Try | Crispy Chicken Burger", menu);
            Assert.Contains("Chef Special | Tandoori Paneer Pizza | ₹399.00 | * Loyalty discounts not applicable on this item", menu);
            // "tap left" is sent twice. The first press folds Starters, so Burgers directly
            // follows its header. The second press unfolds it, so the first Starters item is back
            // under the header.
            Assert.Contains(" 0. Starters (3) | [left]\n 1. Burgers (3)", After(text, "tap left"));
            Assert.Contains(" 0. Starters (3) | [left]\n 1. Spicy | Paneer Tikka", After(text, "tap left", 2));
        }

        [Fact]
        public void J14_browse_menu_lists_the_categories_and_scrolls_to_the_tapped_one()
        {
            var text = new PhoneRun().LogIn("9000000214").Send("tap lblBrowseMenu", "row listMenuBrowse 2").Quit();
            Assert.Contains("list listMenuBrowse:\n 0. Starters | 3\n 1. Burgers | 3\n 2. Pizza | 3", After(text, "tap lblBrowseMenu"));
            var scrolled = After(text, "row listMenuBrowse 2");
            // Worked example: each category row is followed by its three items. Starters is at 0
            // with items 1–3, Burgers at 4 with 5–7, and Pizza at 8, the row that browse row 2
            // scrolls to.
            Assert.Contains("list listMenu (scrolled to 8):", scrolled);
            Assert.DoesNotContain("list listMenuBrowse", scrolled);
        }

        [Fact]
        public void J15_an_item_with_options_needs_its_option_then_counts_on_its_row_and_the_basket_bar()
        {
            var text = new PhoneRun().LogIn("9000000215").Send("tap tabLabelMenu", "row listMenu 3", "tap Add to order", "tap Large", "tap +", "tap Add to order").Quit();
            // The first Add to order comes before any size is picked, so it must be refused with a
            // prompt to choose one.
            Assert.Contains("Please choose Size", After(text, "tap Add to order"));
            Assert.Contains("* ✓\n* Large\n* +₹60.00", After(text, "tap Large"));
            var added = After(text, "tap Add to order", 2);
            Assert.Contains(" 3. Masala Fries | ₹129.00 | Fries dusted with peri peri masala | [2] | ADD", added);
            // Worked example: Masala Fries at ₹129.00 plus Large at ₹60.00 is ₹189.00. The + tap
            // makes two, so both the row and the basket bar show [2] and ₹378.00.
            Assert.Contains("[2]\n* ₹378.00\n* Ready to checkout", added);
        }

        [Fact]
        public void J16_the_bogo_deal_prices_two_pizzas_and_extras_and_refuses_one_pizza()
        {
            var text = new PhoneRun().LogIn("9000000216").Send("tap tabLabelMenu", "row listMenu 11", "tap Farmhouse", "tap Add to order",
                "tap Margherita#2", "tap Cheese burst", "tap Add to order").Quit();
            // This first Add to order has only one pizza chosen, so the deal is refused with a
            // see-what-you-missed prompt.
            Assert.Contains("[See what you missed]", After(text, "tap Add to order"));
            Assert.Contains("* Add to order\n* ₹449.00", After(text, "tap Margherita#2"));
            Assert.Contains("Large Size Pizza | ₹0.00 | Buy one large pizza, get the second free: the lower priced pizza is on us | [1] | ADD", After(text, "tap Add to order", 2));
            // Both pizzas bring the price to ₹449.00 and the basket ends at ₹499.00, so Cheese
            // burst adds ₹50.00. The deal row itself lists ₹0.00.
            Assert.Contains("* ₹499.00\n* Ready to checkout", After(text, "tap Add to order", 2));
        }

        [Fact]
        public void J17_search_finds_dishes_and_adds_one_to_the_basket()
        {
            var text = new PhoneRun().LogIn("9000000217").Send("tap search.png", "type searchBar chaas", "row listItems 0", "back").Quit();
            // Tapping the found row adds it straight from search, raising its ADD count from 0 to
            // 1. Back then shows the basket bar holding that one ₹59.00 item.
            Assert.Contains(" 0. Masala Chaas | ₹59.00 | Spiced buttermilk with roasted cumin | ADD (0)", After(text, "type searchBar chaas"));
            Assert.Contains("ADD (1)", After(text, "row listItems 0"));
            Assert.Contains("[1]\n* ₹59.00", After(text, "back"));
        }
    }
}
