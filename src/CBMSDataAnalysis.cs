/*
 * Loads a comma- or tab-separated log into a DataTable sorted by the time column, whose name comes
 * from the "UITime" resource. It then offers every column whose header contains "(" as a chartable
 * item and fills a LiveCharts GearedValues series with the last N rows of the chosen column
 * against time. Callers first use LoadDatFile, then UpdateDataChartByType with a count from
 * DataRangeItems and a column name from DataTypeItems. SetProperty raises PropertyChanged so bound
 * views follow the changes. GetInstance hands out one shared instance, though the public
 * constructor still allows others.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Geared;
using LiveCharts.Wpf;
using LiveCharts.Defaults;
using System.Windows;

namespace BatteryStudio
{
    class CBMSDataAnalysis : INotifyPropertyChanged
    {
        #region Singleton
        /// <summary>
        /// Created on first use by GetInstance; locker guards its creation.
        /// </summary>
        private static CBMSDataAnalysis dataAnalysisInstance = null;
        private static readonly object locker = new object();

        #endregion


        #region member var
        /// <summary>
        /// Replaced on every LoadDatFile and read by GetData for charting.
        /// </summary>
        private DataTable loadDt = new DataTable();

        /// <summary>
        /// 从file加载的数据集
        /// </summary>
        public DataTable LoadDt
        {
            get { return loadDt; }
            set { SetProperty(ref loadDt, value, "LoadDt"); }
        }

        /// <summary>
        /// 数据Item类型
        /// </summary>
        private List<string> dataTypeItems = new List<string>();

        /// <summary>
        /// LoadDatFile assigns a fresh list each time it loads data, so SetProperty sees a new
        /// reference and raises the change.
        /// </summary>
        public List<string> DataTypeItems
        {
            get { return dataTypeItems; }
            set { SetProperty(ref dataTypeItems, value, "DataTypeItems"); }
        }

        /// <summary>
        /// 选中的Item
        /// </summary>
        private string typeItem = string.Empty;

        public string TypeItem
        {
            get { return typeItem; }
            set { SetProperty(ref typeItem, value, "TypeItem"); }
        }

        /// <summary>
        /// 数据范围Item,数字表示数据的多少
        /// </summary>
        public Dictionary<string, int> DataRangeItems { get; set; }

        /// <summary>
        /// LiveCharts
        /// </summary>
        public GearedValues<DateTimePoint> ChartValues { get; set; }

        /// <summary>
        /// Axis label formatter that turns a tick count into HH:mm:ss.
        /// </summary>
        public Func<double, string> XFormatter { get; set; }
        #endregion

        #region event
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// Raises PropertyChanged only when the value differs under default equality. Re-assigning
        /// the same list or table instance therefore raises nothing.
        /// </summary>
        protected virtual void SetProperty<T>(ref T item, T value, string VarName)
        {
            if (!EqualityComparer<T>.Default.Equals(item, value))
            {
                item = value;
                OnPropertyChanged(new PropertyChangedEventArgs(VarName));
            }
        }
        #endregion

        private string loadPath;

        public string LoadPath
        {
            get { return loadPath; }
            set { SetProperty(ref loadPath, value, "LoadPath"); }
        }

        /// <summary>
        /// 单例模式CBMSDataAnalysis对象
        /// </summary>
        /// <returns></returns>
        public static CBMSDataAnalysis GetInstance()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both passed the outer test from creating two
            // instances.
            if (dataAnalysisInstance == null)
            {
                lock (locker)
                {
                    if (dataAnalysisInstance == null)
                    {
                        dataAnalysisInstance = new CBMSDataAnalysis();
                    }
                    return dataAnalysisInstance;
                }
            }
            return dataAnalysisInstance;
        }

        public CBMSDataAnalysis()
        {
            XFormatter = val =>
            {
                // The range check keeps the DateTime constructor from throwing on values outside
                // the valid tick range. For example, -1 is labelled "00:00:00".
                if ((long)val <= System.DateTime.MaxValue.Ticks && (long)val >= System.DateTime.MinValue.Ticks)
                {
                    DateTime dt = new DateTime((long)val);
                    return dt.ToString("HH:mm:ss");
                }
                else
                {
                    return "00:00:00";
                }
            };
            ChartValues = new GearedValues<DateTimePoint>();

            // -1 means all rows. UpdateDataChartByType clamps it to the row count.
            this.DataRangeItems = new Dictionary<string, int>();
            this.DataRangeItems.Add("All", -1);
            this.DataRangeItems.Add("Last 100", 100);
            this.DataRangeItems.Add("Last 1000", 1000);
            this.DataRangeItems.Add("Last 2000", 2000);
            this.DataRangeItems.Add("Last 5000", 5000);
            this.DataRangeItems.Add("Last 10000", 10000);
            this.DataRangeItems.Add("Last 20000", 20000);
            this.DataRangeItems.Add("Last 30000", 30000);
            this.DataRangeItems.Add("Last 50000", 50000);
            this.DataRangeItems.Add("Last 100000", 100000);
        }

        /// <summary>
        /// 从文件加载数据
        /// </summary>
        /// <param name="fileName">需要加载的文件</param>
        public void LoadDatFile(string fileName)
        {
            try
            {
                // OpenCSV throws on unreadable files or malformed rows, and the catch below shows
                // the message. When the file has no data rows, LoadDt is still replaced, but
                // LoadPath and DataTypeItems keep their previous values.
                this.LoadDt = OpenCSV(fileName);
                if (this.LoadDt.Rows.Count > 0)
                {
                    this.LoadPath = fileName;
                    //获取出数据项目
                    DataTypeItems = new List<string>();
                    foreach (DataColumn dtColumn in this.LoadDt.Columns)
                    {
                        // Only headers containing "(" become selectable items, such as a
                        // hypothetical "Voltage(mV)". The time column is expected not to qualify.
                        if (dtColumn.ColumnName.Contains("("))
                        {
                            DataTypeItems.Add(dtColumn.ColumnName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 根据数据类型更新数据
        /// </summary>
        /// <param name="rowCount">选择数据范围</param>
        public void UpdateDataChartByType(int rowCount, string columnName = null)
        {
            try
            {
                // -1, or any count at or above the row count, selects every row. For example, 1000
                // requested over 100 rows charts 100. Another negative count makes GetData start
                // past the end, so the chart is left empty.
                if (rowCount == -1 || rowCount >= LoadDt.Rows.Count)
                {
                    rowCount = LoadDt.Rows.Count;
                }
                else if(rowCount == 0)
                {
                    ChartValues.Clear();
                    return;
                }
                // Exceptions from parsing a time or a value are caught below and reported with the
                // CSChartError prefix.
                GetData(columnName, rowCount);
                ChartValues.WithQuality(Quality.Highest);
            }
            catch (Exception e)
            {
                MessageBox.Show((string)Application.Current.Resources["CSChartError"] + e.Message, (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void GetData(string name, int row)
        {
            ChartValues.Clear();
            // 取最后row行，即最近的记录
            for (int i = LoadDt.Rows.Count - row; i < LoadDt.Rows.Count; i++)
            {
                DateTime value = DateTime.Parse(LoadDt.Rows[i][(string)Application.Current.Resources["UITime"]].ToString());
                this.ChartValues.Add(new DateTimePoint(value,
                            Convert.ToDouble(LoadDt.Rows[i][name])));
            }
        }

        /// <summary>
        /// 从csv提取信息并记录
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public DataTable OpenCSV(string filePath)
        {
            // Reads with Encoding.Default and does no quote handling, so a separator inside a
            // field always splits it. The first line becomes the column names, and every later
            // line becomes a row of strings.
            DataTable dt = new DataTable();

            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.Default))
                {
                    //记录每次读取的一行记录
                    string strLine = "";
                    //记录每行记录中的各字段内容
                    string[] aryLine = null;
                    string[] tableHead = null;
                    //标示列数
                    int columnCount = 0;
                    //标示是否是读取的第一行
                    bool IsFirst = true;
                    //逐行读取CSV中的数据
                    while ((strLine = sr.ReadLine()) != null)
                    {
                        if (IsFirst == true)
                        {
                            List<string> list = strLine.Split(new Char[] { ',', '\t' }).ToList();
                            // Dropping empty header entries means a trailing separator, as in
                            // "a,b,", still yields just two columns.
                            list.RemoveAll((string s) => string.IsNullOrEmpty(s));
                            IsFirst = false;
                            tableHead = list.ToArray();
                            columnCount = tableHead.Length;
                            //创建列
                            for (int i = 0; i < columnCount; i++)
                            {
                                // DataColumnCollection.Add throws DuplicateNameException if the
                                // header repeats a name, which aborts the load.
                                DataColumn dc = new DataColumn(tableHead[i]);
                                dt.Columns.Add(dc);
                            }

                        }
                        else
                        {
                            // Data lines keep their empty pieces. A line with fewer fields than
                            // the header throws IndexOutOfRangeException in the loop below, and
                            // extra fields are ignored.
                            aryLine = strLine.Split(new Char[] { ',', '\t' });
                            DataRow dr = dt.NewRow();
                            for (int j = 0; j < columnCount; j++)
                            {
                                dr[j] = aryLine[j];
                            }
                            dt.Rows.Add(dr);
                        }
                    }

                    sr.Close();
                    fs.Close();
                    //排序
                    dt.DefaultView.Sort = dt.Columns[(string)Application.Current.Resources["UITime"]].ColumnName + " ASC";
                    // ToTable copies the rows in sorted order, so later index-based reads such as
                    // GetData see them chronologically.
                    dt = dt.DefaultView.ToTable();
                }
            }

            return dt;
        }

        /// <summary>
        /// 合并两列为datetime类型
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="newColumnName"></param>
        /// <param name="ColumnName1"></param>
        /// <param name="ColumnName2"></param>
        /// <returns></returns>
        public DataTable UniteDataTableColumns(DataTable dt, string newColumnName, string ColumnName1, string ColumnName2)
        {
            // Adds a computed DateTime column from the expression "Col1+' '+Col2", which joins the
            // two columns with a space. The column names go into the expression unbracketed, so
            // they must be valid bare names in DataColumn expression syntax.
            string strExpress = "";
            strExpress = string.Format("{0}+' '+{1}", ColumnName1, ColumnName2);
            Type type = typeof(System.DateTime);
            DataColumn dc = new DataColumn(newColumnName, type, strExpress, MappingType.Attribute);
            dt.Columns.Add(dc);

            return dt;
        }
    }
}
