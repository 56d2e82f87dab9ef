/*
 * Downloads the protocol file for ModualType from a remote service, saves it under ProtocolManage
 * and records its name, version and driver in the protocol database. After loading, a one-shot
 * dispatcher tick connects, then StartTask runs StartTransfer on a background task. AskProtocol
 * sends a request and polls a shared GetProtocolClass. The network event handler fills that object
 * as total and page packets arrive, and signals the outcome through IsEnd and ErrorFlag. The
 * button either cancels a running transfer or starts a new one. Closing the window cancels the
 * task and disconnects.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BatteryStudio
{
    /// <summary>
    /// _ProtocolTransferWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProtocolTransferWindow : Window
    {
        /// <summary>
        /// The field initializer first takes MainWindow.CurrentCommunDriver; the constructor
        /// argument then replaces it.
        /// </summary>
        public ProtocolTransferWindow(CommunDriver _communDriver)
        {
            InitializeComponent();
            communDriver = _communDriver;
        }

        /// <summary>
        /// 网络客户端
        /// </summary>
        public static ZG.NetWork.NetWorkClass _NetWorkClient = null;

        /// <summary>
        /// 模组类型
        /// </summary>
        public string ModualType = string.Empty;
        
        /// <summary>
        /// 协议名称
        /// </summary>
        public string protocolName = string.Empty;

        /// <summary>
        /// 协议版本
        /// </summary>
        public int protocolVersion = 0;

        /// <summary>
        /// 是否传输成功
        /// </summary>
        public bool IsSuccess = false;

        /// <summary>
        /// 协议获取记录
        /// </summary>
        private GetProtocolClass gpc = null;

        /// <summary>
        /// 线程取消标记
        /// </summary>
        CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// 当前通讯方式
        /// </summary>
        public CommunDriver communDriver = MainWindow.CurrentCommunDriver;

        /// <summary>
        /// 协议传输线程
        /// </summary>
        Task TransferTask = null;

        #region Window
        /// <summary>
        /// Connecting is deferred to Timer_Tick, which runs on the UI thread 500 ms later, after
        /// this status line has been queued.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WirteStatusLog(Application.Current.Resources["UITryToConn"] + "......");
            System.Windows.Threading.DispatcherTimer m_Timer = new System.Windows.Threading.DispatcherTimer();
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            m_Timer.Tick += new EventHandler(Timer_Tick);
            m_Timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer m_Timer = sender as System.Windows.Threading.DispatcherTimer;
            // The timer is stopped at once, so the connect-and-start sequence runs only once.
            m_Timer.Stop();

            string msg = StartServer();
            // StartServer returns null on success; any message means no connection, so the window
            // closes without starting a transfer.
            if (msg != null)
            {
                MessageBox.Show(this, Application.Current.Resources["UIConnectServerFailed"] + "\r\n" + msg, Application.Current.Resources["CSPrompt"] as string, MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
                return;
            }
            StartTask();
        }

        /// <summary>
        /// Returns null when connected, otherwise a message taken from the resources, from Run, or
        /// from an exception. The exception path also detaches the handler and clears the static
        /// client.
        /// </summary>
        public string StartServer()
        {
            _NetWorkClient = ZG.NetWork.NetWorkFactory.CreateNetWork(ZG.NetWork.NetWorkType.ZGIOTService, Properties.Settings.Default.RemoteIP, Properties.Settings.Default.RemoteProtocolPort, 1024 * 1024, true);

            if (_NetWorkClient == null)
                return Application.Current.Resources["UICheckInternet"] as string;

            // The handler is attached before Run, so events raised during Run reach it.
            _NetWorkClient.NetWorkEventHandler += new EventHandler(TCP_NetWorkEventHandler);
            string resultMsg = null;
            try
            {
                resultMsg = _NetWorkClient.Run();
                if (resultMsg != null)
                {
                    _NetWorkClient.Dispose();
                    return resultMsg;
                }
            }
            catch (Exception ex)
            {
                resultMsg = ex.Message;
                _NetWorkClient.Dispose();
                _NetWorkClient.NetWorkEventHandler -= TCP_NetWorkEventHandler;
                _NetWorkClient = null;
                return resultMsg;
            }
            return null;
        }
        
        public void StopServer()
        {
            if (_NetWorkClient == null)
                return;
            // The client is disposed only if it is not already disposed.
            if (!_NetWorkClient.IsDisposed)
            {
                _NetWorkClient.Dispose();
                _NetWorkClient.NetWorkEventHandler -= TCP_NetWorkEventHandler;
            }
        }

        /// <summary>
        /// This handler is raised by the network client rather than the window. It touches the UI
        /// only through WirteStatusLog, and it hands received data to gpc, which the transfer task
        /// polls.
        /// </summary>
        private void TCP_NetWorkEventHandler(object sender, EventArgs e)
        {
            ZG.NetWork.NetWorkEvent netWorkEvent = e as ZG.NetWork.NetWorkEvent;
            if (netWorkEvent == null) return;

            switch (netWorkEvent.eventType)
            {
                case ZG.NetWork.NetWorkEventType.Connectioned:
                    WirteStatusLog(Application.Current.Resources["UIGetConnectFromServer"] as string);
                    break;
                case ZG.NetWork.NetWorkEventType.RecvData:
                    try
                    {
                        // The first byte must equal headInit; any other packet is logged as
                        // non-protocol and ends the current request with ErrorFlag 2.
                        if (CommProvider.GetValue<byte>(CSDefineType.headSign, netWorkEvent.commBuffer) == CSProtocolPack.headInit)
                        {
                            ProtocolCommClass pcc = CommProvider.HandleAskReplay(netWorkEvent.commBuffer);
                            // Replies for any other module id are dropped.
                            if (pcc.partID.Trim() != ModualType)
                                break;
                            // CheckProtocol and ReplyStatus share the value 2, so only the
                            // CheckProtocol label matches here. Replies of the ask, check, receive
                            // and cancel kinds are accepted but ignored.
                            switch (pcc.flagType)
                            {
                                case (byte)QuestionType.AskProtocol:
                                    break;
                                case (byte)QuestionType.CheckProtocol:
                                    break;
                                case (byte)QuestionType.ReceiveProtocol:
                                    break;
                                case (byte)QuestionType.ProtocolContent:
                                    // Pages are collected only when a request has created gpc.
                                    if (gpc != null)
                                        gpc.CollectPageByte(pcc.content);
                                    break;
                                case (byte)QuestionType.TotalProtocol:
                                    if (gpc != null)
                                    {
                                        // SetTotalByte parses the header; empty content marks the
                                        // protocol as missing on the server.
                                        gpc.SetTotalByte(pcc.content.ToArray());
                                        WirteStatusLog(string.Format(Application.Current.Resources["UIStartReceiveProtocol"] as string, gpc.protocolName, GetLanguage(gpc.languageFlag),gpc.TotalByteNum,gpc.TotalPageNum));
                                    }
                                    // A ready status (payload byte 0) is sent only for a non-empty
                                    // total reply; an empty one means there is nothing to receive.
                                    if (pcc.contentLength != 0)
                                    {
                                        List<byte> readyStatus = new List<byte>() { 0 };
                                        _NetWorkClient.Send(CommProvider.GetSingleText((byte)QuestionType.ReplyStatus, ModualType, readyStatus).ToArray(), Application.Current.Resources["UIReady"] as string);
                                    }
                                    break;
                                case (byte)QuestionType.CancelAskProtocol:
                                    break;
                            }
                        }
                        else
                        {
                            netWorkEvent.remark = Application.Current.Resources["UINonProtocol"] as string;
                            WirteStatusLog("(" + netWorkEvent.localAddress + ")" + netWorkEvent.remark);
                            if (gpc != null)
                            {
                                // ErrorFlag is set before IsEnd because AskProtocol reads
                                // ErrorFlag only after it sees IsEnd.
                                gpc.ErrorFlag = 2;
                                gpc.IsEnd = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception while parsing, such as a duplicate page number or a short
                        // header, is treated as a transfer error.
                        netWorkEvent.remark = ex.Message;
                        WirteStatusLog("(" + netWorkEvent.localAddress + ")" + netWorkEvent.remark);
                        if (gpc != null)
                        {
                            gpc.ErrorFlag = 2;
                            gpc.IsEnd = true;
                        }
                    }
                    break;
                case ZG.NetWork.NetWorkEventType.SendData:
                    WirteStatusLog(Application.Current.Resources["UISendToServer"] + netWorkEvent.remark);
                    break;
                case ZG.NetWork.NetWorkEventType.DisConnected:
                    WirteStatusLog(Application.Current.Resources["UIStopConnecetServer"] as string);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Safe to call from any thread: BeginInvoke queues the append on the UI dispatcher. Each
        /// entry gets a timestamp and the colour for its rank, and nothing is written if
        /// TestParagraph is null.
        /// </summary>
        public void WirteStatusLog(string _content, StatusMessageRank rank = StatusMessageRank.Normal)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (TestParagraph != null)
                {
                    Run tmprun = new Run();
                    tmprun.Text = DateTime.Now + ":" + _content + "\r\n";
                    SolidColorBrush scb = GetBrush(rank);
                    if(scb != null)
                    {
                        tmprun.Foreground = scb;
                    }                    
                    TestParagraph.Inlines.Add(tmprun);
                    LogList.ScrollToEnd();
                }
            }));
        }

        /// <summary>
        /// WirteStatusLog appends to TestParagraph, so a new paragraph is created and added to the
        /// document.
        /// </summary>
        private void ClearLog()
        {
            LogList.Document.Blocks.Clear();
            TestParagraph = new Paragraph();
            LogList.Document.Blocks.Add(TestParagraph);
        }
        #endregion

        #region 线程操作
        
        /// <summary>
        /// Must run on the UI thread because it sets controls. The cancel text put on the button is
        /// what Button_Click compares to decide between cancelling and starting.
        /// </summary>
        public void StartTask()
        {
            OperateBtn.Content = Application.Current.Resources["UICanel"] as string;
            progress.IsIndeterminate = true;
            IsSuccess = false;
            ClearLog();
            // LongRunning gives the transfer its own thread, since AskProtocol blocks with polling
            // and sleeps.
            TransferTask = Task.Factory.StartNew(() => { StartTransfer(cts.Token); }, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            // The continuation runs whether the transfer completed or was cancelled. It replaces
            // cts because a cancelled source cannot be reset, so the next StartTask gets a live
            // token.
            TransferTask.ContinueWith(t => 
            {
                cts = new CancellationTokenSource();
                // The continuation runs off the UI thread, so the button and progress bar are
                // reset through Dispatcher.Invoke.
                this.Dispatcher.Invoke(new Action(()=> 
                {
                    OperateBtn.Content = Application.Current.Resources["CSAcquire"] as string;
                    progress.IsIndeterminate = false;
                }));
            });
        }

        /// <summary>
        /// The token is cancelled only when the task is still running; the task then stops at its
        /// next token check.
        /// </summary>
        public void StopTask()
        {
            if (TransferTask != null)
            {
                if (!TransferTask.IsCompleted)
                {
                    cts.Cancel();
                }
                TransferTask = null;
            }            
        }

        /// <summary>
        /// One request is made first. If the server has no protocol (result 3), the driver is
        /// switched and a second request is made. Because GetLanguageIndex depends on the driver,
        /// ASCII asks with language 0 to 2 and RTU with 0xFF. The success and failure counters
        /// accumulate across both calls.
        /// </summary>
        public void StartTransfer(CancellationToken token)
        {
            int successNum = 0;
            int failNum = 0;
            int reAsk = 0;
            if (AskProtocol(token, GetLanguageIndex(), ref successNum, ref failNum,ref reAsk) == 3)
            {
                if (communDriver == CommunDriver.RTU)
                    communDriver = CommunDriver.ASCII;
                else
                    communDriver = CommunDriver.RTU;
                AskProtocol(token, GetLanguageIndex(), ref successNum, ref failNum, ref reAsk);
            }
            // A cancelled transfer writes neither the summary nor the database.
            if (token.IsCancellationRequested)
                return;

            //汇总信息
            WirteStatusLog(string.Format(Application.Current.Resources["UIReceiveProtocolEnd"] as string, successNum, failNum), successNum > 0 ? StatusMessageRank.OK : StatusMessageRank.Error);
            // protocolName is set only after a file has been saved, so the database is touched
            // only after at least one success.
            if(protocolName != string.Empty)
            {
                int r = -1;
                try
                {
                    // A non-null scalar means a row already exists for this module, so it is
                    // updated; otherwise a row is inserted. Text values pass through SqlText.
                    object objResult = AccessHelper.ExecuteScalar(AccessHelper.protocolMdbConn, string.Format("select * from ProtocolTable where partnumber_name = '{0}'", SqlText(ModualType)));
                    string sql = string.Empty;
                    if (objResult != null)
                    {
                        sql = string.Format("update ProtocolTable set protocol_name = '{0}',protocol_version = {1},commun_type = '{2}' where partnumber_name = '{3}'", SqlText(protocolName), protocolVersion,communDriver.ToString(), SqlText(ModualType));
                        r = AccessHelper.ExecuteNonQuery(AccessHelper.protocolMdbConn, sql);
                    }
                    else
                    {
                        sql = string.Format("insert into ProtocolTable(partnumber_name,protocol_name,commun_type,protocol_version) values('{0}','{1}','{2}',{3})", SqlText(ModualType), SqlText(protocolName), communDriver.ToString(), protocolVersion);
                        r = AccessHelper.ExecuteNonQuery(AccessHelper.protocolMdbConn, sql);
                    }
                    // After the insert or update succeeds, the version is also written to every
                    // row with the same protocol name.
                    if (r > 0)
                    {
                        sql = string.Format("update ProtocolTable set protocol_version = '{0}' where protocol_name = '{1}'", protocolVersion, SqlText(protocolName));
                        r = AccessHelper.ExecuteNonQuery(AccessHelper.protocolMdbConn, sql);
                    }
                    // r now holds the row count of the version update. On success IsSuccess is
                    // set, and the window is closed on the UI thread after one second.
                    if (r > 0)
                    {
                        WirteStatusLog(Application.Current.Resources["UIUpdateDataBaseSuccess"] as string, StatusMessageRank.OK);
                        IsSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        Application.Current.Dispatcher.Invoke(new Action(() => { this.Close(); }));
                    }
                }
                catch (Exception)
                {
                    WirteStatusLog(Application.Current.Resources["UIUpdateDataBaseFailed"] as string, StatusMessageRank.Error);
                }
            }
        }

        /// <summary>
        /// 转义SQL文本中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles single quotes so the value stays inside a quoted SQL literal; for example
            // O'Neil becomes O''Neil. Null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns 0 on success, 1 on timeout, 2 (CheckEnum.Failed) when the file cannot be saved,
        /// 3 when the server has no protocol, and 4 when retries are exhausted. Each failing
        /// outcome adds one to failNum. On cancellation it returns whatever result holds at that
        /// point, 0 if nothing has been decided.
        /// </summary>
        public int AskProtocol(CancellationToken token,byte languageIndex, ref int successNum, ref int failNum, ref int reAsk)
        {
            int result = 0;
            if (token.IsCancellationRequested)
                return result;
            // A fresh gpc is created before the request is sent, so replies arriving immediately
            // find the new state.
            gpc = new GetProtocolClass(languageIndex);
            List<byte> language = new List<byte>() { languageIndex };
            _NetWorkClient.Send(CommProvider.GetSingleText((byte)QuestionType.AskProtocol, ModualType, language).ToArray(), string.Format(Application.Current.Resources["UIAskProtocol"] as string, ModualType,GetLanguage(languageIndex)));

            DateTime timeDT = DateTime.Now;
            while (true)
            {
                if (token.IsCancellationRequested)
                    return result;
                // timeDT is set only once, so the whole transfer, every page included, must finish
                // within about 10 s of the request.
                if (DateTime.Now.Subtract(timeDT).Seconds >= 10)
                {
                    WirteStatusLog(string.Format(Application.Current.Resources["UIReceiveProtocolOverTime"] as string, GetLanguage(languageIndex)),StatusMessageRank.Warn);
                    result = 1;
                    failNum = failNum + 1;
                    break;
                }
                if (gpc.IsEnd)
                {
                    switch (gpc.ErrorFlag)
                    {
                        // Acknowledges with ReceiveProtocol byte 0, then saves the file. For
                        // example, protocol ABC with language 1 is saved as
                        // ProtocolManage\ABC\ABC-en-US.xml.
                        case 0:
                            List<byte> listS = new List<byte>() { 0 };
                            _NetWorkClient.Send(CommProvider.GetSingleText((byte)QuestionType.ReceiveProtocol, ModualType, listS).ToArray(), string.Format(Application.Current.Resources["UIReceiveProtocolSuccess"] as string, GetLanguage(languageIndex)));
                            string fileName = gpc.protocolName + GetProtocolAppendName(languageIndex);
                            WirteStatusLog(string.Format(Application.Current.Resources["UISaveFile"] as string, fileName), StatusMessageRank.Normal);
                            try
                            {
                                SetFileData(gpc.protocolByteList.ToArray(), GetProtocolFilePath(CommonFun.DefaultBaseDirectory + "\\ProtocolManage", gpc.protocolName, fileName));
                                WirteStatusLog(Application.Current.Resources["CSSavedSucceed"] as string, StatusMessageRank.OK);
                                protocolName = gpc.protocolName;
                                successNum = successNum + 1;
                                result = 0;
                            }
                            catch (Exception ex)
                            {
                                WirteStatusLog(Application.Current.Resources["UISaveFileFailed"] as string + ex.Message, StatusMessageRank.Warn);
                                result = (int)CheckEnum.Failed;
                                failNum = failNum + 1;
                            }
                            break;
                        case 1:
                            WirteStatusLog(string.Format(Application.Current.Resources["UIServerHasNoProtocol"] as string, GetLanguage(languageIndex)), StatusMessageRank.Warn);
                            failNum = failNum + 1;
                            result = 3;
                            break;
                        case 2:
                        default:
                            // Sends ReceiveProtocol byte 1, waits 2 s, then asks again
                            // recursively. reAsk is shared by ref and goes 1, 2, 3 over three
                            // retries. When the fourth attempt also fails, reAsk is 3, so one
                            // failure is counted, 4 is returned and reAsk is reset for any later
                            // request.
                            List<byte> listF = new List<byte>() { 1 };
                            _NetWorkClient.Send(CommProvider.GetSingleText((byte)QuestionType.ReceiveProtocol, ModualType, listF).ToArray(), string.Format(Application.Current.Resources["UIReceiveProtocolError"] as string, GetLanguage(languageIndex)));
                            System.Threading.Thread.Sleep(2000);
                            if (token.IsCancellationRequested)
                                return result;
                            if (reAsk == 3)
                            {
                                failNum = failNum + 1;
                                result = 4;
                                reAsk = 0;
                            }
                            else
                            {
                                reAsk = reAsk + 1;
                                WirteStatusLog(string.Format(Application.Current.Resources["UIReAskProtocol"] as string, GetLanguage(languageIndex), reAsk));
                                result = AskProtocol(token, languageIndex, ref successNum, ref failNum, ref reAsk);
                            }                            
                            break;
                    }
                    // Leaves the polling loop once the outcome has been handled.
                    break;
                }
                else
                {
                    // With a predicate that is always false, SpinUntil simply waits about 0.5 ms
                    // before gpc is checked again.
                    SpinWait.SpinUntil(() => false, TimeSpan.FromMilliseconds(0.5));
                }                
            }
            // Every attempt, including each recursive retry, pauses one second before returning.
            System.Threading.Thread.Sleep(1000);
            return result;
        }        

        /// <summary>
        /// 组合协议文件路径，并确保其位于协议目录之内
        /// </summary>
        private static string GetProtocolFilePath(string baseDir, string name, string fileName)
        {
            // The root gets exactly one trailing separator, so the prefix check cannot match a
            // sibling folder such as ProtocolManageX.
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(Path.Combine(root, name), fileName));
            // A name that resolves outside the root, for example one containing .., throws an
            // IOException, which AskProtocol reports as a save failure.
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Invalid protocol file path: " + fileName);
            return fullPath;
        }

        /// <summary>
        /// 获取当前语言的索引值
        /// </summary>
        public byte GetLanguageIndex()
        {
            // Only the ASCII driver sends a language index, and unknown cultures fall back to 0.
            // RTU uses 0xFF, which GetLanguage shows as "" and GetProtocolAppendName turns into
            // the .dat suffix.
            if (communDriver == CommunDriver.ASCII)
            {
                switch (App.Language)
                {
                    case "zh-CN":
                        return 0;
                    case "en-US":
                        return 1;
                    case "ru-RU":
                        return 2;
                    default:
                        return 0;
                }
            }
            else
            {
                return 0xFF;
            }
        }

        /// <summary>
        /// 将下载所得协议信息写入到本地文件
        /// </summary>
        /// <param name="fileByte">协议信息</param>
        public void SetFileData(byte[] fileByte,string fileUrl)
        {
            // The directory is created if it is missing, or unhidden if it exists. It is hidden
            // again after the write.
            string fileDic = Path.GetDirectoryName(fileUrl);
            if (!Directory.Exists(fileDic))
            {
                Directory.CreateDirectory(fileDic);// 如果文件夹不存在，则创建
            }
            else
            {
                CommonFun.SetHiddenAttribude(fileDic, false);
            }
            // FileMode.Create overwrites any earlier file of the same name.
            using (FileStream fs = new FileStream(fileUrl, FileMode.Create, FileAccess.Write))
            {
                fs.Write(fileByte, 0, fileByte.Length);
            }
            CommonFun.SetHiddenAttribude(fileDic, true);
        }

        public string GetLanguage(int i)
        {
            switch (i)
            {
                case 0:
                    return Application.Current.Resources["UIChinese"] as string;
                case 1:
                    return Application.Current.Resources["UIEnglish"] as string;
                case 2:
                    return Application.Current.Resources["UIRussian"] as string;
                default:
                    return "";
            }
        }

        public string GetProtocolAppendName(int i)
        {
            switch (i)
            {
                case 0:
                    return "-zh-CN.xml";
                case 1:
                    return "-en-US.xml";
                case 2:
                    return "-ru-RU.xml";
                default:
                    return ".dat";
            }
        }

        /// <summary>
        /// Returns a new brush on each call; unknown ranks fall back to black.
        /// </summary>
        public static SolidColorBrush GetBrush(StatusMessageRank rank)
        {
            switch (rank)
            {
                case StatusMessageRank.OK:
                    return new SolidColorBrush(Colors.DarkGreen);
                case StatusMessageRank.Normal:
                    return new SolidColorBrush(Colors.Black);
                case StatusMessageRank.Error:
                    return new SolidColorBrush(Colors.Red);
                case StatusMessageRank.Warn:
                    return new SolidColorBrush(Colors.Chocolate);
                default:
                    return new SolidColorBrush(Colors.Black);
            }
        }
        #endregion

        #region 操作按钮
        /// <summary>
        /// Clicks do nothing without a running client. The button text, set by StartTask and its
        /// continuation, decides whether this cancels or starts.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_NetWorkClient == null || !_NetWorkClient.IsRunning)
            {
                return;
            }
            if (OperateBtn.Content.ToString() == Application.Current.Resources["UICanel"] as string)
            {
                // Once the transfer has succeeded, the click does nothing. Otherwise a
                // CancelAskProtocol packet with payload 15 is sent and the token is cancelled.
                if (!IsSuccess)
                {
                    List<byte> cancelSign = new List<byte>() { 15 };
                    _NetWorkClient.Send(CommProvider.GetSingleText((byte)QuestionType.CancelAskProtocol, ModualType, cancelSign).ToArray(), Application.Current.Resources["UICancelAskProtocol"] as string);
                    StopTask();
                }
            }
            else
            {
                StartTask();
            }
        }

        #endregion

        /// <summary>
        /// Stopping the task first lets a running transfer see cancellation before the client is
        /// disposed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            StopTask();
            StopServer();
        }
    }

    /// <summary>
    /// Reassembles one protocol download. The network handler writes into it, and AskProtocol polls
    /// IsEnd and then reads ErrorFlag.
    /// </summary>
    public class GetProtocolClass
    {
        public GetProtocolClass(byte _languageType)
        {
            languageFlag = _languageType;
            protocolName = string.Empty;
            pageID = 1;
            IsEnd = false;
            // ErrorFlag starts at 2 and is meaningful only once IsEnd is true.
            ErrorFlag = 2;
        }

        /// <summary>
        /// 语言类型
        /// </summary>
        public byte languageFlag { get; set; }

        /// <summary>
        /// 是否获取结束
        /// </summary>
        public bool IsEnd { get; set; }

        /// <summary>
        /// 错误标记,0:正常；1：服务器无该协议；2：数据传输异常
        /// </summary>
        public int ErrorFlag { get; set; }

        /// <summary>
        /// 协议文件总字节数
        /// </summary>
        public int TotalByteNum { get; set; }

        /// <summary>
        /// 协议文件分片总数
        /// </summary>
        public int TotalPageNum { get; set; }

        /// <summary>
        /// 页码
        /// </summary>
        public int pageID { get; set; }

        /// <summary>
        /// 协议名称
        /// </summary>
        public string protocolName { get; set; }

        /// <summary>
        /// 协议内容
        /// </summary>
        public List<byte> protocolByteList = new List<byte>();

        /// <summary>
        /// 分片协议内容表
        /// </summary>
        public Dictionary<int, List<byte>> listDictionary = new Dictionary<int, List<byte>>();

        /// <summary>
        /// Header layout: bytes 0–3 hold the total byte count, byte 4 the language, bytes 5–8 the
        /// page count, and the rest the UTF-8 protocol name. A length of 1 to 8 throws in
        /// BitConverter, which the handler turns into a transfer error.
        /// </summary>
        public void SetTotalByte(byte[] _totalList)
        {
            if (_totalList.Length == 0)
            {
                IsEnd = true;
                ErrorFlag = 1;//服务器无该协议
                return;
            }
            TotalByteNum = BitConverter.ToInt32(_totalList, 0);
            languageFlag = _totalList[4];
            TotalPageNum = BitConverter.ToInt32(_totalList, 5);
            protocolName = Encoding.UTF8.GetString(_totalList, 9, _totalList.Length - 9);
        }

        public void CollectPageByte(List<byte> _totalList)
        {
            // Each page is a 4-byte page number followed by data, keyed by that number. A repeated
            // page number throws on Add.
            listDictionary.Add(BitConverter.ToInt32(_totalList.ToArray(), 0), _totalList.GetRange(4, _totalList.Count - 4));
            // Once every page has arrived, pages 1 to TotalPageNum are joined in order whatever
            // their arrival order. For example, pages arriving as 2, 1, 3 are joined as 1, 2, 3; a
            // page numbered 0 would leave page TotalPageNum missing, and the lookup would throw.
            if (listDictionary.Count == TotalPageNum)
            {
                for (int i = 1; i <= TotalPageNum; i++)
                {
                    protocolByteList.AddRange(listDictionary[i]);
                }
                // A joined length equal to TotalByteNum means success; any mismatch ends the
                // request with ErrorFlag 2, which triggers a retry.
                if (protocolByteList.Count == TotalByteNum)
                {
                    IsEnd = true;
                    ErrorFlag = 0;//请求成功
                }
                else
                {
                    IsEnd = true;
                    ErrorFlag = 2;//数据接收有误，请重新申请
                }
            }
        }
    }
}
