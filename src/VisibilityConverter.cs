/*
 * One-way converter from bool to Visibility, where ConverterParameter picks the mapping. Any
 * unrecognised parameter gives Collapsed, and ConvertBack is unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BatteryStudio
{
    public class VisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // parameter must be non-null and value must be a bool, or this throws.
            if (parameter.ToString() == "TrueHidden")
            {
                if ((bool)value)
                {
                    // Hidden keeps the element's layout space, while Collapsed in the branches
                    // below frees it.
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            else if (parameter.ToString() == "TrueVisible")
            {
                if ((bool)value)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
            else if (parameter.ToString() == "TrueCollapsed")
            {
                if ((bool)value)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }

            else if (parameter.ToString() == "FalseCollapsed")
            {
                // "FalseCollapsed" shows the element when true and collapses it when false.
                if ((bool)value)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            // Reached for any parameter string other than the four above, so an unrecognised one
            // hides the element and frees its space.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
