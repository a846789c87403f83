/*
 * Key names for values kept in app preferences, held as constants so that writers and readers
 * share one spelling of each key.
 */
namespace TalviRen.Helper
{
    public class PreferenceFields
    {
        public const string MainMenu = "MainMenu";
        /// <summary>
        /// StoreListHelpers writes the chosen outlet's ID under this key when the nearest outlet
        /// changes.
        /// </summary>
        public const string SelectedStoreId = "SelectedStoreId";
        public const string SelectedStoreImage = "SelectedStoreImage";
        public const string CustomerId = "CustomerId";
        public const string CustomerEmail = "CustomerEmail";
        public const string CustomerPhone = "CustomerPhone";
        public const string CustomerPassword = "CustomerPassword";
        public const string CustomerPostCode = "CustomerPostCode";
        public const string MenuUpdateDate = "MenuUpdateDate";
        public const string FromSearchPage = "FromSearchPage";
        public const string TopCategories = "TopCategories";
        public const string VoucherCodes = "VoucherCodes";
    }
}
