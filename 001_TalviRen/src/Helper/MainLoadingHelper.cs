/*
 * Loads a store's menu and related data into shared static state. UpdateAllMenu reads the saved
 * store id and menu date from Preferences, then GetMenuCat runs the load. GetMenuCat fetches store
 * info once, optionally refreshes customer data, and reuses the menu JSON cached in Preferences
 * unless the store reports a different MenuUpdatedOn; in that case it downloads the menu, vouchers
 * and top categories again. The menu is then deserialized into MenuCatHelper.MenuCategories,
 * pruned of disabled entries, flattened into StaticFields.menuModel, and announced with
 * "OutletChanged". The instance field menu and many StaticFields values carry state between calls.
 */
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Views;
using Newtonsoft.Json;
using OD.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TalviRen.Helper
{
    public class MainLoadingHelper
    {

        MenuCatHelper menuCatHelper = new MenuCatHelper();
        VoucherPostHelper voucherPostHelper = new VoucherPostHelper();
        OrderHelper orderHelper = new OrderHelper();
        TopCategoryHelper topCategoryHelper = new TopCategoryHelper();
        /// <summary>
        /// Raw menu JSON kept on the instance between calls. Once it is non-empty, later loads skip
        /// both Preferences and the download. UpdateStoreInfo clears it on a store change to force
        /// a reload.
        /// </summary>
        string menu = "";
        /// <summary>
        /// Date string saved with the last downloaded menu, compared with the store's
        /// MenuUpdatedOn.ToString() to decide whether the cached menu is stale.
        /// </summary>
        string savedMenuUpdateDate = "";
        StoreInfoHelper storeInfoHelper = new StoreInfoHelper();
        /// <summary>
        /// When updateOnlyMenu is true, UpdateStoreInfo is skipped, so neither the customer reload
        /// nor the store-change reset happens. AppOpenedJustNow is cleared only after the whole
        /// load returns without throwing.
        /// </summary>
        public async Task UpdateAllMenu(bool updateOnlyMenu = false)
        {
            // Read before GetMenuCat runs, because that method may overwrite this preference and
            // needs the previous value for its staleness check.
            savedMenuUpdateDate = Preferences.Get("MenuUpdateDate", "");
            menuCatHelper = new MenuCatHelper();

            int storeID = Preferences.Get("SelectedStoreId", 0);
            // Only ID is set here; with no saved preference it is 0.
            StaticFields.CurrentStore = new CustomModels.Store() { ID = storeID };


            await GetMenuCat(updateOnlyMenu);
            StaticFields.AppOpenedJustNow = false;
        }

        private async Task GetMenuCat(bool updateOnlyMenu = false)
        {
            // Store info is fetched only while it is null, by StaticFields.StoreId, so later calls
            // reuse the first result.
            if (StaticFields.CurrentStoreInfo == null)
            {

                StaticFields.CurrentStoreInfo = await storeInfoHelper.GetStoreInfo(StaticFields.StoreId);
            }

            // Runs after store info is loaded, because its non-store-change branch reads
            // DeliveryAllowed and MenuUpdatedOn.
            if (!updateOnlyMenu)
            {
                await UpdateStoreInfo();
            }

            if (StaticFields.CurrentStoreInfo != null)
            {
                {

                    // Each of the three blocks below runs only when its target is null or empty,
                    // so a repeat call with everything loaded changes nothing here.
                    if (MenuCatHelper.MenuCategories == null || MenuCatHelper.MenuCategories.Count == 0)
                    {
                        if (string.IsNullOrEmpty(menu))
                        {
                            menu = Preferences.Get("MainMenu", "");

                            // Suppose a menu is cached and the saved date equals the store's date:
                            // the cached JSON is used with no network call. If the dates differ,
                            // or the date was never saved (""), the menu is downloaded, the new
                            // date is stored, and vouchers and top categories are refreshed too.
                            if (string.IsNullOrEmpty(menu) || savedMenuUpdateDate != StaticFields.CurrentStoreInfo.MenuUpdatedOn.ToString())
                            {
                                menu = await menuCatHelper.GetMenu(StaticFields.CurrentStoreInfo.MenuRatesId);
                                Preferences.Set("MainMenu", menu);
                                Preferences.Set("MenuUpdateDate", StaticFields.CurrentStoreInfo.MenuUpdatedOn.ToString());
                                await UpdateVoucherCode();
                            }
                        }

                        // Still empty means nothing was cached and nothing was downloaded, so
                        // MenuCatHelper.MenuString is deserialized instead.
                        if (string.IsNullOrEmpty(menu))
                        {
                            MenuCatHelper.MenuCategories = JsonConvert.DeserializeObject<ObservableCollection<MenuCategory>>(MenuCatHelper.MenuString);
                        }
                        else
                        {

                            MenuCatHelper.MenuCategories = JsonConvert.DeserializeObject<ObservableCollection<MenuCategory>>(menu);
                        }
                    }

                    if (StaticFields.topCategories == null || StaticFields.topCategories.Count == 0)
                    {
                        // These come from strings that UpdateVoucherCode saved, so on a
                        // cached-menu path they hold whatever the last download wrote.
                        string voucherCodes = Preferences.Get("VoucherCodes", "");
                        StaticFields.topCategories = JsonConvert.DeserializeObject<List<TopCategory>>(Preferences.Get("TopCategories", ""));
                        StaticFields.VoucherCodes = JsonConvert.DeserializeObject<ObservableCollection<VoucherCode>>(voucherCodes);
                    }


                    // AddDisabledItems must come first: it removes disabled categories from
                    // MenuCategories and fills DisabledMenuItemIds, which UpdateMenuStack filters
                    // on.
                    if (StaticFields.menuModel == null || StaticFields.menuModel.Count == 0)
                    {
                        await AddDisabledItems();
                        UpdateMenuStack(menu);
                    }
                }
            }
        }

        private async Task UpdateStoreInfo()
        {
            // A store change discards the menu, the current order and the categories, so
            // GetMenuCat rebuilds them. The flag is cleared so the reset happens once, and the
            // customer reload is skipped on that pass.
            if (StaticFields.updateMenuOnStoreChange)
            {
                menu = "";
                StaticFields.CurrentOrder = null;
                MenuCatHelper.MenuCategories = null;
                StaticFields.updateMenuOnStoreChange = false;
            }
            else if (StaticFields.CurrentStoreInfo != null)
            {
                // A store without delivery forces delivery type "c".
                if (!StaticFields.CurrentStoreInfo.DeliveryAllowed)
                {
                    StaticFields.Deliverytype = "c";
                }

                int Customerid = Preferences.Get("CustomerId", 0);
                string Custphone = Preferences.Get("CustomerPhone", "");
                CustomerPostHelper customerPostHelper = new CustomerPostHelper();
                // A saved customer id takes priority over a saved phone. Either path reloads
                // addresses and broadcasts "UserLoggedInChanged"; with neither, no customer is
                // loaded.
                if (Customerid != 0)
                {
                    StaticFields.CurrentCustomer = await customerPostHelper.GetCustomer(Customerid);
                    StaticFields.CustomerAddresses = await customerPostHelper.GetCustomerAddresses();
                    MessagingCenter.Send(this, "UserLoggedInChanged", 0);
                }
                else if (!string.IsNullOrEmpty(Custphone))
                {
                    StaticFields.CurrentCustomer = await customerPostHelper.GetCustomerFromPhone(Custphone);
                    if (StaticFields.CurrentCustomer != null)
                    {
                        StaticFields.CurrentCustomer.Phone = Custphone;
                    }
                    StaticFields.CustomerAddresses = await customerPostHelper.GetCustomerAddresses();
                    MessagingCenter.Send(this, "UserLoggedInChanged", 0);
                }

                // Seeds the date only when it is absent. The current call still compares against
                // the "" read earlier, so a first run downloads the menu.
                if (!Preferences.ContainsKey("MenuUpdateDate"))
                {
                    Preferences.Set("MenuUpdateDate", StaticFields.CurrentStoreInfo.MenuUpdatedOn.ToString());
                }
            }
        }

        private static async Task AddDisabledItems()
        {
            // Entries are split by ItemType. Categories are removed from MenuCategories outright,
            // while item and property ids go into fresh lists that replace those from any earlier
            // call. Other ItemType values are ignored.
            var disabledItems = await APIPost.DisabledItemAPIHelper.GetDisabledItems(StaticFields.CurrentStoreInfo.ID);
            StaticFields.DisabledMenuItemIds = new List<int>();
            StaticFields.DisabledMenuItemPropertyIds = new List<int>();
            foreach (var disabledItem in disabledItems)
            {

                if (disabledItem.ItemType == "Category")
                {
                    var category = MenuCatHelper.MenuCategories.FirstOrDefault(x => x.ID == disabledItem.ItemId);
                    MenuCatHelper.MenuCategories.Remove(category);
                }
                else if (disabledItem.ItemType == "MenuItem")
                {
                    StaticFields.DisabledMenuItemIds.Add(disabledItem.ItemId);
                }
                else if (disabledItem.ItemType == "MenuItemProperty")
                {
                    StaticFields.DisabledMenuItemPropertyIds.Add(disabledItem.ItemId);
                }
            }
        }

        private void UpdateMenuStack(string menuString)
        {
            if (MenuCatHelper.MenuCategories != null)
            {
                StaticFields.menuModel = new List<MenuModel>();
                // Categories are flattened in DisplayOrder into one list: a header row followed by
                // its enabled items, in source order. Categories whose items are all disabled are
                // left out.
                foreach (MenuCategory category in MenuCatHelper.MenuCategories.OrderBy(x => x.DisplayOrder))
                {
                    if (category.MenuItems.Where(x => !StaticFields.DisabledMenuItemIds.Contains(x.Id)).Count() > 0)
                    {
                        // Example: a category of 5 items with 2 disabled gets CatText "Name (3)"
                        // and 3 item rows. Vegetarian and NonVegiterian are computed over all 5
                        // items, including the disabled ones.
                        MenuModel catModel = new MenuModel
                        {
                            Name = category.Name,
                            IsACategory = true,
                            IsAItem = false,
                            MenuCategoryID = category.ID,
                            CatText = category.Name + " (" + category.MenuItems.Where(x => !StaticFields.DisabledMenuItemIds.Contains(x.Id)).Count().ToString() + ")",
                            ItemExpanded = false,
                            Vegetarian = category.MenuItems.Any(x => x.Vegetarian),
                            NonVegiterian = category.MenuItems.Any(x => !x.Vegetarian),
                            ImagePath = category.ImagePath
                        };
                        StaticFields.menuModel.Add(catModel);

                        foreach (var m in category.MenuItems.Where(x => !StaticFields.DisabledMenuItemIds.Contains(x.Id)))
                        {
                            // OrderItemsCount sums the nullable Qta values; LINQ skips nulls and
                            // returns 0 for an empty list, so .Value does not fail on those cases.
                            StaticFields.menuModel.Add(new MenuModel
                            {
                                MenuCategoryID = category.ID,
                                DisplayOrder = m.DisplayOrder,
                                Name = m.Name,
                                Description = m.Description,
                                Price = m.Price,
                                DiscountOff = m.DiscountOff,
                                Id = m.Id,
                                MenuItemModels = m.MenuItemModels,
                                ImagePath = m.ImagePath,
                                Spicyness = m.Spicyness,
                                ContainEggs = m.ContainEggs == true,
                                IsChefSpecial = m.IsChefSpecial == true,
                                IsMustTry = (m.IsMustTry == true && m.IsMustTry.HasValue),
                                IsRecommended = m.IsRecommended == true,
                                IsSeasonal = m.IsSeasonal == true,
                                Vegetarian = m.Vegetarian,
                                NonVegiterian = !m.Vegetarian,
                                IsDisabled = m.IsDisabled == true,
                                DisabledUpto = m.DisabledUpto,
                                IsAItem = true,
                                IsACategory = false,
                                PriceText = orderHelper.GetPriceForMenuItemPage(m.Id),
                                OrderItems = m.OrderItems,
                                ItemExpanded = false,
                                HasImage = !string.IsNullOrEmpty(m.ImagePath),
                                OrderItemsCount = m.OrderItems.Sum(c => c.Qta).Value
                            });
                        };

                    }
                }

                // Set before restricted locations load: that fetch runs on the thread pool without
                // being awaited, so OutletChanged subscribers may still see the previous
                // RestrictedLocations.
                StaticFields.loadingDone = true;


                _ = Task.Run(async () =>
                {
                    await UpdateRestrictedLocations();
                });
                // Any exception thrown by an OutletChanged subscriber is caught here, so the load
                // still completes.
                try
                {
                    MessagingCenter.Send(this, "OutletChanged", 0);
                }
                catch (Exception)
                {
                    
                }
            }
        }

        private async Task UpdateVoucherCode()
        {
            // Both results are stored as raw strings; GetMenuCat deserializes them only when
            // topCategories is empty.
            string vouchers = await voucherPostHelper.GetAllVoucher();
            Preferences.Set("VoucherCodes", vouchers);
            Preferences.Set("TopCategories", await topCategoryHelper.GetTopCategories(StaticFields.CurrentStoreInfo.MenuRatesId));
        }

        private async Task UpdateRestrictedLocations()
        {
            RestrictedAreaHelper restrictedAreaHelper = new RestrictedAreaHelper();
            StaticFields.RestrictedLocations = await restrictedAreaHelper.GetRestrictedLocation(StaticFields.CurrentStoreInfo.ID);
        }

        private void setMainView()
        {
            // Creates the tab bar view once and reuses it afterwards.
            if (StaticFields.mainView == null)
            {
                StaticFields.mainView = new TabBarView();
            }
        }
    }

}
