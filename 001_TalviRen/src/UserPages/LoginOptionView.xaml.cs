/*
 * Popup view offering login choices. Tapping the close frame dismisses the popup. Tapping the
 * submit control dismisses it and then broadcasts an email-login message through MessagingCenter
 * for subscribers to act on.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginOptionView : ContentView
    {
        public LoginOptionView()
        {
            InitializeComponent();

           
           CloseFrame.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() =>
            {
                closePopup();
            })});
            

            btnSubmit.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
               {
                    EmailClicked();
                })
            });
        }

        async void closePopup()
        {
            await PopupNavigation.PopAsync();
        }

        async void EmailClicked()
        {
            await PopupNavigation.PopAsync();
            // Sent only after the popup has been popped, so a subscriber that opens another page
            // does so with this popup already gone. The payload is always 1.
            MessagingCenter.Send<LoginOptionView,int>(this, "EmailLoginClicked",1);
        }
    }
}
