using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace BatteryStudio
{
    //校验行数据是否有误
    public class RowDataInfoValidationRule : ValidationRule
    {
        /// <summary>
        /// The rule must be attached to a BindingGroup, or the cast throws. It joins the Error text
        /// of every item that implements IDataErrorInfo with ", ", e.g. "A, B". Other items are
        /// skipped.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            BindingGroup group = (BindingGroup)value;
            StringBuilder error = null;
            foreach (object item in group.Items)
            {
                IDataErrorInfo info = item as IDataErrorInfo;
                if (info != null)
                {
                    if (!string.IsNullOrEmpty(info.Error))
                    {
                        if (error == null)
                            error = new StringBuilder();
                        error.Append((error.Length != 0 ? ", " : "") + info.Error);
                    }
                }
            }

            if (error != null)
                return new ValidationResult(false, error.ToString());
            return ValidationResult.ValidResult;
        }
    }
    /// <summary>
    /// 用于判定数据格式是否正确的类
    /// </summary>
    class CommonFun
    {
        /// <summary>
        /// 判断控件的数据是否有误
        /// </summary>
        public static bool DataGridRowsHasError(System.Windows.Controls.DataGrid dg)
        {
            bool hasError = false;
            for (int i = 0; i < dg.Items.Count; i++)
            {
                // ContainerFromIndex returns null for rows with no generated container, such as
                // rows virtualised off screen, so those rows are never reported as errors.
                DependencyObject obj = dg.ItemContainerGenerator.ContainerFromIndex(i);
                if (obj != null)
                {
                    if (Validation.GetHasError(obj))
                    {
                        hasError = true;
                        break;
                    }
                }


            }
            return hasError;
        }

        public static bool DataGridRowHasError(System.Windows.Controls.DataGrid dg, int index)
        {
            bool hasError = false;
            // A row with no generated container returns null here and counts as having no error.
            DependencyObject obj = dg.ItemContainerGenerator.ContainerFromIndex(index);
            if (obj != null && Validation.GetHasError(obj)) hasError = true;
            else hasError = false;
            return hasError;
        }
    }
}
