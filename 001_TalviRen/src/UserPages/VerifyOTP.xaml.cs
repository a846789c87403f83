/*
 * A Xamarin.Forms page for entering a one-time code, where each text change enables and highlights
 * the submit button only while the entry holds exactly six characters.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VerifyOTP : ContentPage
	{
		public VerifyOTP ()
		{
			InitializeComponent ();
		}

		private void Entry_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!string.IsNullOrEmpty(entryOTP.Text) && entryOTP.Text.Length == 6) {

                btnSubmit.IsEnabled = true;
                btnSubmit.BorderColor = Color.FromHex("a6130c");
                lblSubmit.TextColor = Color.FromHex("a6130c");
                // Focus moves off the entry as soon as the sixth character arrives.
                btnSubmit.Focus();
            }
			else {

                // Deleting back to five characters disables and greys the button again.
                btnSubmit.IsEnabled = false;
                btnSubmit.BorderColor = Color.LightGray;
                lblSubmit.TextColor = Color.LightGray;
            }
		}
	}
}
