/*
 * Shared frame types for the ASCII protocol. ParaInfo pairs a value with the number of bytes it
 * occupies, and RequestSendEventArgs carries a frame to be sent. DataFrame is an ASCIIDataFrame
 * fixed to ADRClass.ADR and ASCIIModeEnum.None, with the version chosen by the caller.
 * CSProtocolPack and ASCIICommandCode hold constant byte values.
 */
using System;

namespace BatteryStudio
{
    /// <summary>
    /// 帧参数：数值及其字节数
    /// </summary>
    public struct ParaInfo
    {
        public int Value;
        public int ByteNum;
    }

    /// <summary>
    /// 帧方向
    /// </summary>
    public enum FrameDirection
    {
        Request,
        Response
    }

    /// <summary>
    /// 发送请求事件参数
    /// </summary>
    public class RequestSendEventArgs : EventArgs
    {
        public ASCIIDataFrame Frame;

        public RequestSendEventArgs(ASCIIDataFrame frame)
        {
            Frame = frame;
        }
    }

    /// <summary>
    /// 旧版数据帧：地址0，普通模式
    /// </summary>
    public class DataFrame : ASCIIDataFrame
    {
        public DataFrame(byte ver, byte cid2, params ParaInfo[] paras)
            : base(ver, ADRClass.ADR, ASCIIModeEnum.None, cid2, paras)
        {
        }
    }

    /// <summary>
    /// 协议传输帧常量
    /// </summary>
    public class CSProtocolPack
    {
        /// <summary>
        /// Being const, this compiles only because CommProvider.ProtocolHeader is itself a
        /// constant, and its value is fixed into this class at build time.
        /// </summary>
        public const byte headInit = (byte)CommProvider.ProtocolHeader;
    }

    /// <summary>
    /// ASCII扩展命令码
    /// </summary>
    public enum ASCIICommandCode : byte
    {
        ObjectManufacEqReportP = 0xE3,  //读厂商信息
        ObjectManufacEqSetP = 0xE4      //设置厂商信息
    }
}
