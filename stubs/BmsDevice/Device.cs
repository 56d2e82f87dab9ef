// Stand-in for the BMS device: answers the ASCII requests of BatteryStudio, keeps what set
// requests write and returns it to the matching reads, makes up telemetry and extended-info
// values, answers the firmware download frames of BootLoaderTest, and answers Modbus RTU reads as
// an electronic load. Layouts come from a protocol file.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using BatteryStudio;
using BootFrame = BootLoaderTest.DataFrame;
using BootLoaderTest;

namespace BmsDevice
{
    public class Device
    {
        private readonly Random random = new Random();
        private readonly DataSet protocol = new DataSet();
        private readonly List<int> paraIndexes;
        private readonly List<int> groupIndexes;
        private readonly byte[] paras;
        private byte[] manufac;
        private byte[] internalManufac;
        private byte[] extendPara;
        private TimeSpan clockOffset = TimeSpan.Zero;
        private bool memoryOpen;
        private long nextAddress = -1;

        /// <summary>Packet size the download asks for.</summary>
        public int PacketSize = 256;

        /// <summary>Firmware bytes written by the download, by address.</summary>
        public readonly SortedDictionary<uint, byte> Flash = new SortedDictionary<uint, byte>();

        public Device(string protocolFile)
        {
            protocol.ReadXml(protocolFile);
            paraIndexes = Rows("parameter").Select(r => Convert.ToInt32(r["paraIndex"])).ToList();
            groupIndexes = Rows("bit_parameter").Select(r => Convert.ToInt32(r["paraIndex"])).Distinct().ToList();
            // Parameters as SetAllParas writes them after the pack: 7 values, the count and values
            // of the rest, the group count and bytes, the module name.
            List<byte> p = new List<byte>();
            for (int i = 0; i < Math.Max(paraIndexes.Count, 7); i++)
            {
                if (i == 7)
                    p.Add((byte)(paraIndexes.Count - 7));
                p.AddRange(new byte[] { (byte)((100 * (i + 1)) >> 8), (byte)(100 * (i + 1)) });
            }
            if (paraIndexes.Count <= 7)
                p.Add(0);
            p.Add((byte)groupIndexes.Count);
            p.AddRange(groupIndexes.Select(g => (byte)1));
            p.AddRange(Encoding.ASCII.GetBytes(protocol.Tables["config"].Rows[0]["modualName"].ToString().PadRight(10).Substring(0, 10)));
            paras = p.ToArray();
            List<byte> m = new List<byte> { (byte)Rows("manufacture").Count() };
            foreach (DataRow r in Rows("manufacture"))
            {
                int n = Convert.ToInt32(r["byte"]);
                m.Add((byte)n);
                m.AddRange(Enumerable.Repeat(r["datatype"].ToString() == "Ascii" ? (byte)' ' : (byte)0, n));
            }
            manufac = m.ToArray();
            internalManufac = new byte[] { 30 }.Concat(Enumerable.Repeat((byte)' ', 30)).ToArray();
            List<byte> e = new List<byte> { 0, 0, 0, 0 };
            foreach (IGrouping<string, DataRow> group in Rows("extend_para").GroupBy(r => r["infotype"].ToString()))
            {
                int n = group.Sum(r => Convert.ToInt32(r["byte"]));
                e.Add((byte)n);
                e.AddRange(new byte[n]);
            }
            extendPara = e.ToArray();
        }

        private IEnumerable<DataRow> Rows(string table)
        {
            return protocol.Tables.Contains(table) ? protocol.Tables[table].Rows.Cast<DataRow>() : Enumerable.Empty<DataRow>();
        }

        /// <summary>Made-up values for the rows of a table, each at its byteIndex.</summary>
        private byte[] MadeUp(string table, byte pack)
        {
            int length = Rows(table).Max(r => Convert.ToInt32(r["byteIndex"]) + Convert.ToInt32(r["byte"]));
            byte[] info = new byte[length];
            info[0] = pack;
            foreach (DataRow r in Rows(table))
            {
                int index = Convert.ToInt32(r["byteIndex"]), n = Convert.ToInt32(r["byte"]);
                int value = random.Next(1000);
                for (int i = 0; i < n; i++)
                    info[index + i] = r["datatype"].ToString() == "Ascii" ? (byte)('A' + i) : (byte)(value >> (8 * (n - 1 - i)));
            }
            return info;
        }

