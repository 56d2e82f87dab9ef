/*
 * Builds Modbus RTU request frames and checks replies against the request that produced them.
 * GetSendByteArray serialises the header and any parameter values, then appends a CRC. RTUFormat
 * checks length, CRC, address and function, then returns only the data bytes. Both rely on GetCRC,
 * which works over a prefix of a byte list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BatteryStudio
{
    /// <summary>
    /// Modbus RTU数据帧
    /// </summary>
    public class RTUDataFrame
    {
        public byte Address;
        public byte Function;
        public ushort Start;
        public ushort Count;
        public SendParaInfo[] Paras;

        public RTUDataFrame(byte address, byte function, ushort start, ushort count, SendParaInfo[] paras)
        {
            Address = address;
            Function = function;
            Start = start;
            Count = count;
            // A null parameter array becomes empty, so GetSendByteArray sends a frame with no byte
            // count or values.
            Paras = paras ?? new SendParaInfo[0];
        }

        /// <summary>
        /// 地址、功能码、起始地址、数量（高字节在前），写命令的字节数与数值，最后CRC（低字节在前）
        /// </summary>
        public byte[] GetSendByteArray()
        {
            List<byte> bytes = new List<byte> { Address, Function, (byte)(Start >> 8), (byte)Start, (byte)(Count >> 8), (byte)Count };
            if (Paras.Length > 0)
            {
                List<byte> values = new List<byte>();
                foreach (SendParaInfo para in Paras)
                {
                    byte[] value = new byte[para.ByteNum];
                    for (int i = 0; i < para.ByteNum; i++)
                        value[para.ByteNum - 1 - i] = (byte)(para.Value >> (8 * i));
                    values.AddRange(para.isLittleEdian ? value.Reverse() : value);
                }
                // The byte count is the total number of value bytes over all parameters, taken as
                // one byte.
                bytes.Add((byte)values.Count);
                bytes.AddRange(values);
            }
            // Example: 01 03 00 10 00 02 gets the CRC over these six bytes, low byte first.
            ushort crc = GetCRC(bytes, bytes.Count);
            bytes.Add((byte)crc);
            bytes.Add((byte)(crc >> 8));
            return bytes.ToArray();
        }

        /// <summary>
        /// 校验应答并返回数据字节；空、过短、CRC错、地址或功能码不符、异常应答时抛出异常
        /// </summary>
        public static byte[] RTUFormat(byte[] reply, RTUDataFrame request)
        {
            // Five bytes is the smallest frame: address, function, one byte, two CRC bytes.
            if (reply == null || reply.Length < 5)
                throw new Exception("No reply or reply too short");
            ushort crc = GetCRC(reply, reply.Length - 2);
            if (reply[reply.Length - 2] != (byte)crc || reply[reply.Length - 1] != (byte)(crc >> 8))
                throw new Exception("CRC error");
            if (reply[0] != request.Address)
                throw new Exception($"Reply from address {reply[0]}, expected {request.Address}");
            // An exception reply carries the request function with bit 0x80 set and its code in
            // reply[2]. The code is looked up among ErrorCode's fields, so those fields must hold
            // byte values.
            if (reply[1] == (request.Function | 0x80))
            {
                // 异常码名称取自ErrorCode
                var field = typeof(ErrorCode).GetFields().FirstOrDefault(f => (byte)f.GetValue(null) == reply[2]);
                throw new Exception($"Exception reply {reply[2]:X2} ({(field == null ? "unknown" : field.Name)})");
            }
            if (reply[1] != request.Function)
                throw new Exception($"Reply function {reply[1]:X2}, expected {request.Function:X2}");
            bool isRead = request.Function == RTUCommandClass.ReadCoilStatus || request.Function == RTUCommandClass.ReadKPCommand || request.Function == RTUCommandClass.ReadCommand;
            if (isRead)
            {
                if (reply.Length < reply[2] + 5)
                    throw new Exception("Reply too short");
                return reply.Skip(3).Take(reply[2]).ToArray();
            }
            // Write replies return everything between the function byte and the CRC; an 8-byte
            // echo gives 4 bytes.
            return reply.Skip(2).Take(reply.Length - 4).ToArray();
        }

        /// <summary>
        /// CRC-16（多项式0xA001）
        /// </summary>
        public static ushort GetCRC(IList<byte> data, int length)
        {
            // Initial value 0xFFFF. Each byte is XORed into the low byte and shifted eight times,
            // XORing 0xA001 whenever the bit shifted out was 1.
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
