using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OD.Data;
using Xamarin.Forms;

namespace TalviRen
{
    /// <summary>
    /// Converters named in App.xaml. They only convert one way.
    /// </summary>
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        protected static int Count(object value) => value == null ? 0 : System.Convert.ToInt32(value);
    }

    public class ReverseVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>
    /// Shows an element when the text is "true", as the menu's DiscountOff flag is sent.
    /// </summary>
    public class StringToVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => string.Equals(value as string, "true", StringComparison.OrdinalIgnoreCase);
    }

    public class NullStringToVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);
    }

    public class NullStringToMarginConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => string.IsNullOrEmpty(value as string) ? new Thickness(0) : new Thickness(0, 5, 0, 0);
    }

    public class BoolNullToVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value as bool? == true;
    }

    public class CountToVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Count(value) > 0;
    }

    /// <summary>
    /// Rows times the row height given as parameter (40 when none is given).
    /// </summary>
    public class CountToHeightConvertor : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Count(value) * (parameter == null ? 40 : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// The count bubble of a menu row: green once the item is in the basket.
    /// </summary>
    public class CountToGreenColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Count(value) > 0 ? Color.FromHex("006824") : Color.Transparent;
    }

    public class CountToWhiteColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Count(value) > 0 ? Color.White : Color.Transparent;
    }

    public class CountToButtonTextConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Count(value) > 0 ? Count(value).ToString() : "ADD";
    }

    /// <summary>
    /// The quantity of an item's basket lines as text.
    /// </summary>
    public class OrderItemToCountTextConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ((value as IEnumerable<OrderItem>)?.Sum(x => x.Qta) ?? 0).ToString();
    }
}
