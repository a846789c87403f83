/*
 * A content view whose close frame, when tapped, pops the topmost popup page with animation
 * through the popup navigation service.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoyaltyProgramView : ContentView
    {
        public LoyaltyProgramView()
        {
            InitializeComponent();
            // The tap command calls the async close method without awaiting it.
            CloseFrame.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { closePopup(); }) });
        }
        private async void closePopup()
        {
            // Passing true animates the removal.
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
        }
    }
}