        /// <summary>Reads requests from the stream and writes the answers, until the stream ends.</summary>
        public void Run(Stream stream)
        {
            List<byte> frame = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (frame.Count == 0 && b == BootFrame.Head)
                {
                    byte[] answer = AnswerBoot(ReadBootFrame(stream));
                    stream.Write(answer, 0, answer.Length);
                    continue;
                }
                if (frame.Count == 0 && b != '~')
                    continue;
                frame.Add((byte)b);
                if (b == '\r')
                {
                    byte[] answer = Encoding.ASCII.GetBytes(Answer(Encoding.ASCII.GetString(frame.ToArray())));
                    stream.Write(answer, 0, answer.Length);
                    stream.Flush();
                    frame.Clear();
                }
            }
        }

        private static byte[] ReadBootFrame(Stream stream)
        {
            // Read in blocks: one ReadByte call per byte is too slow on a serial port for the
            // tool's fixed wait after each download frame.
            byte[] header = new byte[6];
            header[0] = BootFrame.Head;
            stream.ReadExactly(header, 1, 5);
            byte[] frame = new byte[6 + (header[4] << 8 | header[5]) + 3];
            header.CopyTo(frame, 0);
            stream.ReadExactly(frame, 6, frame.Length - 6);
            return frame;
        }

        /// <summary>
        /// The answer to one download frame: the packet size, open memory, each write (its address
        /// must lie at or after the end of the last packet, so a gap in the file is kept) and reboot.
        /// </summary>
        public byte[] AnswerBoot(byte[] frameBytes)
        {
            BootFrame request = BootFrame.Parse(frameBytes, true);
            byte[] data = new byte[0];
            bool ok = request.comment == "";
            if (ok && request.CID3 == (char)FrameCID.CID3_CLEECT)
                data = new[] { (byte)(PacketSize >> 8), (byte)PacketSize };
            else if (ok && request.CID3 == (char)FrameCID.CID3_OPENMEMORY)
            {
                memoryOpen = true;
                nextAddress = -1;
            }
            else if (ok && request.CID3 == (char)FrameCID.CID3_WRITEDATA)
            {
                ok = memoryOpen && (nextAddress < 0 || request.Address >= nextAddress);
                if (ok)
                {
                    for (int i = 0; i < request.Data.Length; i++)
                        Flash[(uint)(request.Address + i)] = request.Data[i];
                    nextAddress = request.Address + request.Data.Length;
                }
            }
            else if (ok && request.CID3 == (char)FrameCID.CID3_REBOOTLSH)
                memoryOpen = false;
            char result = (char)(ok ? FrameCategory.INFO_RES : FrameCategory.INFO_ERROR);
            return new BootFrame(request.CID1, request.CID2, result, data).DataFrameToByteArray();
        }

        /// <summary>The answer to one ASCII request.</summary>
        public string Answer(string requestText)
        {
            ASCIIDataFrame request;
            try
            {
                request = ASCIIDataFrame.Parse(requestText);
            }
            catch (Exception e)
            {
                byte rtn = e.Message.StartsWith("Frame Checksum") ? ASCIIDataFrame.RTN_CheckSumErr
                    : e.Message.StartsWith("Length CRC") ? ASCIIDataFrame.RTN_LenCheckErr
                    : e.Message.Contains("ADR") ? ASCIIDataFrame.RTN_AddrGroupErr : ASCIIDataFrame.RTN_FormatErr;
                return new ASCIIDataFrame(VERClass.VER, 0, ASCIIModeEnum.None, rtn).ToTxdString();
            }
            ASCIIModeEnum mode = request.CID1 == CID1Class.CID1_2_0New ? ASCIIModeEnum.Normal2_0New : request.CID1 == CID1Class.CID1Self ? ASCIIModeEnum.Self : ASCIIModeEnum.None;
            byte[] info = null;
            byte rtnCode = ASCIIDataFrame.RTN_NoneErr;
            List<byte> data = request.INFO ?? new List<byte>();
            byte pack = data.Count > 0 ? data[0] : request.Adr;
            try
            {
                info = Info(request.CID2, pack, request, data);
            }
            catch (Exception)
            {
                rtnCode = ASCIIDataFrame.RTN_InvaidDataErr;
            }
            if (info == unknown)
            {
                info = null;
                rtnCode = ASCIIDataFrame.RTN_CID2Err;
            }
            ParaInfo[] paraInfos = (info ?? new byte[0]).Select(v => new ParaInfo { ByteNum = 1, Value = v }).ToArray();
            return new ASCIIDataFrame(request.VER, request.Adr, mode, rtnCode, paraInfos).ToTxdString();
        }

