/*
 * Displays the rows of realRecordDataTable in a DataGrid and lets the user start or stop
 * recording, clear the table and export it. Callers must set studioCtrl, realRecordDataDefList and
 * realRecordDataTable before the window loads, because Window_Loaded builds the grid columns from
 * the list and binds the table. The table holds six fixed columns (number, pack, date, time, mode,
 * alarm), followed by one float column per DigitVar in list order. The grid bindings and the
 * export both depend on that layout. Closing the window raises commandRequest with "Closed".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Data;
using System.IO;
using Microsoft.Win32;

namespace BatteryStudio
{
    /// <summary>
    /// Interaction logic for RealTimeRecordDialog.xaml
    /// </summary>
    public partial class RealTimeRecordDialog : Window
    {
        public delegate void infoevent(object sender, string cmdType);
        public event infoevent commandRequest;

        /// <summary>
        /// Shared with the caller: the dialog toggles DigitReocrding, sets DigitRecordSyncFileName,
        /// reads PacksScanFlag, and acts as the data context for mainGrid.
        /// </summary>
        public StudioCtrl studioCtrl;

        /// <summary>
        /// Holds one entry per value column after the six fixed ones, and its order must match the
        /// table's columns from index 6 onward.
        /// </summary>
        public List<DigitVar> realRecordDataDefList;
        public DataTable realRecordDataTable;

        public RealTimeRecordDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The columns are built before ItemsSource is set. Each call appends a full set of
            // columns, so this must run only once per window.
            InitializeDataGrid();

            this.recordDataGrid.ItemsSource = realRecordDataTable.DefaultView;
            mainGrid.DataContext = studioCtrl;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // This is raised on every close path, including exitButton and the window's own close
            // button.
            if (commandRequest != null)
                commandRequest(this, "Closed");
        }

        private void exitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            realRecordDataTable.Rows.Clear();
            // Resets the count kept by studioCtrl together with the emptied table.
            studioCtrl.DigitRecordCount = 0;
        }

        private void startStopButton_Click(object sender, RoutedEventArgs e)
        {
            Button startStopButton = sender as Button;

            // The mode is read from the button caption by comparing it with the localized CSStart
            // text, so the caption itself holds the start/stop state.
            if (startStopButton.Content as string == (string)Application.Current.Resources["CSStart"])
            {
                try
                {
                    // The path is relative to the working directory, and CreateDirectory does
                    // nothing if the folder already exists.
                    Directory.CreateDirectory("RealTimeRecord");

                    string fileNameHead;
                    // Every per-pack file shares this head, e.g. a start at 14:05 gives
                    // RealTimeRecord\yyyyMMdd_1405 followed by _Pack_N.xls.
                    fileNameHead = String.Format("RealTimeRecord\\{0:yyyyMMdd_HHmm}", System.DateTime.Now);
                    studioCtrl.DigitRecordSyncFileName = fileNameHead;

                    StringBuilder strBldr = new StringBuilder();
                    string ColumnChar = "\t";
                    string RowChar = "\r\n";
                    foreach (DataColumn col in realRecordDataTable.Columns)
                    {
                        // Skips the first (number) column, so these header files list every other
                        // caption, tab separated.
                        if (col != realRecordDataTable.Columns[0])
                        {
                            strBldr.Append(col.Caption);
                            strBldr.Append(ColumnChar);
                        }
                    }
                    strBldr.Append(RowChar);

                    for (int i = 0; i < 16; i++)
                    {
                        // Bits 0 to 15 of PacksScanFlag select the packs, numbered from 1 in file
                        // names. A flag of 0x5 sets bits 0 and 2 and writes _Pack_1.xls and
                        // _Pack_3.xls, overwriting any files of the same name.
                        if (0 != (studioCtrl.PacksScanFlag & (1 << i)))
                        {
                            string fileName = String.Format("{0}_Pack_{1}.xls", fileNameHead, i + 1);
                            File.WriteAllText(fileName, strBldr.ToString(), Encoding.Default);
                        }
                    }

                }
                catch (Exception ecp)
                {
                    string message = (string)Application.Current.Resources["CSCreateFailed"] + ecp.Message;
                    MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Runs after the try/catch, so recording is switched on whether or not the header
                // files were written.
                studioCtrl.DigitReocrding = true;
                startStopButton.Content = Application.Current.Resources["CSStop"];
            }
            else
            {
                studioCtrl.DigitReocrding = false;
                startStopButton.Content = Application.Current.Resources["CSStart"];
            }
        }

        /// <summary>
        /// Every binding path is a column name, because the grid binds DataRowView properties by
        /// name. The five localized resource strings and "Pack#" must therefore equal the
        /// DataTable's column names, and each DigitVar.VarName must name its value column.
        /// </summary>
        private void InitializeDataGrid()
        {
            // text column style
            Style textColumnElementStyle = (Style)this.FindResource("textColumnElementStyle");
            Style columnHeaderStyle = (Style)this.FindResource("columnHeaderStyle");

            // 1
            DataGridTextColumn col = new DataGridTextColumn();
            col.Header = (string)Application.Current.Resources["UINumber"];
            if (textColumnElementStyle != null)
                col.ElementStyle = textColumnElementStyle;
            if (columnHeaderStyle != null)
                col.HeaderStyle = columnHeaderStyle;
            Binding bind = new Binding();
            bind.Path = new PropertyPath((string)Application.Current.Resources["UINumber"]);
            col.Binding = bind;
            this.recordDataGrid.Columns.Add(col);

            // 2
            col = new DataGridTextColumn();
            col.Header = "Pack#";
            if (textColumnElementStyle != null)
                col.ElementStyle = textColumnElementStyle;
            if (columnHeaderStyle != null)
                col.HeaderStyle = columnHeaderStyle;
            bind = new Binding();
            bind.Path = new PropertyPath("Pack#");
            col.Binding = bind;
            recordDataGrid.Columns.Add(col);
            // 3
            col = new DataGridTextColumn();
            col.Header = (string)Application.Current.Resources["CSDate"];
            if (textColumnElementStyle != null)
                col.ElementStyle = textColumnElementStyle;
            if (columnHeaderStyle != null)
                col.HeaderStyle = columnHeaderStyle;
            bind = new Binding();
            bind.Path = new PropertyPath((string)Application.Current.Resources["CSDate"]);
            // Date and time come from separate DateTime columns, and each shows only its own part.
            bind.StringFormat = " {0:yyyy-MM-dd} ";
            col.Binding = bind;
            this.recordDataGrid.Columns.Add(col);

            // 4
            col = new DataGridTextColumn();
            col.Header = (string)Application.Current.Resources["UITime"];
            if (textColumnElementStyle != null)
                col.ElementStyle = textColumnElementStyle;
            if (columnHeaderStyle != null)
                col.HeaderStyle = columnHeaderStyle;
            bind = new Binding();
            bind.Path = new PropertyPath((string)Application.Current.Resources["UITime"]);
            bind.StringFormat = " {0:HH:mm:ss} ";
            col.Binding = bind;
            this.recordDataGrid.Columns.Add(col);
            // 5
            col = new DataGridTextColumn();
            col.Header = (string)Application.Current.Resources["UIMode"];
            if (textColumnElementStyle != null)
                col.ElementStyle = textColumnElementStyle;
            if (columnHeaderStyle != null)
                col.HeaderStyle = columnHeaderStyle;
            bind = new Binding();
            bind.Path = new PropertyPath((string)Application.Current.Resources["UIMode"]);
            bind.StringFormat = " {0} ";
            col.Binding = bind;
            recordDataGrid.Columns.Add(col);
            // 6
            col = new DataGridTextColumn();
            col.Header = (string)Application.Current.Resources["CSAlarm"];
            if (textColumnElementStyle != null)
                col.ElementStyle = textColumnElementStyle;
            if (columnHeaderStyle != null)
                col.HeaderStyle = columnHeaderStyle;
            col.Width = DataGridLength.SizeToHeader;
            bind = new Binding();
            bind.Path = new PropertyPath((string)Application.Current.Resources["CSAlarm"]);
            bind.StringFormat = " {0} ";
            col.Binding = bind;
            recordDataGrid.Columns.Add(col);
            foreach (DigitVar digitVar in realRecordDataDefList)
            {
                col = new DataGridTextColumn();
                col.Header = digitVar.VarName;
                col.ElementStyle = textColumnElementStyle;
                if (textColumnElementStyle != null)
                    col.ElementStyle = textColumnElementStyle;
                if (columnHeaderStyle != null)
                    col.HeaderStyle = columnHeaderStyle;
                bind = new Binding();
                bind.Path = new PropertyPath(digitVar.VarName);
                // The number of decimal places follows the variable's scale, and its unit is
                // appended to the shown text.
                bind.StringFormat = GetStringFormat(digitVar.VarScale, digitVar.VarUnit);
                col.Binding = bind;
                recordDataGrid.Columns.Add(col);
            }
        }

        /// <summary>
        /// Maps a scale to a composite format string for one value: scale 0.01f with unit V gives "
        /// {0:F2} V ", so 3.456f shows as " 3.46 V ". The comparison is exact float equality, so
        /// only these three scales give decimals; any other, such as 1 or 0.5, gives none.
        /// </summary>
        public static string GetStringFormat(float scale, string unitName)
        {
            string strBind;
            if (scale == 0.001f)
                strBind = " {0:F3} ";
            else if (scale == 0.01f)
                strBind = " {0:F2} ";
            else if (scale == 0.1f)
                strBind = " {0:F1} ";
            else strBind = " {0:F0} ";
            strBind += unitName + " ";

            return strBind;
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "xls files (*.xls)|*.xls|All files (*.*)|*.*";
            // The default name is the localized CSPacketData text plus a minute timestamp, and
            // FilterIndex 1 preselects the xls filter.
            saveFileDialog.FileName = String.Format((string)Application.Current.Resources["CSPacketData"] + " {0:yyyyMMdd_HHmm}", System.DateTime.Now);

            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;

            // ShowDialog returns a nullable bool, so nothing is written unless the user confirms.
            if (saveFileDialog.ShowDialog() == true)
            {
                // The output is tab-separated text under an xls extension, written in
                // Encoding.Default like the header files.
                StringBuilder strBldr = recordDataTableToCSV("\t", "\r\n");

                File.WriteAllText(saveFileDialog.FileName, strBldr.ToString(), Encoding.Default);
            }

        }

        /// <summary>
        /// The header lists every column caption, including the number column, and the rows follow
        /// grouped by pack. The outer loop scans the whole table once for each pack value from 0 to
        /// 15, keeping table order within a pack. Rows whose pack value falls outside 0..15 are not
        /// written.
        /// </summary>
        StringBuilder recordDataTableToCSV(String p_ColumnChar, String p_RowChar)
        {
            StringBuilder strBldr = new StringBuilder();

            foreach (DataColumn col in realRecordDataTable.Columns)
            {
                strBldr.Append(col.Caption);
                strBldr.Append(p_ColumnChar);
            }
            strBldr.Append(p_RowChar);

            for (int Pack = 0; Pack < 16; Pack++)
            {
                foreach (DataRow row in realRecordDataTable.Rows)
                {
                    object[] arrColumnValue = row.ItemArray;
                    // The unboxing casts require columns 0 and 1 to hold int, columns 2 and 3
                    // DateTime, and each value column float; any other stored type throws
                    // InvalidCastException.
                    if ((int)arrColumnValue[1] == Pack)
                    {
                        strBldr.Append((int)arrColumnValue[0]);
                        strBldr.Append(p_ColumnChar);
                        strBldr.Append((int)arrColumnValue[1]);
                        strBldr.Append(p_ColumnChar);
                        strBldr.AppendFormat("{0:yyyy-MM-dd}", (System.DateTime)arrColumnValue[2]);
                        strBldr.Append(p_ColumnChar);
                        strBldr.AppendFormat("{0:HH:mm:ss}", (System.DateTime)arrColumnValue[3]);
                        strBldr.Append(p_ColumnChar);
                        // Mode and alarm are written with their default ToString text.
                        strBldr.Append(arrColumnValue[4]);
                        strBldr.Append(p_ColumnChar);
                        strBldr.Append(arrColumnValue[5]);
                        strBldr.Append(p_ColumnChar);
                        // The value columns start after the six fixed ones and advance in step
                        // with realRecordDataDefList.
                        int colValueIndex = 6;
                        foreach (DigitVar digitVar in realRecordDataDefList)
                        {
                            float Value = (float)arrColumnValue[colValueIndex];
                            colValueIndex++;
                            string strBind = GetStringFormat(digitVar.VarScale, digitVar.VarUnit);
                            // Uses the same scale-based format as the grid, so the exported text
                            // matches the display, unit included.
                            strBldr.AppendFormat(strBind, Value);
                            strBldr.Append(p_ColumnChar);
                        }
                        strBldr.Append(p_RowChar);
                    }
                }
            }
            return strBldr;
        }
    }
}
