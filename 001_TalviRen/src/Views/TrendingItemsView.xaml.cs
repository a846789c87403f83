/*
 * Shows one trending menu entry and opens its options as a popup when tapped. A tap finds the
 * matching MenuItem in the shared MenuCatHelper.MenuCategories by category ID and item ID, copies
 * IsBogo and BogoId from the shown model onto it, and hands it to ItemSelectedHandle, which pushes
 * a TransparentModel wrapping an OptionsModalPageView.
 */
using System;
using System.Linq;
using TalviRen.Helper;
using TalviRen.MenuPages;
using TalviRen.TrialPages;
using OD.Data;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MenuItem = OD.Data.MenuItem;

namespace TalviRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrendingItemsView : ContentView
    {

        MenuModel item;
        public TrendingItemsView(MenuModel model)
        {

            InitializeComponent();
            item = model;
            BindingContext = model;

        }

        void itemTapped()
        {
            var catId = item.MenuCategoryID;
            // The null-conditional chain yields null when either the category or the item is
            // missing, and ItemSelectedHandle then opens nothing.
            var selectedItem = MenuCatHelper.MenuCategories.FirstOrDefault(x => x.ID == catId)?.MenuItems.FirstOrDefault(x => x.Id == item.Id);
            if (selectedItem != null)
            {
                selectedItem.IsBogo = item.IsBogo;
                selectedItem.BogoId = item.BogoId;
            }
            ItemSelectedHandle(selectedItem);


        }
        int _tapCount = 0;
        async void ItemSelectedHandle(MenuItem item)
        {

            // Example: a first tap sets the count to 1 and awaits the push; a second tap during
            // that await sets it to 2, resets it to 0 and returns, so no second popup opens.
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }

            if (item != null)
            {
                TransparentModel modalPage = new TransparentModel(new OptionsModalPageView(item, item.Name, item.Description, ""), MoveAnimationOptions.Bottom);
                NavigationPage.SetHasNavigationBar(modalPage, false);

                await Navigation.PushPopupAsync(modalPage, true);
       
            }
            _tapCount = 0;
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            itemTapped();
        }
    }
}
