/*
 * Builds the voucher card for the top offers list: a discount headline, a minimum-order line and a
 * coloured frame holding the code. CreateVoucherTemplate wraps the instance method
 * CreateVoucherItemView as the template factory, so each card is built fresh. Each card's code
 * frame still reports taps to this page's MenuTapGestureRecognizer_Tapped. All texts come from
 * bindings with format strings on the voucher item.
 */
using TalviRen.ViewModels;
using TalviRen.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabBarPage : ContentPage
    {
        private DataTemplate CreateVoucherTemplate()
        {
            // Passing the method group makes the list call CreateVoucherItemView once per realized
            // card.
            return new DataTemplate(CreateVoucherItemView);
        }

        private object CreateVoucherItemView()
        {
            var voucherColor = Color.FromHex("#1A2155");

            var container = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(20, 0),
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var discountLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 0),
                FontFamily = "Inter-SemiBold",
                TextColor = voucherColor,
                FontSize = 18
            };
            // The format wraps the bound value, so a VoucherCodeDiscount of 50 shows "Flat ₹50
            // off".
            discountLabel.SetBinding(Label.TextProperty, new Binding("VoucherCodeDiscount", stringFormat: "Flat ₹{0} off"));
            container.Children.Add(discountLabel);

            var minOrderLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 2),
                FontFamily = "Inter-Regular",
                TextColor = Color.Gray,
                FontSize = 9
            };
            // A MinOrderAmount of 300 shows "on order above ₹300, use code", which leads into the
            // code frame below it.
            minOrderLabel.SetBinding(Label.TextProperty, new Binding("MinOrderAmount", stringFormat: "on order above ₹{0}, use code"));
            container.Children.Add(minOrderLabel);

            var codeFrame = new Frame
            {
                BackgroundColor = voucherColor,
                Margin = new Thickness(20, 0, 20, 0),
                Padding = new Thickness(10, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                CornerRadius = 6,
                VerticalOptions = LayoutOptions.Center
            };
            // Only the code frame is tappable; the two labels above it have no gesture.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += MenuTapGestureRecognizer_Tapped;
            codeFrame.GestureRecognizers.Add(tapGesture);

            var codeLayout = new StackLayout
            {
                Padding = new Thickness(0)
            };
            var codeLabel = new Label
            {
                FontFamily = "Inter-ExtraBold",
                TextColor = Color.White,
                FontSize = 18
            };
            // A VoucherCodeText of SAVE10 shows as "👉 SAVE10 👈".
            codeLabel.SetBinding(Label.TextProperty, new Binding("VoucherCodeText", stringFormat: "👉 {0} 👈"));
            codeLayout.Children.Add(codeLabel);

            codeFrame.Content = codeLayout;
            container.Children.Add(codeFrame);

            return container;
        }
    }
}
