/*
 * Shows extended information as one collapsed Expander per dictionary key, each holding a
 * read-only grid of VarName/VarValue rows, and asks for refreshed data through requestSendEvent.
 * Window_Loaded builds both timers, so studioCtrl must be set before the window loads, and wheel
 * events only work after that. A wheel event over a grid disables it and restarts a 50 ms timer
 * that re-enables every grid. Each RefreshTime tick raises requestSendEvent with a request frame
 * for the displayed pack while the link is on. Closing the window invokes commandRequest.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace BatteryStudio
{
    /// <summary>
    /// ExtendInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExtendInfoWindow : Window
    {
        /// <summary>
        /// Invoked when the window closes, if set.
        /// </summary>
        public Action commandRequest;
        DispatcherTimer scrollTimer;
        /// <summary>
        /// Created on load but not started here; starting and stopping it is left to the owner.
        /// </summary>
        public DispatcherTimer RefreshTime;
        public StudioCtrl studioCtrl;

        /// <summary>
        /// Dictionary order sets the order of the expanders in stackMain, and each list becomes the
        /// grid's ItemsSource directly.
        /// </summary>
        public ExtendInfoWindow(Dictionary<string, List<ExtendVar>> extendInfoDic)
        {
            InitializeComponent();

            foreach (var item in extendInfoDic)
            {
                Expander expander = new Expander();
                expander.Header = new TextBlock() { Text = item.Key, FontSize = 14, FontWeight = FontWeights.Bold, };

                DataGrid dataGrid = new DataGrid
                {
                    IsReadOnly = true,
                    CanUserSortColumns = false,
                    Style = Application.Current.Resources["dataGridStyle1"] as Style,
                    RowStyle = Application.Current.Resources["DataGridRowParaStyle"] as Style,
                    Columns =
                                {
                                    new DataGridTextColumn
                                    {
                                        // Header texts and styles come from application resources,
                                        // so a missing key yields a null header or style.
                                        Header = Application.Current.Resources["UIName"] as string,
                                        Width = new DataGridLength(2, DataGridLengthUnitType.Star),
                                        HeaderStyle= Application.Current.Resources["ColumnHeaderStyle1"] as Style,
                                        ElementStyle= Application.Current.Resources["TextColumnItemStyle1"] as Style,
                                        Binding = new Binding
                                        {
                                            Path = new PropertyPath("VarName")
                                        }
                                    },
                                    new DataGridTextColumn
                                    {
                                        Header = Application.Current.Resources["UIValue"] as string,
                                        Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                                        HeaderStyle= Application.Current.Resources["ColumnHeaderStyle1"] as Style,
                                        ElementStyle= Application.Current.Resources["TextColumnItemStyle1"] as Style,
                                        Binding = new Binding
                                        {
                                            Path = new PropertyPath("VarValue")
                                        }
                                    },
                                },
                    ItemsSource = item.Value,
                };
                dataGrid.PreviewMouseWheel += DataGrid_PreviewMouseWheel;
                expander.Content = dataGrid;
                expander.Margin = new Thickness(3);
                expander.IsExpanded = true;
                // Every group starts hidden even though it is expanded, so nothing shows until
                // something else sets Visibility.
                expander.Visibility = Visibility.Collapsed;
                stackMain.Children.Add(expander);
            }
        }

        /// <summary>
        /// FreshDuty feeds the seconds argument of the TimeSpan, so a FreshDuty of 2 gives a
        /// refresh every 2 seconds.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            scrollTimer = new DispatcherTimer();
            scrollTimer.Tick += ScrollTimer_Tick;
            scrollTimer.Interval = TimeSpan.FromMilliseconds(50);

            RefreshTime = new DispatcherTimer();
            RefreshTime.Tick += RefreshTime_Tick;
            RefreshTime.Interval = new TimeSpan(0, 0, 0, studioCtrl.FreshDuty);
        }

        /// <summary>
        /// Stops itself so it fires once per burst, then re-enables all grids in stackMain, not
        /// only the one that was scrolled.
        /// </summary>
        private void ScrollTimer_Tick(object sender, EventArgs e)
        {
            var timer = sender as DispatcherTimer;
            timer.Stop();

            foreach (var item in stackMain.Children)
            {
                if (item is Expander)
                {
                    Expander expander = (Expander)item;
                    if (expander.Content is DataGrid)
                    {
                        var dataGrid = expander.Content as DataGrid;
                        dataGrid.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Disables the grid while the wheel turns; stopping and then starting the timer restarts
        /// the 50 ms delay, so the grids are re-enabled only 50 ms after the last wheel event.
        /// </summary>
        private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            dataGrid.IsEnabled = false;

            scrollTimer.Stop();
            scrollTimer.Start();
        }

        private void RefreshTime_Tick(object sender, EventArgs e)
        {
            // No request is raised while the link is off.
            if (studioCtrl.LinkOn == true)
            {
                requestSendEvent(this, new RequestSendEventArgs(GetExtendInfoFrame(studioCtrl.CurDispPackIndex, studioCtrl.RemoteProtocolVer, studioCtrl.ASCIIProtocolMode)));
            }
        }

        public event infoevent requestSendEvent;
        /// <summary>
        /// Builds a request carrying one parameter byte that holds the pack number; the pack is
        /// also passed to the frame constructor. Its comment joins two resource strings and appends
        /// the pack, so pack 3 gives the joined text followed by "(Pack#3)".
        /// </summary>
        public static ASCIIDataFrame GetExtendInfoFrame(byte pack, byte ver, ASCIIModeEnum asciiMode)
        {
            ParaInfo[] paras = new ParaInfo[] { new ParaInfo { ByteNum = 1, Value = pack }, };
            ASCIIDataFrame frame = new ASCIIDataFrame(ver, pack, asciiMode, 250, paras);
            frame.Comment = string.Format((Application.Current.Resources["CSAcquire"] as string) + (Application.Current.Resources["UIExtendInfo"] as string) + "(Pack#{0})", pack);
            return frame;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            commandRequest?.Invoke();
        }
    }
}
