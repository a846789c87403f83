/*
 * Shows one order. The constructor fills the title, date, payment, a row per order line and the
 * totals, then starts a 30-second timer. Each tick refetches the order through OrderPostHelper and
 * updates the status label until the page closes. The closed flag is shared by the timer,
 * RefreshStatus and Close. Close sets it first, so no later tick or late response touches the
 * page.
 */
using System;
using System.Linq;
using TalviRen.APIPost;
using TalviRen.Helper;
using OD.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    /// <summary>
    /// An order's lines, totals and status. The status is fetched again every 30 seconds; once the
    /// outlet completes the order, or when a just placed order is closed, "OrderCompleted" tells the
    /// home page to return.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailPage : ContentPage
    {
        Order _order;
        bool _justPlaced;
        /// <summary>
        /// Set only by Close and never cleared; it stops the timer and makes responses that arrive
        /// afterwards be dropped.
        /// </summary>
        bool closed;
        OrderPostHelper orderPostHelper = new OrderPostHelper();

        public OrderDetailPage(Order order, bool justPlaced)
        {
            InitializeComponent();
            _order = order;
            _justPlaced = justPlaced;
            // For an ID of 1042, a just-placed order is titled "Order placed: #1042" and any other
            // order "Order #1042".
            lblTitle.Text = (justPlaced ? "Order placed: #" : "Order #") + order.ID;
            // With no OrderDate, the label text is set to null.
            lblDate.Text = order.OrderDate?.ToString("dd MMM yyyy, hh:mm tt");
            lblPayment.Text = "Payment: " + order.PaymentType;
            foreach (var item in order.OrderItems)
            {
                stackOrderItem.Children.Add(Row(item.Qta + " x " + item.OrderText, item.Total));
            }
            stackTotals.Children.Add(Row("Item total", order.OrderTotal));
            // The discount, voucher, delivery, platform fee and tax rows are added only when their
            // amount is above zero. The two reductions are passed negated, so Row prints them with
            // a minus sign.
            if (order.Discount > 0)
                stackTotals.Children.Add(Row(order.DiscountPercentage + "% discount", -order.Discount));
            if (order.VoucherCodeDiscount > 0)
                stackTotals.Children.Add(Row("Discount voucher", -order.VoucherCodeDiscount));
            if (order.ShippingFee > 0)
                stackTotals.Children.Add(Row("Delivery Fee", order.ShippingFee));
            if (order.ServiceCharge > 0)
                stackTotals.Children.Add(Row("Platform fee", order.ServiceCharge));
            if (order.TotalTax > 0)
                stackTotals.Children.Add(Row("Tax", (decimal)order.TotalTax));
            stackTotals.Children.Add(Row("TOTAL", order.SubTotal));
            ShowStatus(order);
            // Returning !closed keeps the timer running while the page is open and stops it at the
            // first tick after Close.
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                if (!closed)
                {
                    RefreshStatus();
                }
                return !closed;
            });
        }

        /// <summary>
        /// Builds one text-and-amount line. The sign picks the prefix, and the absolute value is
        /// printed with two decimals. For example, -25.5 gives "-₹25.50", 120 gives "₹120.00" and
        /// null gives "₹0.00".
        /// </summary>
        static View Row(string text, decimal? amount)
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Children =
                {
                    new Label { Text = text, HorizontalOptions = LayoutOptions.StartAndExpand },
                    new Label { Text = (amount < 0 ? "-₹" : "₹") + Math.Abs(amount ?? 0).ToString("F2"), HorizontalOptions = LayoutOptions.End }
                }
            };
        }

        void ShowStatus(Order order)
        {
            // PrinterStatus is preferred; Status is shown only when PrinterStatus is null.
            lblStatus.Text = "Status: " + (order.PrinterStatus ?? order.Status);
        }

        async void RefreshStatus()
        {
            var order = await orderPostHelper.GetOrder(_order.ID);
            // The page may have closed while the request was pending, so the result is dropped in
            // that case as well as when nothing came back.
            if (order == null || closed)
            {
                return;
            }
            ShowStatus(order);
            // Only the exact PrinterStatus "Completed" closes the page and sends the completion
            // message.
            if (order.PrinterStatus == "Completed")
            {
                await Close(true);
            }
        }

        async System.Threading.Tasks.Task Close(bool orderCompleted)
        {
            closed = true;
            // If the modal stack holds any page, a modal page is popped; otherwise the navigation
            // stack is popped.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await Navigation.PopAsync();
            }
            if (orderCompleted)
            {
                // Sent only after the pop, and only when the caller passed true.
                MessagingCenter.Send(this, "OrderCompleted", _order.ID);
            }
        }

        async void btnClose_Clicked(object sender, EventArgs e)
        {
            // Closing a just-placed order reports it as completed; closing an older order sends no
            // message.
            await Close(_justPlaced);
        }

        async void btnOrderAgain_Clicked(object sender, EventArgs e)
        {
            // When AddOrderAgain returns an empty collection, an alert is shown and the page stays
            // open.
            if (new OrderHelper().AddOrderAgain(_order).Count == 0)
            {
                await DisplayAlert("Order again", "None of these items is on the menu now", "Ok");
                return;
            }
            // This message passes 99 rather than a menu item; the page then closes without the
            // completion message.
            MessagingCenter.Send(this, "AddOrderItem", 99);
            await Close(false);
        }
    }
}
