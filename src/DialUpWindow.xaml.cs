/*
 * A two-button confirm dialog. OK ends it with a true DialogResult. Cancel only closes it, so
 * ShowDialog returns a result other than true.
 */
using System.Windows;

namespace BatteryStudio
{
    /// <summary>
    /// DialUpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DialUpWindow : Window
    {
        public DialUpWindow()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
