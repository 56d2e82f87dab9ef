using log4net;
using System;
using System.Text;
using System.Windows.Controls;

namespace BatteryStudio
{
    /// <summary>
    /// 询问类型
    /// </summary>
    public enum QuestionType
    {
        /// <summary>
        /// Flag bytes on the wire. ReplyStatus and CheckProtocol both equal 2; only CheckProtocol
        /// appears in the receive switch, and ReplyStatus is only sent.
        /// </summary>
        AskProtocol = 0        //申请协议
        , CheckProtocol = 2   //协议版本检查
        , ReceiveProtocol = 4  //是否接收协议
        , ProtocolContent = 3  //传输协议内容
        , TotalProtocol = 1    //协议总信息
        , ReplyStatus = 2     //应答状态
        , CancelAskProtocol = 5   //取消申请协议
    }

    public enum CheckEnum
    {
        /// <summary>
        /// Failed's value 2 also serves as an AskProtocol result code.
        /// </summary>
        None = 0,
        Success = 1,    //成功
        Failed = 2      //失败
    }

    /// <summary>
    /// 校验状态消息等级
    /// </summary>
    public enum StatusMessageRank
    { 
        /// <summary>
        /// Each rank maps to a log colour in GetBrush.
        /// </summary>
        OK,
        Normal,
        Error,
        Warn
    }

    /// <summary>
    /// 数据格式
    /// </summary>
    public enum DataInfoType
    {
        Ascii,      //| |           
        Hex,        //|H|         
        Decimal,    //|D|      
        IP,         //|IP|  
        Binary      //|B|
    }

    /// <summary>
    /// ASCII模式
    /// </summary>
    public enum ASCIIModeEnum
    {
        None = 0,       //无：错误
        Normal = 1,     //普通
        Normal2_0 = 2,  //普通2.0
        Normal2_0New = 3,  //普通2.0
        /// <summary>
        /// 自定义交流模式
        /// </summary>
        Self,   //自定义
    }

    /// <summary>
    /// 委托事件
    /// </summary>
    public delegate void infoevent(object sender, RequestSendEventArgs e);

    /// <summary>
    /// 打开提示对话框
    /// </summary>
    public delegate void OpenPromptDialogEvent(string typeMsg, System.Windows.Window owner = null, bool showResult = true);

    /// <summary>
    /// 通讯驱动
    /// </summary>
    public enum CommunDriver
    {
        /// <summary>
        /// Names are stored as text in ProtocolTable.commun_type and parsed back by ProtocolClass,
        /// so renaming a member breaks existing rows.
        /// </summary>
        ASCII,
        RTU
    }

    /// <summary>
    /// 电芯或非电芯
    /// </summary>
    public enum EchelonOrNormal
    {
        Echelon,    //电芯
        Normal,     //正式电池
        Common      //普通
    }

    /// <summary>
    /// 历史记录申请方式
    /// </summary>
    public enum ReqHistoryType
    {
        First,      //申请—历史信息数量
        Next        //申请具体的历史记录
    }

    /// <summary>
    /// 告警申请方式
    /// </summary>
    public enum ReqWarnType
    {
        First,      //申请—告警数量
        Next,       //申请具体告警
        ResendCurrent       //重发当前。。。
    }

    /// <summary>
    /// 委托结果
    /// </summary>
    public delegate object MyMethod();

    public enum InfoType
    {
        PIA,
        PIB,
        PIC,
        SPA,
        SFA,
        SCA,
        HIA,
        VIA
    }
}
