/*
 * Manages the flat StaticFields.menuModel list shown in listMenu. In that list, category header
 * rows (Id 0 plus a MenuCategoryID) are followed by their item rows. Collapsing a category moves
 * its item rows into HiddenModel, and expanding puts them back right after the header. The
 * store-change callbacks all lead to UpdateStoreInfo, which ends by refreshing the bottom bar.
 * Browse-list taps scroll the list to a category's header.
 */
using TalviRen.CustomModels;
using TalviRen.Helper;
using TalviRen.MenuPages;
using TalviRen.UserPages;
using TalviRen.ViewModels;
using OD.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TalviRen.Pages
{
    public partial class TabBarPage : ContentPage
    {
        private void btnHideItems_Clicked(object sender, EventArgs e)
        {
             try
             {
                // The category id is the text of the first Label in the button's parent Grid.
                int catId = Convert.ToInt32((((sender as ImageButton).Parent as Grid).Children[0] as Label).Text);

                
                var categoryHeader = StaticFields.menuModel.FirstOrDefault(x => x.Id == 0 && x.MenuCategoryID == catId);
                // The flag is read before it is flipped. When it is false the items are moved out
                // and the flag becomes true. When it is true they are restored and the flag
                // becomes false.
                var expanded = StaticFields.menuModel.FirstOrDefault(x => x.Id == 0 && x.MenuCategoryID == catId).ItemExpanded;
                StaticFields.menuModel.FirstOrDefault(x => x.Id == 0 && x.MenuCategoryID == catId).ItemExpanded= !expanded;
               
                if (expanded == false)
                {

                    HiddenModel.AddRange(StaticFields.menuModel.Where(x => x.MenuCategoryID == catId && x.Id > 0));
                    StaticFields.menuModel.RemoveAll(x => x.MenuCategoryID == catId && x.Id > 0);
                }
                else
                {
                    
                    int index = StaticFields.menuModel.IndexOf(categoryHeader);
                    // Items go back directly after the header, in HiddenModel's order. A header at
                    // index 4 puts them at 5 onward.
                    StaticFields.menuModel.InsertRange(index + 1, HiddenModel.Where(x => x.MenuCategoryID == catId && x.Id > 0));
                    HiddenModel.RemoveAll(x => x.MenuCategoryID == catId && x.Id > 0);

                }

                // Setting the source to null before reassigning it makes the ListView reload,
                // because the list raises no change notifications.
                listMenu.ItemsSource = null;
                listMenu.ItemsSource = StaticFields.menuModel;

             }
             catch (Exception)
             {
                
             }


        }



        /// <summary>
        /// Store-change callbacks differ only by sender type. Each refreshes store info only when a
        /// store is selected, and the main-loading one also rebuilds the best sellers.
        /// </summary>
        private void UpdateStoreInfoOultLetPagePage(object sender, int i)
        {
            if (TalviRen.CustomModels.StaticFields.CurrentStore != null)
            {
                UpdateStoreInfo();
            }
        }

        private void UpdateStoreInfoMainLoading(MainLoadingHelper sender, int i)
        {
            if (TalviRen.CustomModels.StaticFields.CurrentStore != null)
            {
                UpdateStoreInfo();
                AddBestSellers();
            }
        }

        private void UpdateStoreInfoOultLetPagePage(SearchOutlet sender, int i)
        {
            if (TalviRen.CustomModels.StaticFields.CurrentStore != null)
            {
                UpdateStoreInfo();
            }
        }

        private void UpdateStoreInfoOultLetPagePage(SelectAnotherOutlet sender, int i)
        {
            if (TalviRen.CustomModels.StaticFields.CurrentStore != null)
            {
                UpdateStoreInfo();
            }
        }

        /// <summary>
        /// When updateMenuOnStoreChange is set, this only empties the basket and the menu
        /// categories, so the bottom bar that follows is hidden. Otherwise it applies the store
        /// info: pickup when delivery is not allowed, the store name, the first-seen menu date and
        /// the availability banner.
        /// </summary>
        private void UpdateStoreInfo()
        {
            try
            {
                if (StaticFields.updateMenuOnStoreChange)
                {
                    // Update Menu only and Clear the Basket
                    StaticFields.CurrentOrder = null;
                    MenuCatHelper.MenuCategories = null;

                }
                else if (StaticFields.CurrentStoreInfo != null)
                {
                    //load default as collection when delivery is not active
                    if (StaticFields.CurrentStoreInfo.DeliveryAllowed == false)
                    {
                        StaticFields.Deliverytype = "c";
                    }

                    viewModel.StoreName = StaticFields.CurrentStoreInfo.BusinessName;

                    // The stored menu date is written only when the key is missing, so an existing
                    // value is kept.
                    if (!Preferences.ContainsKey("MenuUpdateDate"))
                    {
                        Preferences.Set("MenuUpdateDate", StaticFields.CurrentStoreInfo.MenuUpdatedOn.ToString());
                    }
                    // BusinessClosed is checked before IsOpen, so a closed business shows the
                    // offline frame whatever IsOpen says.
                    if (StaticFields.CurrentStoreInfo.BusinessClosed)
                    {
                        viewModel.frameOffline = true;
                        viewModel.lblAnnoucementAboveMenu = "Restaurant is not available for online ordering. Kindly call to activate.";
                        viewModel.boxviewAnnoucement = true;
                        viewModel.lblOfflineStoreName = "Call " + StaticFields.CurrentStoreInfo.BusinessName;
                    }
                    else if (StaticFields.CurrentStoreInfo.IsOpen == false)
                    {
                        viewModel.boxviewAnnoucement = true;
                        viewModel.frameOffline = false;
                        viewModel.lblAnnoucementAboveMenu = "Restaurant is offline";

                    }
                    else
                    {


                        viewModel.boxviewAnnoucement = false;
                        viewModel.frameOffline = false;



                    }
                }

                // Runs in every branch, including the menu-reset one.
                UpdateBottomBar();


            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Highlights the tapped cell, toggles the browse panel, then scrolls the list to the
        /// category's header row. That header must be in menuModel for the lookup to succeed.
        /// </summary>
        private void menuBrowseViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
            {
                lastCell.View.BackgroundColor = Color.White;

            }
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = Color.White;

                lastCell = viewCell;
            }
            BrowseMenuFrameClicked();

            var txtLabel = ((sender as ViewCell).View as StackLayout).Children[0] as Label;
            int Id = Convert.ToInt32(txtLabel.Text);
            
            var headerIndex = StaticFields.menuModel.FindIndex(x => x.Id == 0 && x.MenuCategoryID == Id);
            var categoryHeader = StaticFields.menuModel.ElementAt(headerIndex);
            listMenu.ScrollTo(categoryHeader, ScrollToPosition.Start, true);

        }

        private async void CartTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

            await basketClicked();

        }

        /// <summary>
        /// Dismisses the outlet-changed notice and clears the flag that shows it.
        /// </summary>
        private void btnOk_Clicked(object sender, EventArgs e)
        {
            frameLocationChanged.IsVisible = false;
            StaticFields.showOutletChangedMessage = false;
        }

        private void Image_ChildAdded(object sender, ElementEventArgs e)
        {

        }


    }
}
