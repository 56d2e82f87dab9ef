/*
 * A binding converter that shows a number with 0 to 3 decimals, chosen by ConverterParameter, and
 * parses edited text back to decimal.
 */
using System;
using System.Windows.Data;

namespace BatteryStudio
{
    [ValueConversion(typeof(decimal), typeof(string))]
    public class DecimalStringConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str;
            // A null parameter converts to 0 and gives the F0 format, and non-numeric parameter
            // text throws FormatException. Example: 3.14159 with parameter 2 shows "3.14".
            // String.Format uses the current culture, not the culture argument.
            if (System.Convert.ToInt32(parameter) == 1)
            {
                str = String.Format("{0:F1}", value);
            }
            else if (System.Convert.ToInt32(parameter) == 2)
            {
                str = String.Format("{0:F2}", value);
            }
            else if (System.Convert.ToInt32(parameter) == 3)
            {
                str = String.Format("{0:F3}", value);
            }
            else
            {
                str = String.Format("{0:F0}", value);
            }
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Text that cannot be parsed, such as "abc", yields null instead of throwing.
                return System.Convert.ToDecimal(value);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
    }
}
