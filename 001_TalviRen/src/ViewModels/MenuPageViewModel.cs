/*
 * Holds the values a menu page binds to: a frame position as a Thickness, an active-order
 * position, the category and item collections, and a tab position. Every setter stores into its
 * private field through the inherited SetProperty, and the class adds no logic beyond that
 * storage.
 */
using Xamarin.Forms;
using System.Collections.ObjectModel;
using OD.Data;
using MenuItem = OD.Data.MenuItem;
namespace TalviRen.ViewModels
{
    public class MenuPageViewModel : BaseViewModel
    {
        Thickness _frameMenuBrowserPosition;
        int _frameactivePosition;
        ObservableCollection<MenuCategory> _MenuCategories;

        ObservableCollection<MenuItem> _MenuItems;
        int _tabPosition;

        public Thickness FrameMenuBrowserPostion
        {
            set { SetProperty(ref _frameMenuBrowserPosition, value); }
            get { return _frameMenuBrowserPosition; }
        }

        public int FrameActiveOrderPostion
        {
            set { SetProperty(ref _frameactivePosition, value); }
            get { return _frameactivePosition; }
        }



        /// <summary>
        /// Only replacing the whole collection goes through SetProperty; adding to or removing from
        /// the existing collection never runs this setter.
        /// </summary>
        public ObservableCollection<MenuCategory> MenuCategories
        {
            get
            {
                return _MenuCategories;
            }
            set
            {
                SetProperty(ref _MenuCategories, value);
            }
        }

        public ObservableCollection<MenuItem> MenuItems
        {
            get
            {
                return _MenuItems;
            }
            set
            {
                SetProperty(ref _MenuItems, value);
            }
        }

        /// <summary>
        /// Plain int with no range check, so any value is stored as given.
        /// </summary>
        public int TabPosition
        {
            get
            {
                return _tabPosition;
            }
            set
            {
                SetProperty(ref _tabPosition, value);
            }
        }

    }
}
