/*
 * Central controller for a battery monitoring station. LoadProtocol reads a protocol XML into
 * lists of telemetry, parameter, switch, extended and manufacturer variables. OpenLink opens the
 * serial port. StartScan's timer, or any caller of SendRequest, queues ASCII request frames. A
 * single background thread sends each request, reads the reply up to a carriage return and parses
 * it. It then posts the result to the synchronization context captured at construction. There
 * FinishExchange records the exchange, and HandleReply picks a handler by the request's CID2 to
 * update the variable lists. The selected packs are kept as a bit mask, bit i for pack i, in
 * PacksScanFlag and in the settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using BatteryStudio.Properties;

namespace BatteryStudio
{
    /// <summary>
    /// 应用程序架构：协议文件、串口链路、报文交换及应答处理
    /// </summary>
    public class StudioCtrl : ObservableObject
    {
        #region 协议

        /// <summary>
        /// Supplies the CID2 codes that ScanPacks sends and HandleReply dispatches on.
        /// </summary>
        public ProtocolCommand ProtocolCmd = new ProtocolCommand();

        /// <summary>
        /// Version byte put into every request; LoadProtocol sets it from ASCIIProtocolMode.
        /// </summary>
        public byte RemoteProtocolVer { get; set; } = VERClass.VER;

        public ASCIIModeEnum ASCIIProtocolMode { get; set; } = ASCIIModeEnum.Normal;

        /// <summary>
        /// 参数的温度单位
        /// </summary>
        public string CP_ParaTmprType { get; set; }

        /// <summary>
        /// 功能开关组的起始参数序号
        /// </summary>
        public int CP_BitParaStartIndex { get; set; }

        /// <summary>
        /// 功能开关组数
        /// </summary>
        public byte CP_BitParaByteNum { get; set; }

        /// <summary>
        /// LoadProtocol replaces these lists and dictionaries with new instances, so any reference
        /// taken before a reload keeps the old variables.
        /// </summary>
        public List<DigitVar> DigitVarList = new List<DigitVar>();
        public List<ParaIntVar> IntParaList = new List<ParaIntVar>();
        public List<ParaIntVar> BitParaGroupList = new List<ParaIntVar>();
        public List<ParaBitVar> BitParaList = new List<ParaBitVar>();
        public List<ParaIntVar> AdjustParaList = new List<ParaIntVar>();
        public Dictionary<string, List<ExtendVar>> ExtendInfoDic = new Dictionary<string, List<ExtendVar>>();
        /// <summary>
        /// Each key's StrValue is a group name and its BoolValue is that group's enable bit.
        /// HandleExtendPara walks this dictionary in enumeration order to pair groups with mask
        /// bits and reply sections.
        /// </summary>
        public Dictionary<BoolStringClass, List<ExtendVar>> ExtendParaDic = new Dictionary<BoolStringClass, List<ExtendVar>>();
        public List<ManufacVar> ManufacVarList = new List<ManufacVar>();

        /// <summary>
        /// 已有应答覆盖全部变量的扩展信息分组
        /// </summary>
        public HashSet<string> CoveredExtendSections = new HashSet<string>();

        private bool protocolLoaded;

        public bool ProtocolLoaded
        {
            get { return protocolLoaded; }
            set { protocolLoaded = value; RaisePropertyChanged("ProtocolLoaded"); }
        }

        #endregion

        #region 状态

        private bool linkOn;
        private bool login;
        private bool administor;
        private bool paramLoaded;
        private byte curDispPackIndex;
        private string paraModualName = string.Empty;
        private bool digitReocrding;
        private int digitRecordCount;
        private string internalPartNumber;
        private string internalProduct;

        public bool LinkOn
        {
            get { return linkOn; }
            set { linkOn = value; RaisePropertyChanged("LinkOn"); }
        }

        public bool Login
        {
            get { return login; }
            set { login = value; RaisePropertyChanged("Login"); }
        }

        public bool Administor
        {
            get { return administor; }
            set { administor = value; RaisePropertyChanged("Administor"); }
        }

        public bool ParamLoaded
        {
            get { return paramLoaded; }
            set { paramLoaded = value; RaisePropertyChanged("ParamLoaded"); }
        }

        public byte CurDispPackIndex
        {
            get { return curDispPackIndex; }
            set { curDispPackIndex = value; RaisePropertyChanged("CurDispPackIndex"); }
        }

        public string ParaModualName
        {
            get { return paraModualName; }
            set { paraModualName = value; RaisePropertyChanged("ParaModualName"); }
        }

        public bool DigitReocrding
        {
            get { return digitReocrding; }
            set { digitReocrding = value; RaisePropertyChanged("DigitReocrding"); }
        }

        public int DigitRecordCount
        {
            get { return digitRecordCount; }
            set { digitRecordCount = value; RaisePropertyChanged("DigitRecordCount"); }
        }

        /// <summary>
        /// Prefix for the per-pack log files: pack 0 with prefix "log" writes "log_Pack_1.xls".
        /// </summary>
        public string DigitRecordSyncFileName { get; set; }

        public string InternalPartNumber
        {
            get { return internalPartNumber; }
            set { internalPartNumber = value; RaisePropertyChanged("InternalPartNumber"); }
        }

        public string InternalProduct
        {
            get { return internalProduct; }
            set { internalProduct = value; RaisePropertyChanged("InternalProduct"); }
        }

        /// <summary>
        /// 最近读到的板卡时间
        /// </summary>
        public DateTime BoardTime { get; set; }

        /// <summary>
        /// 扫描的电池包，第i位对应Pack i
        /// </summary>
        public uint PacksScanFlag { get; set; }

        /// <summary>
        /// Read from settings on every access; StartScan multiplies it by 1000 to get the timer
        /// period in milliseconds.
        /// </summary>
        public int FreshDuty
        {
            get { return Settings.Default.FreshDuty; }
        }

        public string SoftWareName
        {
            get
            {
                AssemblyName name = Assembly.GetExecutingAssembly().GetName();
                return name.Name + " V" + name.Version;
            }
        }

        /// <summary>
        /// A pack's position in this list equals its pack number, and its ItemID is its bit in
        /// PacksScanFlag.
        /// </summary>
        public ObservableCollection<PackItems> PackItemsList = new ObservableCollection<PackItems>();

        /// <summary>
        /// Only appended from FinishExchange, which runs on the captured context when one exists.
        /// </summary>
        public ObservableCollection<CommunicationRecord> RecordList = new ObservableCollection<CommunicationRecord>();

        /// <summary>
        /// 实时记录表：序号、Pack#、日期、时间、模式、告警，然后每个遥测变量一列
        /// </summary>
        public DataTable RealRecordDataTable;

        /// <summary>
        /// RTN文字
        /// </summary>
        public Func<byte, string> ReturnMessage = ASCIIDataFrame.GetReturnMessage;

        /// <summary>
        /// Indexed by INFO[1] of a telemetry reply; any value of 3 or more is written as its
        /// number.
        /// </summary>
        private static readonly string[] modeNames = { "Standby", "Charge", "Discharge" };

        #endregion

        /// <summary>
        /// Captured when the controller is constructed. When it is null, FinishExchange runs
        /// directly on the exchange thread.
        /// </summary>
        private readonly SynchronizationContext context;
        /// <summary>
        /// Unbounded queue between SendRequest callers and the single exchange thread, so only one
        /// request is on the wire at a time and replies never interleave.
        /// </summary>
        private readonly BlockingCollection<ASCIIDataFrame> requests = new BlockingCollection<ASCIIDataFrame>();
        private SerialPort port;
        /// <summary>
        /// System.Threading.Timer, so ScanPacks runs on thread-pool threads and may overlap UI
        /// work.
        /// </summary>
        private Timer scanTimer;

        /// <summary>
        /// 一次交换结束：请求、应答（超时或无法解析时为null）、记录
        /// </summary>
        public event Action<ASCIIDataFrame, ASCIIDataFrame, CommunicationRecord> ExchangeDone;

        public StudioCtrl()
        {
            context = SynchronizationContext.Current;
            PacksScanFlag = Settings.Default.PacksFlag;
            for (int i = 0; i < Settings.Default.TotalPackNum; i++)
            {
                // Example: PacksFlag 0b101 with three packs checks Pack1 and Pack3.
                PackItems item = new PackItems("Pack" + (i + 1), i) { IsChecked = (PacksScanFlag & (1u << i)) != 0 };
                item.PropertyChanged += PackItem_PropertyChanged;
                PackItemsList.Add(item);
            }
            // A background thread does not keep the process alive after the UI exits.
            Thread worker = new Thread(ExchangeLoop) { IsBackground = true };
            worker.Start();
        }

        private void PackItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsChecked")
                return;
            // The whole mask is rebuilt from every item, so it always matches the check boxes
            // whatever order the changes arrive in.
            uint flag = 0;
            foreach (PackItems item in PackItemsList)
            {
                if (item.IsChecked == true)
                    flag |= 1u << item.ItemID;
            }
            PacksScanFlag = flag;
            Settings.Default.PacksFlag = flag;
        }

        public static int GetSelectCnt(uint flag)
        {
            // Example: 0b1011 gives 3.
            return System.Numerics.BitOperations.PopCount(flag);
        }

        public byte Get_SetADR(byte pack)
        {
            return pack;
        }

        /// <summary>
        /// 已登录返回true；否则输入密码：管理员密码为管理员，gyro密码为普通登录
        /// </summary>
        public bool CheckLogin(string pswType = null)
        {
            if (!Login)
            {
                LoginDialog dialog = new LoginDialog { Owner = System.Windows.Application.Current.MainWindow };
                if (dialog.ShowDialog() == true)
                {
                    string psw = dialog.pswBox.Password;
                    if (psw == CommonFun.loginManageModel.adminPsw)
                        Login = Administor = true;
                    else if (psw == CommonFun.loginManageModel.gyroPsw)
                        Login = true;
                }
            }
            return Login;
        }

        #region 协议文件

        private static IEnumerable<DataRow> Rows(DataSet ds, string table)
        {
            // A missing table yields no rows, so optional sections simply leave their lists empty.
            return ds.Tables.Contains(table) ? ds.Tables[table].Rows.Cast<DataRow>() : Enumerable.Empty<DataRow>();
        }

        /// <summary>
        /// 读取协议文件到各变量表
        /// </summary>
        public void LoadProtocol(string path)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(path);
            // The config table is read directly and must exist with at least one row.
            DataRow config = ds.Tables["config"].Rows[0];
            ParaModualName = config["modualName"].ToString();
            // Enum.Parse throws unless asciiMode exactly names an ASCIIModeEnum member.
            ASCIIProtocolMode = (ASCIIModeEnum)Enum.Parse(typeof(ASCIIModeEnum), config["asciiMode"].ToString());
            if (ASCIIProtocolMode == ASCIIModeEnum.Self)
                RemoteProtocolVer = VERClass.VERSelf;
            else if (ASCIIProtocolMode == ASCIIModeEnum.Normal2_0 || ASCIIProtocolMode == ASCIIModeEnum.Normal2_0New)
                RemoteProtocolVer = VERClass.VER2_0;
            else
                RemoteProtocolVer = VERClass.VER;
            CP_ParaTmprType = config["paraTmprType"].ToString();

            DigitVarList = Rows(ds, "telemeter").Select(dr => new DigitVar(dr)).ToList();
            IntParaList = Rows(ds, "parameter").Select(dr => new ParaIntVar(dr)).ToList();
            AdjustParaList = Rows(ds, "adjust").Select(dr => new ParaIntVar(dr)).ToList();
            ExtendInfoDic = new Dictionary<string, List<ExtendVar>>();
            foreach (DataRow dr in Rows(ds, "extend_info"))
            {
                ExtendVar v = new ExtendVar(dr);
                if (!ExtendInfoDic.ContainsKey(v.VarInfoType))
                    ExtendInfoDic.Add(v.VarInfoType, new List<ExtendVar>());
                ExtendInfoDic[v.VarInfoType].Add(v);
            }
            CoveredExtendSections = new HashSet<string>();
            ExtendParaDic = new Dictionary<BoolStringClass, List<ExtendVar>>();
            foreach (DataRow dr in Rows(ds, "extend_para"))
            {
                ExtendVar v = new ExtendVar(dr);
                // Keys are found by StrValue, so all rows with the same infotype share one key and
                // one list.
                BoolStringClass key = ExtendParaDic.Keys.FirstOrDefault(k => k.StrValue == v.VarInfoType);
                if (key == null)
                {
                    key = new BoolStringClass { StrValue = v.VarInfoType };
                    ExtendParaDic.Add(key, new List<ExtendVar>());
                }
                ExtendParaDic[key].Add(v);
            }
            BitParaGroupList = new List<ParaIntVar>();
            BitParaList = new List<ParaBitVar>();
            foreach (DataRow dr in Rows(ds, "bit_parameter"))
            {
                string groupName = dr["infotype"].ToString();
                // Rows are grouped by infotype, and a group's ParaIndex comes from the first row
                // of that group.
                ParaIntVar group = BitParaGroupList.FirstOrDefault(g => g.VarName == groupName);
                if (group == null)
                {
                    group = new ParaIntVar { VarName = groupName, ParaIndex = Convert.ToInt32(dr["paraIndex"]) };
                    BitParaGroupList.Add(group);
                }
                // The caption column is chosen by App.Language, so the file needs a caption column
                // for the current language.
                BitParaList.Add(new ParaBitVar { VarName = dr["caption_" + App.Language].ToString(), GroupParaVar = group, BitIndex = Convert.ToInt32(dr["bitIndex"]) });
            }
            // Example: groups with ParaIndex 20 and 21 give 20; with no groups, the index after
            // the last integer parameter is used.
            CP_BitParaStartIndex = BitParaGroupList.Count == 0 ? IntParaList.Count : BitParaGroupList.Min(g => g.ParaIndex);
            CP_BitParaByteNum = (byte)BitParaGroupList.Count;
            // The manufacturer index is the row order, which HandleManufac relies on to match
            // reply entries; datatype is parsed ignoring case.
            ManufacVarList = Rows(ds, "manufacture").Select((dr, i) => new ManufacVar(dr["caption_" + App.Language].ToString(), i, Convert.ToInt32(dr["byte"]),
                (DataInfoType)Enum.Parse(typeof(DataInfoType), dr["datatype"].ToString(), true))).ToList();
            // Cleared because the new parameter lists hold no values read from the device yet.
            ParamLoaded = false;
            ProtocolLoaded = true;
        }

        /// <summary>
        /// 按遥测变量建立实时记录表，前六列的列名由调用者给出
        /// </summary>
        public void CreateRecordTable(string numberName, string dateName, string timeName, string modeName, string alarmName)
        {
            // Column order must match the row HandleTeleMeter adds: number, pack, date, time,
            // mode, alarm, then one float per DigitVar in list order. Call it after LoadProtocol
            // and before recording starts.
            DataTable table = new DataTable();
            table.Columns.Add(numberName, typeof(int));
            table.Columns.Add("Pack#", typeof(int));
            table.Columns.Add(dateName, typeof(DateTime));
            table.Columns.Add(timeName, typeof(DateTime));
            table.Columns.Add(modeName, typeof(string));
            table.Columns.Add(alarmName, typeof(string));
            foreach (DigitVar v in DigitVarList)
                table.Columns.Add(v.VarName, typeof(float)).Caption = v.VarNameUnit;
            RealRecordDataTable = table;
        }

        #endregion

        #region 链路与报文交换

        /// <summary>
        /// 按设置打开串口
        /// </summary>
        public void OpenLink()
        {
            // The settings are read at each call. If Open throws, LinkOn stays false.
            port = new SerialPort(Settings.Default.PortName, Settings.Default.BaudRate, Settings.Default.Parity, Settings.Default.DataBits, Settings.Default.StopBits);
            port.Open();
            LinkOn = true;
        }

        /// <summary>
        /// 每FreshDuty秒扫描一次遥测
        /// </summary>
        public void StartScan()
        {
            // The first scan fires at once because the due time is 0; further calls do nothing
            // while a timer exists.
            if (scanTimer == null)
                scanTimer = new Timer(_ => ScanPacks(), null, 0, FreshDuty * 1000);
        }

        public void CloseLink()
        {
            // LinkOn is cleared first so that scans firing during shutdown return early.
            LinkOn = false;
            if (scanTimer != null)
                scanTimer.Dispose();
            scanTimer = null;
            if (port != null)
                port.Close();
        }

        /// <summary>
        /// 请求扫描标记中每个电池包的遥测；上一轮未完成时跳过
        /// </summary>
        public void ScanPacks()
        {
            // A scan is skipped while requests are still waiting; the one being exchanged has
            // already left the queue and is not counted.
            if (!LinkOn || requests.Count > 0)
                return;
            for (byte pack = 0; pack < PackItemsList.Count; pack++)
            {
                // Example: flag 0b110 requests packs 1 and 2, each addressed by its pack number
                // and carrying it as a one-byte INFO.
                if ((PacksScanFlag & (1u << pack)) != 0)
                {
                    SendRequest(new ASCIIDataFrame(RemoteProtocolVer, Get_SetADR(pack), ASCIIProtocolMode, ProtocolCmd.CID2_TeleMeter, new ParaInfo { ByteNum = 1, Value = pack })
                    {
                        Comment = "TeleMeter(Pack#" + pack + ")"
                    });
                }
            }
        }

        /// <summary>
        /// 请求排队，由交换线程逐一发送
        /// </summary>
        public void SendRequest(ASCIIDataFrame frame)
        {
            // BlockingCollection lets the timer thread and the UI add requests concurrently.
            requests.Add(frame);
        }

        private void ExchangeLoop()
        {
            // Blocks while the queue is empty and runs for the life of the process.
            foreach (ASCIIDataFrame request in requests.GetConsumingEnumerable())
            {
                string replyText = null;
                ASCIIDataFrame reply = null;
                string error = null;
                try
                {
                    // Drops bytes left from an earlier late reply so they are not parsed as this
                    // reply.
                    port.DiscardInBuffer();
                    port.Write(request.ToTxdString());
                    port.ReadTimeout = request.CommandReadTimeout;
                    // ReadTo strips the terminator, so it is appended again before parsing; a
                    // parse failure leaves reply null and records the exception message.
                    replyText = port.ReadTo("\r") + "\r";
                    reply = ASCIIDataFrame.Parse(replyText);
                }
                catch (TimeoutException)
                {
                    error = "Timeout";
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                // Every request is dispatched, whether it succeeded, timed out or failed.
                Dispatch(() => FinishExchange(request, reply, replyText, error));
            }
        }

        private void Dispatch(Action action)
        {
            if (context == null)
                action();
            else
                context.Post(_ => action(), null);
        }

        /// <summary>
        /// 记录一次交换并处理正常应答
        /// </summary>
        private void FinishExchange(ASCIIDataFrame request, ASCIIDataFrame reply, string replyText, string error)
        {
            // The request and reply texts are recorded without their trailing carriage return.
            CommunicationRecord record = new CommunicationRecord(request.Comment, request.ToTxdString().TrimEnd('\r'), replyText == null ? null : replyText.TrimEnd('\r'), error);
            if (reply != null)
            {
                // Only replies whose CID2 equals RTN_NoneErr are passed to HandleReply. If the
                // handler throws, its message replaces the return text and the reply is treated as
                // missing.
                record.AckInfoText = ReturnMessage(reply.CID2);
                if (reply.CID2 == ASCIIDataFrame.RTN_NoneErr)
                {
                    try
                    {
                        HandleReply(request, reply);
                    }
                    catch (Exception e)
                    {
                        record.AckInfoText = e.Message;
                        reply = null;
                    }
                }
            }
            // True for a timeout, a parse failure, a non-zero return code or a failed handler;
            // ExchangeDone then gets a null reply in all but the non-zero-code case.
            record.IsAckError = reply == null || reply.CID2 != ASCIIDataFrame.RTN_NoneErr;
            RecordList.Add(record);
            if (ExchangeDone != null)
                ExchangeDone(request, reply, record);
        }

        #endregion

        #region 应答处理

        /// <summary>
        /// 按请求的CID2处理正常应答
        /// </summary>
        public void HandleReply(ASCIIDataFrame request, ASCIIDataFrame reply)
        {
            // A missing INFO becomes an empty list for the handlers that take it; the other
            // handlers read reply.INFO directly.
            List<byte> info = reply.INFO ?? new List<byte>();
            // Dispatch uses the request's CID2, because the reply's CID2 holds the return code.
            if (request.CID2 == ProtocolCmd.CID2_TeleMeter)
                HandleTeleMeter(reply);
            else if (request.CID2 == ProtocolCmd.CID2_GetAllParas)
                HandleAllParas(reply);
            else if (request.CID2 == ProtocolCmd.CID2_GetTime)
                BoardTime = reply.GetDateTime(0, 7);
            else if (request.CID2 == (byte)ASCIICommandCode.ObjectManufacEqReportP)
                HandleManufac(info);
            else if (request.CID2 == 0xE1)
            {
                // Bytes 2 to 11 and 12 to 31 of INFO, with trailing spaces trimmed.
                InternalPartNumber = reply.GetStringData(2, 10).TrimEnd();
                InternalProduct = reply.GetStringData(12, 20).TrimEnd();
            }
            else if (request.CID2 == 250)
                HandleExtendInfo(info);
            else if (request.CID2 == 0xFB)
                HandleExtendPara(reply);
        }

        private void HandleTeleMeter(ASCIIDataFrame reply)
        {
            // INFO[0] is the pack, INFO[1] the mode and INFO[2] the alarm byte; each DigitVar
            // reads its own value from the whole INFO.
            byte pack = reply.INFO[0];
            foreach (DigitVar v in DigitVarList)
                v.UpdateValue(reply.INFO);
            if (pack < PackItemsList.Count)
                PackItemsList[pack].IsOnline = true;
            if (!DigitReocrding)
                return;
            DateTime now = DateTime.Now;
            string mode = reply.INFO[1] < modeNames.Length ? modeNames[reply.INFO[1]] : reply.INFO[1].ToString();
            // Example: alarm 0 gives "Normal", and 5 gives "0x05".
            string alarm = reply.INFO[2] == 0 ? "Normal" : "0x" + reply.INFO[2].ToString("X2");
            // Any variable whose value does not convert to float makes this throw; FinishExchange
            // then records the message and counts the exchange as an error.
            List<float> values = DigitVarList.Select(v => Convert.ToSingle((object)v.VarValue)).ToList();
            DigitRecordCount++;
            RealRecordDataTable.Rows.Add(new object[] { DigitRecordCount, (int)pack, now, now, mode, alarm }.Concat(values.Cast<object>()).ToArray());
            string line = string.Join("\t", new[] { pack.ToString(), now.ToString("yyyy-MM-dd"), now.ToString("HH:mm:ss"), mode, alarm }.Concat(values.Select(v => v.ToString())));
            // Each line is the pack, date, time, mode, alarm and values, tab-separated and ended
            // by a tab and CRLF. It is appended in the system default encoding to the file for
            // pack + 1.
            File.AppendAllText(string.Format("{0}_Pack_{1}.xls", DigitRecordSyncFileName, pack + 1), line + "\t\r\n", Encoding.Default);
        }

        /// <summary>
        /// 应答格式同设置全部参数：Pack、7个参数、其余参数数及参数、开关组数及组值、10字节模组名。
        /// 模组名取自最后10字节，未加载协议时也能读到
        /// </summary>
        private void HandleAllParas(ASCIIDataFrame reply)
        {
            // Example with more = 3: pos moves from 1 to 15 after the first seven 2-byte values.
            // INFO[15] is read and pos becomes 16. Three values take pos to 22, the group count is
            // INFO[22], and group bytes start at 23. Values beyond a list's length are skipped,
            // but pos still advances so the later fields stay aligned.
            ParaModualName = reply.GetStringData(reply.INFO.Count - 10, 10).Trim();
            int pos = 1;
            for (int i = 0; i < 7; i++, pos += 2)
            {
                if (i < IntParaList.Count)
                    IntParaList[i].ConvertFill(reply.GetIntData(pos, 2), CP_ParaTmprType);
            }
            int more = reply.INFO[pos++];
            for (int i = 7; i < 7 + more; i++, pos += 2)
            {
                if (i < IntParaList.Count)
                    IntParaList[i].ConvertFill(reply.GetIntData(pos, 2), CP_ParaTmprType);
            }
            int groups = reply.INFO[pos++];
            for (int i = 0; i < groups; i++, pos++)
            {
                if (i < BitParaGroupList.Count)
                    BitParaGroupList[i].GroupData = reply.INFO[pos];
            }
            ParamLoaded = true;
        }

        /// <summary>
        /// 应答格式同设置厂商信息：Pack、条数，每条为字节数及数值
        /// </summary>
        private void HandleManufac(List<byte> info)
        {
            // INFO[1] is the entry count, and each entry is a length byte followed by that many
            // bytes. Example: [pack, 2, 3, 'A','B',' ', 1, 0x0F] gives "AB" for an Ascii first
            // entry, and "0F" in Hex or "15" otherwise for the second. The loop stops at the
            // smaller of the entry count and the list length.
            int pos = 2;
            for (int i = 0; i < info[1] && i < ManufacVarList.Count; i++)
            {
                List<byte> bytes = info.GetRange(pos + 1, info[pos]);
                pos += 1 + info[pos];
                switch (ManufacVarList[i].ManufacType)
                {
                    case DataInfoType.Ascii:
                        ManufacVarList[i].ManufacValue = Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd(' ', '\0');
                        break;
                    case DataInfoType.Hex:
                        ManufacVarList[i].ManufacValue = string.Join(" ", bytes.Select(b => b.ToString("X2")));
                        break;
                    default:
                        ManufacVarList[i].ManufacValue = string.Join(" ", bytes);
                        break;
                }
            }
        }

        /// <summary>
        /// 更新应答覆盖的扩展信息；分组的变量全被覆盖后记入CoveredExtendSections
        /// </summary>
        private void HandleExtendInfo(List<byte> info)
        {
            foreach (KeyValuePair<string, List<ExtendVar>> section in ExtendInfoDic)
            {
                // A variable is updated only when its bytes fit in info. Example: with 20 bytes,
                // index 18 with 2 bytes fits (20 ≤ 20), while index 19 with 2 bytes is skipped and
                // keeps its old value.
                foreach (ExtendVar v in section.Value.Where(v => v.VarByteIndex + v.VarByteNum <= info.Count))
                    v.UpdateValue(info);
                // A section is marked only when every variable fits; a shorter later reply does
                // not remove the mark.
                if (section.Value.All(v => v.VarByteIndex + v.VarByteNum <= info.Count))
                    CoveredExtendSections.Add(section.Key);
            }
        }

        /// <summary>
        /// 应答格式同设置扩展参数：Pack、2字节使能掩码、2字节0，每组为长度及数值（变量的byteIndex为组内偏移）
        /// </summary>
        private void HandleExtendPara(ASCIIDataFrame reply)
        {
            int mask = reply.GetIntData(1, 2);
            // Offset 5 skips the pack byte, the 2-byte mask and two zero bytes. Bit i of the mask
            // sets the enable flag of the i-th group in enumeration order.
            int pos = 5;
            int i = 0;
            foreach (KeyValuePair<BoolStringClass, List<ExtendVar>> group in ExtendParaDic)
            {
                group.Key.BoolValue = ((mask >> i++) & 1) == 1;
                // Example: INFO[5] = 4 makes INFO[6..9] the first group's section, and the next
                // length byte is INFO[10]; each variable's byte index counts from the start of its
                // section.
                List<byte> section = reply.INFO.GetRange(pos + 1, reply.INFO[pos]);
                foreach (ExtendVar v in group.Value)
                    v.UpdateValue(section);
                pos += 1 + reply.INFO[pos];
            }
        }

        #endregion
    }
}
