using System;
using System.IO;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using StandIn;
using TalviRen.Helper;
using TalviRen.Pages;
using TalviRen.TrialPages;
using Xamarin.Forms;
using Xunit;

namespace TalviRen.Tests
{
    [Collection(InProcessPhone.Name)]
    public class BuildTests
    {
        [Fact]
        public async Task SmsHelper_has_the_stub_api_text_the_code()
        {
            Assert.True(await SmsHelper.SendOtp("9000000101", "483920", "hash"));
            Assert.Contains("SMS to 9000000101: <#> 483920", File.ReadAllText(Environment.GetEnvironmentVariable("TALVIREN_API_LOG")));
        }

        [Fact]
        public void Loyalty_programme_popup_shows_and_its_close_frame_closes_it()
        {
            var screen = new Screen(() =>
            {
                var app = new Application { MainPage = new ContentPage { Title = "Home" } };
                PopupNavigation.PushAsync(new TransparentModel(new LoyaltyProgramView()));
                return app;
            }, () => { });
            Assert.Contains("== popup TransparentModel ==", screen.Start());
            Assert.Single(PopupNavigation.PopupStack);
            Assert.Contains("== Home ==", screen.Execute("tap CloseFrame"));
            Assert.Empty(PopupNavigation.PopupStack);
        }
    }
}
