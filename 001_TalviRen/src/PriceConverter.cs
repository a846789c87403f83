using System;
using System.Globalization;
using TalviRen.Helper;
using Xamarin.Forms;

namespace TalviRen
{
    /// <summary>
    /// A menu item id to the price text of its menu row.
    /// </summary>
    public class PriceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new OrderHelper().GetPriceForMenuItemPage(System.Convert.ToInt32(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
