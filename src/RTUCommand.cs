/*
 * Declares a value paired with its byte width for sending, where byte order defaults to not
 * little-endian, and the Modbus RTU function codes used by the program.
 */
namespace BatteryStudio
{
    public class SendParaInfo
    {
        public int Value;
        public int ByteNum;
        public bool isLittleEdian = false;
    }

    public class RTUCommandClass
    {
        public const byte ReadCommand = 4;        // 读命令
        public const byte WriteCommand = 0x10;    // 写命令
        public const byte ReadCoilStatus = 1;     // 读线圈
        public const byte WriteCoilStatus = 0x0F; // 写多个线圈
        public const byte ReadKPCommand = 0x03;   // 读保持寄存器
        public const byte WriteKPCommand = 0x06;  // 写单个保持寄存器
        /// <summary>
        /// This shares 0x10 with WriteCommand, so the two cannot be told apart by value.
        /// </summary>
        public const byte WriteManyKPCommand = 0x10;  // 写多个保持寄存
    }
}
