/*
 * Opens single pages inside this process and drives them with the same text commands as the
 * end-to-end runs. Open starts the Android activity once, logs in through the start screens and
 * keeps the resulting App in a static field. Each later call builds a new Screen that makes the
 * given page the app's MainPage and can push a modal over it. The logged-in App and the app's
 * static state outlive each test, so the class joins the InProcessPhone collection, which runs
 * these tests one at a time with one shared data folder and location.
 */
using System;
using System.IO;
using StandIn;
using TalviRen.MenuPages;
using TalviRen.OrderPages;
using TalviRen.Pages;
using TalviRen.UserPages;
using TalviRen.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static TalviRen.Tests.PhoneRun;

namespace TalviRen.Tests
{
    /// <summary>
    /// Pages the app's start does not reach, opened in this process on the stand-in phone as their callers open them,
    /// once the app itself has logged in and loaded an outlet.
    /// </summary>
    [Collection(InProcessPhone.Name)]
    public class CallerPageTests
    {
        /// <summary>
        /// Created on the first Open and reused by every later test, so the login happens once;
        /// null means the app has not been started yet.
        /// </summary>
        static App app;

        /// <summary>
        /// The app is started and logged in once; each test then shows its page as the app's current page.
        /// </summary>
        static Screen Open(Func<Page> page, Func<Page> modal = null)
        {
            if (app == null)
            {
                var activity = new TalviRen.Droid.MainActivity();
                // The start function keeps the App that OnCreate returns, and back presses go to
                // the activity as they would on a device.
                var start = new Screen(() => app = (App)activity.OnCreate(), activity.OnBackPressed);
                start.Start();
                // Logs in with a phone number and its OTP and requires the home page after a wait
                // before any test page is shown.
                start.Execute("type entryPhone 9000000800");
                start.Execute("tap Continue");
                start.Execute("type entryOTP " + Otp("9000000800"));
                start.Execute("tap Submit");
                Assert.Contains("== TabBarPage ==", start.Execute("wait 1"));
            }
            var screen = new Screen(() =>
            {
                // Each call replaces MainPage with a freshly built page, so pages from earlier
                // tests do not carry over.
                app.MainPage = page();
                if (modal != null)
                {
                    // The modal is pushed over the new page without awaiting, so it stands on top
                    // the way a caller's modal would.
                    app.MainPage.Navigation.PushModalAsync(modal());
                }
                return app;
            }, () => { if (app.DoBack) Phone.GoBack(); });
            screen.Start();
            return screen;
        }

        [Fact]
        public void TabBarView_shows_the_outlet_its_tabs_add_items_and_open_the_basket()
        {
            // TabBarView is hosted in a content page inside a navigation page.
            var screen = Open(() => new NavigationPage(new ContentPage { Content = new TabBarView() }));
            var home = screen.Execute("show");
            Assert.Contains("Phase 7, Mohali", home);
            Assert.DoesNotContain("Active Orders", home);
            Assert.Contains(" 1. Paneer Tikka", screen.Execute("tap tabLabelMenu"));
            Assert.Contains("Paneer Tikka\nCottage cheese cubes", screen.Execute("row listMenu 1"));
            Assert.Contains("[1]", screen.Execute("tap Add to order"));
            Assert.Contains("== Basket ==", screen.Execute("tap tabLabelCart"));
        }

        [Fact]
        public void UserMainMenuPage_logs_out_and_LoginPage_logs_in_through_VerifyOTP()
        {
            // Logging out from the menu page leads to the start login page, and the shared app
            // stays logged out for the next Open.
            Assert.Contains("== LoginPageForStart ==", Open(() => new NavigationPage(new UserMainMenuPage())).Execute("tap Logout"));
            // LoginPage(true) is shown as a modal over the menu page, so a successful login closes
            // it and returns there.
            var screen = Open(() => new NavigationPage(new UserMainMenuPage()), () => new NavigationPage(new LoginPage(true)));
            screen.Execute("type entryPhone 9000000801");
            Assert.Contains("== OTP Verification ==", screen.Execute("tap Continue"));
            screen.Execute("type entryOTP 000000");
            // A wrong OTP keeps the page open with an error before the right one is entered.
            Assert.Contains("OTP is wrong", screen.Execute("tap Submit"));
            screen.Execute("type entryOTP " + Otp("9000000801"));
            var back = screen.Execute("tap Submit");
            Assert.Contains("== UserMainMenuPage ==", back);
            Assert.Contains("* Logout", back);
        }

