/*
 * Modal password prompt whose OK button only closes it with a true result.
 */
using System.Windows;

namespace BatteryStudio
{
    /// <summary>
    /// 登录密码输入
    /// </summary>
    public partial class LoginDialog : Window
    {
        public LoginDialog()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
