/*
 * Runs start, phone and Google login, the location gate, resending codes, the legal page, logout,
 * account deletion and the account pages the way a user would. Some tests start a second process
 * on the first run's data folder, so what the first run saved decides the screen the second one
 * opens on. Otp polls the stub API's log until the wanted text arrives, and Api queries the stub
 * API directly to confirm what the app changed there. Start reads the screen printed before the
 * first command, while After reads the screen following a given command.
 */
using System.IO;
using System.Net.Http;
using Xunit;
using static TalviRen.Tests.PhoneRun;

namespace TalviRen.Tests
{
    /// <summary>
    /// J1–J9: start, login and account, run as a user runs them.
    /// </summary>
    public class StartAccountJobTests
    {
        [Fact]
        public void J1_start_shows_the_login_screen_then_with_a_saved_customer_the_splash_and_home()
        {
            var first = new PhoneRun();
            // WaitFor holds the first run until push registration is printed. That way the saved
            // customer is in the data folder before the second process starts on it.
            var login = first.LogIn("9000000111").WaitFor("push: this device is customer").Quit();
            Assert.Contains("== LoginPageForStart ==\nLorneRex\nBurgers, Pizza, Pasta\nLog in or sign up", Start(login));
            // Reusing first.Data makes the app open on the splash screen and then go home without
            // logging in.
            var again = new PhoneRun(first.Data).Send("wait 1").Quit();
            Assert.Contains("== CheckIfAllok ==\nStay tuned!\nLoading your delicious menu...", Start(again));
            Assert.Contains("== TabBarPage ==\n* Saffron Street Phase 7", After(again, "wait 1"));
        }

        [Fact]
        public void J2_denied_location_stops_at_the_gate_until_allowed_in_settings()
        {
            var run = new PhoneRun(permission: "denied").LogIn("9000000112");
            var text = run.Send("row cityList 1", "row cityList 1", "tap Order Now#2", "wait 1", "tap Retry", "tap Open Settings", "wait 1").Quit();
            // Login's own "wait 1" comes first, so the second one shows the gate that blocks
            // ordering while permission is denied.
            Assert.Contains("Need location permission to proceed", After(text, "wait 1", 2));
            Assert.Contains("[Retry]", After(text, "tap Retry"));
            Assert.Contains("OPENED app settings: location allowed", After(text, "tap Open Settings"));
            // LastIndexOf reads the last home screen printed, the one reached after settings
            // allowed location.
            Assert.Contains("* Saffron Street Sector 70", text.Substring(text.LastIndexOf("== TabBarPage ==")));
        }

        [Fact]
        public void J3_phone_login_refuses_a_short_number_and_a_wrong_code_then_signs_up_the_number()
        {
            var run = new PhoneRun(location: "").Send("type entryPhone 900000011", "tap Continue", "type entryPhone 9000000113", "tap Continue");
            // All arguments are evaluated before Send writes any of them. So Otp blocks until the
            // real code is logged, and only then are the wrong code and the right code sent in
            // that order.
            var text = run.Send("type entryOTP 000000", "tap Submit", "type entryOTP " + Otp("9000000113"), "tap Submit").Quit();
            // The nine-digit number must not reach the verification screen. The ten-digit one
            // does, shown with its country prefix.
            Assert.DoesNotContain("OTP Verification", After(text, "tap Continue"));
            Assert.Contains("We have sent a verification code to\n+91-9000000113", After(text, "tap Continue", 2));
            Assert.Contains("OTP is wrong", After(text, "tap Submit"));
            Assert.Contains("== SelectOutLet ==", After(text, "tap Submit", 2));
            Assert.Contains("\"Phone\":\"9000000113\"", Api(HttpMethod.Get, "https://api.ixriza.example/api/ACustomer/ByPhone?phone=9000000113"));
        }
        [Fact]
        public void J4_resend_after_the_countdown_texts_a_new_code()
        {
            // The first Resend is tapped while the countdown runs and must not resend; "wait 31"
            // lets the countdown end. Otp with nth 2 then blocks until the second text is logged,
            // so Quit does not stop the app before it is sent.
            var run = new PhoneRun().Send("type entryPhone 9000000114", "tap Continue", "tap Resend SMS", "wait 31", "tap Resend SMS");
            Otp("9000000114", 2);
            var text = run.Quit();
            Assert.DoesNotContain("OTP resent successfully", After(text, "tap Resend SMS"));
            Assert.Contains("OTP resent successfully", After(text, "tap Resend SMS", 2));
        }

