/*
 * Shows menu rows from StaticFields.menuModel, optionally limited to given category IDs, and lets
 * the user collapse or expand a category and open a popup for a tapped item. The collapse handler
 * moves a category's item rows between source and HiddenModel, then rebinds the list. The tap
 * handler finds the matching item in MenuCatHelper.MenuCategories, copies the row's BOGO fields
 * onto it and passes it to ItemSelectedHandle, which picks the popup.
 */
using TalviRen.CustomModels;
using TalviRen.Helper;
using TalviRen.MenuPages;
using TalviRen.ViewModels;
using OD.Data;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuView : ContentView
    {
        /// <summary>
        /// Counts calls into ItemSelectedHandle so that a second call during an open popup push is
        /// dropped.
        /// </summary>
        int _tapCount;
        List<int> _includeCats = new List<int>();
        ViewCell lastCell;
        List<OD.Data.MenuModel> source = new List<OD.Data.MenuModel>();
        /// <summary>
        /// Holds item rows removed from source while their category is collapsed.
        /// </summary>
        List<OD.Data.MenuModel> HiddenModel = new List<OD.Data.MenuModel>();

        public MenuView(string includeCats = "")
        {
            InitializeComponent();
            if(!string.IsNullOrEmpty(includeCats))
            {
                // For example "2,5" yields [2, 5]; Convert.ToInt32 throws on a non-numeric piece.
                foreach(var i in includeCats.Split(','))
                {
                    _includeCats.Add(Convert.ToInt32(i));
                }
            }
            if(_includeCats.Count > 0)
            {
                source = StaticFields.menuModel.Where(x => _includeCats.Contains(x.MenuCategoryID)).ToList();
            }
            else
            {
                source = StaticFields.menuModel.ToList();
            }
            listMenu.ItemsSource = source;
        }

        async void closePopup()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
        }

        private void btnHideItems_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The category ID comes from the text of the first child label in the button's
                // parent grid.
                var cat = ((((sender as ImageButton).Parent) as Grid).Children[0] as Label).Text;
                var catId = Convert.ToInt32(cat);
                var catMenu = source.Where(x => x.MenuCategoryID == Convert.ToInt32(cat) && x.Id == 0).FirstOrDefault();
                // The category header row is the one with Id 0; orgVal is its flag before this
                // toggle.
                var orgVal = source.Where(x => x.MenuCategoryID == Convert.ToInt32(cat) && x.Id == 0).FirstOrDefault().ItemExpanded;
                source.Where(x => x.MenuCategoryID == Convert.ToInt32(cat) && x.Id == 0).FirstOrDefault().ItemExpanded = !orgVal;

                // A false flag, now set to true, moves that category's item rows out of source; a
                // true flag puts them back.
                if (!orgVal)
                {
                    HiddenModel.AddRange(source.Where(x => x.MenuCategoryID == Convert.ToInt32(cat) && x.Id > 0));
                    source.RemoveAll(x => x.MenuCategoryID == Convert.ToInt32(cat) && x.Id > 0);
                }
                else
                {
                    // Rows are reinserted directly after the header, in the order they sit in
                    // HiddenModel.
                    var index = source.IndexOf(catMenu);
                    source.InsertRange((index + 1), HiddenModel.Where(x => x.MenuCategoryID == Convert.ToInt32(cat) && x.Id > 0));
                    HiddenModel.RemoveAll(x => x.MenuCategoryID == Convert.ToInt32(cat) && x.Id > 0);
                }

                // A List<T> sends no change notices, so clearing and reassigning ItemsSource makes
                // the list redraw.
                listMenu.ItemsSource = null;
                listMenu.ItemsSource = source;
            }
            catch (Exception ex)
            {
            }
        }


        void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
                lastCell.View.BackgroundColor = Color.White;
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = Color.White;
                lastCell = viewCell;
            }
            // The row ID is read from the first label of the cell's StackLayout; header rows carry
            // 0 and are skipped below.
            var idText = ((((sender as ViewCell).View) as StackLayout).Children[0] as Label).Text;
            int Id = Convert.ToInt32(idText);
            if (Id > 0)
            {
                var menu = source.FirstOrDefault(x => x.Id == Id);
                var catId = menu.MenuCategoryID;
                // Null if the category or the item is absent from MenuCatHelper.
                var menuItem = MenuCatHelper.MenuCategories.FirstOrDefault(x => x.ID == catId)?.MenuItems.FirstOrDefault(x => x.Id == Id);
                if (menuItem != null)
                {
                    menuItem.IsBogo = menu.IsBogo;
                    menuItem.BogoId = menu.BogoId;
                }
                ItemSelectedHandle(menuItem);
            }
        }



        async void ItemSelectedHandle(OD.Data.MenuItem item)
        {
            // Trace: the first call sets 1 and awaits; a second call makes 2, resets to 0 and
            // returns; the first then finishes and resets to 0.
            _tapCount++;
            if (_tapCount > 1)
            {
                _tapCount = 0;
                return;
            }
            if (item != null)
            {
               
                // These two names open the BOGOModels view; any other item opens
                // OptionsModalPageView.
                if (item.Name == "Large Size Pizza" || item.Name == "Medium Size Pizza")
                {
                    var optionsView = new BOGOModels(item, item.Name, item.Description, "");
                    await Navigation.PushPopupAsync(new TrialPages.TransparentModel(optionsView, Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom));
                }
                else
                {

                    var optionsView = new OptionsModalPageView(item, item.Name, item.Description, "");
                    await Navigation.PushPopupAsync(new TrialPages.TransparentModel(optionsView, Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom));
                }

            }
            _tapCount = 0;
        }
    }
}
