/*
 * Shows extended parameters as one collapsible, checkable table per group and builds the frames
 * that read them from or write them to a device pack. Before the control loads, the host must set
 * studioCtrl and ExtendParaDicU. The UI is built once from that dictionary, and its bindings let
 * the grids edit the same ExtendVar objects in place. The read and write commands build an
 * ASCIIDataFrame from studioCtrl's current pack, protocol version and ASCII mode. They pass the
 * frame out through requestSendEvent, then raise openPromptDialogEvent with the frame's Comment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Threading;

namespace BatteryStudio
{
    /// <summary>
    /// ExtendParaUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ExtendParaUserControl : UserControl
    {
        public StudioCtrl studioCtrl;
        /// <summary>
        /// Each key gives a group's display name (StrValue) and enable flag (BoolValue), and its
        /// list holds that group's variables. SetExtendParaFrame walks this dictionary twice and
        /// relies on both passes seeing the groups in the same order.
        /// </summary>
        public Dictionary<BoolStringClass, List<ExtendVar>> ExtendParaDicU;
        /// <summary>
        /// Debounce timer shared by every grid: each wheel event restarts it, and its tick
        /// re-enables the grids.
        /// </summary>
        private DispatcherTimer scrollTimer;

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, so this flag stops the
        /// expanders from being added a second time.
        /// </summary>
        public bool HasLoaded = false;
        public ExtendParaUserControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (HasLoaded) return;
            // HasLoaded is not set on this path, so a later Loaded event tries again once the
            // dictionary is assigned.
            if (ExtendParaDicU == null) return;
            scrollTimer = new DispatcherTimer();
            scrollTimer.Tick += ScrollTimer_Tick;
            scrollTimer.Interval = TimeSpan.FromMilliseconds(50);
            foreach (var item in ExtendParaDicU)
            {
                Expander expander = new Expander();
                CheckBox checkBox = new CheckBox { Content = item.Key.StrValue, FontSize = 14, FontWeight = FontWeights.Bold };
                expander.Header = checkBox;               
                // Visibility depends on both studioCtrl.Administor and the group's BoolValue,
                // combined by FlagToIsEnableConverter with the "oneTrueVisible" parameter.
                MultiBinding multiBinding = new MultiBinding();
                multiBinding.Bindings.Add(new Binding("Administor") { Source = studioCtrl });
                multiBinding.Bindings.Add(new Binding("BoolValue") { Source = item.Key });
                multiBinding.Converter = new FlagToIsEnableConverter();
                multiBinding.ConverterParameter = "oneTrueVisible";
                expander.SetBinding(UserControl.VisibilityProperty, multiBinding);     
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("BoolValue") { Source = item.Key });
                expander.Header = checkBox;
                DataGrid dataGrid = new DataGrid
                {
                    CanUserSortColumns = false,
                    CanUserAddRows = false,
                    CanUserDeleteRows = false,
                    Style = (Style)Application.Current.Resources["dataGridStyle1"],
                    RowStyle = (Style)Application.Current.Resources["DataGridRowParaStyle"]
                };
                dataGrid.PreviewMouseWheel += DataGrid_PreviewMouseWheel;
                dataGrid.MouseDoubleClick += DataGrid_MouseDoubleClick;
                // The grid is read-only whenever studioCtrl.Login is false; the group checkbox on
                // the next line is enabled only while Login is true.
                dataGrid.SetBinding(DataGrid.IsReadOnlyProperty, new Binding("Login") { Source = studioCtrl, Converter = new ReverseConverter() });
                checkBox.SetBinding(CheckBox.IsEnabledProperty, new Binding("Login") { Source = studioCtrl });
                dataGrid.Columns.Add(new DataGridTextColumn
                {
                    Header = (string)Application.Current.Resources["UIName"],
                    Binding = new Binding("VarName"),
                    Width = new DataGridLength(2, DataGridLengthUnitType.Star),
                    IsReadOnly = true,
                    HeaderStyle = (Style)Application.Current.Resources["ColumnHeaderStyle1"],
                    ElementStyle = (Style)Application.Current.Resources["TextColumnItemStyle1"]
                });
                dataGrid.Columns.Add(new DataGridTextColumn
                {
                    Header = (string)Application.Current.Resources["UIValue"],
                    Binding = new Binding("VarValue") { Mode = BindingMode.TwoWay },
                    Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                    HeaderStyle = (Style)Application.Current.Resources["ColumnHeaderStyle1"],
                    ElementStyle = (Style)Application.Current.Resources["TextColumnItemStyle1"]
                });
                // The grid shows the dictionary's own list, not a copy.
                dataGrid.ItemsSource = item.Value;
                expander.Content = dataGrid;
                expander.Margin = new Thickness(3);
                expander.IsExpanded = true;
                stackMain.Children.Add(expander);
            }
            HasLoaded = true;
        }

        private void ScrollTimer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            foreach (var item in stackMain.Children)
            {
                if (item is Expander)
                {
                    Expander expander = (Expander)item;
                    if (expander.Content is DataGrid)
                    {
                        DataGrid dataGrid = (expander.Content as DataGrid);
                        dataGrid.IsEnabled = true;
                    }
                }
            }
        }

        private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            // The grid stays disabled until 50 ms after the last wheel event, because each event
            // stops and restarts the timer.
            dataGrid.IsEnabled = false;
            scrollTimer.Stop();
            scrollTimer.Start();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click anywhere on a grid hands off to studioCtrl's login check.
            studioCtrl.CheckLogin(null);
        }

        private void DownLoadAllExtendPara_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Both transfer commands are available only while studioCtrl reports LinkOn; they are
            // disabled before studioCtrl is assigned.
            if (studioCtrl != null)
                e.CanExecute = studioCtrl.LinkOn;
            else e.CanExecute = false;
        }

        private void DownLoadAllExtendPara_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var frame = SetExtendParaFrame(studioCtrl.CurDispPackIndex, studioCtrl.RemoteProtocolVer, studioCtrl.ASCIIProtocolMode, ExtendParaDicU);
            // SetExtendParaFrame returns null after it has already shown an error box, so nothing
            // is sent in that case.
            if ((requestSendEvent != null) && (frame != null))
            {
                requestSendEvent(this, new RequestSendEventArgs(frame));
                openPromptDialogEvent(frame.Comment, null);
            }
        }

        private void UpLoadAllExtendPara_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (studioCtrl != null)
                e.CanExecute = studioCtrl.LinkOn;
            else e.CanExecute = false;
        }

        public void UpLoadAllExtendPara_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ReadAllExtendPara();
        }
        /// <summary>
        /// Callers that read in the background can pass false to send the request without the
        /// prompt dialog.
        /// </summary>
        public void ReadAllExtendPara(bool isShowDialog = true)
        {
            if (requestSendEvent != null)
            {
                var frame = GetExtendParaFrame(studioCtrl.CurDispPackIndex, studioCtrl.RemoteProtocolVer, studioCtrl.ASCIIProtocolMode);
                requestSendEvent(this, new RequestSendEventArgs(frame));
                if (isShowDialog)
                {
                    openPromptDialogEvent(frame.Comment, null);
                }
            }
        }
        /// <summary>
        /// Read request: command 0xFB carries a single one-byte parameter, the pack number, and its
        /// Comment names that pack.
        /// </summary>
        public static ASCIIDataFrame GetExtendParaFrame(byte pack, byte ver, ASCIIModeEnum asciiMode)
        {
            ParaInfo t = new ParaInfo { ByteNum = 0x01, Value = pack };
            ASCIIDataFrame frame = new ASCIIDataFrame(ver, pack, asciiMode, 0xFB, new[] { t });
            frame.Comment = string.Format((string)Application.Current.Resources["CSAcquire"] + (string)Application.Current.Resources["UIExtendPara"] + "(Pack#{0})", pack);
            return frame;
        }
        /// <summary>
        /// Write request layout (command 0xFC): a pack byte, then a 16-bit mask of enabled groups,
        /// then a 16-bit zero field, then for each group a length byte followed by its variables'
        /// bytes. Example: group A is enabled with 2-byte and 4-byte vars, and group B is disabled
        /// with one 1-byte var. The section bytes are then [6, six bytes, 1, one byte], 9 in total.
        /// That gives 12 parameters, with mask 0b01.
        /// </summary>
        public static ASCIIDataFrame SetExtendParaFrame(byte pack, byte ver, ASCIIModeEnum asciiMode, Dictionary<BoolStringClass, List<ExtendVar>> extendParaDic)
        {
            try
            {
                List<byte> sectionBytes = new List<byte>();
                foreach (var group in extendParaDic)
                {
                    // The length byte is the sum of VarByteNum truncated to a byte, written ahead
                    // of that group's data.
                    sectionBytes.Add((byte)group.Value.Sum(d => d.VarByteNum));
                    foreach (var item in group.Value)
                    {
                        sectionBytes.AddRange(item.GetBytesValue());
                    }
                }
                // The three extra slots hold the pack byte, the enable mask and the zero field
                // that come before the section bytes.
                ParaInfo[] paras = new ParaInfo[sectionBytes.Count + 3];
                paras[0] = new ParaInfo { ByteNum = 1, Value = pack };
                paras[1] = new ParaInfo { ByteNum = 2, Value = 0 };
                int i = 0;
                foreach (var group in extendParaDic)
                {
                    // Bit i of the mask is the BoolValue of the i-th group, counted in the same
                    // order the sections were written.
                    paras[1].Value |= (group.Key.BoolValue ? 1 : 0) << i;
                    i++;
                }
                paras[2] = new ParaInfo { ByteNum = 2, Value = 0 };
                for (int j = 0; j < sectionBytes.Count; j++)
                {
                    paras[j + 3] = new ParaInfo { ByteNum = 1, Value = sectionBytes[j] };
                }
                ASCIIDataFrame frame = new ASCIIDataFrame(ver, pack, asciiMode, 0xFC, paras);
                frame.Comment = (string)Application.Current.Resources["CSSet"] + (string)Application.Current.Resources["UIExtendPara"];
                return frame;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }
        /// <summary>
        /// Raised with each built frame so the host can transmit it.
        /// </summary>
        public event infoevent requestSendEvent;
        public event OpenPromptDialogEvent openPromptDialogEvent;
    }
}
