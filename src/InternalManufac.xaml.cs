/*
 * Reads and writes the internal manufacturer record of the pack currently shown, using ASCII data
 * frames built from StudioCtrl state: command 0xE1 reads and 0xE2 writes, with the write payload
 * taken from two text boxes. The window sends nothing itself. Each frame goes to whatever handler
 * is subscribed to requestSendEvent, and openPromptDialogEvent is then raised with the frame's
 * Comment as the prompt text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BatteryStudio
{
    /// <summary>
    /// InternalManufac.xaml 的交互逻辑
    /// </summary>
    public partial class InternalManufac : Window
    {
        /// <summary>
        /// Supplies the pack index, protocol version and protocol mode to every frame built here,
        /// and is also the binding source for the XAML.
        /// </summary>
        public StudioCtrl studioCtrl;

        public event infoevent requestSendEvent;
        public event OpenPromptDialogEvent openPromptDialogEvent;
        public InternalManufac(StudioCtrl sc)
        {
            this.studioCtrl = sc;
            // Set before InitializeComponent, so XAML bindings find the controller as soon as they
            // are created.
            this.DataContext = this.studioCtrl;
            InitializeComponent();
            // Passes false, so this initial read raises no prompt dialog.
            if (this.studioCtrl.LinkOn)
                ReadAllInternalManufac(false);
        }

        /// <summary>
        /// 下载按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownLoadButton_Click(object sender, RoutedEventArgs e)
        {
            // Null means building the frame threw and the error was already shown, so nothing is
            // sent or prompted.
            var dataFrame = ReqSetAllInternalManufacFrame();
            if(requestSendEvent != null && dataFrame != null)
            {
                requestSendEvent(this, new RequestSendEventArgs(dataFrame));
                // The prompt is raised only after the frame has been handed to the send handler.
                openPromptDialogEvent(dataFrame.Comment, null, false);
            }
            
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the default argument, so a manual refresh does show the prompt.
            ReadAllInternalManufac();
        }

        /// <summary>
        /// Does nothing when no send handler is attached: the call in the constructor sends nothing,
        /// and the main window reads again once it has attached its handlers.
        /// </summary>
        public void ReadAllInternalManufac(bool isShowDialog = true)
        {
            if (requestSendEvent != null)
            {
                var dataFrame = ReqReadAllInternalManufacFrame();
                requestSendEvent(this, new RequestSendEventArgs(dataFrame));
                if (isShowDialog)
                    openPromptDialogEvent(dataFrame.Comment, null, false);
            }
        }
        public ASCIIDataFrame ReqReadAllInternalManufacFrame()
        {
            // The read request carries a single one-byte parameter holding the current pack index.
            ParaInfo pp;
            pp.ByteNum = 1;
            pp.Value = studioCtrl.CurDispPackIndex;
            ASCIIDataFrame reqDataFrame = new ASCIIDataFrame(studioCtrl.RemoteProtocolVer, studioCtrl.CurDispPackIndex, studioCtrl.ASCIIProtocolMode, 0xE1, new ParaInfo[] { pp });
            // The pack suffix is part of the format, e.g. "...(Pack#3)".
            reqDataFrame.Comment = string.Format((string)Application.Current.Resources["CSAcquire"] + "内部厂商信息" + "(Pack#{0})", studioCtrl.CurDispPackIndex);
            return reqDataFrame;
        }

        public ASCIIDataFrame ReqSetAllInternalManufacFrame()
        {
            try
            {
                // Thirty-two one-byte parameters: pack index, the count 30, then 10 part-number
                // characters at slots 2 to 11 and 20 product characters at slots 12 to 31.
                ParaInfo[] pis = new ParaInfo[2 + 10 + 20];
                pis[0].ByteNum = 1;
                pis[0].Value = studioCtrl.CurDispPackIndex;
                pis[1].ByteNum = 1;
                // 30 is the number of text bytes that follow, 10 plus 20.
                pis[1].Value = 30;

                for (int i = 0; i < 10; i++)
                {
                    // Shorter text is padded with 0x20 and longer text is cut at 10. For example,
                    // "AB12" gives 'A', 'B', '1', '2' and then six 0x20 values.
                    if (i < txtInternalPartNumber.Text.Length)
                    {
                        pis[i + 2].ByteNum = 1;
                        pis[i + 2].Value = txtInternalPartNumber.Text[i];
                    }
                    else
                    {
                        pis[i + 2].ByteNum = 1;
                        pis[i + 2].Value = 0x20;
                    }
                }
                for (int i = 0; i < 20; i++)
                {
                    // The same padding and truncation apply here, with a width of 20.
                    if (i < txtInternalProduct.Text.Length)
                    {
                        pis[i + 12].ByteNum = 1;
                        pis[i + 12].Value = txtInternalProduct.Text[i];
                    }
                    else
                    {
                        pis[i + 12].ByteNum = 1;
                        pis[i + 12].Value = 0x20;
                    }
                }

                ASCIIDataFrame reqDataFrame = new ASCIIDataFrame(studioCtrl.RemoteProtocolVer, studioCtrl.CurDispPackIndex, studioCtrl.ASCIIProtocolMode, 0xE2, pis);
                reqDataFrame.Comment = (string)Application.Current.Resources["CSSet"] + "内部厂商信息";
                return reqDataFrame;
            }
            catch (Exception ex)
            {
                // Any exception while building the frame is reported here, and null tells
                // DownLoadButton_Click to skip sending.
                MessageBox.Show(ex.Message, (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

        }
    }
}
