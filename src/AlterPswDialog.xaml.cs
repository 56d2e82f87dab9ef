/*
 * Lets the user change one of the two passwords held in CommonFun.loginManageModel: the admin
 * password when PswType is "admin", otherwise the gyro password. Typing in the password boxes runs
 * PasswordAlter_PasswordChanged, which stores a validation message in DisplayLog through
 * DisposeLog and shows it on screen. Button_Click refuses to proceed while that message is
 * non-empty, then checks the old password, replaces the stored one, writes the model to
 * userSetting.dat and closes the dialog with DialogResult true. Escape closes the window, and
 * Return acts like the button.
 */
using System.Windows;
using System.Windows.Input;

namespace BatteryStudio
{
    /// <summary>
    /// Interaction logic for AlterPswDialog.xaml
    /// </summary>
    public partial class AlterPswDialog : Window
    {
        /// <summary>
        /// "admin" selects the admin password, and any other value, including an empty string,
        /// selects the gyro password.
        /// </summary>
        public string PswType = string.Empty;
        /// <summary>
        /// Holds the current validation message, and Button_Click refuses to submit while it is
        /// non-empty.
        /// </summary>
        public string DisplayLog = string.Empty;
        public string RandPsw = string.Empty;

        public AlterPswDialog(string pswType)
        {
            PswType = pswType;
            InitializeComponent();
            oldPasswordBox.Focus();
            // Derived from today's date, formatted as yyyy-MM-dd, through CommonFun.BaseSNToPsw.
            RandPsw = CommonFun.BaseSNToPsw(System.DateTime.Now.ToString("yyyy-MM-dd"));
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            bool isSuccess = false;
            // If any box is empty, the method returns silently without showing a message.
            if (string.IsNullOrEmpty(oldPasswordBox.Password) || string.IsNullOrEmpty(newPasswordBox.Password) || string.IsNullOrEmpty(confirmPasswordBox.Password))
            {
                return;
            }

            // The mismatch or missing-input message set by PasswordAlter_PasswordChanged blocks
            // the change until the boxes agree.
            if (!string.IsNullOrEmpty(DisplayLog))
            {
                MessageBox.Show(this, DisplayLog, (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            //验证密码与符合要求之后修改密码
            if (PswType == "admin")
            {

                // Exact, case-sensitive string comparison against the currently stored value.
                if (oldPasswordBox.Password == CommonFun.loginManageModel.adminPsw)
                {
                    CommonFun.loginManageModel.adminPsw = newPasswordBox.Password;
                    isSuccess = true;
                }
                else
                {
                    isSuccess = false;
                }
            }
            else
            {
                //gryoMode psw
                if (oldPasswordBox.Password == CommonFun.loginManageModel.gyroPsw)
                {
                    CommonFun.loginManageModel.gyroPsw = newPasswordBox.Password;
                    isSuccess = true;
                }
                else
                {
                    isSuccess = false;
                }
            }
            //isSuccess = true保存userSetting.dat，密码更新
            if (isSuccess)
            {
                // The model is saved before DialogResult is set, because setting DialogResult
                // closes the dialog.
                CommonFun.Save<LoginManage>(CommonFun.loginManageModel, CommonFun.DefaultBaseDirectory + @"\userSetting.dat");
                DialogResult = true;
            }
            else
            {
                // A wrong old password clears all three boxes and puts the cursor back in the
                // first one for another attempt.
                MessageBox.Show(this, (string)Application.Current.Resources["UIErrorReInputPassword"], (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Error);
                //初始化密码框
                InitialPsw();
                oldPasswordBox.Focus();
            }
        }

        private void InitialPsw()
        {
            oldPasswordBox.Password = string.Empty;
            newPasswordBox.Password = string.Empty;
            confirmPasswordBox.Password = string.Empty;
        }
        /// <summary>
        /// A null or empty log collapses the prompt text block, and anything else shows it with
        /// that text.
        /// </summary>
        private void DisposeLog(string log = null)
        {
            DisplayLog = log;
            if (!string.IsNullOrEmpty(DisplayLog))
            {
                promptTexBlcok.Visibility = Visibility.Visible;
            }
            else
            {
                promptTexBlcok.Visibility = Visibility.Collapsed;
            }
            promptTexBlcok.Text = DisplayLog;
        }
        /// <summary>
        /// A new/confirm mismatch wins over everything else. When both are empty but the old box is
        /// filled, the user is asked to enter a password; otherwise the message is cleared.
        /// Example: old "a", new "", confirm "" gives UIInputPassword, and new "x", confirm "y"
        /// gives UIDiffReInputPassword.
        /// </summary>
        private void PasswordAlter_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (newPasswordBox.Password != confirmPasswordBox.Password)
            {
                DisposeLog((string)Application.Current.Resources["UIDiffReInputPassword"]);
            }
            else
            {
                if (string.IsNullOrEmpty(newPasswordBox.Password) && string.IsNullOrEmpty(confirmPasswordBox.Password))
                {
                    if (!string.IsNullOrEmpty(oldPasswordBox.Password))
                    {
                        DisposeLog((string)Application.Current.Resources["UIInputPassword"]);
                    }
                    else
                    {
                        DisposeLog();
                    }
                }
                else
                {
                    DisposeLog();
                }
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            else if (e.Key == Key.Return)
            {
                // Passes null event args, which Button_Click never reads.
                Button_Click(this, null);
            }
        }
    }
}
