/*
 * Runs the checkout step for the order held in StaticFields.CurrentOrder. On construction it
 * rebuilds the amount due and adds the store's service charge on a first visit. It also hides
 * payment frames the store has switched off and draws the basket summary. Tapping a frame sets the
 * payonile flag, and the pay button stamps default fields on the order before calling AddOrder.
 * Cash orders are posted and open the order detail page at once. Card orders go either to a web
 * payment page or to a native payment request sent over MessagingCenter, whose reply lands in
 * razorPayRsponse. Success resets the shared order, discount and menu selections.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TalviRen.CustomModels;
using TalviRen.UserPages;
using TalviRen.APIPost;
using OD.Data;
using System.Collections.ObjectModel;
using TalviRen.Helper;
using Newtonsoft.Json;
namespace TalviRen.OrderPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : ContentPage
    {
        /// <summary>
        /// Order of steps matters: CalculateTotal runs before the service-charge check, so on a
        /// first visit the subtotal lacks the charge and it is added once below. Example:
        /// OrderTotal 500, store charge 20 gives SubTotal 500 from CalculateTotal and then 520. On
        /// a later visit ServiceCharge is already 20, so CalculateTotal yields 520 directly.
        /// UpdateBasket runs last because it reads that final SubTotal.
        /// </summary>
        public PaymentPage()
        {
            InitializeComponent();

            // Back navigation is allowed while the form is showing; btnPaymentClicked clears this
            // flag while a payment is in flight.
            StaticFields.canGoBack = true;
            CalculateTotal();
            // Each payment frame is made tappable here; the handlers only switch the highlight and
            // the payonile flag, and nothing is sent until the pay button is pressed.
            framePayOnline.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    payOnlineClicked();
                })
            });
            frameCOD.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    codClicked();
                })
            });

            // Failure text from PaymentWebView arrives on this channel, so a declined web payment
            // is reported on this page once the user comes back to it.
            MessagingCenter.Subscribe<PaymentWebView, string>(this, "FailedPayment", UpdateError);

            // If this is first time restaurant is coming to the page
            if (StaticFields.CurrentOrder.ServiceCharge == null)
            {
                StaticFields.CurrentOrder.ServiceCharge = StaticFields.CurrentStoreInfo.ServiceCharge.Value;
                StaticFields.CurrentOrder.SubTotal = StaticFields.CurrentOrder.SubTotal + StaticFields.CurrentStoreInfo.ServiceCharge.Value;
            }
            // Toggles for payment methods
            if (StaticFields.CurrentStoreInfo.CashEnabled == false)
            {
                frameCOD.IsVisible = false;
            }
            if (StaticFields.CurrentStoreInfo.CardEnabled == false)
            {
                framePayOnline.IsVisible = false;
            }
            UpdateBasket();
        }

        int _tapCount = 0;

        /// <summary>
        /// OrderPostHelper posts new orders in AddOrder and marks card orders as paid in
        /// razorPayRsponse.
        /// </summary>
        VoucherPostHelper voucherPostHelper = new VoucherPostHelper();
        OrderPostHelper OrderPostHelper = new OrderPostHelper();
        //Price Calculation
        void CalculateTotal()
        {
            //Price Calculation
            StaticFields.CurrentOrder.SubTotal = StaticFields.CurrentOrder.OrderTotal;
            // SubTotal is rebuilt from OrderTotal on every call, so repeated calls never stack
            // charges; each null part is skipped. Example: OrderTotal 500, service 20, shipping
            // 40, voucher 50, discount 25, tax 18.5 gives 503.5.
            if (StaticFields.CurrentOrder.ServiceCharge != null)
                StaticFields.CurrentOrder.SubTotal = StaticFields.CurrentOrder.SubTotal + StaticFields.CurrentOrder.ServiceCharge;
            if (StaticFields.CurrentOrder.ShippingFee != null)
                StaticFields.CurrentOrder.SubTotal = StaticFields.CurrentOrder.SubTotal + StaticFields.CurrentOrder.ShippingFee;
            if (StaticFields.CurrentOrder.VoucherCodeDiscount != null)
                StaticFields.CurrentOrder.SubTotal = StaticFields.CurrentOrder.SubTotal - StaticFields.CurrentOrder.VoucherCodeDiscount;
            if (StaticFields.CurrentOrder.Discount != null)
                StaticFields.CurrentOrder.SubTotal = StaticFields.CurrentOrder.SubTotal - StaticFields.CurrentOrder.Discount;
            if (StaticFields.CurrentOrder.TotalTax != null)
                StaticFields.CurrentOrder.SubTotal = StaticFields.CurrentOrder.SubTotal + (decimal)StaticFields.CurrentOrder.TotalTax;
        }
        /// <summary>
        /// True means card is the chosen method; it starts true, so the card path is used if the
        /// user never taps a frame.
        /// </summary>
        bool payonile = true;
        /// <summary>
        /// Highlights the card frame and greys out the cash frame, swapping icons and label colours
        /// to match.
        /// </summary>
        void payOnlineClicked()
        {
            payonile = true;
            frameCOD.BackgroundColor = Color.FromHex("EDEDED");
            frameCOD.Padding = new Thickness(0);
            framePayOnline.Padding = new Thickness(30, 0, 30, 0);
            framePayOnline.BackgroundColor = Color.FromHex("a6130c");
            imagePayOnline.Source = ImageSource.FromFile("payOnline.png");
            imageCOD.Source = ImageSource.FromFile("CODBlack.png");
            lblCOD.TextColor = Color.Black;
            lblPayOnline.TextColor = Color.White;
        }
        /// <summary>
        /// Mirror of payOnlineClicked: highlights the cash frame and greys out the card frame.
        /// </summary>
        void codClicked()
        {
            payonile = false;
            framePayOnline.BackgroundColor = Color.FromHex("EDEDED");
            framePayOnline.Padding = new Thickness(0);
            frameCOD.Padding = new Thickness(30, 0, 30, 0);
            frameCOD.BackgroundColor = Color.FromHex("a6130c");
            imagePayOnline.Source = ImageSource.FromFile("payOnlineBlack.png");
            imageCOD.Source = ImageSource.FromFile("COD.png");
            lblPayOnline.TextColor = Color.Black;
            lblCOD.TextColor = Color.White;
        }
        protected void backClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Scrolls to the top without animation so the error label, shown above the form, is in
        /// view.
        /// </summary>
        private void UpdateError(PaymentWebView sender, string text)
        {
            // show error
            lblError.Text = "Error : " + text;
            scroll.ScrollToAsync(0, 0, false);
            lblError.IsVisible = true;
        }
        /// <summary>
        /// Restores the form and hides the loader each time the page shows again, for example after
        /// returning from the web payment page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            StaticFields.canGoBack = true;
            Loader.IsVisible = false;
            topFrame.IsVisible = true;
            scroll.IsVisible = true;
        }
        /// <summary>
        /// The form is hidden and back navigation blocked until AddOrder or the payment reply
        /// finishes. Card orders are saved as still checking out, while cash orders go straight to
        /// the printer status.
        /// </summary>
        private async void btnPaymentClicked(object sender, EventArgs e)
        {
            StaticFields.canGoBack = false;
            Loader.IsVisible = true;
            scroll.IsVisible = false;
            topFrame.IsVisible = false;
            var order = StaticFields.CurrentOrder;

            if (payonile)
            {
                AddDefaultFields(order, "Card", "User Checking Out");
            }
            else
            {
                AddDefaultFields(order, "Cash On Delivery", "Sent To Printer");
            }
            await AddOrder(order);
        }
        /// <summary>
        /// A new order, or any cash order, is posted and the reply converted to an ID; any reply
        /// that does not convert gives 0 and falls into the error branch. A card order that already
        /// has an ID, for instance after a failed web payment, reuses that ID instead of being
        /// posted again.
        /// </summary>
        private async Task AddOrder(OD.Data.Order order, string cardIdentifier = "", string cvv = "")
        {
            var OrderId = 0;

            // Add the order, only if user has not paid online
            if (order.ID == 0 || order.PaymentType== "Cash On Delivery")
            {
                var TempOrder = await OrderPostHelper.PostOrder(order);
                try
                {
                    OrderId = Convert.ToInt32(TempOrder);
                }
                catch (Exception)
                {
                    OrderId = 0;
                }
            }
            else // Payment error, just totally update the order as in done
            {
                OrderId = order.ID;
            }

            // Order added
            if (OrderId > 0 && order.PaymentType == "Cash On Delivery")
            {
                //// Send user to Order Detail
                order.ID = OrderId;
                // The detail page is pushed before this page is removed, so going back from the
                // detail page does not return to payment.
                await Navigation.PushAsync(new OrderDetailPage(order, true));
                Navigation.RemovePage(this);
                // Reset Current Order
                StaticFields.CurrentOrder = null;
                // Clearing the shared order and discount ends the checkout; later reads of
                // CurrentOrder in this page would find null.
                StaticFields.CurrentDiscount = null;


                // Clear selected quantities
                foreach (var menuCategory in MenuCatHelper.MenuCategories.Where(x => x.Name != "Want to repeat?" && x.SelectedQty >0))
                {
                    // Selections are cleared in every category except "Want to repeat?" that has a
                    // quantity. Each item with order items is emptied both in the category and in
                    // every matching StaticFields.menuModel entry, along with its count.
                    foreach (var menuItem in menuCategory.MenuItems.Where(x => x.OrderItems.Count() > 0))
                    {
                        menuItem.OrderItems = new ObservableCollection<OrderItem>();
                        StaticFields.menuModel.FirstOrDefault(x => x.Id == menuItem.Id).OrderItems = new ObservableCollection<OrderItem>();
                        foreach (var menuEntry in StaticFields.menuModel.Where(x => x.Id == menuItem.Id))
                        {
                            menuEntry.OrderItems = new ObservableCollection<OrderItem>();
                            menuEntry.OrderItemsCount = 0;
                        }
                    }

                    // Resets the category's selected count after its items are cleared.
                    menuCategory.SelectedQty = 0;
                }
            }
            // Send user to razor pay, need to check if user has already paid.
            else if (OrderId > 0 && order.PaymentType == "Card")
            {
                // The ID is stored on the shared order because razorPayRsponse reads
                // StaticFields.CurrentOrder.ID to mark the right order as paid.
                StaticFields.CurrentOrder.ID = OrderId;
                order.ID = OrderId;
                // The web payment page, keyed by order ID, is used when native payment is off,
                // when either key is empty, or on iOS. Otherwise the native flow below runs.
                if (!StaticFields.CurrentStoreInfo.UseNativePayment || string.IsNullOrEmpty(StaticFields.RazorSecret) || string.IsNullOrEmpty(StaticFields.RazorKey) || Device.RuntimePlatform == Device.iOS)
                {
                    await Navigation.PushAsync(new PaymentWebView("https://api.ordering.example/AppPayment/RazorPay?Id=" + StaticFields.CurrentOrder.ID));
                }
                else
                {
                    RazorPayload razorPayload = new RazorPayload();
                    // Amount is sent in the smallest currency unit: a SubTotal of 503.50 becomes
                    // 50350.
                    razorPayload.amount = Convert.ToInt32(((double)order.SubTotal.Value) * 100);
                    razorPayload.currency = "INR";
                    razorPayload.receipt = OrderId.ToString();
                    razorPayload.busName = StaticFields.CurrentStoreInfo.BusinessName;
                    razorPayload.CustomerEmail = order.Email;
                    razorPayload.CustomerName = order.FirstName;
                    razorPayload.CustomerPhone = order.Phone;
                    razorPayload.RazorUserName = StaticFields.RazorKey;
                    razorPayload.RazorPassword = StaticFields.RazorSecret;
                    // Unsubscribing first keeps one handler even if the pay button is pressed
                    // again, so razorPayRsponse runs once per reply.
                    MessagingCenter.Unsubscribe<RazorResp>(this, "PaymentResponse");
                    MessagingCenter.Subscribe<RazorResp>(this, "PaymentResponse", razorPayRsponse);
                    // The "PayNow" message carries the payload to whichever listener performs the
                    // native payment; its answer comes back on "PaymentResponse".
                    MessagingCenter.Send(razorPayload, "PayNow");
                }
            }
            else
            {
                // A failed post restores the form and back navigation before alerting the user, so
                // they can retry.
                Loader.IsVisible = false;
                topFrame.IsVisible = true;
                scroll.IsVisible = true;
                StaticFields.canGoBack = true;
                await DisplayAlert("Something went wrong", "Please try again", "Ok");
            }
        }
        /// <summary>
        /// Only a "success" status marks the order "SentToPrinter" with the returned payment id,
        /// then navigates and resets state as the cash path does. Any other status, or any
        /// exception, just restores the form without a message.
        /// </summary>
        private async void razorPayRsponse(RazorResp value)
        {
            try
            {
                if (value.status == "success")
                {
                    var OrderId = StaticFields.CurrentOrder.ID;
                    // Update the order status
                    await OrderPostHelper.UpdatedOrder(OrderId, "SentToPrinter", value.id);
                    StaticFields.CurrentOrder.ID =  OrderId;
                    StaticFields.CurrentOrder.PaymentType = "Card";
                    await Navigation.PushAsync(new OrderDetailPage(StaticFields.CurrentOrder, true));
                    Navigation.RemovePage(this);

                    // Reset Current Order
                    StaticFields.CurrentOrder = null;
                    StaticFields.CurrentDiscount = null;
                    // Clear selected quantities
                    foreach (var menuCategory in MenuCatHelper.MenuCategories.Where(x => x.Name != "Want to repeat?" && x.SelectedQty > 0))
                    {
                        foreach (var menuItem in menuCategory.MenuItems.Where(x => x.OrderItems.Count() > 0))
                        {
                            menuItem.OrderItems = new ObservableCollection<OrderItem>();
                            foreach (var menuEntry in StaticFields.menuModel.Where(x => x.Id == menuItem.Id))
                            {
                                menuEntry.OrderItems = new ObservableCollection<OrderItem>();
                                menuEntry.OrderItemsCount = 0;
                            }
                        }

                        menuCategory.SelectedQty = 0;
                    }


                }
                else
                {
                    Loader.IsVisible = false;
                    topFrame.IsVisible = true;
                    scroll.IsVisible = true;
                    StaticFields.canGoBack = true;
                }
            }
            catch
            {
                Loader.IsVisible = false;
                topFrame.IsVisible = true;
                scroll.IsVisible = true;
                StaticFields.canGoBack = true;
            }
        }

        /// <summary>
        /// Fills the fields sent with every order. A "Car" delivery type is stored as "d", and any
        /// platform other than Android is labelled "iOS-Native". The delivery type is read from
        /// StaticFields.CurrentOrder rather than from the order argument.
        /// </summary>
        private static void AddDefaultFields(OD.Data.Order order, string PaymentType, string status)
        {
            order.CustomerID = StaticFields.CurrentCustomer.ID;
            order.TrackingDisable = false;
            order.BusinessDetailID = StaticFields.CurrentStoreInfo.ID;
            order.SessionId = "";
            order.Acknowledged = false;
            order.Printed = false;

            order.DiscountID = 0;
            order.PaymentType = PaymentType;
            order.Status = status;
            order.ClientIP = "";
            order.ValidForLoyality = false;
            order.DeliveryType = StaticFields.CurrentOrder.DeliveryType == "Car" ? "d" : StaticFields.CurrentOrder.DeliveryType;
            order.AppType = Device.RuntimePlatform == Device.Android ? "Android-Native" : "iOS-Native";
            if (order.ServiceCharge == null)
            {


                // Same first-visit fallback as the constructor: the store charge is set and added
                // to SubTotal only while ServiceCharge is still null.
                order.ServiceCharge = StaticFields.CurrentStoreInfo.ServiceCharge.Value;
                order.SubTotal = order.SubTotal + StaticFields.CurrentStoreInfo.ServiceCharge.Value;

            }
        }
        /// <summary>
        /// Rebuilds the basket view from scratch; clearing first prevents duplicate rows on
        /// repeated calls.
        /// </summary>
        void UpdateBasket()
        {
            // Clean Item
            this.stackOrderItem.Children.Clear();

            //// Iterate over all order Items

            foreach (var item in StaticFields.CurrentOrder.OrderItems)
            {
                //// Create new view for each order item
                var orderItem = new StackLayout { Padding = new Thickness(0) };

                // Each row shows quantity and name on the left and the item total on the right.
                var firstRow = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 10, 0, 0) };
                firstRow.Children.Add(new Label
                {
                    Text = item.Qta.ToString() + " x " + item.Name,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                }); ;
                firstRow.Children.Add(new Label
                {
                    Text = "₹" + item.Total,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    MinimumWidthRequest = 100
                }); ;
                orderItem.Children.Add(firstRow);
                var toppings = new StackLayout();
                // Models are sorted by ItemType in descending order. "Option" models show their
                // name, while the others list each extra with "+ ". Quantity appears only above 1:
                // extra Qty 2 gives "+ 2 x" and the name.
                foreach (var model in item.OrderModels.OrderByDescending(x => x.ItemType))
                {
                    if (model.ItemType == "Option")
                    {
                        toppings.Children.Add(new Label
                        {
                            Text =  model.ItemName,
                            HorizontalOptions = LayoutOptions.StartAndExpand
                        });
                    }
                    else
                    {
                        foreach (var extra in model.OrderModelExtras)
                        {
                        var text = "+ "+ extra.ItemName;
                        if (Convert.ToInt32(extra.Qty) > 1)
                        {
                              text = "+ " + extra.Qty + " x " + extra.ItemName;
                        }
                        toppings.Children.Add(new Label
                        {
                            Text = text,
                            HorizontalOptions = LayoutOptions.StartAndExpand
                        });

                        }
                    }


                }
                // Toppings the customer asked to leave out get their own line under the extras.
                if (!string.IsNullOrEmpty(item.DontAddToppings))
                {
                    var text = " - Don't Add " + item.DontAddToppings;
                    toppings.Children.Add(new Label
                    {
                        Text = text,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    });
                    
                }
                orderItem.Children.Add(toppings);
                this.stackOrderItem.Children.Add(orderItem);

            }


            // The discount row needs a non-null Discount. The voucher and later rows use lifted
            // comparisons, where a null value compares false and the row stays hidden.
            if (StaticFields.CurrentOrder.Discount != null)
            {
                lblDiscountPercentage.Text = StaticFields.CurrentOrder.DiscountPercentage +"% discount";
                lblDiscount.Text = "-₹" + StaticFields.CurrentOrder.Discount.Value.ToString("F2"); 
                stackDiscount.IsVisible = true;
            }
            else {
                stackDiscount.IsVisible = false;

            }
            if (StaticFields.CurrentOrder.VoucherCodeDiscount > 0)
            {
                lblVoucherCode.Text = "Discount voucher";
                lblVoucherAmount.Text = "-₹" + StaticFields.CurrentOrder.VoucherCodeDiscount.Value.ToString("F2");
                stackVoucher.IsVisible = true;
            }
            else
            {
                stackVoucher.IsVisible = false;
            }
            //Delivery type
            if (StaticFields.Deliverytype == "d")
            {
                // Three modes are recognised: "d" shows the delivery fee, "Car" and any other
                // value hide it. The button text names the mode the user can switch to.
                stackDeliveryFee.IsVisible = true;
                lblDeliveryFee.Text = "₹" + StaticFields.CurrentOrder.ShippingFee.Value.ToString("F2");
                lblDelivery.Text = "Delivery " + StaticFields.CurrentOrder.DeliveryTime;
                imgDelivery.Source = ImageSource.FromFile("delivery.png");
                SwitchDeliveryType.Text = "Switch to Pickup";
            }else if (StaticFields.Deliverytype == "Car")
            {
                stackDeliveryFee.IsVisible = false;
                lblDelivery.Text = "In car " + StaticFields.CurrentOrder.DeliveryTime;
                imgDelivery.Source = ImageSource.FromFile("sedan.png");
                SwitchDeliveryType.Text = "Switch to Delivery";
            }
            else
            {
                stackDeliveryFee.IsVisible = false;
                lblDelivery.Text = "Pickup " + StaticFields.CurrentOrder.DeliveryTime;
                imgDelivery.Source = ImageSource.FromFile("BasketBlue.png");
                SwitchDeliveryType.Text= "Switch to Delivery";
            }

            // The service charge row appears only for a positive charge; zero or null hides it.
            if (StaticFields.CurrentOrder.ServiceCharge > 0)
            {
                stackServiceCharge.IsVisible = true;
                lblServiceCharge.Text = "₹" + StaticFields.CurrentOrder.ServiceCharge.Value.ToString("F2");
            }
            else
            {
                stackServiceCharge.IsVisible = false;
            }
            // The tax row follows the same rule, so a zero or null TotalTax hides it.
            if (StaticFields.CurrentOrder.TotalTax > 0)
            {
                stackTax.IsVisible = true;
                lblTax.Text = "₹" + ((decimal)StaticFields.CurrentOrder.TotalTax.Value).ToString("F2");
            }
            else
            {
                stackTax.IsVisible = false;
            }

            //Price Calculation
            lblTotalPrice.Text = "₹" + StaticFields.CurrentOrder.OrderTotal.Value.ToString("F2");
            // lblTotalPrice shows the items total, while lblSubTotal shows the amount actually
            // charged after charges and discounts.
            lblSubTotal.Text = "₹" + StaticFields.CurrentOrder.SubTotal.Value.ToString("F2");
            lblAddess.Text = StaticFields.CurrentStoreInfo.Address;
            // number of order by customer
            if (StaticFields.paymentModeSetting != null)
            {
                // Cash is hidden when the customer's order count is at most NumberOfOrders and the
                // subtotal exceeds OrderAmount. Example: limit 3, customer has 2 orders,
                // OrderAmount 1000, subtotal 1200 hides it. This runs after the store check, so it
                // can only hide more.
                if (StaticFields.paymentModeSetting.NumberOfOrders >= StaticFields.NumberOfTotalOrderByCustomer)
                {
                    if (StaticFields.paymentModeSetting.OrderAmount < (double)StaticFields.CurrentOrder.SubTotal.Value)
                    {
                        frameCOD.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Flips between "d" and "c", so "Car" becomes "d". It then notifies listeners on
        /// "UpdateDeliverySwitch" and pops this page, so the totals here are not recalculated in
        /// place.
        /// </summary>
        private async void SwitchDeliveryType_Clicked(object sender, EventArgs e)
        {
            if (StaticFields.Deliverytype == "d")
                StaticFields.Deliverytype = "c";
            else
                StaticFields.Deliverytype = "d";
            MessagingCenter.Send(this, "UpdateDeliverySwitch", 0);
            await Navigation.PopAsync();
        }
    }
}
