/*
 * Dialog for the factory settings: the test modes, plus port, baud rate and address for a
 * cell-voltage device and two loads. Loading copies the application settings into the controls. OK
 * writes them all back and saves only if every numeric field converts. Each port list is rebuilt
 * from the system's ports whenever its drop-down opens. The test buttons open a one-off 8N1 port,
 * send one request (ASCII for the cell-voltage device, RTU for the loads) and report success if
 * the exchange raises no exception, closing the port either way.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BatteryStudio.Properties;

namespace BatteryStudio {
    
    
    /// <summary>
    /// FactoryModeWindow
    /// </summary>
    public partial class  FactoryModeWindow: System.Windows.Window {
        
        private int[] baudRateArray = new int[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        
        public FactoryModeWindow() {
            InitializeComponent();
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            Settings settings = Settings.Default;
            factoryCheckModeCheckBox.IsChecked = settings.FactoryCheckMode;
            FactoryModeCheckBox.IsChecked = settings.FactoryMode;
            AutoFactoryCheckBox.IsChecked = settings.AutoStartFactory;
            
            CellVCheckBox.IsChecked = settings.FactoryCellVEnable;
            cellVaddressTxb.Text = settings.FactoryCellVPackAddress.ToString();
            cellVbaudrateComboBox.ItemsSource = baudRateArray;
            // SelectedItem matches list entries by value, so a saved rate not in baudRateArray
            // leaves nothing selected.
            cellVbaudrateComboBox.SelectedItem = settings.FactoryCellVBaudRate;
            
            loadCheckBox1.IsChecked = settings.FactoryLoad1Enable;
            loadcurrertTxb1.Text = settings.FactoryLoad1Current.ToString();
            loadwaitTxb1.Text = settings.FactoryLoad1WaitTime.ToString();
            loadaddressTxb1.Text = settings.FactoryLoad1Address.ToString();
            loadbaudrateComboBox1.ItemsSource = baudRateArray;
            loadbaudrateComboBox1.SelectedItem = settings.FactoryLoad1BaudRate;
            
            loadCheckBox2.IsChecked = settings.FactoryLoad2Enable;
            loadcurrertTxb2.Text = settings.FactoryLoad2Current.ToString();
            loadwaitTxb2.Text = settings.FactoryLoad2WaitTime.ToString();
            loadaddressTxb2.Text = settings.FactoryLoad2Address.ToString();
            loadbaudrateComboBox2.ItemsSource = baudRateArray;
            loadbaudrateComboBox2.SelectedItem = settings.FactoryLoad2BaudRate;
            
            // Called directly so the lists are filled and the saved ports selected before the user
            // opens any drop-down.
            portComboBox0_DropDownOpened(this, null);
            portComboBox1_DropDownOpened(this, null);
            portComboBox2_DropDownOpened(this, null);
        }
        
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Cancels the input when the typed text contains any character other than 0-9.
            Regex nonDigit = new Regex("[^0-9]");
            e.Handled = nonDigit.IsMatch(e.Text);
        }
        
        private void portComboBox0_DropDownOpened(object sender, EventArgs e) {
            FillPortNames(cellVportComboBox, Settings.Default.FactoryCellVPortName);
        }
        
        private void portComboBox1_DropDownOpened(object sender, EventArgs e) {
            FillPortNames(loadportComboBox1, Settings.Default.FactoryLoad1PortName);
        }
        
        private void portComboBox2_DropDownOpened(object sender, EventArgs e) {
            FillPortNames(loadportComboBox2, Settings.Default.FactoryLoad2PortName);
        }
        
        /// <summary>
        /// For example, if the saved port COM3 is absent and COM1 and COM4 exist, COM1 is selected.
        /// With no ports the list is empty and nothing is selected, which the test buttons report
        /// as an error.
        /// </summary>
        private static void FillPortNames(ComboBox portComboBox, string savedPortName) {
            string[] portNames = SerialPort.GetPortNames();
            portComboBox.ItemsSource = portNames;
            if (portNames.Count() > 0) {
                if (portNames.Contains(savedPortName)) {
                    portComboBox.SelectedItem = savedPortName;
                } else {
                    portComboBox.SelectedItem = portNames[0];
                }
            }
        }
        
        private void ShowSelectPortError() {
            MessageBox.Show(this, (string)Application.Current.Resources["UISelectCOM"], (string)Application.Current.Resources["CSError"], MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        
        private void ShowConnectSuccess() {
            MessageBox.Show(this, "连接成功!", (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        
        private void ShowConnectFailure(Exception ex) {
            MessageBox.Show(this, "连接失败\r\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        
        private void TestButton0_Click(object sender, RoutedEventArgs e) {
            if (cellVportComboBox.SelectedItem == null) {
                ShowSelectPortError();
                return;
            }
            
            SerialPort port = new SerialPort();
            try {
                port.PortName = cellVportComboBox.SelectedItem.ToString();
                // With no baud selection, Convert.ToInt32 gives 0. The port rejects that value,
                // and the failure message is shown.
                port.BaudRate = Convert.ToInt32(cellVbaudrateComboBox.SelectedItem);
                port.DataBits = 8;
                port.StopBits = StopBits.One;
                port.Parity = Parity.None;
                // ReadTo below waits at most 500 ms, then throws TimeoutException, which ends up
                // as a connection failure.
                port.ReadTimeout = 500;
                port.Open();
                
                ASCIIDataFrame request = new ASCIIDataFrame(VERClass.VER, ADRClass.ADR, ASCIIModeEnum.None, 79, new ParaInfo[0]);
                // Stale bytes are dropped so that the first line read belongs to this request.
                port.DiscardInBuffer();
                string requestText = request.ToTxdString();
                port.Write(requestText);
                
                string reply = port.ReadTo("\r");
                if (reply != string.Empty) {
                    // ReadTo strips the "\r". It is added back so the reply has the same form as
                    // the sent text for the echo comparison and for Parse.
                    reply += "\r";
                }
                // The device may echo the request before answering.
                if (reply == requestText) {
                    reply = port.ReadTo("\r");
                    if (reply != string.Empty) {
                        reply += "\r";
                    }
                }
                // The result is unused, so the outcome depends only on whether Parse throws.
                ASCIIDataFrame.Parse(reply, false);
                
                ShowConnectSuccess();
                port.Close();
            } catch (Exception ex) {
                // The failure may happen before Open succeeds, so the port is closed only if it is
                // open.
                if (port.IsOpen) {
                    port.Close();
                }
                ShowConnectFailure(ex);
            }
        }
        
        private void TestButton1_Click(object sender, RoutedEventArgs e) {
            TestLoadConnection(loadportComboBox1, loadbaudrateComboBox1, loadaddressTxb1);
        }
        
        private void TestButton2_Click(object sender, RoutedEventArgs e) {
            TestLoadConnection(loadportComboBox2, loadbaudrateComboBox2, loadaddressTxb2);
        }
        
        private void TestLoadConnection(ComboBox portComboBox, ComboBox baudRateComboBox, TextBox addressTextBox) {
            if (portComboBox.SelectedItem == null) {
                ShowSelectPortError();
                return;
            }
            
            SerialPort port = new SerialPort();
            try {
                port.PortName = portComboBox.SelectedItem.ToString();
                port.BaudRate = Convert.ToInt32(baudRateComboBox.SelectedItem);
                port.DataBits = 8;
                port.StopBits = StopBits.One;
                port.Parity = Parity.None;
                // No ReadTimeout is set because the reply is collected after a fixed wait, not by
                // a blocking read.
                port.Open();
                
                // Convert.ToByte throws for empty text or values over 255, and that is reported as
                // a connection failure.
                RTUDataFrame request = new RTUDataFrame(Convert.ToByte(addressTextBox.Text), RTUCommandClass.ReadKPCommand, 768, 0, new SendParaInfo[0]);
                port.DiscardInBuffer();
                byte[] requestBytes = request.GetSendByteArray();
                port.Write(requestBytes, 0, requestBytes.Length);
                
                Thread.Sleep(500);
                // Reads exactly the bytes that arrived during the 500 ms wait, so only they are
                // checked.
                byte[] reply = new byte[port.BytesToRead];
                port.Read(reply, 0, reply.Length);
                // Success is shown unless RTUDataFrame.RTUFormat throws on this reply.
                RTUDataFrame.RTUFormat(reply, request);
                
                ShowConnectSuccess();
                port.Close();
            } catch (Exception ex) {
                if (port.IsOpen) {
                    port.Close();
                }
                ShowConnectFailure(ex);
            }
        }
        
        private void TimeHistorySet_Click(object sender, RoutedEventArgs e) {
            FactoryCheckSettings settingsWindow = new FactoryCheckSettings { Owner = this };
            settingsWindow.ShowDialog();
        }
        
        private void FactoryCheckModeCheckBox_Click(object sender, RoutedEventArgs e) {
            // The settings dialog opens only when the box becomes checked, not when it is cleared.
            if (factoryCheckModeCheckBox.IsChecked.Value) {
                TimeHistorySet_Click(this, null);
            }
        }
        
        private void OkButton_Click(object sender, RoutedEventArgs e) {
            try {
                Settings settings = Settings.Default;
                settings.FactoryCheckMode = factoryCheckModeCheckBox.IsChecked == true;
                settings.FactoryMode = FactoryModeCheckBox.IsChecked == true;
                settings.AutoStartFactory = AutoFactoryCheckBox.IsChecked == true;
                
                settings.FactoryCellVEnable = CellVCheckBox.IsChecked == true;
                // Convert.ToInt32 throws FormatException for empty or non-numeric text. The catch
                // below then shows the message, Save is not reached and the dialog stays open.
                settings.FactoryCellVPackAddress = Convert.ToInt32(cellVaddressTxb.Text);
                settings.FactoryCellVBaudRate = Convert.ToInt32(cellVbaudrateComboBox.SelectedItem);
                // Convert.ToString of a null selection gives an empty string, so no chosen port is
                // stored as "".
                settings.FactoryCellVPortName = Convert.ToString(cellVportComboBox.SelectedItem);
                
                settings.FactoryLoad1Enable = loadCheckBox1.IsChecked == true;
                settings.FactoryLoad1Current = Convert.ToInt32(loadcurrertTxb1.Text);
                settings.FactoryLoad1WaitTime = Convert.ToInt32(loadwaitTxb1.Text);
                settings.FactoryLoad1Address = Convert.ToInt32(loadaddressTxb1.Text);
                settings.FactoryLoad1BaudRate = Convert.ToInt32(loadbaudrateComboBox1.SelectedItem);
                settings.FactoryLoad1PortName = Convert.ToString(loadportComboBox1.SelectedItem);
                
                settings.FactoryLoad2Enable = loadCheckBox2.IsChecked == true;
                settings.FactoryLoad2Current = Convert.ToInt32(loadcurrertTxb2.Text);
                settings.FactoryLoad2WaitTime = Convert.ToInt32(loadwaitTxb2.Text);
                settings.FactoryLoad2Address = Convert.ToInt32(loadaddressTxb2.Text);
                settings.FactoryLoad2BaudRate = Convert.ToInt32(loadbaudrateComboBox2.SelectedItem);
                settings.FactoryLoad2PortName = Convert.ToString(loadportComboBox2.SelectedItem);
                
                settings.Save();
                // Closes the modal window so that its ShowDialog returns true.
                DialogResult = true;
            } catch (Exception ex) {
                MessageBox.Show(this, ex.Message, (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        private void cancellButton_Click(object sender, RoutedEventArgs e) {
            // Closes without setting DialogResult, so ShowDialog returns false and nothing is
            // saved here.
            Close();
        }
    }
}
