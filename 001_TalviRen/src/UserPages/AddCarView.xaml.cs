/*
 * A popup form for the customer's car details, stored as a CustomerAddress with AddressType "Car"
 * by reusing its address fields. The constructor prefills the form from the first cached "Car"
 * address. Saving validates the entries, builds StaticFields.CustomerAddressSelected, closes the
 * popup and sends "UpdateDeliverySwitch". It then updates or posts the address in the background
 * and refreshes the cached address list.
 */
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCarView : ContentView
    {
        /// <summary>
        /// Car address found at construction; when non-null, saving reuses its Id, sends an update
        /// instead of a post, and replaces it in the cached list.
        /// </summary>
        CustomerAddress _customerAddress;
        String selectedAddressType = "";
         CustomerPostHelper customerPostHelper = new CustomerPostHelper();
        public AddCarView()
        {
            InitializeComponent();
            // Field mapping used throughout: Floor holds the registration, CompleteAddress the
            // model and Landmark the colour.
            _customerAddress = StaticFields.CustomerAddresses.FirstOrDefault(x => x.AddressType == "Car");
            if (_customerAddress != null)
            {
                entryCarNumber.Text = _customerAddress.Floor;
                entryCarModel.Text = _customerAddress.CompleteAddress;
                entryCarColour.Text = _customerAddress.Landmark;
            }
            // Tapping CloseFrame pops the popup without saving anything.
            CloseFrame.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => {
                closePopup(); }) });
        }

        private async void closePopup()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Checks run in order (number, model, colour); the first empty entry shows its
            // message, takes focus and ends the handler. Whitespace-only text passes.
            if (string.IsNullOrEmpty(entryCarNumber.Text))
            {
                lblError.Text = "Please enter your car registration number";
                lblError.IsVisible = true;
                entryCarNumber.Focus();
                return;
            }

            if (string.IsNullOrEmpty(entryCarModel.Text))
            {
                lblError.Text = "Please enter your car model or make";
                lblError.IsVisible = true;
                entryCarModel.Focus();
                return;
            }
            if (string.IsNullOrEmpty(entryCarColour.Text))
            {
                lblError.Text = "Please enter your car colour";
                lblError.IsVisible = true;
                entryCarColour.Focus();
                return;
            }
            // Coordinates come from the current store rather than the customer, and Distance is
            // fixed at 0.
            StaticFields.CustomerAddressSelected = new CustomerAddress
            {
                IsDefault = false,
                CustomerId = StaticFields.CurrentCustomer.ID,
                AddressType = "Car",
                CompleteAddress = entryCarModel.Text,
                Floor = entryCarNumber.Text,
                Landmark = entryCarColour.Text,
                Latitude = (double)StaticFields.CurrentStoreInfo.Lat,
                Longitude = StaticFields.CurrentStoreInfo.Long,
                Distance = 0

            };

            if (_customerAddress != null)
            {
                // Keeping the existing Id makes the update target the same record.
                StaticFields.CustomerAddressSelected.Id = _customerAddress.Id;
            }
            // The popup closes and the message goes out before saving. Task.Run moves the save
            // onto a background thread.
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();

            MessagingCenter.Send(this, "UpdateDeliverySwitch", 0);
            await Task.Run(async () =>
            {
                await addAddress();
            });
        }

        private async Task addAddress()
        {
            if (StaticFields.CustomerAddresses == null)
            {
                StaticFields.CustomerAddresses = new List<CustomerAddress>();
            }
            if (_customerAddress != null)
            {
                await customerPostHelper.UpdateCustomerAddress(StaticFields.CustomerAddressSelected);
            }
            else
            {
                // A new address is replaced by whatever PostCustomerAddress returns, so the cached
                // entry is the server's copy.
                StaticFields.CustomerAddressSelected = await customerPostHelper.PostCustomerAddress(StaticFields.CustomerAddressSelected);
            }

            if (_customerAddress != null)
            {
                // Removal is by reference, so the prefilled entry is swapped for the new one
                // rather than duplicated.
                StaticFields.CustomerAddresses.Remove(_customerAddress);
            }
            StaticFields.CustomerAddresses.Add(StaticFields.CustomerAddressSelected);
        }
    }
}
