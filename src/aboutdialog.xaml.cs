using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BatteryStudio
{
    // AboutDialog.xaml 的交互逻辑
    public partial class AboutDialog : Window
    {
        #region 成员属性及字段

        /// <summary>
        /// 应用程序架构
        /// </summary>
        public StudioCtrl studioCtrl;

        #endregion

        /// <summary>
        /// AboutDlg构造函数
        /// </summary>
        public AboutDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 响应键盘按下事件
        /// </summary>
        /// <param name="sender">事件对象</param>
        /// <param name="e">根据激活路由区分事件来源</param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Both Enter and Escape close the box.
            if ((e.Key == Key.Return) || (e.Key == Key.Escape))
                this.Close();
        }

        /// <summary>
        /// 加载框体事件处理函数
        /// </summary>
        /// <param name="sender">事件对象</param>
        /// <param name="e">根据激活路由区分事件来源</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Appends rather than assigns, so any text already in the box stays in front of the
            // name. studioCtrl must be set before the window loads.
            this.softwareNameTextBox.Text += this.studioCtrl.SoftWareName;
        }
    }
}
