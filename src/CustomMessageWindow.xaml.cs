/*
 * Shows a modal message with a title, an image, a line of text, up to two optional buttons and an
 * optional auto-close timer. A button click stores that button's index in SelectIndex and ends the
 * dialog with a true result. If the window closes any other way, including by the timer,
 * SelectIndex stays -1. The Closed handler stops the timer when there is one.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace BatteryStudio
{
    /// <summary>
    /// CustomMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomMessageWindow : Window
    {
        /// <summary>
        /// 选择按钮的索引号；匹配按钮点击的按钮，从0开始，比如0是第一个，-1表示关闭窗口
        /// </summary>
        public int SelectIndex = -1;

        /// <summary>
        /// 计时器，
        /// </summary>
        public System.Windows.Threading.DispatcherTimer dispatcherTimer;

        /// <summary>
        /// 构造函数，构造提示对话框
        /// </summary>
        /// <param name="title">对话框标题</param>
        /// <param name="imagePath">图片路径；path可以直接传一个存在的文件路径，或者pack://application:,,,/图片名,例如pack://application:,,,/BatteryStudio;component/Images/dynamic.png</param>
        /// <param name="tipText">对话框提示文字</param>
        /// <param name="btn1Text">第一个按钮的文字；文字为null，就不显示第一个按钮</param>
        /// <param name="btn2Text">第二个按钮的文字；文字为null，就不显示第二个按钮</param>
        public CustomMessageWindow(string title, string imagePath, string tipText, string btn1Text, string btn2Text, int timeSpan)
        {
            InitializeComponent();
            this.Title = title;
            // RelativeOrAbsolute lets imagePath be either a plain file path or a pack URI.
            TipImage.Source = new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));
            TipText.Text = tipText;
            if (btn1Text != null)
            {
                btn1.Content = btn1Text;
            }
            else
            {
                btn1.Visibility = Visibility.Collapsed;
            }
            if (btn2Text != null)
            {
                btn2.Content = btn2Text;
            }
            else
            {
                btn2.Visibility = Visibility.Collapsed;
            }
            //如果timeSpan大于0，实例化计时器
            if(timeSpan > 0)
            {
                dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                // timeSpan counts whole seconds. For example, 5 closes the window after five
                // seconds.
                dispatcherTimer.Interval = new TimeSpan(0,0,timeSpan);
                dispatcherTimer.Tick += DispatcherTimer_Tick;
                dispatcherTimer.Start();
            }
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Closes the window without setting DialogResult or SelectIndex, so the caller sees
            // the same result as a close by the window's own close control.
            Close();
        }

        private void Btn1_Click(object sender, RoutedEventArgs e)
        {
            SelectIndex = 0;
            // Setting DialogResult on a window opened with ShowDialog also closes it.
            this.DialogResult = true;
        }

        private void Btn2_Click(object sender, RoutedEventArgs e)
        {
            SelectIndex = 1;
            this.DialogResult = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The timer only exists when timeSpan was greater than 0.
            if(dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
            }
        }
    }
}
