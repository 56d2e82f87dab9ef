/*
 * Defines six one-byte command values, 0x00 through 0x05, for exchanging protocol files under
 * business code 0x10: the client asks, the server reports a total, the client requests each file,
 * the server sends each file's content, and then the client confirms or cancels.
 */
namespace BatteryStudio
{
    //端主动发起请求操作
    /// <summary>
    /// Content summary:
    /// 1.数据字段为总的业务命令：请求协议文件，业务为0x10；对应命令名称：ClientAskProtocol；命令值：0x00
    /// 2.数据字段为总的业务命令：发送协议文件总数，业务为0x10；对应命令名称：ServerSendTotal；命令值：0x01
    /// 3.数据字段为总的业务命令：请求发送每一个协议文件，业务为0x10；对应命令名称：ClientReplayTotal；命令值：0x02
    /// 4.数据字段为总的业务命令：发送单个协议文件的内容，业务为0x10；对应命令名称：ServerSendContent；命令值：0x03
    /// 5.数据字段为总的业务命令：协议版本更新完毕后，通知BMS的确认信号，业务为0x10；对应命令名称：ClientReplayContent；命令值：0x04
    /// 6.数据字段为总的业务命令：取消更新协议文件信号，业务为0x10；对应命令名称：CancelSign；命令值：0x05
    /// </summary>
    public class CS_AskReply
    {
        /// <summary>
        /// The values follow the order of the exchange, and cancel comes last at 0x05.
        /// </summary>
        public const byte ClientAskProtocol = 0x00;/*请求协议文件（0x00）*/
        public const byte ServerSendTotal = 0x01;/*发送协议文件总数*/
        public const byte ClientReplayTotal = 0x02;/*请求发送每一个协议文件（包含协议文件编号）*/
        public const byte ServerSendContent = 0x03;/*发送单个协议文件的内容*/
        public const byte ClientReplayContent = 0x04;/*协议版本更新完毕后，通知BMS的确认信号*/
        public const byte CancelSign = 0x05;/*取消更新协议文件信号*/
    }
}