        [Fact]
        public void LoginOptionView_leads_LoginPage_to_the_email_login()
        {
            var screen = Open(() => new NavigationPage(new LoginPage(true)));
            // Tapping FrameEmail selects the email option, and btnSubmit then opens the email
            // login page.
            Assert.Contains("Continue with Email", screen.Execute("tap FrameEmail"));
            Assert.Contains("== Continue with Email ==", screen.Execute("tap btnSubmit"));
            screen.Execute("type entryEmail asha@example.in");
            screen.Execute("type entryPassword wrong");
            // A wrong password is refused; the right one logs in, and the home page shows after a
            // wait.
            Assert.Contains("Your email or password is wrong", screen.Execute("tap Log in"));
            screen.Execute("type entryPassword asha@123");
            screen.Execute("tap Log in");
            Assert.Contains("== TabBarPage ==", screen.Execute("wait 1"));
        }

        [Fact]
        public void MenuCategoryPages_side_menu_lists_the_categories_and_shows_one()
        {
            var screen = Open(() =>
            {
                // Its own detail is the outlet list, while a multi-outlet app has no outlet chosen; the side menu is open.
                var storeId = Preferences.Get("SelectedStoreId", 0);
                // The preference and IsMultiApp are changed only while the page is constructed and
                // are then restored, so other tests keep the outlet chosen at login.
                Preferences.Remove("SelectedStoreId");
                TalviRen.CustomModels.StaticFields.IsMultiApp = true;
                var page = new MenuCategoryPages { IsPresented = true };
                TalviRen.CustomModels.StaticFields.IsMultiApp = false;
                Preferences.Set("SelectedStoreId", storeId);
                return page;
            });
            Assert.Contains(" 2. Pizza | 3", screen.Execute("show"));
            var pizza = screen.Execute("row listCategories 2");
            // Row 2 opens the Pizza category, whose first item is Margherita Pizza at ₹299.00.
            Assert.Contains("Pizza\nlist CV_itemsList1:\n 0. Margherita Pizza | ₹299.00", pizza);
        }

        [Fact]
        public void MenuPageCats_lists_the_chosen_categories_and_opens_an_item()
        {
            var screen = Open(() => new NavigationPage(new MenuPageCats("13")));
            Assert.Contains(" 0. Pizza (3) | [left]\n 1. Margherita Pizza", screen.Execute("show"));
            Assert.Contains("Choose your 1st pizza", screen.Execute("row listMenu 3"));
        }

        [Fact]
        public void Order_status_postcode_direction_and_info_pages_open()
        {
            // OrderLiveStatus, PostCodePage and Info are shown bare, without a navigation page.
            Assert.Contains("Your order has been successfully placed.", Open(() => new OrderLiveStatus()).Execute("show"));
            Assert.Contains("{entryPostcode:", Open(() => new PostCodePage()).Execute("show"));
            // DirectionPage is a modal over a page titled Home, so its back arrow must reveal
            // Home.
            var screen = Open(() => new NavigationPage(new ContentPage { Title = "Home" }), () => new DirectionPage());
            Assert.Contains("web view: https://partners.example/direction.asp?id_c=5101", screen.Execute("show"));
            Assert.Contains("== Home ==", screen.Execute("tap backleft.png"));
            Assert.Contains("web view: https://partners.storefront.example/info.asp?id_c=5101", Open(() => new Info()).Execute("show"));
        }
    }

    /// <summary>
    /// Tests that use the app's static state in this process run one at a time, on a phone whose data is a
    /// folder of its own.
    /// </summary>
    [CollectionDefinition(Name)]
    public class InProcessPhone : ICollectionFixture<InProcessPhone>
    {
        public const string Name = "in-process phone";

        public InProcessPhone()
        {
            // Set once for the collection before its first test, so the in-process app keeps its
            // preferences in a temporary folder of its own.
            DeviceState.DataFolder = Directory.CreateTempSubdirectory("talviren-test-").FullName;
            // Tests that move the device's location put it back to this point afterwards.
            DeviceState.Location = new Location(30.7105, 76.72);
        }
    }
}
