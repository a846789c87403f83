/*
 * Holds the process-wide state that pages read and write directly: the chosen outlet, the customer
 * and their addresses, the current order and the loaded menu. Nothing here is synchronized or
 * reset by this class. A page must cope with a field that is still null, as BasketPage does for
 * CustomerAddresses.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using OD.Data;
using TalviRen.Views;
using Xamarin.Essentials;

namespace TalviRen.CustomModels
{
    /// <summary>
    /// The app's state shared by all pages for the life of the process.
    /// </summary>
    public static class StaticFields
    {
        // Chain id of the outlets; an outlet's own id replaces it once one is chosen.
        public static int StoreId = 28;
        public static string StoreName = "LorneRex";
        public static string WelcomeAddress = "Burgers, Pizza, Pasta";
        public static string OneSignalId = "YOUR_ONESIGNAL_APP_ID";
        public static bool IsMultiApp;
        public static bool AppOpenedJustNow;

        public static StoreInfo CurrentStoreInfo;
        public static Store CurrentStore;
        public static List<StoreInfo> AllOutlets;
        public static List<StoreInfo> upComingOutlets;
        public static ServerVersion CurrentServerVerion;
        public static PaymentModeSetting paymentModeSetting;
        public static List<RestrictedLocation> RestrictedLocations;
        public static List<DeliveryFee> DeliveryFees;
        public static DeliveryFee CurrentDeliveryFee;

        public static Customer CurrentCustomer;
        /// <summary>
        /// Null until loaded; the basket page replaces null with an empty list.
        /// </summary>
        public static List<CustomerAddress> CustomerAddresses;
        /// <summary>
        /// May hold a car entry. The basket reselects a non-car address when delivery is chosen.
        /// </summary>
        public static CustomerAddress CustomerAddressSelected;
        public static Location CustomerLocation;
        public static LocationAddress CurrentAddress;
        public static string CurrentPostCode;
        public static string PhoneNumber;
        public static string OTP;
        public static int NumberOfTotalOrderByCustomer;

        /// <summary>
        /// The basket writes its totals onto this order; while it is null the basket shows as
        /// empty.
        /// </summary>
        public static Order CurrentOrder;
        /// <summary>
        /// Applied in the basket only when the item total reaches its MinimumAmount.
        /// </summary>
        public static Discount CurrentDiscount;
        /// <summary>
        /// The basket uses "d" for delivery, "c" for pickup and "Car" for in-car service.
        /// </summary>
        public static string Deliverytype;
        public static string RazorKey;
        public static string RazorSecret;

        public static List<MenuModel> menuModel;
        public static List<TopCategory> topCategories;
        public static ObservableCollection<VoucherCode> VoucherCodes;
        public static List<int> DisabledMenuItemIds;
        public static List<int> DisabledMenuItemPropertyIds;
        public static TabBarView mainView;

        public static bool loadingDone;
        public static int locationAttempts;
        public static bool updateMenuOnStoreChange;
        public static bool showOutletChangedMessage;
        public static bool topCategoryShowing;
        /// <summary>
        /// Starts true, unlike the other flags here.
        /// </summary>
        public static bool canGoBack = true;
        public static bool noModalPopupAvailable;
    }
}
