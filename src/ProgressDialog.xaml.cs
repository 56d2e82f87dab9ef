/*
 * Shows a progress window whose layout is fixed when it loads. With noneDetailText true the bar
 * runs indeterminately and the detail text is hidden. Otherwise, setting StepMax and StepValue
 * moves the bar and rewrites a caption showing the step and the total. Dragging with the left
 * mouse button moves the window, and the cancel button reports to userCancelEvent subscribers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BatteryStudio
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        public delegate void infoevent(object sender);
        public event infoevent userCancelEvent;

        /// <summary>
        /// TypeMsg and nonCancelButton are read only in Window_Loaded, so they must be set before
        /// the window is shown; noneDetailText also decides whether the step setters touch the UI.
        /// </summary>
        public bool noneDetailText = true;
        public bool nonCancelButton = false;
        public string TypeMsg = "Not init";

        int stepMax = 100;
        int stepValue = 0;

        public ProgressDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            operationTextBlock.Text = TypeMsg;
            if (noneDetailText)
            {
                grogressBar.IsIndeterminate = true;
                detailTextBlock.Visibility = Visibility.Hidden;
            }
            else
            {
                grogressBar.IsIndeterminate = false;
                detailTextBlock.Visibility = Visibility.Visible;
            }
            if (nonCancelButton == true)
                cancelButton.Visibility = Visibility.Hidden;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is closed before subscribers run, so a handler sees an already closed
            // dialog and cannot show it again.
            this.Close();
            if (userCancelEvent != null)
                userCancelEvent(this);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        public int StepMax
        {
            get { return this.stepMax; }
            set
            {
                this.stepMax = value;
                // The backing field is stored in either mode, but the bar maximum and caption
                // change only when detail text is enabled; StepValue follows the same rule.
                if (!this.noneDetailText)
                {
                    this.grogressBar.Maximum = stepMax;
                    this.detailTextBlock.Text = string.Format("第{0}条 共{1}条", stepValue, stepMax);
                }
            }
        }

        public int StepValue
        {
            get { return this.stepValue; }
            set
            {
                this.stepValue = value;
                if (!this.noneDetailText)
                {
                    this.grogressBar.Value = stepValue;
                    this.detailTextBlock.Text = string.Format("第{0}条 共{1}条", stepValue, stepMax);
                }
            }
        }
    }
}
