/*
 * Builds, in code rather than XAML, a reusable template that shows a voucher offer as a discount
 * headline, a minimum-order note and the code itself inside a dark rounded box. The template binds
 * to VoucherCodeDiscount, MinOrderAmount and VoucherCodeText on whatever item it is applied to,
 * and wraps each value in fixed text.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.Views
{
    public partial class TabBarView : ContentView
    {
        private DataTemplate CreateVoucherOfferTemplate()
        {
            // The factory runs for each item the template is realized for, so every item gets its
            // own fresh set of views rather than sharing one.
            return new DataTemplate(() =>
            {
                var voucherStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(20, 0),
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                var lblVoucherDiscount = new Label
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    FontFamily = "Inter-SemiBold",
                    TextColor = Color.FromHex("#1A2155"),
                    FontSize = 18
                };
                // The binding path is resolved against the item's BindingContext. With a discount
                // of 50, the label reads "Flat ₹50 off".
                lblVoucherDiscount.SetBinding(Label.TextProperty, "VoucherCodeDiscount", stringFormat: "Flat ₹{0} off");
                voucherStack.Children.Add(lblVoucherDiscount);

                var lblMinOrderAmount = new Label
                {
                    Margin = new Thickness(0, 0, 0, 2),
                    FontFamily = "Inter-Regular",
                    TextColor = Color.Gray,
                    FontSize = 9
                };
                // With a MinOrderAmount of 499, this reads "on order above ₹499, use code", which
                // leads into the code box below it.
                lblMinOrderAmount.SetBinding(Label.TextProperty, "MinOrderAmount", stringFormat: "on order above ₹{0}, use code");
                voucherStack.Children.Add(lblMinOrderAmount);

                var frameVoucherCode = new Frame
                {
                    BackgroundColor = Color.FromHex("#1A2155"),
                    Margin = new Thickness(20, 0, 20, 0),
                    Padding = new Thickness(10, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                    CornerRadius = 6,
                    VerticalOptions = LayoutOptions.Center
                };

                var stackVoucherCode = new StackLayout
                {
                    Padding = new Thickness(0)
                };

                var lblVoucherCode = new Label
                {
                    FontFamily = "Inter-ExtraBold",
                    TextColor = Color.White,
                    FontSize = 18
                };
                // A code of SAVE10 shows as "👉 SAVE10 👈" in white on the frame's dark background.
                lblVoucherCode.SetBinding(Label.TextProperty, "VoucherCodeText", stringFormat: "👉 {0} 👈");
                stackVoucherCode.Children.Add(lblVoucherCode);

                // A Frame holds a single Content view, so the code label sits inside a stack that
                // becomes that content.
                frameVoucherCode.Content = stackVoucherCode;
                voucherStack.Children.Add(frameVoucherCode);

                return voucherStack;
            });
        }
    }
}
