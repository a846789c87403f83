using System.Collections.ObjectModel;
using System.Threading.Tasks;
using OD.Data;
using TalviRen.APIPost;

namespace TalviRen.Helper
{
    /// <summary>
    /// The menu of the current outlet, shared by all pages once loaded.
    /// </summary>
    public class MenuCatHelper
    {
        public static ObservableCollection<MenuCategory> MenuCategories;

        /// <summary>
        /// Used when no menu could be loaded: a menu with no categories.
        /// </summary>
        public static string MenuString = "[]";

        /// <summary>
        /// The menu JSON of a menu rate set, or null on failure.
        /// </summary>
        public Task<string> GetMenu(int menuRatesId)
        {
            return ApiRequest.SendText("GET", "https://api.ixriza.example/api/AMenu/" + menuRatesId);
        }
    }
}
