/*
 * A popup view that gathers the floor, full address and landmark of a delivery address and a type
 * (Home, Work, Hotel or Other). It is either prefilled from an existing address for editing or
 * seeded from StaticFields.CurrentAddress for a new one. Tapping a type frame runs setBorders,
 * which highlights that type and records it in selectedAddressType. On save, Button_Clicked checks
 * the input and builds StaticFields.CustomerAddressSelected, closes the popup and sends
 * "UpdateDeliverySwitch". addAddress then updates or posts the address on a background task and
 * refreshes StaticFields.CustomerAddresses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Helper;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    public partial class AddCompletedAddressView : ContentView
    {
        /// <summary>
        /// Non-null only when editing. It supplies the Id for the update and is the entry taken out
        /// of the cached list after saving.
        /// </summary>
        CustomerAddress _customerAddress;
        public AddCompletedAddressView(CustomerAddress customerAddress = null)
        {
            InitializeComponent();
            if (customerAddress != null)
            {
                entryAddress.Text = customerAddress.Floor;
                entryAddress1.Text = customerAddress.CompleteAddress;
                entryAddress2.Text = customerAddress.Landmark;
                _customerAddress = customerAddress;
                // selectedAddressType is still "" here, so the stored type is highlighted and
                // recorded. A custom type that matches none of the four names highlights no frame
                // but is still recorded.
                setBorders(customerAddress.AddressType);
            }
            else
            {
                var cAddress = StaticFields.CurrentAddress;
                if (!string.IsNullOrEmpty(cAddress.Address))
                {
                    // For example, Address "12 Main St", City "Springfield", State "IL" gives "12
                    // Main St, Springfield, IL".
                    this.entryAddress1.Text = cAddress.Address + ", " + cAddress.City + ", " + cAddress.State;
                }
                else
                {
                    this.entryAddress1.Text = cAddress.City+", "+cAddress.State;
                }
                // New addresses start with Home selected.
                setBorders("Home");
            }
            CloseFrame.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    closePopup();
                })
            });
        }

        CustomerPostHelper customerPostHelper = new CustomerPostHelper();

        async void closePopup()
        {
            await PopupNavigation.PopAsync(true);
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // The tapped frame's label text is used as the type, so the label texts must equal the
            // case names in setBorders exactly.
            string addressType = ((((sender as Frame).Content as Label).Text));
            setBorders(addressType);
        }

        string selectedAddressType = "";

        /// <summary>
        /// First resets all four frames to gray borders on white. It then either clears the current
        /// choice or highlights the new one.
        /// </summary>
        void setBorders(string addressType)
        {
            frameHome.BorderColor = Color.Gray;
            frameHotel.BorderColor = Color.Gray;
            frameOther.BorderColor = Color.Gray;
            frameWork.BorderColor = Color.Gray;
            frameHome.BackgroundColor = Color.White;
            frameHotel.BackgroundColor = Color.White;
            frameOther.BackgroundColor = Color.White;
            frameWork.BackgroundColor = Color.White;

            // Tapping the type that is already selected deselects it. All frames reappear, the
            // custom-type entry hides, and the empty selection blocks saving until a type is
            // chosen again.
            if (selectedAddressType == addressType)
            {
                frameHome.IsVisible = true;
                frameHotel.IsVisible = true;
                frameWork.IsVisible = true;
                frameOther.IsVisible = true;
                entryAddressType.IsVisible = false;
                selectedAddressType = "";
                return;
            }
            else
            {
                switch (addressType)
                {
                    case "Home":
                        frameHome.BorderColor = Color.FromHex("a6130c");
                        frameHome.BackgroundColor = Color.FromHex("FFF0F2");
                        frameHome.IsVisible = true;
                    frameHotel.IsVisible = true;
                    frameOther.IsVisible = true;
                        entryAddressType.IsVisible = false;
                        break;
                    case "Work":
                        frameWork.BorderColor = Color.FromHex("a6130c");
                        frameWork.BackgroundColor = Color.FromHex("FFF0F2");
			frameHome.IsVisible = true;
                        frameHotel.IsVisible = true;
                        frameOther.IsVisible = true;
                        entryAddressType.IsVisible = false;
                        break;
                    case "Hotel":
                        frameHotel.BorderColor = Color.FromHex("a6130c");
                        frameHotel.BackgroundColor = Color.FromHex("FFF0F2");
			frameHome.IsVisible = true;
                        frameHotel.IsVisible = true;
                        frameOther.IsVisible = true;
                        entryAddressType.IsVisible = false;
                        break;
                    // Other hides the Home, Hotel and Work frames and shows entryAddressType for a
                    // custom name. Tapping Other again restores the frames through the toggle
                    // above.
                    case "Other":
                        frameOther.BorderColor = Color.FromHex("a6130c");
                        frameOther.BackgroundColor = Color.FromHex("FFF0F2");
                        frameHome.IsVisible = false;
                        frameHotel.IsVisible = false;
                        frameWork.IsVisible = false;
                        entryAddressType.IsVisible = true;
                        break;
                }
            }
            // Stored last so the next tap can be compared against it for the toggle.
            selectedAddressType = addressType;
        }

        /// <summary>
        /// Checks run in order: type, then floor entry, then complete address. The landmark may
        /// stay empty, and each failure shows lblError and stops.
        /// </summary>
        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            if (string.IsNullOrEmpty(selectedAddressType))
            {
                lblError.Text = "Please select address type save as";
                lblError.IsVisible = true;
                return;
            }
            if (string.IsNullOrEmpty(entryAddress.Text))
            {
                lblError.Text = "Please enter your house address";
                lblError.IsVisible = true;
                entryAddress.Focus();
                return;
            }
            if (string.IsNullOrEmpty(entryAddress1.Text))
            {
                lblError.Text = "Please enter your house address";
                lblError.IsVisible = true;
                entryAddress1.Focus();
                return;
            }
            // With Other and a typed name, that name becomes the type, while Other with an empty
            // entry saves "Other". Distance is the straight-line kilometres from the store's
            // coordinates to StaticFields.CustomerLocation, so the store's Lat and Long must have
            // values.
            StaticFields.CustomerAddressSelected = new CustomerAddress()
            {
                IsDefault = true,
                CustomerId = StaticFields.CurrentCustomer.ID,
                AddressType = selectedAddressType == "Other" && !string.IsNullOrEmpty(entryAddressType.Text) ? entryAddressType.Text : selectedAddressType,
                CompleteAddress = this.entryAddress1.Text,
                Floor = this.entryAddress.Text,
                Landmark = this.entryAddress2.Text,
                Latitude = StaticFields.CustomerLocation.Latitude,
                Longitude = StaticFields.CustomerLocation.Longitude,
                Distance = Xamarin.Essentials.Location.CalculateDistance(StaticFields.CurrentStoreInfo.Lat.Value, StaticFields.CurrentStoreInfo.Long.Value, StaticFields.CustomerLocation.Latitude, StaticFields.CustomerLocation.Longitude, Xamarin.Essentials.DistanceUnits.Kilometers)
            };
            // Copying the Id lets UpdateCustomerAddress target the existing record rather than
            // creating a new one.
            if (_customerAddress != null)
            {
                StaticFields.CustomerAddressSelected.Id = _customerAddress.Id;
            }
            // The popup closes and the message goes out before the save runs, so listeners see the
            // new selection before the server call finishes.
            await PopupNavigation.PopAsync(true);
            MessagingCenter.Send(this, "UpdateDeliverySwitch", 0);
            // Runs addAddress on a thread-pool task.
            await Task.Run(async () => { await addAddress(); });

        }

        async Task addAddress()
        {
            // Creates the cache list if no addresses have been loaded yet.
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
                // For a new address, the object returned by PostCustomerAddress replaces the
                // locally built one as the selected address.
                StaticFields.CustomerAddressSelected = await customerPostHelper.PostCustomerAddress(StaticFields.CustomerAddressSelected);
            }
            if (_customerAddress != null)
            {
                // Drops the original instance passed in for editing so the list does not keep both
                // the old and new versions.
                StaticFields.CustomerAddresses.Remove(_customerAddress);
            }
            StaticFields.CustomerAddresses.Add(StaticFields.CustomerAddressSelected);
        }
    }
}
