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
        CustomerAddress _customerAddress;
        String selectedAddressType = "";
         CustomerPostHelper customerPostHelper = new CustomerPostHelper();
        public AddCarView()
        {
            InitializeComponent();
            _customerAddress = StaticFields.CustomerAddresses.FirstOrDefault(x => x.AddressType == "Car");
            if (_customerAddress != null)
            {
                entryAddress.Text = _customerAddress.Floor;
                entryAddress1.Text = _customerAddress.CompleteAddress;
                entryAddress2.Text = _customerAddress.Landmark;
            }
            CloseFrame.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => {
                closePopup(); }) });
        }

        private async void closePopup()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(entryAddress.Text))
            {
                lblError.Text = "Please enter your car registration number";
                lblError.IsVisible = true;
                entryAddress.Focus();
                return;
            }

            if (string.IsNullOrEmpty(entryAddress1.Text))
            {
                lblError.Text = "Please enter your car model or make";
                lblError.IsVisible = true;
                entryAddress1.Focus();
                return;
            }
            if (string.IsNullOrEmpty(entryAddress2.Text))
            {
                lblError.Text = "Please enter your car colour";
                lblError.IsVisible = true;
                entryAddress2.Focus();
                return;
            }
            StaticFields.CustomerAddressSelected = new CustomerAddress
            {
                IsDefault = false,
                CustomerId = StaticFields.CurrentCustomer.ID,
                AddressType = "Car",
                CompleteAddress = entryAddress1.Text,
                Floor = entryAddress.Text,
                Landmark = entryAddress2.Text,
                Latitude = (double)StaticFields.CurrentStoreInfo.Lat,
                Longitude = StaticFields.CurrentStoreInfo.Long,
                Distance = 0

            };

            if (_customerAddress != null)
            {
                StaticFields.CustomerAddressSelected.Id = _customerAddress.Id;
            }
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
                StaticFields.CustomerAddressSelected = await customerPostHelper.PostCustomerAddress(StaticFields.CustomerAddressSelected);
            }

            if (_customerAddress != null)
            {
                StaticFields.CustomerAddresses.Remove(_customerAddress);
            }
            StaticFields.CustomerAddresses.Add(StaticFields.CustomerAddressSelected);
        }
    }
}
