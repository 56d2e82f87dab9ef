/*
 * Edits the startup connection options in a dialog. A bit mask in the user settings picks which
 * list-box entries start checked, and the two checkboxes show the other two settings. Clicking the
 * button builds the mask again from the checked boxes, saves all three settings and closes the
 * dialog with a true result.
 */
using BatteryStudio.Properties;
using System.Windows;
using System.Windows.Controls;

namespace BatteryStudio
{
    /// <summary>
    /// ConnectSeting.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectSeting : Window
    {
        public ConnectSeting()
        {
            InitializeComponent();
            SetCheckBoxStatus();
        }

        public void SetCheckBoxStatus()
        {
            for (int i = 0; i < MainConnectListBox.Items.Count; i++)
            {
                ListBoxItem item = MainConnectListBox.Items[i] as ListBoxItem;
                CheckBox check = item.Content as CheckBox;
                // Bit i matches list item i. For example, a mask of 5 (binary 101) checks items 0
                // and 2. Boxes are only ever checked here, never cleared.
                if (((Settings.Default.InitialConnectSetting >> i) & 1) == 1)
                    check.IsChecked = true;
            }
            enableCheckBox.IsChecked = Settings.Default.EnableInitialConnect;
            packSelectCheckBox.IsChecked = Settings.Default.RetainPackSelect;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            int sum = 0;
            for (int i = 0; i < MainConnectListBox.Items.Count; i++)
            {
                ListBoxItem item = MainConnectListBox.Items[i] as ListBoxItem;
                CheckBox check = item.Content as CheckBox;
                if (check.IsChecked == true)
                    sum |= (1 << i);
            }
            // If nothing is selected, the value 1 is stored, so item 0 stays chosen.
            if (sum == 0)
                sum = 1;
            Settings.Default.EnableInitialConnect = enableCheckBox.IsChecked.Value;
            Settings.Default.RetainPackSelect = packSelectCheckBox.IsChecked.Value;
            Settings.Default.InitialConnectSetting = sum;
            Settings.Default.Save();
            this.DialogResult = true;
        }
    }
}
