/*
 * Two text boxes with input rules. DateTimeBox keeps a bindable DateTime and its text in step.
 * Setting the property rewrites the text in a fixed format, and typing text that parses exactly in
 * that format updates the property. MaskTextBox rejects typed input unless every character matches
 * a regular expression.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BatteryStudio
{
    /// <summary>
    /// 日期时间输入框，格式yyyy-MM-dd HH:mm:ss
    /// </summary>
    public class DateTimeBox : TextBox
    {
        public const string Format = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// The callback runs only on change, so the default MinValue leaves the text empty until a
        /// value is set. The property binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register("DateTime", typeof(DateTime), typeof(DateTimeBox),
            new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimeBox)d).Text = ((DateTime)e.NewValue).ToString(Format)));

        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            DateTime value;
            // Incomplete or malformed text leaves the property at its last valid value. The
            // inequality check ends the round trip: setting DateTime rewrites Text, which comes
            // back here with an equal value. The null provider means the current culture is used.
            if (DateTime.TryParseExact(Text, Format, null, System.Globalization.DateTimeStyles.None, out value) && value != DateTime)
                DateTime = value;
        }
    }

    /// <summary>
    /// 只接受符合Mask（正则表达式）的字符的输入框
    /// </summary>
    public class MaskTextBox : TextBox
    {
        public string Mask { get; set; } = "[0-9]";

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Mask is inserted unescaped into ^( )+$, so the whole typed text must be one or more
            // matches. With [0-9], "42" passes and "4a" is cancelled.
            e.Handled = !Regex.IsMatch(e.Text, "^(" + Mask + ")+$");
            base.OnPreviewTextInput(e);
        }
    }
}
