/*
 * Shows the customer's saved addresses in a popup, labels each as deliverable or not by its
 * distance from the current store, and lets the user pick, delete or edit one. The address list,
 * the selected address and the store location all live in StaticFields. The view changes them in
 * place and then announces the change with the "UpdateDeliverySwitch" message. Adding or editing
 * opens a LoginPopupPage after subscribing to that message from AskPostCode, so a later send from
 * there closes this popup. Server updates and deletes go through CustomerPostHelper only after
 * local state has changed.
 */
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.ErrorPages;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressListPage : ContentView
    {
        /// <summary>
        /// Makes only every other ItemTapped event act: the first tap raises it to 1 and selects,
        /// the second raises it to 2 and resets it to 0 without selecting, and the third selects
        /// again.
        /// </summary>
        int _tapCount = 0;
        private CustomerPostHelper customerPostHelper = new CustomerPostHelper();

        public AddressListPage()
        {
            InitializeComponent();
            CloseFrame.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    closePopup();
                })
            });
            stackAddAddress.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    addNewAddress();
                })
            });
            // Binds at construction, so the list reflects StaticFields as it was when the view was
            // built.
            BindAddresses();
        }

        private void BindAddresses()
        {
            foreach (CustomerAddress ca in StaticFields.CustomerAddresses)
            {
                // Straight-line distance in kilometres from the store to the address, compared
                // directly with DeliveryMaxDistance. With a maximum of 5, an address 7.5 km away
                // gets "Do not deliver here", while one exactly 5 km away still counts as
                // deliverable because the test is strictly greater.
                double distance = Location.CalculateDistance(StaticFields.CurrentStoreInfo.Lat.Value, StaticFields.CurrentStoreInfo.Long.Value, ca.Latitude, ca.Longitude.Value, DistanceUnits.Kilometers);
                ca.Distance = distance;
                if (ca.Distance > StaticFields.CurrentStoreInfo.DeliveryMaxDistance)
                {
                    ca.DeliverToOrNotText = "Do not deliver here";
                    ca.DeliverToOrNotColor = Color.FromHex("a6130c");
                }
                else
                {
                    ca.DeliverToOrNotText = "Deliver here";
                    ca.DeliverToOrNotColor = Color.FromHex("236adb");
                }
            }
            // Car deliveries list only addresses typed "Car" and other deliveries list every other
            // type, nearest first. Both comparisons are case-sensitive.
            if (StaticFields.Deliverytype == "car")
                listViewAddresses.ItemsSource = StaticFields.CustomerAddresses.Where(x => x.AddressType == "Car").OrderBy(x => x.Distance);
            else
                listViewAddresses.ItemsSource = StaticFields.CustomerAddresses.Where(x => x.AddressType != "Car").OrderBy(x => x.Distance);
        }

        async void closePopup()
        {
            await PopupNavigation.PopAsync(true);
        }

        async void closePopup(AskPostCode sender, int i)
        {
            // Matches the MessagingCenter callback shape. It forwards the update from this view,
            // then unsubscribes so each subscribe closes the popup once.
            MessagingCenter.Send(this, "UpdateDeliverySwitch", 0);
            MessagingCenter.Unsubscribe<AskPostCode, int>(this, "UpdateDeliverySwitch");
            await PopupNavigation.PopAsync(true);
        }

        async void addNewAddress()
        {
            // Subscribes before the push so a message sent while the login popup is open reaches
            // this view.
            MessagingCenter.Subscribe<AskPostCode, int>(this, "UpdateDeliverySwitch", closePopup);
            await Navigation.PushPopupAsync(new LoginPopupPage(null));
        }

        async void listViewAddresses_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0;
            }
            else
            {
                var address = e?.Item as CustomerAddress;
                address.IsDefault = true;
                StaticFields.CustomerAddressSelected = address;
                StaticFields.CustomerLocation = new Xamarin.Essentials.Location(address.Latitude, address.Longitude.Value);
                MessagingCenter.Send(this, "UpdateDeliverySwitch", 0);
                // Closes the popup before awaiting the server update, so the user does not wait on
                // the network.
                await PopupNavigation.PopAsync(true);
                await customerPostHelper.UpdateCustomerAddress(address);
            }
        }

        async void ImageButton_Clicked(System.Object sender, System.EventArgs e)
        {
            int id = Convert.ToInt32((sender as ImageButton).CommandParameter);
            var address = StaticFields.CustomerAddresses.Find(x => x.Id == id);
            StaticFields.CustomerAddresses.Remove(address);
            // Clears the source first so the list rebinds after the address is removed from the
            // shared list.
            listViewAddresses.ItemsSource = null;
            BindAddresses();
            // Only a deleted (or missing) selection moves to the first address.
            if (StaticFields.CustomerAddresses.Count > 0 && (StaticFields.CustomerAddressSelected == null || StaticFields.CustomerAddressSelected.Id == id))
            {
                // Falls back to the first address in list order, not the nearest one shown.
                StaticFields.CustomerAddresses.First().IsDefault = true;
                StaticFields.CustomerAddressSelected = StaticFields.CustomerAddresses.First();
            }
            else if (StaticFields.CustomerAddresses.Count == 0)
            {
                StaticFields.CustomerAddressSelected = null;
            }
            MessagingCenter.Send(this, "UpdateDeliverySwitch", 0);
            // Sends the server delete only after local state and listeners are already updated.
            await System.Threading.Tasks.Task.Run(async () => { return await customerPostHelper.DeleteCustomerAddress(id); });
        }

        async void editAddress_Clicked(System.Object sender, System.EventArgs e)
        {
            int id = Convert.ToInt32((sender as ImageButton).CommandParameter);
            var address = StaticFields.CustomerAddresses.Find(x => x.Id == id);
            MessagingCenter.Subscribe<AskPostCode, int>(this, "UpdateDeliverySwitch", closePopup);
            // Passes the found address for editing, where addNewAddress passes null.
            await Navigation.PushPopupAsync(new LoginPopupPage(address));
        }
    }
}
