/*
 * Sets up the app at launch and decides which page opens first. On a fresh start (no cached store
 * info) it copies any non-default constructor arguments into StaticFields, starts a background
 * fetch of payment keys and the server version, registers PageService with a Unity-backed service
 * locator, initializes OneSignal, and then picks the login page or CheckIfAllok using the storeId
 * argument and saved Preferences. When store info is already cached, it goes straight to the
 * TabBarPage. DoBack reports whether a back press should go on to normal navigation.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using TalviRen.CustomModels;
using TalviRen.Pages;
using TalviRen.APIPost;
using TalviRen.Services;
using CommonServiceLocator;
using Unity;
using Unity.ServiceLocation;
using OneSignalSDK.Xamarin;
using Rg.Plugins.Popup.Services;
using TalviRen.UserPages;

namespace TalviRen
{
    public partial class App : Application
    {
        public IFacebookLoginService FacebookLoginService { get; private set; }
        StoreInfoHelper storeInfoHelper = new StoreInfoHelper();
        LocationHelper locationHelper = new LocationHelper();

        /// <summary>
        /// Zero or empty arguments leave the matching StaticFields values as they are, but
        /// IsMultiApp is always overwritten.
        /// </summary>
        public App(int storeId=0, string storeName="", string welcomeMessage="", string oneSignalId="", bool IsMultiApp = false)
        {
            InitializeComponent();


            if (StaticFields.CurrentStoreInfo == null)
            {
                StaticFields.AppOpenedJustNow = true;
                if (storeId > 0)
                {
                    StaticFields.StoreId = storeId;
                }
                if (!string.IsNullOrEmpty(storeName))
                {
                    StaticFields.StoreName = storeName;
                }
                if (!string.IsNullOrEmpty(welcomeMessage))
                {
                    StaticFields.WelcomeAddress = welcomeMessage;
                }
                if (!string.IsNullOrEmpty(oneSignalId))
                {
                    StaticFields.OneSignalId = oneSignalId;
                }
                StaticFields.IsMultiApp = IsMultiApp;

                // Nothing waits on this task, so page selection below can run before the keys and
                // server version arrive.
                Task.Run(async () =>
                {
                    await updateRazorKeys();
                    StaticFields.CurrentServerVerion = await new AppVersionHelper().GetServerVersion();
                });
                #region Unity IOC

                var container = new UnityContainer();
                container.RegisterType<IPageService, PageService>();

                // Later ServiceLocator lookups for IPageService resolve to PageService through
                // this container.
                ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));

                #endregion
                // Any exception from OneSignal setup or the permission prompt is swallowed so
                // startup still reaches page selection.
                try
                {
                    OneSignal.Default.Initialize(StaticFields.OneSignalId);
                    OneSignal.Default.PromptForPushNotificationsWithUserResponse();
                }
                catch
                {

                }


                // With storeId 0, saved preferences decide the page: no CustomerId opens login; a
                // CustomerId without SelectedStoreId opens CheckIfAllok; both restore the saved
                // store id and then open CheckIfAllok.
                if (storeId == 0)
                {
                    if (!Preferences.ContainsKey("SelectedStoreId") || !Preferences.ContainsKey("CustomerId"))
                    {
                        if (!Preferences.ContainsKey("CustomerId"))
                        {
                            MainPage = new NavigationPage(new LoginPageForStart(false)){BarBackgroundColor=Color.FromHex("1A2155"), BarTextColor=Color.White};
                        }
                        else
                        {
                            MainPage = new CheckIfAllok();
                        }
                        
                    }
                    else
                    {
                        StaticFields.StoreId = Preferences.Get("SelectedStoreId", storeId);
                        MainPage = new CheckIfAllok();
                    }

                    // The outlet list is stored in StaticFields.AllOutlets when it arrives, and
                    // nothing awaits it.
                    Task.Run(async () =>
                    {
                        var outlets = await storeInfoHelper.GetMultiStores(28);
                        StaticFields.AllOutlets = outlets;
                        return outlets;
                    });
                }
                else
                {
                    // Saving a non-zero id lets a later launch with storeId 0 restore it from the
                    // branch above.
                    Preferences.Set("SelectedStoreId", storeId);
                    StaticFields.StoreId = Preferences.Get("SelectedStoreId", storeId);
                    if (!Preferences.ContainsKey("CustomerId"))
                    {
                        MainPage = new NavigationPage(new LoginPageForStart(false)) { BarBackgroundColor = Color.FromHex("1A2155"), BarTextColor = Color.White };
                    }
                    else
                    {
                        MainPage = new CheckIfAllok();
                    }
                }
            }
            else
            {
                MainPage = new NavigationPage(new TabBarPage()) { BarBackgroundColor = Color.FromHex("1A2155"), BarTextColor = Color.White };
            }


        }

        /// <summary>
        /// A non-null result is read as key at index 0 and secret at index 1; null keeps the
        /// earlier values.
        /// </summary>
        async Task updateRazorKeys()
        {
            var keys = await PaymentKeysHelper.GetKeys();
            if (keys != null)
            {
                StaticFields.RazorKey = keys[0];
                StaticFields.RazorSecret = keys[1];
            }
        }

        /// <summary>
        /// False means the press was blocked or handled here, and true means it should proceed. The
        /// checks run in order: the canGoBack flag, then an open top category, then a popup, then
        /// the navigation stacks.
        /// </summary>
        public bool DoBack
        {
            get
            {
                if (StaticFields.canGoBack == false)
                {
                    return false;
                }
                try
                {
                    if (StaticFields.topCategoryShowing == true)
                    {
                        MessagingCenter.Send(this, "HideTopCategory");
                        return false;
                    }
                    try
                    {
                        // If this call does not throw, the press counts as closing a popup.
                        PopupNavigation.PopAsync(true);
                        StaticFields.noModalPopupAvailable = false;
                        return false;
                    }
                    catch (Exception)
                    {
                        StaticFields.noModalPopupAvailable = true;
                        var mainPage = MainPage;
                        // For example, two pages on the navigation stack, or any modal page open,
                        // returns true; a single root page returns false.
                        if (mainPage.Navigation.NavigationStack.Count > 1 || mainPage.Navigation.ModalStack.Count > 0)
                        {
                            return true;
                        }
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
