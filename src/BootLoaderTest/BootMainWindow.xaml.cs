/*
 * Runs a serial-port bootloader download of an .ehex image from a WPF window. The user opens a
 * port with the chosen settings and picks a file, whose lines are kept in flashSource. Download
 * then writes a reset frame and starts a background thread. That thread asks the device for its
 * packet size until the reply handler sets lenMark and builds src. It then enables writing, sends
 * every packet in order while waiting for each reply, and ends with a reboot command. IsStart is
 * shared by the UI and the worker: ErrorDispose clears it on error, cancel or completion, and the
 * worker checks it between steps to stop.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using BatteryStudio;


namespace BootLoaderTest
{
    /// <summary>
    /// BootMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Packets built from flashSource; null until the first size reply is handled in
        /// ReceiveData, and replaced on every later size reply.
        /// </summary>
        SourceRecordsProcess src;
        private int[] baudRateArray = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        private int[] dataBitsArray = new int[] { 5, 6, 7, 8 };
        /// <summary>
        /// Port names read once when the window is constructed; the drop-down handler rebinds the
        /// combo box to a fresh list without updating this field.
        /// </summary>
        private string[] ports = SerialPort.GetPortNames();
        /// <summary>
        /// One SerialPort is reused for every open and close; its settings are copied from the
        /// combo boxes on each click of the open button.
        /// </summary>
        private SerialPort serialport = new SerialPort();


        /// <summary>
        /// Worker that runs one download; it is marked background so it does not keep the process
        /// alive after the window closes.
        /// </summary>
        private Thread BootThread;
        /// <summary>
        /// Text of the last exception caught in sendAndReceive.
        /// </summary>
        private string errorText = string.Empty;
        /// <summary>
        /// True while a download runs; the worker sets it at start, ErrorDispose clears it on the
        /// UI thread, and the worker polls it after each step to stop.
        /// </summary>
        private bool IsStart = false;
        /// <summary>
        /// Lines of the chosen .ehex file, one hex record per line; they are only split into
        /// packets when the size reply builds src.
        /// </summary>
        private string[] flashSource;
        private string[] E2PROMSource;
        /// <summary>
        /// Set by the size reply handler and polled by the worker's size-request loop. It is reset
        /// to false at every start so a value left from an earlier download cannot end the loop
        /// before this download's size reply arrives.
        /// </summary>
        private bool lenMark = false;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the setting combo boxes and preselects 19200 baud, 8 data bits, one stop bit and
        /// no parity; OpenSerialPort casts each SelectedItem, so all four must keep a selection.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.portNumComboBox.ItemsSource = ports;//获取当前系统所有可用的串口号
            this.portNumComboBox.SelectedIndex = 0;
            this.baudRateComboBox.ItemsSource = baudRateArray;
            // Selecting by value works because the boxed 19200 equals the matching element of
            // baudRateArray.
            this.baudRateComboBox.SelectedItem = 19200;
            this.dataBitComboBox.ItemsSource = dataBitsArray;
            this.dataBitComboBox.SelectedItem = 8;
            this.stopBitComboBox.ItemsSource = Enum.GetValues(typeof(StopBits));
            this.stopBitComboBox.SelectedItem = StopBits.One;
            this.parityComboBox.ItemsSource = Enum.GetValues(typeof(Parity));
            this.parityComboBox.SelectedItem = Parity.None;
        }

        #region    串口配置的事件

        private void OpenPort_Click(object sender, RoutedEventArgs e)
        {
            OpenSerialPort();
        }

        /// <summary>
        /// 打开或关闭串口
        /// </summary>
        private bool OpenSerialPort()
        {
            // One handler both opens and closes. Settings are copied on every click, including a
            // close click, and the combo boxes are disabled while the port is open, so they still
            // show the values in use.
            serialport.BaudRate = (int)this.baudRateComboBox.SelectedItem;
            serialport.DataBits = (int)this.dataBitComboBox.SelectedItem;
            serialport.StopBits = (StopBits)this.stopBitComboBox.SelectedItem;
            serialport.Parity = (Parity)this.parityComboBox.SelectedItem;
            if (!serialport.IsOpen)
            {
                try
                {
                    if (!CheckSerialport()) return false;

                    // PortName is set only while the port is closed, because SerialPort refuses to
                    // change it on an open port.
                    serialport.PortName = this.portNumComboBox.SelectedItem.ToString();
                    serialport.Open();
                    this.OpenPort.Content = Application.Current.Resources["CSClose"];
                    // Locks the settings so they cannot drift from the open port's values.
                    DisablePortEvent();
                    return true;
                }
                catch (UnauthorizedAccessException)   //没能正确打开此端口
                {
                    // Both failures report the port as occupied and return false; the button keeps
                    // its open label.
                    return OperatePortFailed();
                }
                catch (IOException)   //端口已不存在，如串口线已拔出
                {
                    return OperatePortFailed();
                }
            }
            //否则为关闭事件
            else
            {
                return CloseSerialPort();
            }
        }

        private void DisablePortEvent()
        {
            this.portNumComboBox.IsEnabled = false;
            this.baudRateComboBox.IsEnabled = false ;
            this.parityComboBox.IsEnabled = false ;
            this.dataBitComboBox.IsEnabled = false;
            this.stopBitComboBox.IsEnabled = false;
        }


        private void EnablePortEvent()
        {
            this.portNumComboBox.IsEnabled = true;
            this.baudRateComboBox.IsEnabled = true;
            this.parityComboBox.IsEnabled = true;
            this.dataBitComboBox.IsEnabled = true;
            this.stopBitComboBox.IsEnabled = true;
        }
        
        
        

        private bool OperatePortFailed()
        {
            // Puts the port name in place of {0} ahead of two resource texts; the method returns
            // false so callers can return its result directly.
            string errorMessage = string.Format("{0}"
                + Application.Current.Resources["CSOccupied"] + "   \n\n "
                + Application.Current.Resources["CSSelectOther"], serialport.PortName);
            MessageBox.Show(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            return false;
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        private bool CloseSerialPort()
        {
            // Closes only an open port but always restores the open label and unlocks the
            // settings, so it also serves Window_Closed when the port was never opened.
            try
            {
                if (serialport.IsOpen)
                {
                    serialport.Close();
                }
                this.OpenPort.Content = Application.Current.Resources["CSOpen"];
                EnablePortEvent();
                return true;
            }
            catch (UnauthorizedAccessException)   //没能正确关闭此端口
            {
                return OperatePortFailed();
            }
        }
        #endregion

        private bool CheckSerialport()
        {
            // SelectedItem is null when no serial port exists.
            if (this.portNumComboBox.SelectedItem == null)
            {
                MessageBox.Show(Application.Current.Resources["CSSelectOther"] as string, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any path is shown in the box, but only one containing ".ehex" is read, so CheckFile
        /// later rejects other choices.
        /// </summary>
        private void fileBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openfile = new OpenFileDialog();
            openfile.Filter =   Application.Current.Resources["UIProgramingFile"] as string +  
                "(*.ehex)|*.ehex|" + Application.Current.Resources["CSAllFiles"]+ "(*.*)|*.*";
            //option选项
            if (openfile.ShowDialog() != true) return;
            try
            {
                this.fileName.Text = openfile.FileName;
                if (openfile.FileName.Contains(".ehex"))
                {
                    // Reads with the system default code page; each line later becomes one
                    // RecordAnalysis.
                    flashSource = File.ReadAllLines(openfile.FileName,System.Text.Encoding.Default);//.ehex文件
                }
                else
                    MessageBox.Show(Application.Current.Resources["UIProgramingFile"] as string, 
                                                Application.Current.Resources["CSError"] as string, 
                                                MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch
            {
                // The path is cleared so the unread file cannot be downloaded with stale data.
                this.fileName.Text = string.Empty;
                MessageBox.Show(Application.Current.Resources["CSNotParameter"] as string,
                                                Application.Current.Resources["CSError"] as string,
                                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Sets the progress range to the packet count; the size reply handler queues this through
        /// the dispatcher.
        /// </summary>
        public void outputMaximum(int cnt)
        {
            pragramProgressbar.Maximum = cnt;
        }
        /// <summary>
        /// While a download runs, shows the packet count reached and its share of the maximum with
        /// one decimal: 3 of 12 packets gives Value 3 and "25.0%". Otherwise it clears the bar and
        /// the text.
        /// </summary>
        public void outputAction(int cnt,string msg)
        {
            if (IsStart)   
            {
                pragramProgressbar.Value = cnt;
                // Value and Maximum are doubles, so the division keeps the fraction.
                progressDisplay1.Text = msg + string.Format("{0:F1}", pragramProgressbar.Value * 100 / pragramProgressbar.Maximum) + "%";
            }
            else
            {
                pragramProgressbar.Value = 0;
                progressDisplay1.Text = "";
            }
        }

        /// <summary>
        /// 串口发送由平台接收处理后返回  此时预发送对象为空  不需进行返回值判断
        /// </summary>
        /// <param name="reqFrame"></param>
        private void sendAndReceive(DataFrame reqFrame)
        {
            try
            {
                // Discards unsent output, writes the frame and reads the reply with the default
                // currentNum of -1, so a missing reply raises no error.
                serialport.DiscardOutBuffer();
                byte[] data = reqFrame.DataFrameToByteArray();
                serialport.Write(data, 0, data.Length);
                ReceiveData(reqFrame,100);
            }
            catch (Exception e)
            {
                errorText = e.ToString();
                // Exceptions whose text contains this literal are dropped; every other exception
                // stops the download through ErrorDispose.
                if (errorText.Contains("线程"))
                { return; }
                ErrorDispose(errorText);
            }
        }

        /// <summary>
        /// 串口发送 等待接收
        /// </summary>
        private bool ReceiveData(DataFrame sendFrame,int sleepMs,int currentNum = -1)
        {
            // Waits a fixed 200 ms, then takes whatever has arrived in one Read; bytes arriving
            // later stay in the input buffer.
            Thread.Sleep(200);  //等待外设返回时间
            int length = serialport.BytesToRead;
            // The default success action does nothing, so a command without its own action, such
            // as the write-enable request, just returns true.
            Action emptyDelegate = delegate() { };                                  //空方法的委托实例--更新使用
            // ErrorDispose marshals to the UI thread itself, so this can be called from the
            // worker.
            Action<string> errorDelegate = delegate(string error) { ErrorDispose(error);};   //出错方法的委托实例
            if (length != 0)
            {
                Action updateDelegate = null;
                
                byte[] recieveArr = new byte[length];
                serialport.Read(recieveArr, 0, recieveArr.Length);
                DataFrame rcvFrame = DataFrame.Parse(recieveArr, false);
                // A non-empty comment from DataFrame.Parse is shown as the error and the download
                // stops.
                if (rcvFrame.comment != "")
                {
                    errorDelegate(rcvFrame.comment);
                    return false;
                }
                string delegateString = "";
                // Picks the success action and the error text for the command that was sent; the
                // reply only decides which of them is used.
                switch (sendFrame.CID3)
                {
                    case (char)FrameCID.CID3_CLEECT:  //获取数据包大小返回的数据
                        updateDelegate = delegate
                        {
                            lenMark = true;
                            // The 16-bit packet size goes into the static subLen before
                            // SourceRecordsProcess is constructed, since the constructor splits
                            // flashSource with that size.
                            SourceRecordsProcess.subLen = DataFrame.byteToInt16(rcvFrame.Data);
                            src = new SourceRecordsProcess(flashSource);
                            Action<int> update = this.outputMaximum;
                            this.Dispatcher.BeginInvoke(update, src.PackageCnt);
                        };//向从机发送后续数据的数据包
                        emptyDelegate = updateDelegate;//相当于为委托进行实例化
                        delegateString = Application.Current.Resources["UIAskPackError"] as string;
                        break;
                    case (char)FrameCID.CID3_OPENMEMORY:                    
                        delegateString = Application.Current.Resources["UIOpenMemoryFailed"] as string;//打开异常
                        break;
                    case (char)FrameCID.CID3_WRITEDATA:
                        // The worker has already incremented currentNum, so after the first packet
                        // the bar shows 1.
                        updateDelegate = delegate { outputAction(currentNum,Application.Current.Resources["UIDownLoadSchedule"] as string); };
                        emptyDelegate = updateDelegate;
                        delegateString = currentNum+"th"+Application.Current.Resources["UIReturnError"] as string;//当前第n个写数据错误
                        break;
                    case (char)FrameCID.CID3_REBOOTLSH:
                        // After the reboot reply a completion box is shown, and ErrorDispose(null)
                        // resets the window without an error box.
                        emptyDelegate = delegate
                        {
                            MessageBox.Show((string)Application.Current.Resources["UIDownload"] + Application.Current.Resources["CSCompleted"],
                                                        Application.Current.Resources["CSPrompt"] as string,
                                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            ErrorDispose(null);
                        };
                        break;
                }

                // Success needs the reply to echo the sent CID1 and CID2 and carry INFO_RES in
                // CID3. With INFO_ERROR the command's own text is shown, and anything else counts
                // as unknown.
                if (rcvFrame.CID1 == sendFrame.CID1 && rcvFrame.CID2 == sendFrame.CID2
                                && rcvFrame.CID3 == (char)FrameCategory.INFO_RES)
                {
                    // Invoke blocks the worker until the action has run on the UI thread, so
                    // lenMark and src are set before this returns true.
                    Dispatcher.Invoke(emptyDelegate);
                    return true;
                }
                //表示上位机发送的命令正确,但是下位机数据操作有问题,串口安高级协议接收到的为INFO_ERROR
                else if (rcvFrame.CID1 == sendFrame.CID1 && rcvFrame.CID2 == sendFrame.CID2
                                && rcvFrame.CID3 == (char)FrameCategory.INFO_ERROR)
                {
                    errorDelegate(delegateString);
                    return false;
                }
                else
                {
                    errorDelegate(Application.Current.Resources["UIUnknowError"] as string);//未知错误
                    return false;
                }
            }
            else
            {
                // During packet writes and the reboot command an empty reply is a timeout error.
                // During the size request it just returns false so the loop can retry.
                if (currentNum >= 0)
                { errorDelegate(Application.Current.Resources["UIOverTimeDownLoad"] as string); }
                return false;
            }
        }

        /// <summary>
        /// 更新串口状态
        /// </summary>
        /// <param name="errorData"></param>
        private void ErrorDispose(string errorData)
        {
            // Runs synchronously on the UI thread and clears IsStart first, so the worker stops at
            // its next check. A null argument shows no message box, which is how cancel and
            // completion reuse this reset.
            Dispatcher.Invoke(new Action(() => 
            {
                this.IsStart = false;
                if (errorData != null)
                {
                    MessageBox.Show(errorData, Application.Current.Resources["CSError"] as string, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                pragramProgressbar.Value = 0;
                progressDisplay1.Text = "";
                this.DownLoad.Content = Application.Current.Resources["UIDownload"] as string;
                this.PortGroup.IsEnabled = true;
                this.FileGroup.IsEnabled = true;
            }));
        }

        private bool CheckFile()
        {
            // Checks only the path text, not that flashSource was read.
            if (fileName.Text.Contains(".ehex"))
            {
                return true;
            }
            MessageBox.Show(Application.Current.Resources["CSPleaseLoad"] as string + Application.Current.Resources["UIProgramingFile"] as string,
                                        Application.Current.Resources["CSPrompt"] as string,
                                        MessageBoxButton.OK,MessageBoxImage.Exclamation);
            return false;
        }
      
        
        /// <summary>
        /// 下载Flash
        /// </summary>
        private void DownLoad_Click(object sender, RoutedEventArgs e)
        {
            // While a download runs the button reads Cancel, detected by comparing its label to
            // the resource. Confirming only clears IsStart, so a packet already written still
            // waits for its reply before the worker stops.
            if (DownLoad.Content.ToString() == Application.Current.Resources["UICanel"] as string)
            {
                MessageBoxResult ret = MessageBox.Show(Application.Current.Resources["UIIsCancelDownLoad"] as string, 
                    Application.Current.Resources["CSPrompt"] as string, 
                    MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (ret == MessageBoxResult.OK)
                { 
                    ErrorDispose(null);
                }
                return;
            }
            // IsStart blocks a second start while a worker is running.
            if (IsStart || !CheckSerialport() || !CheckFile()) return;
            if (!serialport.IsOpen)//未打开串口且具有所下载数据时提示打开串口
            {
                MessageBox.Show(Application.Current.Resources["UIPortUnOpen"] as string, Application.Current.Resources["CSPrompt"] as string, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                this.PortGroup.IsEnabled = false;
                this.FileGroup.IsEnabled = false;
                //变更button按钮内容为“cancel”
                this.DownLoad.Content = (Application.Current.Resources["UICanel"].ToString());
                DataFrame sendPacksReq = new DataFrame();
                string resetFrame = ResetFrame().ToTxdString();
                // The input buffer is discarded before the reset frame is written as text, so
                // earlier bytes are not read as a reply.
                serialport.DiscardInBuffer();
                serialport.Write(resetFrame);
                
                BootThread = new Thread(delegate()
                {
                    IsStart = true;
                    lenMark = false;
                    // Each request takes at least 200 ms inside ReceiveData, so about ten requests
                    // fit in the two-second limit.
                    DateTime start = DateTime.Now;//计时2s未获取到软件大小则提示超时
                    while (true)
                    {
                        // Repeats the size request until the reply handler has set lenMark; write
                        // enable is then requested once.
                        sendAndReceive(ReqFlashDataLength());//获取Flash数据大小判断传给DLL否是否已经获取
                        if (lenMark)
                        {
                            sendAndReceive(ReqOpenMemoryEnable());//开启写使能   升级默认打开写使能
                            break;
                        }
                        if (DateTime.Now.Subtract(start).Seconds >= 2) 
                        {
                            // ErrorDispose clears IsStart, so the check below ends the thread
                            // after the timeout message.
                            ErrorDispose(Application.Current.Resources["UIAskDownLoadTimeOut"] as string);
                        }
                        if (IsStart == false) //取消按钮被按下，即IsStart置为false
                        { return; }
                    }
                    if (IsStart == false) //写使能被拒绝时ErrorDispose已将IsStart置为false
                    { return; }

                    int currentNum = 0;
                    // Sends packets in order; each one is written raw and must be answered before
                    // the next.
                    while (currentNum < src.PackageCnt)
                    {
                        byte[] sendPackToByte = src.packList[currentNum].PackageData.ToArray();//待发送的字节
                        sendPacksReq = ReqWriteFlash(sendPackToByte);
                        // Encodes the frame from the packet bytes, the packet's start address and
                        // the extended address type found in the file.
                        byte[] sendToByte = sendPacksReq.DataFrameToByteArray(sendPackToByte,src.packList[currentNum].PackInitialaddr,src.PackAddrType);
                        serialport.Write(sendToByte, 0, sendToByte.Length);
                        // Counted before the reply is read, so currentNum is the 1-based number of
                        // the packet just sent. It feeds the progress and error texts, and being
                        // non-negative makes an empty reply a timeout error.
                        currentNum = currentNum + 1;
                        bool sendResult = ReceiveData(sendPacksReq, 200,currentNum);
                        if (!sendResult)//发送错误返回
                        { return; }
                        if (IsStart == false)//取消按钮被按下，即IsStart置为false
                        { return; }
                        // After the last packet the shared cursors are reset, since dataOffset is
                        // static and outlives this download. The reboot command is then sent, and
                        // its reply shows completion.
                        if (currentNum == src.PackageCnt)
                        {
                            src.RealAddr = 0;
                            SourceRecordsProcess.dataOffset = 0;
                            sendPacksReq = ExecuteComm();//执行命令
                            byte[] executeToByte = sendPacksReq.DataFrameToByteArray();
                            serialport.Write(executeToByte, 0, executeToByte.Length);
                            ReceiveData(sendPacksReq, 100, currentNum);
                        }
                    }
                });
                
                BootThread.IsBackground = true;
                BootThread.Start();
            }
        }

        /// <summary>
        /// 获取Flash数据大小
        /// </summary>
        /// <returns></returns>
        private DataFrame ReqFlashDataLength()
        {
            // Asks the device for its flash packet size; ReceiveData reads the reply data as a
            // 16-bit size.
            return new DataFrame((char)FrameCategory.CMD_GET, (char)CMDDirection.Flash, (char)FrameCID.CID3_CLEECT, new byte[] { });
        }

        /// <summary>
        /// 获取E2PROM数据大小
        /// </summary>
        /// <returns></returns>
        private DataFrame ReqE2PROMDataLength()
        {
            // Same request aimed at the E2PROM direction.
            return new DataFrame((char)FrameCategory.CMD_GET, (char)CMDDirection.E2PROM, (char)FrameCID.CID3_CLEECT, new byte[] { });
        }


        /// <summary>
        /// 开启写使能
        /// </summary>
        /// <returns></returns>
        private DataFrame ReqOpenMemoryEnable()
        {
            // Write-enable request with an empty body.
            return new DataFrame((char)FrameCategory.CMD_SET, (char)CMDDirection.Flash, (char)FrameCID.CID3_OPENMEMORY, new byte[] { });
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="sendMsg">下载数据</param>
        /// <returns></returns>
        private DataFrame ReqWriteFlash(byte[] sendMsg)
        {
            // Carries one packet's bytes; the worker re-encodes the frame together with the packet
            // address.
            return new DataFrame((char)FrameCategory.CMD_SET, (char)CMDDirection.Flash, (char)FrameCID.CID3_WRITEDATA, sendMsg);
        }
        

        private DataFrame ReqWriteE2PROM(byte[] sendMsg)
        {
            return new DataFrame((char)FrameCategory.CMD_SET, (char)CMDDirection.E2PROM, (char)FrameCID.CID3_WRITEDATA, sendMsg);
        }

        /// <summary>
        /// 执行命令  重启
        /// </summary>
        private DataFrame ExecuteComm()
        {
            // Reboot request sent after the last packet.
            return new DataFrame((char)FrameCategory.CMD_SET, (char)CMDDirection.Flash, (char)FrameCID.CID3_REBOOTLSH, new byte[]{});
        }

        /// <summary>
        /// 向外设发送复位指令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetBms_Click(object sender, RoutedEventArgs e)
        {
            string resetFrame = ResetFrame().ToTxdString();
            // Writes the reset frame as text on the current port.
            serialport.Write(resetFrame);
        }

        private AppDataFrame ResetFrame()
        {
            // Builds a broadcast from the PC to the BDU address holding three one-byte parameters,
            // labelled by its comment.
            ParaInfo para1 = new ParaInfo() { ByteNum = 1, Value = 1 };
            ParaInfo para2 = new ParaInfo() { ByteNum = 1, Value = 6 };
            ParaInfo para3 = new ParaInfo() { ByteNum = 1, Value = 0 };
            AppDataFrame resetFrame = new AppDataFrame((byte)CBrodcast.CBrodcast_PC, (byte)SlaveAddress.ADDR_BDU, new ParaInfo[] { para1, 
                                                                                                                                  para2, 
                                                                                                                                  para3});
            resetFrame.Comment = "重启";                                         
            return resetFrame;
        }
        
        private void Window_Closed(object sender, EventArgs e)
        {
            // Closes the port before the window finishes closing.
            CloseSerialPort();
            this.Close();
        }

        private void portNumComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Reading the names again when the list opens picks up ports added or removed since
            // start; this local list hides the field of the same name.
            string[] ports = SerialPort.GetPortNames();   //获取当前系统所有可用的串口号
            this.portNumComboBox.ItemsSource = ports;
        }
    }
}
