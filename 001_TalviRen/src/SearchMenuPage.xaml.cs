/*
 * Searches the menu held in StaticFields.menuModel as the user types and lists the matching
 * dishes. Tapping a dish either opens an options popup or adds one unit straight to the basket
 * through OrderHelper. A direct add is then announced with the "AddOrderItem" message.
 */
using System.Linq;
using TalviRen.CustomModels;
using TalviRen.Helper;
using TalviRen.MenuPages;
using TalviRen.TrialPages;
using OD.Data;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen
{
    /// <summary>
    /// Finds dishes of the menu by name or description. A dish without options goes straight into
    /// the basket; one with options opens its sheet.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchMenuPage : ContentPage
    {
        /// <summary>
        /// One helper per page, used both to number the new order line and to add it to the basket.
        /// </summary>
        OrderHelper orderHelper = new OrderHelper();

        public SearchMenuPage()
        {
            InitializeComponent();
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The list is emptied before every search, so clearing the bar leaves it empty rather
            // than showing the whole menu.
            listItems.ItemsSource = null;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                return;
            }
            string search = e.NewTextValue.ToLower();
            // Both sides are lower-cased for a case-insensitive substring match. Category rows are
            // skipped through IsAItem, and a null Description counts as empty. Typing "PAN"
            // matches a dish named "Paneer Tikka".
            listItems.ItemsSource = StaticFields.menuModel.Where(x => x.IsAItem && (x.Name.ToLower().Contains(search) || (x.Description ?? "").ToLower().Contains(search))).ToList();
        }

        async void listItems_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var row = e.Item as MenuModel;
            var menuItem = OrderHelper.FindMenuItem(row.Id);
            // A dish with option models is not added directly: the popup handles its choices, and
            // the method returns without touching the basket.
            if (menuItem.MenuItemModels.Count > 0)
            {
                // The two exact pizza names get the BOGOModels view and every other dish gets
                // OptionsModalPageView; either view is wrapped in TransparentModel and pushed as a
                // popup.
                await Navigation.PushPopupAsync(new TransparentModel(menuItem.Name == "Large Size Pizza" || menuItem.Name == "Medium Size Pizza"
                    ? (View)new BOGOModels(menuItem, menuItem.Name, menuItem.Description, "")
                    : new OptionsModalPageView(menuItem, menuItem.Name, menuItem.Description, "")));
                return;
            }
            // A dish without options goes in as one unit, so Price and Total are equal.
            // IsDiscountNotAllowed is true only when DiscountOff is exactly the string "true".
            orderHelper.AddToBasket(menuItem, new OrderItem
            {
                ID = orderHelper.GetNewOrderItemId(menuItem),
                ItemType = "MenuItem",
                MenuItemId = menuItem.Id,
                Name = menuItem.Name,
                OrderText = menuItem.Name,
                Price = menuItem.Price,
                Qta = 1,
                Total = menuItem.Price,
                IsDiscountNotAllowed = menuItem.DiscountOff == "true"
            });
            MessagingCenter.Send(this, "AddOrderItem", menuItem);
        }
    }
}