        [Fact]
        public void J5_google_sign_in_uses_the_device_account_and_without_one_says_so()
        {
            // The device account is an id, a name and an email separated by semicolons. Sign-in
            // must create a customer that the Social lookup finds by that id. With the default
            // empty account, sign-in reports a canceled alert instead.
            var text = new PhoneRun(google: "g-9115;Ravi Kumar;ravi.kumar@example.in").Send("tap FrameGoogle", "wait 1").Quit();
            Assert.Contains("== TabBarPage ==", After(text, "wait 1"));
            Assert.Contains("\"FirstName\":\"Ravi Kumar\"", Api(HttpMethod.Get, "https://api.ixriza.example/api/ACustomer/Social?socialId=g-9115&email=&name=&phone=&postCode=&businessId=28&isSocial=true"));
            Assert.Contains("ALERT Google Auth: Canceled [Ok]", new PhoneRun().Send("tap FrameGoogle").Quit());
        }

        [Fact]
        public void J6_legal_pages_open_in_a_web_view()
        {
            var text = new PhoneRun().Send("tap Terms of service").Quit();
            Assert.Contains("web view: https://www.ixriza.example/privacypolicy/", After(text, "tap Terms of service"));
        }

        [Fact]
        public void J7_logging_out_from_the_info_tab_returns_to_the_login_screen_for_good()
        {
            var run = new PhoneRun().LogIn("9000000117");
            var text = run.Send("tap tabLabelInfo", "tap Logout").Quit();
            Assert.Contains("== LoginPageForStart ==", After(text, "tap Logout"));
            // A fresh process on the same data folder must open on the login screen, so logout has
            // to clear the saved customer that J1's second run relies on.
            Assert.Contains("== LoginPageForStart ==", Start(new PhoneRun(run.Data).Send("wait 1").Quit()));
        }

        [Fact]
        public void J8_deleting_the_account_marks_the_customer_deleted_and_logs_out()
        {
            var text = new PhoneRun().LogIn("9000000118").Send("tap tabLabelInfo", "tap Delete Account", "tap Confirm").Quit();
            Assert.Contains("Warning: Account Deletion is Permanent", After(text, "tap Delete Account"));
            Assert.Contains("== LoginPageForStart ==", After(text, "tap Confirm"));
            // Deletion renames the customer. The stub API then finds it under the phone number
            // with "-deleted" appended, with its first name set to "-deleted".
            Assert.Contains("\"FirstName\":\"-deleted\"", Api(HttpMethod.Get, "https://api.ixriza.example/api/ACustomer/ByPhone?phone=9000000118-deleted"));
        }

        [Fact]
        public void J9_profile_order_history_and_saved_cards_show_the_customer()
        {
            var run = new PhoneRun();
            var text = run.LogIn("9876543210").Send("tap tabLabelInfo", "tap Profile", "tap Close", "tap Order history", "tap Close", "tap Saved cards").Quit();
            // This is checked after Quit, once the app has finished writing: the asserted string
            // must not appear in preferences.json in the run's data folder.
            Assert.DoesNotContain("asha@123", File.ReadAllText(Path.Combine(run.Data, "preferences.json")));
            Assert.Contains("Name: Asha", After(text, "tap Profile"));
            var history = After(text, "tap Order history");
            Assert.Contains("Order #1 | 02 Nov 2025 | Completed", history);
            Assert.Contains("Your rating: 4/5", history);
            Assert.Contains("Asha, you have no saved cards", After(text, "tap Saved cards"));
        }
    }
}
