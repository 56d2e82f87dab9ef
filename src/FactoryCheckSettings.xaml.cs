/*
 * Lets the user edit factory check settings. Window_Loaded fills the two numeric combo lists and
 * copies the stored settings into the controls, and Button_Click converts the control values back,
 * saves them and closes the dialog with DialogResult true. TextBox_PreviewTextInput filters
 * keystrokes in the numeric boxes.
 */
using System;
using System.Windows;
using System.Text.RegularExpressions;

namespace BatteryStudio
{
    /// <summary>
    /// FactoryCheckSettings.xaml 的交互逻辑
    /// </summary>
    public partial class FactoryCheckSettings : Window
    {
        public FactoryCheckSettings()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The time choices run from 1 to 59 and the history choices from 1 to 29; a stored
            // value outside these lists leaves that combo with no selection.
            int[] timeitemsource = new int[59];
            for (int i = 0; i < 59; i++)
                timeitemsource[i] = i + 1;
            timeCombo.ItemsSource = timeitemsource;

            int[] historyitemsource = new int[29];
            for (int i = 0; i < 29; i++)
                historyitemsource[i] = i + 1;
            historyRangeCombo.ItemsSource = historyitemsource;

            txtCurrent.Text = Properties.Settings.Default.FactoryCheckCurrent.ToString();
            txtCurrentError.Text = Properties.Settings.Default.FactoryCheckCurrentError.ToString();
            timeCombo.SelectedItem = Properties.Settings.Default.FactoryTimeError;
            historyRangeCombo.SelectedItem = Properties.Settings.Default.FactoryHistoryRange;
            historyOrderCombo.SelectedIndex = Properties.Settings.Default.FactoryHistoryOrder;
            txtModual.Text = Properties.Settings.Default.FactoryCheckModualName;
            txtCellVError.Text = Properties.Settings.Default.FactoryCellVError.ToString();
            txtCellNum.Text = Properties.Settings.Default.FactoryCellNum.ToString();
            txtCellVDiff.Text = Properties.Settings.Default.FactoryCellVDiff.ToString();
            txtCellTDiff.Text = Properties.Settings.Default.FactoryCellTDiff.ToString();
            ChargeCheckBox.IsChecked = Properties.Settings.Default.FactoryChargeCheckSign;
            TempCheckBox.IsChecked = Properties.Settings.Default.FactoryCheckAllTemp;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A failed conversion lands in the catch: for example "1.5" or empty text in
            // Convert.ToInt32, or an empty combo whose null SelectedItem cannot be cast to int.
            // The dialog then stays open and Save is skipped, but settings assigned before the
            // failing line keep their new values in memory.
            try
            {
                Properties.Settings.Default.FactoryTimeError = (int)timeCombo.SelectedItem;
                Properties.Settings.Default.FactoryHistoryRange = (int)historyRangeCombo.SelectedItem;
                Properties.Settings.Default.FactoryHistoryOrder = historyOrderCombo.SelectedIndex;
                Properties.Settings.Default.FactoryCheckCurrent = Convert.ToInt32(txtCurrent.Text);
                Properties.Settings.Default.FactoryCheckCurrentError = Convert.ToInt32(txtCurrentError.Text);
                Properties.Settings.Default.FactoryCheckModualName = txtModual.Text.Trim();
                Properties.Settings.Default.FactoryCellVError = Convert.ToInt32(txtCellVError.Text);
                Properties.Settings.Default.FactoryCellNum = Convert.ToInt32(txtCellNum.Text);
                Properties.Settings.Default.FactoryCellVDiff = Convert.ToInt32(txtCellVDiff.Text);
                Properties.Settings.Default.FactoryCellTDiff = Convert.ToInt32(txtCellTDiff.Text);
                Properties.Settings.Default.FactoryChargeCheckSign = (bool)ChargeCheckBox.IsChecked;
                Properties.Settings.Default.FactoryCheckAllTemp = (bool)TempCheckBox.IsChecked;


                // Save persists every value assigned above, and setting DialogResult closes the
                // window when it was opened with ShowDialog.
                Properties.Settings.Default.Save();
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Rejects a keystroke whose text holds anything besides digits, '.' and '-'. Each
            // chunk is checked alone, so input such as "--1" still gets through and only fails
            // later in Convert.ToInt32.
            Regex re = new Regex("[^0-9.-]");
            e.Handled = re.IsMatch(e.Text);
        }
    }
}
