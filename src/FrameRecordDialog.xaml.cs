/*
 * A WPF window lists request and response frame records and lets the user clear them or export
 * them to CSV. The owner must set recordframeList and studioCtrl before the window loads, because
 * Window_Loaded binds both once. The list is the owner's own collection object, so clearing it
 * here also empties it for the owner. Closing the window raises requestClose. CommunicationRecord
 * holds four texts and an error flag, and raises PropertyChanged on every set so bound views can
 * refresh.
 */
namespace BatteryStudio
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// FrameRecordDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FrameRecordDialog : Window
    {
        /// <summary>
        /// Raised from Window_Closed after the window has closed, whether it was closed by the
        /// close button or some other way.
        /// </summary>
        public event infoevent requestClose;
        public delegate void infoevent(object sender);
        /// <summary>
        /// Read only once, in Window_Loaded, so assigning a new collection afterwards does not
        /// change what the list box shows.
        /// </summary>
        public ObservableCollection<CommunicationRecord> recordframeList;  //记录报文
        public StudioCtrl studioCtrl = null;

        public FrameRecordDialog()
        {
            InitializeComponent();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化窗体内容
            mainGrid.DataContext = studioCtrl;
            // The field must be set before load; if it is null, the list is empty and clear or
            // save will throw.
            frameLogListBox.ItemsSource = this.recordframeList;

            
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The null check is needed because invoking an event with no subscribers throws.
            if (requestClose != null) requestClose(this);
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Close leads to Window_Closed, which notifies the owner through requestClose.
            this.Close();
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            //清空日志
            recordframeList.Clear();
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            //保存日志
            System.Data.DataTable dt = new System.Data.DataTable();
            // Column order must match the value order in the Rows.Add call below, since values are
            // placed by position.
            dt.Columns.Add("ReqInfoText");
            dt.Columns.Add("RequestText");
            dt.Columns.Add("ResponseText");
            dt.Columns.Add("AckInfoText");
            foreach (CommunicationRecord record in recordframeList)
                dt.Rows.Add(record.ReqInfoText, record.RequestText, record.ResponseText, record.AckInfoText);
            CSVFileHelper.SaveFileCSV("FrameRecord", dt);
        }
    }

    /// <summary>
    /// 请求和应答报文数据类型
    /// </summary>
    public class CommunicationRecord : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        //通讯报文
        private bool isAckError = false;
        private string requestText;
        private string responseText;
        private string reqInfoText;
        private string ackInfoText;

        public CommunicationRecord()
        {
        }

        /// <summary>
        /// Each argument goes through its property setter, but no handler can be attached during
        /// construction, so those change events reach nobody.
        /// </summary>
        public CommunicationRecord(string reqInfo, string reqText, string ackText, string ackInfo)
        {
            ReqInfoText = reqInfo;
            RequestText = reqText;
            ResponseText = ackText;
            AckInfoText = ackInfo;
        }

        /// <summary>
        /// Neither constructor sets this flag, so it starts false, and saveButton_Click does not
        /// write it to the CSV.
        /// </summary>
        public bool IsAckError
        {
            get
            {
                return isAckError;
            }
            set
            {
                isAckError = value;
                // The name string must match the property name exactly for bindings to pick up the
                // change; the event fires even when the value is unchanged.
                OnPropertyChanged(new PropertyChangedEventArgs("IsAckError"));
            }
        }

        public string RequestText
        {
            get
            {
                return requestText;
            }
            set
            {
                requestText = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RequestText"));
            }
        }

        public string ResponseText
        {
            get
            {
                return responseText;
            }
            set
            {
                responseText = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ResponseText"));
            }
        }

        public string ReqInfoText
        {
            get
            {
                return reqInfoText;
            }
            set
            {
                reqInfoText = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ReqInfoText"));
            }
        }

        public string AckInfoText
        {
            get
            {
                return ackInfoText;
            }
            set
            {
                ackInfoText = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AckInfoText"));
            }
        }
        
    }
}
