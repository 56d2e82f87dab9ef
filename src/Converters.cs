/*
 * Value converters for XAML bindings: one turns several values into a visibility, and the other
 * negates a boolean.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace BatteryStudio
{
    /// <summary>
    /// 多值转换：参数oneTrueVisible时任一值为真则可见，否则折叠
    /// </summary>
    public class FlagToIsEnableConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visible when at least one value is a boxed true. Entries that are not bools, such as
            // unset binding values, count as false, and an empty array gives Collapsed. The
            // parameter is not read.
            return values.Any(v => v is bool && (bool)v) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only, so a two-way binding throws when it tries to write back.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 布尔取反
    /// </summary>
    public class ReverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The same mapping runs in both directions, so it works two-way. The value must be a
            // bool, because null or any other type fails the cast.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
