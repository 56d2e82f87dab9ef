/*
 * Dialog that lets the user choose how a protocol is picked: rb1 for the default, rb2 for the
 * protocol chosen in the part-number combo, and rb3 to connect and auto-load. The combo is bound
 * to a local copy of the caller's list. Unless the dialog is in factory mode, a background fetch
 * replaces that copy with the remote list. The caller reads selectIndex and selectPC after a true
 * DialogResult, and typing in the combo filters its items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace BatteryStudio
{
    /// <summary>
    /// SelectProtocolWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectProtocolWindow : Window
    {
        /// <summary>
        /// 选中的协议
        /// </summary>
        public ProtocolClass selectPC;
        /// <summary>
        /// Holds rb1, rb2 and rb3 in that order, so a button's position is the value stored in
        /// selectIndex; rb3 gives 2.
        /// </summary>
        List<RadioButton> radioButtons = new List<RadioButton>();
        /// <summary>
        /// 选中项索引 0：默认协议 1：指定协议
        /// </summary>
        public int selectIndex = -1;
        /// <summary>
        /// A copy made with ToList, so clearing and refilling it leaves the caller's list
        /// untouched.
        /// </summary>
        List<ProtocolClass> partNumberList;
        public SelectProtocolWindow(List<ProtocolClass> _protocolList, int commun, string partNumber, bool isAdmin, bool isLoaded = false, bool isFactory = false)
        {
            InitializeComponent();
            if (isLoaded)
                rb3.Content = (string)Application.Current.Resources["UIReConnAndAutoLoad"];
            else
                rb3.Content = (string)Application.Current.Resources["UIConnAndAutoLoad"];
            radioButtons.Add(rb1);
            radioButtons.Add(rb2);
            radioButtons.Add(rb3);
            partNumberList = _protocolList.ToList();
            SetCombo(partNumber);
            if (!isFactory)
            {
                // The remote fetch runs on a worker thread; the lists are updated on the UI
                // thread, which also reads and binds them. An empty result leaves the local list
                // in place.
                Task.Factory.StartNew(() =>
                {
                    // Only when commun is 0 does the result also replace the shared
                    // MainWindow.RemoteProtocolList.
                    var remoteList = CommonFun.GetRemoteProtocol(commun);
                    if (remoteList.Count > 0)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (commun == 0)
                            {
                                MainWindow.RemoteProtocolList.Clear();
                                MainWindow.RemoteProtocolList.AddRange(remoteList);
                            }
                            // This list is the combo's ItemsSource; SetCombo rebinds it.
                            partNumberList.Clear();
                            partNumberList.AddRange(remoteList);
                            SetCombo(partNumber);
                        }));

                    }

                });
            }

            // The part-number selector is visible only to admins or in factory mode, and factory
            // mode also hides the auto-load option.
            if (isAdmin || isFactory)
            {
                partNumberStack.Visibility = Visibility.Visible;
                if (isFactory)
                {
                    rb3.Visibility = Visibility.Collapsed;
                }
            }
        }

        public void SetCombo(string partNumber)
        {
            partNumberCombo.ItemsSource = partNumberList;
            partNumberCombo.DisplayMemberPath = "ModualName";
            // Find returns null when no ModualName equals the trimmed part number, which leaves
            // the combo without a selection.
            if (!string.IsNullOrEmpty(partNumber))
            {
                partNumberCombo.SelectedItem = partNumberList.Find(d => d.ModualName == partNumber.Trim());
            }

            // Setting a selection raises PartNumberCombo_SelectionChanged, which checks rb2 and
            // sets selectPC; checking rb1 afterwards means the dialog still opens with the default
            // option chosen.
            rb1.IsChecked = true;
        }
        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            // Clears the other buttons by name and records the checked one; checking rb2, for
            // example, sets selectIndex to 1 and unchecks rb1 and rb3.
            for (int i = 0; i < radioButtons.Count; i++)
            {
                if (rb.Name != radioButtons[i].Name)
                {
                    radioButtons[i].IsChecked = false;
                }
                else
                    selectIndex = i;
            }
        }
        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            
                // The specific-protocol option needs a combo selection; without one the message is
                // shown and the dialog stays open.
                if (rb2.IsChecked == true && partNumberCombo.SelectedItem == null)
                    MessageBox.Show(this, (string)Application.Current.Resources["UISelectPartNumber"], (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    this.DialogResult = true;
            
        }

        private void PartNumberCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast gives null when the selection is cleared, and any selection change also
            // switches the dialog to the specific-protocol option.
            selectPC = partNumberCombo.SelectedItem as ProtocolClass;
            rb2.IsChecked = true;
        }

        private void PartNumberCombo_KeyUp(object sender, KeyEventArgs e)
        {
            List<ProtocolClass> tempList = new List<ProtocolClass>();
            // The filter is a case-insensitive substring match; typing "ab" keeps a name such as
            // "XAB-1".
            string conditionTxt = partNumberCombo.Text.Trim().ToLower();
            tempList = partNumberList.FindAll(s =>
            {
                return s.ModualName.ToLower().Contains(conditionTxt);
            });
            // Only the displayed source is replaced, and partNumberList keeps every item, so
            // SetCombo restores the full list.
            partNumberCombo.ItemsSource = tempList;
            partNumberCombo.IsDropDownOpen = true;
        }
    }
}
