/*
 * Shows one menu model as a tappable view; a tap finds the matching menu item in
 * MenuCatHelper.MenuCategories by category ID and item Id, copies the model's BOGO values onto it
 * and opens an options popup. A tap counter stops a second tap from opening another popup while
 * the first is being pushed.
 */
using System;
using System.Linq;
using TalviRen.Helper;
using TalviRen.TrialPages;
using OD.Data;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BestSellerView : ContentView
    {
        MenuModel item;
        int _tapCount;

        public BestSellerView(MenuModel model)
        {
            InitializeComponent();
            item = model;
            BindingContext = model;
        }

        private void itemTapped()
        {
            int catId = item.MenuCategoryID;
            var selectedItem = MenuCatHelper.MenuCategories
                .FirstOrDefault(x => x.ID == catId)?.MenuItems
                .FirstOrDefault(x => x.Id == item.Id);

            // The lookup is null when the category or item is missing; then nothing is copied and
            // no popup opens.
            if (selectedItem != null)
            {
                selectedItem.IsBogo = item.IsBogo;
                selectedItem.BogoId = item.BogoId;
            }

            ItemSelectedHandle(selectedItem);
        }

        private async void ItemSelectedHandle(OD.Data.MenuItem item)
        {
            // Example: a first tap sets the count to 1 and awaits the push; a second tap during
            // that wait makes it 2, resets it to 0 and returns without a popup.
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }

            if (item != null)
            {
                await Navigation.PushPopupAsync(new TransparentModel(new MenuPages.OptionsModalPageView(item, item.Name, item.Description, "")
                   , Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom));
            }

            _tapCount = 0;
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            itemTapped();
        }
    }
}
