/*
 * Main window that owns one StudioCtrl and routes everything through it: the serial link, protocol
 * loading and the feature windows. Child windows send frames through Window_requestSendEvent,
 * which records each as the last frame sent. They may then call OpenPrompt, which shows a modal
 * progress dialog tied to that frame. StudioCtrl_ExchangeDone matches each finished exchange by
 * reference to the pending prompt or parameter read, then closes the prompt and shows the
 * acknowledgement. Reading all parameters follows the same path and runs a follow-up action only
 * after an error-free acknowledgement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.IO.Ports;
using System.Windows;
using BatteryStudio.Properties;

namespace BatteryStudio
{
    /// <summary>
    /// 主窗口：串口连接、电池包列表及各功能窗口的入口
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 当前通讯方式
        /// </summary>
        public static CommunDriver CurrentCommunDriver = (CommunDriver)Settings.Default.CommunDriverIndex;

        /// <summary>
        /// 协议服务器上的协议列表
        /// </summary>
        public static List<ProtocolClass> RemoteProtocolList = new List<ProtocolClass>();

        /// <summary>
        /// 数据分析窗口（唯一实例）
        /// </summary>
        public static DataAnalysis daWindow;

        /// <summary>
        /// One controller for the window's lifetime, and every child window receives this same
        /// instance.
        /// </summary>
        private StudioCtrl studioCtrl;
        private ProgressDialog progressDialog;
        /// <summary>
        /// Set on every send and read by OpenPrompt, so a prompt always waits for the most recently
        /// sent frame.
        /// </summary>
        private ASCIIDataFrame lastSentFrame;
        /// <summary>
        /// The frame whose exchange closes the progress dialog; null when no prompt is waiting.
        /// </summary>
        private ASCIIDataFrame promptFrame;
        private bool promptShowResult;
        /// <summary>
        /// The pending full-parameter read; afterParaRead runs once its reply arrives without an
        /// acknowledgement error. Both are cleared in ExchangeDone.
        /// </summary>
        private ASCIIDataFrame readParaFrame;
        private Action afterParaRead;
        /// <summary>
        /// Keeps the extend-info window single-instance and lets ExchangeDone reach its expanders;
        /// null once that window reports closing.
        /// </summary>
        private ExtendInfoWindow extendInfoWindow;

        public MainWindow()
        {
            InitializeComponent();
            // Unless the pack selection is retained, PacksFlag is reset to 1 at every start.
            if (!Settings.Default.RetainPackSelect)
                Settings.Default.PacksFlag = 1;
            studioCtrl = new StudioCtrl();
            studioCtrl.ExchangeDone += StudioCtrl_ExchangeDone;
            // Built before the pack list is bound, using column names from the loaded language
            // resources.
            CreateRecordTable();
            packListBox.ItemsSource = studioCtrl.PackItemsList;
            portComboBox.ItemsSource = SerialPort.GetPortNames();
            // Text is set instead of SelectedItem so a saved port that is currently absent still
            // shows.
            portComboBox.Text = Settings.Default.PortName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // These steps run only when enabled and when the dial-up dialog returns true.
            // InitialConnectSetting is a set of bit flags.
            if (Settings.Default.EnableInitialConnect && new DialUpWindow { Owner = this }.ShowDialog() == true)
            {
                int setting = Settings.Default.InitialConnectSetting;
                // For example, 5 opens the link and starts scanning without loading a protocol. 6
                // only loads the protocol, because scanning needs a live link.
                if ((setting & 1) != 0)
                    OpenLink();
                if ((setting & 2) != 0)
                    LoadProtocolFile(Settings.Default.ProtocolFileName);
                // Checked after OpenLink, so a failed open skips the scan.
                if ((setting & 4) != 0 && studioCtrl.LinkOn)
                    studioCtrl.StartScan();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            studioCtrl.CloseLink();
            Settings.Default.Save();
            // Shutdown ends the application even while other windows, such as the data analysis
            // window, are still open.
            Application.Current.Shutdown();
        }

        #region 链路与协议

        private bool OpenLink()
        {
            try
            {
                // If this throws, the button keeps its caption and the error is shown instead.
                studioCtrl.OpenLink();
                connectButton.Content = Application.Current.Resources["CSClose"];
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, (string)Application.Current.Resources["CSError"], MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            // One button toggles the link: it closes an open link, otherwise it saves the port
            // name and opens and scans.
            if (studioCtrl.LinkOn)
            {
                studioCtrl.CloseLink();
                connectButton.Content = Application.Current.Resources["CSOpen"];
                return;
            }
            Settings.Default.PortName = portComboBox.Text;
            Settings.Default.Save();
            if (OpenLink())
                studioCtrl.StartScan();
        }

        /// <summary>
        /// 实时记录表，前六列以界面文字为列名
        /// </summary>
        private void CreateRecordTable()
        {
            studioCtrl.CreateRecordTable((string)Application.Current.Resources["UINumber"], (string)Application.Current.Resources["CSDate"],
                (string)Application.Current.Resources["UITime"], (string)Application.Current.Resources["UIMode"], (string)Application.Current.Resources["CSAlarm"]);
        }

        /// <summary>
        /// 加载协议文件并建立实时记录表
        /// </summary>
        public bool LoadProtocolFile(string path, bool showError = true)
        {
            try
            {
                studioCtrl.LoadProtocol(path);
                // Rebuilt after each load. The path is saved only when both steps succeed, so a
                // failed load keeps the previously saved file.
                CreateRecordTable();
                Settings.Default.ProtocolFileName = path;
                Settings.Default.Save();
                return true;
            }
            catch (Exception ex)
            {
                // With showError false, a failure is reported only through the false return value.
                if (showError)
                    MessageBox.Show(this, ex.Message, (string)Application.Current.Resources["CSError"], MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        private void PackListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PackItems item = packListBox.SelectedItem as PackItems;
            if (item != null)
                studioCtrl.CurDispPackIndex = (byte)item.ItemID;
        }

        /// <summary>
        /// 协议文件路径：ProtocolManage\协议名\协议名-语言.xml（RTU为协议名.dat）
        /// </summary>
        private static string ProtocolPath(string protocolName, CommunDriver driver)
        {
            // For example, protocol P1 with language en-US gives
            // DefaultBaseDirectory\ProtocolManage\P1\P1-en-US.xml. Under RTU it gives
            // ...\P1\P1.dat.
            return Path.Combine(CommonFun.DefaultBaseDirectory + "\\ProtocolManage", protocolName, protocolName + (driver == CommunDriver.RTU ? ".dat" : "-" + App.Language + ".xml"));
        }

        private void ProtocolManage_Click(object sender, RoutedEventArgs e)
        {
            ProtocolDT window = new ProtocolDT { Owner = this };
            // The management window loads files through this method, so the record table and saved
            // path stay in step.
            window.LoadProtocolAction = LoadProtocolFile;
            window.Show();
        }

        private void SelectProtocol_Click(object sender, RoutedEventArgs e)
        {
            List<ProtocolClass> list;
            try
            {
                // Every ProtocolTable row becomes a ProtocolClass. A database error shows a
                // message and returns before the selection dialog opens.
                list = AccessHelper.Adapter(AccessHelper.protocolMdbConn, "select * from ProtocolTable;", new OdbcParameter[0]).Rows.Cast<DataRow>().Select(dr => new ProtocolClass(dr)).ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, (string)Application.Current.Resources["CSError"], MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            SelectProtocolWindow window = new SelectProtocolWindow(list, (int)CurrentCommunDriver, studioCtrl.ParaModualName, studioCtrl.Administor, studioCtrl.ProtocolLoaded, Settings.Default.FactoryMode) { Owner = this };
            if (window.ShowDialog() != true)
                return;
            // selectIndex 0 reloads the saved file and 1 loads the chosen protocol under its
            // driver. 2 reads the module name from the device, opening the link first if needed.
            if (window.selectIndex == 0)
                LoadProtocolFile(Settings.Default.ProtocolFileName);
            else if (window.selectIndex == 1)
            {
                CurrentCommunDriver = window.selectPC.CommunDriver;
                LoadProtocolFile(ProtocolPath(window.selectPC.ProtocolName, CurrentCommunDriver));
            }
            else if (window.selectIndex == 2 && (studioCtrl.LinkOn || OpenLink()))
            {
                // 按设备上报的模组名加载协议
                ReadAllParameters(() =>
                {
                    // Takes the first row whose module name equals the one just read. If none
                    // matches, a prompt is shown and nothing is loaded.
                    ProtocolClass pc = list.FirstOrDefault(p => p.ModualName == studioCtrl.ParaModualName);
                    if (pc == null)
                    {
                        MessageBox.Show(this, (string)Application.Current.Resources["UISelectPartNumber"], (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    // The driver is switched first because ProtocolPath picks the file form from
                    // it.
                    CurrentCommunDriver = pc.CommunDriver;
                    LoadProtocolFile(ProtocolPath(pc.ProtocolName, CurrentCommunDriver));
                });
            }
        }

        private void DownloadProtocol_Click(object sender, RoutedEventArgs e)
        {
            ProtocolTransferWindow window = new ProtocolTransferWindow(CurrentCommunDriver) { Owner = this, ModualType = studioCtrl.ParaModualName };
            // The remote version is preset only when a remote entry has the current module name.
            ProtocolClass remote = RemoteProtocolList.Find(p => p.ModualName == studioCtrl.ParaModualName);
            if (remote != null)
                window.protocolVersion = remote.ProtocolVersion;
            window.ShowDialog();
            // Nothing is loaded unless the transfer window reports success.
            if (window.IsSuccess)
            {
                CurrentCommunDriver = window.communDriver;
                LoadProtocolFile(ProtocolPath(window.protocolName, CurrentCommunDriver));
            }
        }

        #endregion

        #region 请求与提示

        private void Window_requestSendEvent(object sender, RequestSendEventArgs e)
        {
            // Recording the frame here is what lets OpenPrompt find it, so children must send
            // through this handler for their prompts to close.
            lastSentFrame = e.Frame;
            studioCtrl.SendRequest(e.Frame);
        }

        /// <summary>
        /// 显示进度提示直到应答或超时，再按需显示结果
        /// </summary>
        private void OpenPrompt(string typeMsg, Window owner = null, bool showResult = true)
        {
            // The frame was sent just before; its reply is handled on this thread, so it comes later.
            promptFrame = lastSentFrame;
            promptShowResult = showResult;
            // ShowDialog blocks until ExchangeDone closes the dialog. progressDialog is null again
            // afterwards, so a later reply cannot close anything.
            progressDialog = new ProgressDialog { TypeMsg = typeMsg, nonCancelButton = true, Owner = owner ?? this };
            progressDialog.ShowDialog();
            progressDialog = null;
        }

        private void StudioCtrl_ExchangeDone(ASCIIDataFrame request, ASCIIDataFrame reply, CommunicationRecord record)
        {
            // Every child of stackMain must be an Expander with a TextBlock header, or the casts
            // throw. Expanders are only ever made visible here, never hidden.
            if (request.CID2 == 250 && extendInfoWindow != null)
            {
                // 应答覆盖全部变量的分组显示出来
                foreach (System.Windows.Controls.Expander expander in extendInfoWindow.stackMain.Children)
                {
                    if (studioCtrl.CoveredExtendSections.Contains(((System.Windows.Controls.TextBlock)expander.Header).Text))
                        expander.Visibility = Visibility.Visible;
                }
            }
            // Matched by reference, so another frame with the same content does not count.
            if (request == readParaFrame)
            {
                readParaFrame = null;
                // On an acknowledgement error the follow-up is dropped. Otherwise it is queued on
                // the dispatcher instead of running inside this handler.
                if (!record.IsAckError)
                    Dispatcher.BeginInvoke(afterParaRead);
            }
            // Replies for frames with no open prompt stop here, as does any reply that arrives
            // after the prompt has gone.
            if (request != promptFrame || progressDialog == null)
                return;
            promptFrame = null;
            progressDialog.Close();
            if (promptShowResult)
            {
                string text = record.AckInfoText;
                // The board time is appended only when a reply exists and the request was the
                // get-time command.
                if (reply != null && request.CID2 == studioCtrl.ProtocolCmd.CID2_GetTime)
                    text += "\n" + studioCtrl.BoardTime.ToString("yyyy-MM-dd HH:mm:ss");
                string image = "pack://application:,,,/BatteryStudio;component/Images/" + (record.IsAckError ? "error.png" : "ok.png");
                new CustomMessageWindow((string)Application.Current.Resources["CSPrompt"], image, text, "OK", null, 0) { Owner = this }.ShowDialog();
            }
        }

        #endregion

        #region 菜单

        /// <summary>
        /// 连接时先读取全部参数，再打开参数管理窗口
        /// </summary>
        private void Parameters_Click(object sender, RoutedEventArgs e)
        {
            // When offline, the dialog opens with whatever parameter lists the controller already
            // holds.
            if (studioCtrl.LinkOn)
                ReadAllParameters(ShowParaManageDialog);
            else
                ShowParaManageDialog();
        }

        /// <summary>
        /// 读取当前电池包的全部参数，成功后执行then
        /// </summary>
        private void ReadAllParameters(Action then)
        {
            afterParaRead = then;
            // Carries one one-byte parameter, the displayed pack index; pack 3 gives Value 3 and
            // ByteNum 1.
            readParaFrame = new DataFrame(studioCtrl.RemoteProtocolVer, studioCtrl.ProtocolCmd.CID2_GetAllParas, new ParaInfo { ByteNum = 1, Value = studioCtrl.CurDispPackIndex })
            {
                Comment = $"{Application.Current.Resources["CSAcquire"]}{Application.Current.Resources["CSAll"]}{Application.Current.Resources["CSParameters"]}(Pack#{studioCtrl.CurDispPackIndex})"
            };
            // Sent before OpenPrompt so that lastSentFrame is this frame when the prompt captures
            // it.
            Window_requestSendEvent(this, new RequestSendEventArgs(readParaFrame));
            OpenPrompt(readParaFrame.Comment);
        }

        private void ShowParaManageDialog()
        {
            ParaManageDialog dialog = new ParaManageDialog
            {
                Owner = this,
                studioCtrl = studioCtrl,
                intParaList = studioCtrl.IntParaList,
                bitParaList = studioCtrl.BitParaList,
                bitParaGroupList = studioCtrl.BitParaGroupList,
                paraSource = "Pack#" + studioCtrl.CurDispPackIndex
            };
            // Each feature window sends through Window_requestSendEvent and prompts through
            // OpenPrompt, so its replies close its own progress dialog.
            dialog.requestSendEvent += Window_requestSendEvent;
            dialog.openPromptDialogEvent += OpenPrompt;
            dialog.Show();
        }

        private void Adjust_Click(object sender, RoutedEventArgs e)
        {
            AdjustDialog dialog = new AdjustDialog { Owner = this, studioCtrl = studioCtrl, adjustParaList = studioCtrl.AdjustParaList };
            dialog.requestSendEvent += Window_requestSendEvent;
            dialog.openPromptDialogEvent += OpenPrompt;
            dialog.Show();
        }

        private void ScheduleRecord_Click(object sender, RoutedEventArgs e)
        {
            RemoteScheduleDialog dialog = new RemoteScheduleDialog { Owner = this, studioCtrl = studioCtrl };
            dialog.requestSendEvent += Window_requestSendEvent;
            dialog.openPromptDialogEvent += OpenPrompt;
            dialog.Show();
        }

        private void RealTimeRecord_Click(object sender, RoutedEventArgs e)
        {
            RealTimeRecordDialog dialog = new RealTimeRecordDialog
            {
                Owner = this,
                studioCtrl = studioCtrl,
                realRecordDataDefList = studioCtrl.DigitVarList,
                realRecordDataTable = studioCtrl.RealRecordDataTable
            };
            // Only the "Closed" command is handled: it stops digit recording, and other commands
            // are ignored.
            dialog.commandRequest += (s, cmd) =>
            {
                if (cmd == "Closed")
                    studioCtrl.DigitReocrding = false;
            };
            dialog.Show();
        }

        private void ExtendInfo_Click(object sender, RoutedEventArgs e)
        {
            // Only one extend-info window exists, and a second click just brings it forward.
            if (extendInfoWindow != null)
            {
                extendInfoWindow.Activate();
                return;
            }
            extendInfoWindow = new ExtendInfoWindow(studioCtrl.ExtendInfoDic) { Owner = this, studioCtrl = studioCtrl };
            extendInfoWindow.requestSendEvent += Window_requestSendEvent;
            // The window's own Loaded handler makes RefreshTime; this one runs after it.
            extendInfoWindow.Loaded += (s, args) => ((ExtendInfoWindow)s).RefreshTime.Start();
            // The window reports closing through commandRequest. The timer is stopped and the
            // field cleared so the next click creates a new window.
            extendInfoWindow.commandRequest = () =>
            {
                extendInfoWindow.RefreshTime.Stop();
                extendInfoWindow = null;
            };
            extendInfoWindow.Show();
        }

        private void ExtendPara_Click(object sender, RoutedEventArgs e)
        {
            ExtendParaWindow window = new ExtendParaWindow { Owner = this };
            window.extendParaU.studioCtrl = studioCtrl;
            window.extendParaU.ExtendParaDicU = studioCtrl.ExtendParaDic;
            window.extendParaU.requestSendEvent += Window_requestSendEvent;
            window.extendParaU.openPromptDialogEvent += OpenPrompt;
            window.Show();
        }

        private void Manufac_Click(object sender, RoutedEventArgs e)
        {
            ManufacDialog dialog = new ManufacDialog { Owner = this };
            dialog.manufacU.studioCtrl = studioCtrl;
            dialog.manufacU.ManufacVarList = studioCtrl.ManufacVarList;
            dialog.manufacU.requestSendEvent += Window_requestSendEvent;
            dialog.manufacU.openPromptDialogEvent += OpenPrompt;
            dialog.Show();
        }

        private void InternalManufac_Click(object sender, RoutedEventArgs e)
        {
            InternalManufac window = new InternalManufac(studioCtrl) { Owner = this };
            window.requestSendEvent += Window_requestSendEvent;
            window.openPromptDialogEvent += OpenPrompt;
            // When linked, internal manufacturer data is read before the window appears.
            if (studioCtrl.LinkOn)
                window.ReadAllInternalManufac(false);
            window.Show();
        }

        private void FrameRecord_Click(object sender, RoutedEventArgs e)
        {
            new FrameRecordDialog { Owner = this, studioCtrl = studioCtrl, recordframeList = studioCtrl.RecordList }.Show();
        }

        private void DataAnalysis_Click(object sender, RoutedEventArgs e)
        {
            // daWindow is static, so it is created on the first click and only reactivated
            // afterwards.
            if (daWindow == null)
            {
                daWindow = new DataAnalysis();
                daWindow.Show();
            }
            daWindow.Activate();
        }

        private void Manual_Click(object sender, RoutedEventArgs e)
        {
            new PDFWindow(Path.Combine(CommonFun.DefaultBaseDirectory, "Manual.pdf")) { Owner = this }.Show();
        }

        private void AlterPsw_Click(object sender, RoutedEventArgs e)
        {
            // The clicked menu item's Tag, which must be a string, is passed to the dialog.
            new AlterPswDialog((string)((System.Windows.Controls.MenuItem)sender).Tag) { Owner = this }.ShowDialog();
        }

        private void ConnectSetting_Click(object sender, RoutedEventArgs e)
        {
            new ConnectSeting { Owner = this }.ShowDialog();
        }

        private void FactoryMode_Click(object sender, RoutedEventArgs e)
        {
            new FactoryModeWindow { Owner = this }.ShowDialog();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            new AboutDialog { Owner = this, studioCtrl = studioCtrl }.ShowDialog();
        }

        #endregion
    }
}
