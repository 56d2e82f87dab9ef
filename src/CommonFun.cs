/*
 * Collects static helpers used by the app's windows: validation of DataGrid rows, a numeric code
 * derived from text, file and folder utilities, and a query to a protocol server. Apart from the
 * two static fields, the helpers keep no state between calls. GetRemoteProtocol blocks its caller
 * until the reply handler signals or the configured timeout ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Xml.Serialization;

namespace BatteryStudio
{
    //校验行数据是否有误
    public class RowDataInfoValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Direct cast, so the rule must be attached to a BindingGroup; items that do not
            // implement IDataErrorInfo or report no error are skipped.
            BindingGroup group = (BindingGroup)value;
            StringBuilder error = null;
            foreach (object item in group.Items)
            {
                IDataErrorInfo info = item as IDataErrorInfo;
                if (info != null)
                {
                    if (!string.IsNullOrEmpty(info.Error))
                    {
                        if (error == null)
                            error = new StringBuilder();
                        // Joins errors with ", ": items reporting "A" and "B" give "A, B".
                        error.Append((error.Length != 0 ? ", " : "") + info.Error);
                    }
                }
            }

            if (error != null)
                return new ValidationResult(false, error.ToString());
            return ValidationResult.ValidResult;
        }
    }
    /// <summary>
    /// 用于判定数据格式是否正确的类
    /// </summary>
    class CommonFun
    {
        /// <summary>
        /// 程序所在目录
        /// </summary>
        public static string DefaultBaseDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>
        /// 登录密码，启动时由userSetting.dat读取
        /// </summary>
        public static LoginManage loginManageModel = new LoginManage();

        /// <summary>
        /// 由文本生成六位数字密码
        /// </summary>
        public static string BaseSNToPsw(string text)
        {
            // 32-bit FNV-1a over the UTF-16 chars: each char is XORed in, then the hash is
            // multiplied by the FNV prime, wrapping modulo 2^32 in the default unchecked context.
            uint hash = 2166136261;
            foreach (char ch in text)
            {
                hash ^= ch;
                hash *= 16777619;
            }
            // Keeps the last six decimal digits and pads with zeros, so a remainder of 42 gives
            // "000042"; the same text always gives the same code.
            return (hash % 1000000).ToString("D6");
        }

        /// <summary>
        /// 设置或清除文件夹的隐藏属性
        /// </summary>
        public static void SetHiddenAttribude(string dir, bool hidden)
        {
            DirectoryInfo di = new DirectoryInfo(dir);
            // Changes only the Hidden flag and keeps the other attributes.
            di.Attributes = hidden ? di.Attributes | FileAttributes.Hidden : di.Attributes & ~FileAttributes.Hidden;
        }

        /// <summary>
        /// 向协议服务器查询协议列表（每行：料号,协议名,版本）；服务器无法连接时为空表
        /// </summary>
        public static List<ProtocolClass> GetRemoteProtocol(int commun)
        {
            // Filled by the reply handler before done is set, so a non-null value after the wait
            // means a reply arrived in time.
            List<ProtocolClass> received = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // Client for the server address and port from the settings, with a 1 MB buffer.
            ZG.NetWork.NetWorkClass client = ZG.NetWork.NetWorkFactory.CreateNetWork(ZG.NetWork.NetWorkType.ZGIOTService, Properties.Settings.Default.RemoteIP, Properties.Settings.Default.RemoteProtocolPort, 1024 * 1024, true);
            client.NetWorkEventHandler += (sender, e) =>
            {
                ZG.NetWork.NetWorkEvent ev = e as ZG.NetWork.NetWorkEvent;
                // Ignores events other than received data and replies to other question types, so
                // only a protocol list answer releases the wait.
                if (ev == null || ev.eventType != ZG.NetWork.NetWorkEventType.RecvData)
                    return;
                ProtocolCommClass pcc = CommProvider.HandleAskReplay(ev.commBuffer);
                if (pcc.flagType != (byte)QuestionType.CheckProtocol)
                    return;
                List<ProtocolClass> list = new List<ProtocolClass>();
                // Reply content is UTF-8 text with blank lines dropped; each line must hold at
                // least three comma-separated fields with a whole number in the third, otherwise
                // the parse throws inside the handler.
                foreach (string line in Encoding.UTF8.GetString(pcc.content.ToArray()).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] fields = line.Split(',');
                    // Each protocol gets its list position as index and the enum name of commun; a
                    // value with no enum member prints as its number.
                    list.Add(new ProtocolClass(fields[0], fields[1], list.Count, ((CommunDriver)commun).ToString(), Convert.ToInt32(fields[2])));
                }
                received = list;
                done.Set();
            };
            // The request is sent only when Run returns null; otherwise nothing is awaited and the
            // empty list is returned.
            if (client.Run() == null)
            {
                client.Send(CommProvider.GetSingleText((byte)QuestionType.CheckProtocol, string.Empty, new List<byte> { (byte)commun }).ToArray(), "CheckProtocol");
                // CommOverTime is in seconds; the wait ends early once the handler sets done.
                done.Wait(Properties.Settings.Default.CommOverTime * 1000);
            }
            client.Dispose();
            // received is null after a timeout or a failed start, so callers always get a list.
            return received ?? new List<ProtocolClass>();
        }

        /// <summary>
        /// 以XML保存对象
        /// </summary>
        public static void Save<T>(T obj, string fileName)
        {
            // FileMode.Create replaces an existing file.
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                new XmlSerializer(typeof(T)).Serialize(fs, obj);
            }
        }

        /// <summary>
        /// 读取Save保存的对象
        /// </summary>
        public static T Load<T>(string fileName)
        {
            // FileMode.Open throws FileNotFoundException when the file is absent; T must match the
            // type passed to Save.
            using (FileStream fs = new FileStream(fileName, FileMode.Open))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        /// <summary>
        /// 判断控件的数据是否有误
        /// </summary>
        public static bool DataGridRowsHasError(System.Windows.Controls.DataGrid dg)
        {
            bool hasError = false;
            for (int i = 0; i < dg.Items.Count; i++)
            {
                // ContainerFromIndex returns null for rows without a generated container, such as
                // virtualized rows off screen, so their errors are not seen.
                DependencyObject obj = dg.ItemContainerGenerator.ContainerFromIndex(i);
                if (obj != null)
                {
                    if (Validation.GetHasError(obj))
                    {
                        hasError = true;
                        // Stops at the first row with an error.
                        break;
                    }
                }


            }
            return hasError;
        }

        public static bool DataGridRowHasError(System.Windows.Controls.DataGrid dg, int index)
        {
            bool hasError = false;
            // Same check for one row; a row with no container counts as having no error.
            DependencyObject obj = dg.ItemContainerGenerator.ContainerFromIndex(index);
            if (obj != null && Validation.GetHasError(obj)) hasError = true;
            else hasError = false;
            return hasError;
        }
    }
}
