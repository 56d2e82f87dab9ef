/*
 * Builds and parses the binary frames of the boot-loader download protocol. A frame is a 0xAA
 * head, three command bytes, a two-byte big-endian length, the data, a 16-bit sum and a 0x55 end.
 * The enums hold the byte values used for the command bytes and the addresses. The
 * DataFrameToByteArray overload puts an address-type byte and a four-byte address before the write
 * data, then hands off to the plain serialiser. Parse works the other way from the first 0xAA in a
 * buffer and reports problems only through comment. AppDataFrame is an ASCII frame with a fixed
 * version and mode.
 */
using System;
using System.Collections.Generic;
using BatteryStudio;

namespace BootLoaderTest
{
    /// <summary>
    /// 帧类别（CID1）；应答的CID3为INFO_RES或INFO_ERROR
    /// </summary>
    public enum FrameCategory : byte
    {
        CMD_GET = 0x01,
        CMD_SET = 0x02,
        INFO_RES = 0x03,
        INFO_ERROR = 0x04
    }

    /// <summary>
    /// 操作对象（CID2）
    /// </summary>
    public enum CMDDirection : byte
    {
        Flash = 0x01,
        E2PROM = 0x02
    }

    /// <summary>
    /// 命令（CID3）
    /// </summary>
    public enum FrameCID : byte
    {
        CID3_CLEECT = 0x10,     //获取数据包大小
        CID3_OPENMEMORY = 0x11, //开启写使能
        CID3_WRITEDATA = 0x12,  //写数据
        CID3_REBOOTLSH = 0x13   //重启
    }

    public enum CBrodcast : byte
    {
        CBrodcast_PC = 0xA3
    }

    public enum SlaveAddress : byte
    {
        ADDR_BDU = 0x01
    }

    /// <summary>
    /// 下载数据帧：[0xAA][CID1][CID2][CID3][LEN高][LEN低][DATA][SUM高][SUM低][0x55]，SUM为CID1至DATA的16位和
    /// </summary>
    public class DataFrame
    {
        public const byte Head = 0xAA;
        public const byte End = 0x55;

        public char CID1;
        public char CID2;
        public char CID3;
        /// <summary>
        /// Defaults to an empty array, so a frame built with the parameterless constructor
        /// serialises with length 0.
        /// </summary>
        public byte[] Data = new byte[0];
        /// <summary>
        /// 写数据帧的地址类型（0x02、0x04，无为0x00）及地址
        /// </summary>
        public byte AddressType;
        public uint Address;
        /// <summary>
        /// 解析错误说明，正常时为空串
        /// </summary>
        public string comment = "";

        public DataFrame()
        {
        }

        public DataFrame(char cid1, char cid2, char cid3, byte[] data)
        {
            CID1 = cid1;
            CID2 = cid2;
            CID3 = cid3;
            Data = data;
        }

        public byte[] DataFrameToByteArray()
        {
            List<byte> frame = new List<byte> { Head, (byte)CID1, (byte)CID2, (byte)CID3, (byte)(Data.Length >> 8), (byte)Data.Length };
            frame.AddRange(Data);
            ushort sum = 0;
            // The sum starts after the head and wraps modulo 65536 through ushort. For example,
            // CID 01 01 10 with no data gives a sum of 0x0012 and the frame AA 01 01 10 00 00 00
            // 12 55.
            for (int i = 1; i < frame.Count; i++)
                sum += frame[i];
            frame.Add((byte)(sum >> 8));
            frame.Add((byte)sum);
            frame.Add(End);
            return frame.ToArray();
        }

        /// <summary>
        /// 写数据帧：地址类型、4字节地址（高字节在前）、数据
        /// </summary>
        public byte[] DataFrameToByteArray(byte[] data, uint address, string addressType)
        {
            // Any other addressType, including null, gives 0x00.
            List<byte> content = new List<byte> { addressType == "02" ? (byte)0x02 : addressType == "04" ? (byte)0x04 : (byte)0x00 };
            // The address goes out high byte first, so 0x08001000 becomes 08 00 10 00.
            content.AddRange(new[] { (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address });
            content.AddRange(data);
            return new DataFrame(CID1, CID2, CID3, content.ToArray()).DataFrameToByteArray();
        }

        /// <summary>
        /// 由帧头0xAA处解析；出错时只设置comment。hasAddress为真时DATA的前5字节为地址类型和地址
        /// </summary>
        public static DataFrame Parse(byte[] bytes, bool hasAddress)
        {
            DataFrame frame = new DataFrame();
            int start = Array.IndexOf(bytes, Head);
            // The length is read only if the head and five more bytes are present. Otherwise it is
            // 0, and the size check below rejects the buffer. A frame needs 9 + length bytes from
            // the head, so 2 data bytes need 11.
            int length = start >= 0 && bytes.Length - start >= 6 ? bytes[start + 4] << 8 | bytes[start + 5] : 0;
            if (start < 0 || bytes.Length - start < 9 + length)
            {
                // On this path CID1 to CID3 keep their defaults and Data stays an empty array.
                frame.comment = "Frame too short";
                return frame;
            }
            frame.CID1 = (char)bytes[start + 1];
            frame.CID2 = (char)bytes[start + 2];
            frame.CID3 = (char)bytes[start + 3];
            ushort sum = 0;
            for (int i = start + 1; i < start + 6 + length; i++)
                sum += bytes[i];
            // Only the first of the checksum and end errors is recorded. Parsing continues after
            // either one, so the CIDs and Data are still filled in.
            if (sum != (bytes[start + 6 + length] << 8 | bytes[start + 7 + length]))
                frame.comment = "Frame checksum error";
            else if (bytes[start + 8 + length] != End)
                frame.comment = "Frame end error";
            // The address is taken only when requested and DATA holds at least 5 bytes. Data then
            // excludes those bytes, so a length of 7 yields AddressType, Address and 2 data bytes.
            int offset = hasAddress && length >= 5 ? 5 : 0;
            if (offset > 0)
            {
                frame.AddressType = bytes[start + 6];
                frame.Address = (uint)(bytes[start + 7] << 24 | bytes[start + 8] << 16 | bytes[start + 9] << 8 | bytes[start + 10]);
            }
            frame.Data = new byte[length - offset];
            Array.Copy(bytes, start + 6 + offset, frame.Data, 0, frame.Data.Length);
            return frame;
        }

        /// <summary>
        /// 两字节（高字节在前）转为整数
        /// </summary>
        public static int byteToInt16(byte[] data)
        {
            // Needs at least two bytes. For example, {0x01, 0x2C} gives 300.
            return data[0] << 8 | data[1];
        }
    }

    /// <summary>
    /// 复位指令：由PC发往BDU的ASCII帧
    /// </summary>
    public class AppDataFrame : ASCIIDataFrame
    {
        /// <summary>
        /// Builds the frame from VERClass.VER and ASCIIModeEnum.None, with the caller's address,
        /// CID2 and parameters.
        /// </summary>
        public AppDataFrame(byte cid2, byte adr, params ParaInfo[] paras)
            : base(VERClass.VER, adr, ASCIIModeEnum.None, cid2, paras)
        {
        }
    }
}
