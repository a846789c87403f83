/*
 * Builds the basket screen from the shared state in StaticFields: the current order's lines, the
 * chosen outlet, the delivery type and the selected address or car. Refresh redraws the controls
 * and ends in Calculate. Calculate writes the discount, voucher, fee, tax, delivery type and
 * address id back onto StaticFields.CurrentOrder and lists the totals. Every button handler and
 * subscribed message ends in Refresh. Checkout runs Calculate again and checks the address, range,
 * minimum and car before it opens PaymentPage, so that page starts from freshly written order
 * figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Helper;
using TalviRen.OrderPages;
using TalviRen.TrialPages;
using TalviRen.UserPages;
using OD.Data;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen
{
    /// <summary>
    /// The basket: its lines, a voucher, delivery, pickup or in car with the address or car, and the
    /// totals that the payment page starts from. A changed line is sent as "EditOrderItem".
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasketPage : ContentPage
    {
        VoucherPostHelper voucherPostHelper = new VoucherPostHelper();
        StoreListHelpers storeListHelpers = new StoreListHelpers();
        TaxHelper taxHelper = new TaxHelper();
        /// <summary>
        /// The applied voucher lives only in this page instance. Calculate sets it back to null
        /// when the item total falls below its minimum, and it must then be applied again.
        /// </summary>
        VoucherCode voucher;

        public BasketPage()
        {
            InitializeComponent();
            // Starting from an empty list lets the LINQ queries in Refresh and CarAddress run
            // before any addresses are loaded.
            if (StaticFields.CustomerAddresses == null)
            {
                StaticFields.CustomerAddresses = new List<CustomerAddress>();
            }
            // Each of these messages only redraws the page; the int payload is ignored.
            MessagingCenter.Subscribe<AddressListPage, int>(this, "UpdateDeliverySwitch", (sender, i) => Refresh());
            MessagingCenter.Subscribe<AddCarView, int>(this, "UpdateDeliverySwitch", (sender, i) => Refresh());
            MessagingCenter.Subscribe<PaymentPage, int>(this, "UpdateDeliverySwitch", (sender, i) => Refresh());
            MessagingCenter.Subscribe<SelectAnotherOutlet, int>(this, "OutletChanged", (sender, i) => Refresh());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Redrawing here picks up changes that other pages made while this one was hidden.
            Refresh();
        }

        /// <summary>
        /// With no current order, each read returns a new empty collection. The page then shows its
        /// empty state, and nothing removed from that collection lasts.
        /// </summary>
        IList<OrderItem> Lines => StaticFields.CurrentOrder?.OrderItems ?? new System.Collections.ObjectModel.ObservableCollection<OrderItem>();

        /// <summary>
        /// The car just saved (selected before it reaches the saved addresses), else the saved one.
        /// </summary>
        CustomerAddress CarAddress => StaticFields.CustomerAddressSelected?.AddressType == "Car" ? StaticFields.CustomerAddressSelected : StaticFields.CustomerAddresses.FirstOrDefault(x => x.AddressType == "Car");

        void Refresh()
        {
            var store = StaticFields.CurrentStoreInfo;
            lblOutlet.Text = store.BusinessName;
            // Clearing first makes the list rebuild its rows. Assigning the same collection again
            // would not count as a change, so a quantity edited in place would not show.
            listBasket.ItemsSource = null;
            listBasket.ItemsSource = Lines;
            lblEmpty.IsVisible = Lines.Count == 0;
            btnCheckout.IsEnabled = Lines.Count > 0;
            btnDelivery.IsEnabled = store.DeliveryAllowed;
            btnPickup.IsEnabled = store.CollectionAllowed;
            // Car service follows the collection flag, like pickup.
            btnCar.IsEnabled = store.CollectionAllowed;
            btnDelivery.TextColor = StaticFields.Deliverytype == "d" ? Color.FromHex("A6130C") : Color.Gray;
            btnPickup.TextColor = StaticFields.Deliverytype == "c" ? Color.FromHex("A6130C") : Color.Gray;
            btnCar.TextColor = StaticFields.Deliverytype == "Car" ? Color.FromHex("A6130C") : Color.Gray;

            // Delivery goes to the default saved address when none is chosen or a car is.
            if (StaticFields.CustomerAddressSelected == null || StaticFields.Deliverytype == "d" && StaticFields.CustomerAddressSelected.AddressType == "Car")
            {
                // Non-car addresses are ordered with IsDefault true first; the result is null when
                // there are none. Because && binds before ||, a selected car is replaced only in
                // delivery mode; with Deliverytype "Car" it stays selected.
                StaticFields.CustomerAddressSelected = StaticFields.CustomerAddresses.Where(x => x.AddressType != "Car").OrderByDescending(x => x.IsDefault).FirstOrDefault();
            }
            var address = StaticFields.CustomerAddressSelected;
            lblError.IsVisible = false;
            stackAddress.IsVisible = StaticFields.Deliverytype == "d";
            lblAddress.Text = address == null || address.AddressType == "Car" ? "Add a delivery address" : "Deliver to " + address.AddressType + ": " + address.Floor + ", " + address.CompleteAddress;
            // The warning and the other-outlet button share one visibility, true only when
            // OutOfRange finds the address beyond the outlet's reach.
            lblAddressWarning.IsVisible = btnOtherOutlet.IsVisible = OutOfRange(address);
            lblAddressWarning.Text = "This outlet does not deliver to this address";

            stackCar.IsVisible = StaticFields.Deliverytype == "Car";
            // A car is stored as an address of type Car, and its details are shown from Floor,
            // CompleteAddress and Landmark.
            lblCar.Text = CarAddress == null ? "Add your car details" : "Car " + CarAddress.Floor + ", " + CarAddress.CompleteAddress + ", " + CarAddress.Landmark;
            Calculate();
        }

        static bool OutOfRange(CustomerAddress address)
        {
            // Gives false for no address, a car or a missing longitude. A null DeliveryMaxDistance
            // makes the lifted > comparison false, so an outlet with no limit never counts as out
            // of range. With a 5 km limit, an address 7.2 km away gives true. The outlet's Lat and
            // Long are read with .Value, so they must be set.
            return address != null && address.AddressType != "Car" && address.Longitude != null
                && Location.CalculateDistance(StaticFields.CurrentStoreInfo.Lat.Value, StaticFields.CurrentStoreInfo.Long.Value, address.Latitude, address.Longitude.Value, DistanceUnits.Kilometers) > StaticFields.CurrentStoreInfo.DeliveryMaxDistance;
        }

        /// <summary>
        /// Item total less the loyalty discount (not on items that exclude it, and only from its
        /// minimum amount) and the voucher (from its minimum order), plus delivery fee (the band for the
        /// delivery address, free from its free-delivery amount), item taxes and the outlet's platform fee.
        /// </summary>
        void Calculate()
        {
            // Cleared first, so an empty basket or a missing order leaves no stale rows.
            stackTotals.Children.Clear();
            var order = StaticFields.CurrentOrder;
            if (order == null || Lines.Count == 0)
            {
                return;
            }
            var store = StaticFields.CurrentStoreInfo;
            // Lines with no Total count as 0.
            decimal itemTotal = Lines.Sum(x => x.Total ?? 0);
            order.OrderTotal = itemTotal;
            // Reset on every run, so a discount earned by a larger basket does not stay after
            // lines are removed.
            order.Discount = null;
            order.DiscountPercentage = null;
            var discount = StaticFields.CurrentDiscount;
            if (discount != null && itemTotal >= discount.MinimumAmount)
            {
                order.DiscountPercentage = discount.DiscountPercentage;
                // The minimum is tested on the whole item total, but the percentage applies only
                // to lines not marked IsDiscountNotAllowed, rounded to 2 places. Items 500 with
                // 400 eligible at 10% give 40.00.
                order.Discount = Math.Round(Lines.Where(x => x.IsDiscountNotAllowed != true).Sum(x => x.Total ?? 0) * discount.DiscountPercentage / 100, 2);
            }
            // A voucher below its minimum order is dropped with a hint. With a minimum of 300 and
            // items of 250, the page shows "Add ₹50.00 more to use …" and the voucher is gone.
            if (voucher != null && itemTotal < voucher.MinOrderAmount)
            {
                ShowVoucherMessage("Add ₹" + (voucher.MinOrderAmount - itemTotal).ToString("F2") + " more to use " + voucher.VoucherCodeText);
                voucher = null;
            }
            // The voucher is a flat amount and is subtracted as is in the payable sum below.
            order.VoucherCodeDiscount = voucher?.VoucherCodeDiscount;
            order.ShippingFee = null;
            if (StaticFields.Deliverytype == "d")
            {
                var address = StaticFields.CustomerAddressSelected;
                // Uses the delivery address's point when it has a longitude, otherwise the
                // customer's current location. This runs before the outlet's DeliveryFee is read
                // on the next line.
                Pages.TabBarPage.SetDeliveryFee(address?.Longitude != null ? new Location(address.Latitude, address.Longitude.Value) : StaticFields.CustomerLocation);
                // FreeDeliveryAmount 0 means there is no free threshold. With a threshold of 499
                // and items of 520 the fee is 0; otherwise it is the outlet's fee, or 0 when the
                // outlet has none. Pickup and car leave ShippingFee null, so no fee row appears.
                order.ShippingFee = store.FreeDeliveryAmount > 0 && itemTotal >= store.FreeDeliveryAmount ? 0 : store.DeliveryFee ?? 0;
            }
            order.TotalTax = Lines.Sum(x => taxHelper.AddItemTax(x).TotalTax);
            order.DeliveryType = StaticFields.Deliverytype;
            // A car order points at the car's address entry. Other types use the selected address,
            // which may still be set for pickup.
            order.CustomerAddressID = StaticFields.Deliverytype == "Car" ? CarAddress?.Id : StaticFields.CustomerAddressSelected?.Id;
            // CurrentCustomer must be set once the basket has lines, or these reads throw.
            order.FirstName = StaticFields.CurrentCustomer.FirstName;
            order.Email = StaticFields.CurrentCustomer.Email;
            order.Phone = StaticFields.CurrentCustomer.Phone;

            AddTotal("Item total", itemTotal);
            // A null amount compares false, so the discount and voucher rows appear only for
            // positive amounts.
            if (order.Discount > 0)
                AddTotal(order.DiscountPercentage + "% loyalty discount", -order.Discount.Value);
            if (order.VoucherCodeDiscount > 0)
                AddTotal("Voucher " + voucher.VoucherCodeText, -order.VoucherCodeDiscount.Value);
            if (order.ShippingFee != null)
                AddTotal("Delivery Fee", order.ShippingFee.Value);
            AddTotal("Tax", (decimal)order.TotalTax);
            // An amount already on the order wins over the outlet's. With neither, the fee is 0
            // and no row is shown.
            var serviceCharge = order.ServiceCharge ?? store.ServiceCharge ?? 0;
            if (serviceCharge > 0)
                AddTotal("Platform fee", serviceCharge);
            // OrderTotal keeps the plain item total; this payable sum is only displayed. Items
            // 500, discount 40, voucher 50, fee 30, tax 25 and platform fee 10 give 475.00.
            AddTotal("To pay", itemTotal - (order.Discount ?? 0) - (order.VoucherCodeDiscount ?? 0) + (order.ShippingFee ?? 0) + (decimal)order.TotalTax + serviceCharge);
        }

        void AddTotal(string text, decimal amount)
        {
            // Each total is a row of two labels. A negative amount is shown with its sign before
            // the symbol and then its absolute value, so -40 reads -₹40.00.
            stackTotals.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Children =
                {
                    new Label { Text = text, HorizontalOptions = LayoutOptions.StartAndExpand },
                    new Label { Text = (amount < 0 ? "-₹" : "₹") + Math.Abs(amount).ToString("F2"), HorizontalOptions = LayoutOptions.End }
                }
            });
        }

        void ShowVoucherMessage(string text)
        {
            lblVoucherMessage.Text = text;
            lblVoucherMessage.IsVisible = true;
        }

        async void listBasket_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var line = e.Item as OrderItem;
            // Cancel or dismissing the sheet returns a text that matches no action, so the handler
            // ends in the final else.
            var action = await DisplayActionSheet(line.Name, "Cancel", null, "Add one more", "Remove one", "Remove item");
            // Looked up before the change, so the menu item can drop the line and be told of the
            // change.
            var menuItem = OrderHelper.FindMenuItem(line.MenuItemId);
            if (action == "Add one more")
            {
                line.Qta++;
            }
            else if (action == "Remove one" && line.Qta > 1)
            {
                line.Qta--;
            }
            else if (action == "Remove one" || action == "Remove item")
            {
                // Reached by "Remove item", or by "Remove one" when a single unit is left. The
                // line leaves the order and its menu item, and the category count goes down but
                // never below 0.
                StaticFields.CurrentOrder.OrderItems.Remove(line);
                menuItem?.OrderItems.Remove(line);
                var category = MenuCatHelper.MenuCategories.FirstOrDefault(x => x.ID == menuItem?.MenuCategoryID);
                if (category != null && category.SelectedQty > 0)
                {
                    category.SelectedQty--;
                }
            }
            else
            {
                return;
            }
            // Recomputed for every handled action; price 120 with Qta 3 gives 360.
            line.Total = line.Price * line.Qta;
            if (line.IsBogo == true)
            {
                // A buy-one-get-one line makes BogoHelper rebuild its list after the quantities
                // change.
                BogoHelper.setItemtoBogoList();
            }
            if (menuItem != null)
            {
                MessagingCenter.Send(this, "EditOrderItem", menuItem);
            }
            Refresh();
        }

        async void btnApplyVoucher_Clicked(object sender, EventArgs e)
        {
            // A null result covers both an unknown code and a failed request, because ApiRequest
            // gives null for any failure.
            var found = await voucherPostHelper.GetVoucher(entryVoucher.Text?.Trim());
            if (found == null)
            {
                voucher = null;
                ShowVoucherMessage("Invalid voucher code");
            }
            else
            {
                voucher = found;
                ShowVoucherMessage(found.VoucherCodeText + " applied");
            }
            // Refresh runs Calculate, which can at once drop a voucher below its minimum and
            // replace the applied message with the shortfall hint.
            Refresh();
        }

        void btnDelivery_Clicked(object sender, EventArgs e)
        {
            StaticFields.Deliverytype = "d";
            Refresh();
        }

        void btnPickup_Clicked(object sender, EventArgs e)
        {
            StaticFields.Deliverytype = "c";
            Refresh();
        }

        async void btnCar_Clicked(object sender, EventArgs e)
        {
            StaticFields.Deliverytype = "Car";
            Refresh();
            // The constructor's subscription redraws the page when AddCarView sends
            // UpdateDeliverySwitch.
            if (CarAddress == null)
            {
                await Navigation.PushPopupAsync(new TransparentModel(new AddCarView()));
            }
        }

        async void btnChangeAddress_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new TransparentModel(new AddressListPage()));
        }

        async void btnCarDetails_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new TransparentModel(new AddCarView()));
        }

        async void btnOtherOutlet_Clicked(object sender, EventArgs e)
        {
            var address = StaticFields.CustomerAddressSelected;
            // This button is visible only after OutOfRange held, which needs a selected address
            // with a longitude.
            var outlets = await storeListHelpers.GetListOfAllDeliveringOutlet(new Location(address.Latitude, address.Longitude.Value));
            // With no delivering outlet, only the warning text changes and no picker opens.
            if (outlets.Count == 0)
            {
                lblAddressWarning.Text = "No outlet delivers to this address";
                return;
            }
            await Navigation.PushPopupAsync(new TransparentModel(new SelectAnotherOutlet(outlets)));
        }

        async void btnCheckout_Clicked(object sender, EventArgs e)
        {
            // Recalculated first, so OrderTotal, DeliveryType and the address id are current for
            // both these checks and PaymentPage.
            Calculate();
            lblError.IsVisible = true;
            if (StaticFields.Deliverytype == "d")
            {
                var address = StaticFields.CustomerAddressSelected;
                if (address == null || address.AddressType == "Car")
                {
                    lblError.Text = "Please add a delivery address";
                    return;
                }
                if (OutOfRange(address))
                {
                    lblError.Text = "This outlet does not deliver to this address";
                    return;
                }
                // The minimum is compared with the item total before discount and voucher. With a
                // minimum of 200 and items of 180, checkout is blocked.
                if (StaticFields.CurrentOrder.OrderTotal < StaticFields.CurrentStoreInfo.MinimumDeliveryAmount)
                {
                    lblError.Text = "Minimum order for delivery is ₹" + StaticFields.CurrentStoreInfo.MinimumDeliveryAmount.ToString("F2");
                    return;
                }
            }
            // Pickup needs no further check.
            if (StaticFields.Deliverytype == "Car" && CarAddress == null)
            {
                lblError.Text = "Please add your car details";
                return;
            }
            lblError.IsVisible = false;
            await Navigation.PushAsync(new PaymentPage());
        }
    }
}
