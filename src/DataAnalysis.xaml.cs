/*
 * Charts columns from a data file loaded through the CBMSDataAnalysis object, which is also the
 * window's DataContext for bindings. Loading a file fills the data-type list and draws the chart
 * at once. Changing either the type or the range draws it again by passing the range tag and the
 * type name to UpdateDataChartByType. Closing the window clears MainWindow.daWindow.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BatteryStudio
{
    /// <summary>
    /// DataAnalysis.xaml 的交互逻辑
    /// </summary>
    public partial class DataAnalysis : Window
    {
        private CBMSDataAnalysis dataAnalysis = CBMSDataAnalysis.GetInstance();
        public DataAnalysis()
        {
            InitializeComponent();
            this.DataContext = dataAnalysis;
            // Selects the first range item, whose Tag is -1 (all rows).
            DataRangeC.SelectedIndex = 0;
        }

        private void LoadAnalysis_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();
            op.DefaultExt = "*.xls";
            op.Filter = "Excel Files|*.xls|csv Files|*.csv";
            bool? result = op.ShowDialog();
            if (result == true)
            {
                // The type list is filled only after LoadDatFile, because DataTypeItems comes from
                // the file just read.
                dataAnalysis.LoadDatFile(op.FileName);
                DataTypeC.ItemsSource = dataAnalysis.DataTypeItems;
                // The handler is called directly with a null event argument, which it never reads.
                // This draws the chart for the current selection straight away.
                DataTypeC_SelectionChanged(this, null);
            }
        }

        private void btn_ResetZoom_Click(object sender, RoutedEventArgs e)
        {
            // NaN for both limits removes the zoomed bounds, so the axis spans the data again.
            X.MaxValue = double.NaN;
            X.MinValue = double.NaN;
        }

        private void ClearChart_Click(object sender, RoutedEventArgs e)
        {
            dataAnalysis.UpdateDataChartByType(0, null);
        }

        private void DataTypeC_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataTypeC.SelectedItem != null)
            {
                LineSeries.Title = DataTypeC.SelectedItem.ToString();
                Y.Title = DataTypeC.SelectedItem.ToString();
                // SelectedValue is the item's Tag string, e.g. "1000" becomes 1000; -1 is the whole
                // set.
                dataAnalysis.UpdateDataChartByType(Convert.ToInt32(DataRangeC.SelectedValue), DataTypeC.SelectedItem.ToString());
            }
        }

        private void DataRangeC_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before a file is loaded, no type is selected, so a range change draws nothing.
            if (DataTypeC.SelectedItem != null)
            {
                dataAnalysis.UpdateDataChartByType(Convert.ToInt32(DataRangeC.SelectedValue), DataTypeC.SelectedItem.ToString());
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (MainWindow.daWindow != null)
                MainWindow.daWindow = null;
        }

    }
}
