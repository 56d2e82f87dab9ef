/*
 * Small binding helpers: a bool and string pair that raises change notifications, and a validation
 * rule that accepts only number-shaped text.
 */
using System.Windows.Controls;

namespace BatteryStudio
{
    public class BoolStringClass: ObservableObject
    {
        private bool boolValue;
        private string strValue;
        public bool BoolValue
        {
            get { return boolValue; }
            set { boolValue = value; RaisePropertyChanged("BoolValue"); }
        }

        public string StrValue
        {
            get { return strValue; }
            set { strValue = value; RaisePropertyChanged("StrValue"); }
        }
    }
    /// <summary>
    /// this class used for view binding
    /// </summary>
    public class NotNumericValidationRule : ValidationRule
    {
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Accepts an optional sign, digits, at most one '.', ',' or apostrophe, then more
            // digits. "", "-" and "." pass, while "1.2.3" and "1e5" fail. A null value is checked
            // as "".
            if (System.Text.RegularExpressions.Regex.IsMatch((value ?? "").ToString(), "^[+-]?\\d*[.,']?\\d*$") == false)
                return new System.Windows.Controls.ValidationResult(false, "Field is not Numeric.");

            return ValidationResult.ValidResult;
        }
    }
}
