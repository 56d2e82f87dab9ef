/*
 * Builds and parses a byte frame laid out as a '%' header, a one-byte flag, a ten-byte
 * space-padded ASCII part ID, two reserved bytes, a four-byte content length, and then the
 * content. GetSingleText writes a frame with fixed offsets. HandleAskReplay reads a frame back
 * into a ProtocolCommClass, using the offsets held in the static CS_Define fields. GetValue can
 * only find those fields after InitialDefineList has filled the shared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BatteryStudio
{
    public class CommProvider
    {
        /// <summary>
        /// Shared lookup table for GetValue; it stays empty until InitialDefineList runs, and each
        /// further call appends the same six entries again, though Find still returns the first
        /// match.
        /// </summary>
        private static List<CS_Define> DefineList = new List<CS_Define>();

        public const char ProtocolHeader = '%';
        public static CS_Define HS = new CS_Define(CSDefineType.headSign, 0, 1);
        public static CS_Define MT = new CS_Define(CSDefineType.modeText, 1, 1);
        public static CS_Define PI = new CS_Define(CSDefineType.partID, 2, 10);
        public static CS_Define CL = new CS_Define(CSDefineType.contentLength, 14, 4);
        public static CS_Define CT = new CS_Define(CSDefineType.content, 18, 1024 *100);
        /// <summary>
        /// The reserved pair occupies bytes 12-13, between the part ID (bytes 2-11) and the length
        /// (bytes 14-17).
        /// </summary>
        public static CS_Define RB = new CS_Define(CSDefineType.reservedBit, 12, 2);

        /// <summary>
        /// 初次实例化
        /// </summary>
        public static void InitialDefineList()
        {
            DefineList.Add(HS);
            DefineList.Add(MT);
            DefineList.Add(CL);
            DefineList.Add(CT);
            DefineList.Add(RB);
            DefineList.Add(PI);


        }
        /// <summary>
        /// 获得命令宏的对应值
        /// </summary>
        public static T GetValue<T>(CSDefineType defineName, params byte[] buffer)
        {
            T type = default(T);
            // Returns default(T) when the list holds no entry for the name, e.g. before
            // InitialDefineList has been called.
            var defineModel = DefineList.Find(cd => cd.defineName == defineName);
            if (defineModel != null)
            {
                // Only widths 1, 2 and 4 are decoded; partID (10 bytes) and content (1024*100)
                // match no case and yield default(T).
                switch (defineModel.defineByteNum)
                {
                    case 1:
                        byte value1 = buffer[defineModel.defineIndex];
                        // The value is returned only when T is exactly the width's type, so
                        // GetValue<int> on the one-byte modeText gives 0, not the byte.
                        if (value1 is T)
                        {
                            type = (T)(object)value1;
                        }
                        break;
                    case 2:
                        ushort value2 = BitConverter.ToUInt16(buffer, defineModel.defineIndex);
                        if (value2 is T)
                        {
                            type = (T)(object)value2;
                        }
                        break;
                    case 4:
                        // BitConverter reads in the host's byte order, the same order
                        // GetSingleText uses to write the length; a buffer shorter than 18 bytes
                        // makes it throw.
                        int value4 = BitConverter.ToInt32(buffer, defineModel.defineIndex);
                        if (value4 is T)
                        {
                            type = (T)(object)value4;
                        }
                        break;
                };
            }

            return type;
        }

        /// <summary>
        /// 传参，获取byte
        /// </summary>
        /// <param name="flagType">SendType</param>
        /// <param name="_modualName">Module Name</param>
        /// <param name="sendBuf">Buffer</param>
        /// <returns></returns>
        public static List<byte> GetSingleText(byte flagType, string _modualName, List<byte> sendBuf)
        {

            List<byte> list = new List<byte>();

            list.Add((byte)CommProvider.ProtocolHeader);
            list.Add(flagType);

            byte[] bytes = Encoding.ASCII.GetBytes(_modualName);
            List<byte> btList = bytes.ToList<byte>();
            // Names shorter than ten bytes are padded with spaces, so "BMS" becomes BMS plus seven
            // 0x20 bytes; longer names are cut to their first ten bytes by GetRange.
            if (btList.Count < 10)
            {
                int cnt = 10 - btList.Count;
                for (int i = 0; i < cnt; i++)
                {
                    btList.Add(0x20);
                }
            }
            list.AddRange(btList.GetRange(0, 10));

            list.Add(0xFF);
            list.Add(0xFF);

            // Four-byte int length in host byte order, so a 3-byte payload gives a 21-byte frame
            // (18 bytes before the content plus 3).
            list.AddRange(BitConverter.GetBytes(sendBuf.Count));

            list.AddRange(sendBuf);

            return list;
        }
        /// <summary>
        /// 解析应答
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <returns></returns>
        public static ProtocolCommClass HandleAskReplay(params byte[] buffer)
        {
            ProtocolCommClass protocolcommclass = new ProtocolCommClass();
            protocolcommclass.flagType = GetValue<byte>(CSDefineType.modeText, buffer);


            //partID
            string s = Encoding.ASCII.GetString(GetS_CText(buffer, PI.defineByteNum, PI.defineIndex).ToArray()).Trim();
            protocolcommclass.partID = s;
            protocolcommclass.contentLength = GetValue<int>(CSDefineType.contentLength, buffer);

            // Content is taken from byte 18 and clipped to what the buffer holds, so a short
            // buffer yields fewer bytes than contentLength.
            protocolcommclass.content = GetS_CText(buffer, protocolcommclass.contentLength, CT.defineIndex);

            return protocolcommclass;
        }

        /// <summary>
        /// 截取命令
        /// </summary>
        public static List<byte> GetS_CText(byte[] buffer, int length, int startLocation)
        {
            List<byte> Tmp = new List<byte>();
            if (buffer == null || startLocation < 0 || startLocation >= buffer.Length)
            {
                return Tmp;
            }
            // Clips the count to the bytes left: a 20-byte buffer with start 18 and length 5
            // copies 2 bytes, and a negative length copies none.
            int count = Math.Min(length, buffer.Length - startLocation);
            for (int i = 0; i < count; i++)
            {
                Tmp.Add(buffer[i + startLocation]);
            }
            return Tmp;
        }
    }
    public enum CSDefineType
    {
        headSign, modeText, partID, contentLength, content, reservedBit
    }
}