        private static readonly byte[] unknown = new byte[0];

        /// <summary>The INFO of the answer to a command; null for none, unknown for an unknown command.</summary>
        private byte[] Info(byte cid2, byte pack, ASCIIDataFrame request, List<byte> data)
        {
            byte[] info = null;
            switch (cid2)
            {
                case 66:    // TeleMeter: pack, mode, alarm, telemetry
                    info = MadeUp("telemeter", pack);
                    info[1] = (byte)random.Next(3);
                    info[2] = 0;
                    break;
                case 71:    // GetAllParas
                    info = Prepend(pack, paras);
                    break;
                case 73:    // SetPara: pack, index, value
                    SetPara(data[1], data.Skip(2).ToArray());
                    break;
                case 161:   // SetAllParas
                    data.Skip(1).ToArray().CopyTo(paras, 0);
                    break;
                case 77:    // GetTime
                    DateTime now = DateTime.Now + clockOffset;
                    info = new byte[] { (byte)(now.Year >> 8), (byte)now.Year, (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
                    break;
                case 78:    // SetTime
                    clockOffset = request.GetDateTime(0, 7) - DateTime.Now;
                    break;
                case 0xE3:
                    info = Prepend(pack, manufac);
                    break;
                case 0xE4:
                    manufac = data.Skip(1).ToArray();
                    break;
                case 0xE1:
                    info = Prepend(pack, internalManufac);
                    break;
                case 0xE2:
                    internalManufac = data.Skip(1).ToArray();
                    break;
                case 0xFB:
                    info = Prepend(pack, extendPara);
                    break;
                case 0xFC:
                    extendPara = data.Skip(1).ToArray();
                    break;
                case 250:   // extended info
                    info = MadeUp("extend_info", pack);
                    break;
                case 79:    // ProtocolVer
                case 0xA3:  // BootLoaderTest's reset
                case 160:   // Adjust
                case 162:   // ScheduleRecord
                    break;
                default:
                    info = unknown;
                    break;
            }
            return info;
        }

        private static byte[] Prepend(byte pack, byte[] data)
        {
            return new[] { pack }.Concat(data).ToArray();
        }

        /// <summary>One parameter, one bit group or the module name, by parameter index.</summary>
        private void SetPara(int index, byte[] value)
        {
            int groupsAt = 15 + 2 * Math.Max(paraIndexes.Count - 7, 0);
            int i = paraIndexes.IndexOf(index);
            int g = groupIndexes.IndexOf(index);
            if (i >= 0)
                value.Take(2).ToArray().CopyTo(paras, i < 7 ? 2 * i : 15 + 2 * (i - 7));
            else if (g >= 0)
                paras[groupsAt + 1 + g] = value[0];
            else
                value.Take(10).ToArray().CopyTo(paras, groupsAt + 1 + groupIndexes.Count);
        }

        /// <summary>Answers Modbus RTU reads (functions 3 and 4) as an electronic load at the address.</summary>
        public void RunLoad(Stream stream, byte address)
        {
            byte[] request = new byte[8];
            while (true)
            {
                for (int n = 0; n < 8; n++)
                {
                    int b = stream.ReadByte();
                    if (b < 0)
                        return;
                    request[n] = (byte)b;
                }
                byte[] answer = AnswerLoad(request, address);
                if (answer != null)
                    stream.Write(answer, 0, answer.Length);
            }
        }

        public byte[] AnswerLoad(byte[] request, byte address)
        {
            if (request[0] != address || RTUDataFrame.GetCRC(request, 6) != (request[6] | request[7] << 8))
                return null;
            List<byte> reply = new List<byte> { address, request[1] };
            if (request[1] != RTUCommandClass.ReadKPCommand && request[1] != RTUCommandClass.ReadCommand)
                reply = new List<byte> { address, (byte)(request[1] | 0x80), ErrorCode.illegalCode };
            else
            {
                int count = request[4] << 8 | request[5];
                reply.Add((byte)(2 * count));
                reply.AddRange(new byte[2 * count]);
            }
            ushort crc = RTUDataFrame.GetCRC(reply, reply.Count);
            reply.Add((byte)crc);
            reply.Add((byte)(crc >> 8));
            return reply.ToArray();
        }
    }
}
