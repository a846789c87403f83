/*
 * Turns the page's submit button and its label on, in an accent color, only while the OTP entry
 * holds exactly six characters, and greys both out otherwise.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifyOTPForStart : ContentPage
    {
        public VerifyOTPForStart()
        {
            InitializeComponent();
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Any length other than six, such as empty, five or seven characters, falls to the
            // else branch and disables the button again.
            if (!string.IsNullOrEmpty(entryOTP.Text) && entryOTP.Text.Length == 6)
            {
                btnSubmit.IsEnabled = true;
                btnSubmit.BorderColor = Color.FromHex("a6130c");
                lblSubmit.TextColor = Color.FromHex("a6130c");

                btnSubmit.Focus();
            }
            else
            {
                btnSubmit.IsEnabled = false;
                btnSubmit.BorderColor = Color.LightGray;
                lblSubmit.TextColor = Color.LightGray;
            }
        }
    }
}
