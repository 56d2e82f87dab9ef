/*
 * Builds and checks the ASCII-hex frames of a serial battery protocol. A request frame is
 * assembled from protocol bytes and parameters and rendered to wire text by ToTxdString, and Parse
 * reads replies back into the same type. On the wire every byte after the '~' start mark is two
 * hex characters, and the frame ends with a four-digit checksum and a carriage return. LENGTH
 * holds a 12-bit count of INFO characters guarded by a 4-bit check nibble, which getLengthCRC adds
 * on output and verifies on input. After Parse, the Get... helpers read big-endian numbers, text
 * and timestamps out of INFO by offset, and GetReturnMessage turns a CID2 return code into display
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace BatteryStudio {
    /// <summary>
    /// The constructor picks one of these from ASCIIModeEnum, and Parse rejects any reply whose
    /// CID1 is not one of these three.
    /// </summary>
    public class CID1Class {
        public const byte CID1 = 0x46;//正常
        public const byte CID1_2_0New = 0x4A;//兼容1.4规约
        public const byte CID1Self = 0xD6;//厂家自定义CID1

    }

    public class ADRClass {
        public const byte ADR = 0x00;//ADR
        /// <summary>
        /// 后台广播命令
        /// </summary>
        public const byte ADRAiring = 0xFF;//广播命令,采集器专用ADR
    }

    public class VERClass {
        public const byte VER = 0x26;//VER
        public const byte VER2_0 = 0x20;//兼容1.4规约
        public const byte VERSelf = 0x90;//厂家自定义命令
    }

    public class ASCIIDataFrame {
        /*** 通讯协议数据帧 **/
        public FrameDirection Direction;
        //  起始码
        public const byte SOI = 0x7E;//7E开始，1字节
        //  通讯协议版本号
        public byte VER;
        //  设备地址码
        public byte Adr;
        //  设备类型码
        public byte CID1;
        //  16进制信息类型编号
        public byte CID2;
        //  信息域长度
        public int LENGTH;//length+checksum 2字节，12位长度+4位checksum 4字节
        //  具体数据信息
        public List<byte> INFO;
        //  帧校验码
        public ushort CHECKSUM;//checksum 2字节
        //  结束码
        public const byte EOI = 0x0D;//0x0D *1字节。

        public String Comment;

        //检定的模式，可选
        public ASCIIModeEnum AsciiMode;

        /** 返回码/请的求错误标志 **/
        public const byte RTN_NoneErr = 0x00;//正常
        public const byte RTN_VersionErr = 0x01;//VER错
        public const byte RTN_CheckSumErr = 0x02;//校验错
        public const byte RTN_LenCheckErr = 0x03;
        public const byte RTN_CID2Err = 0x04;
        public const byte RTN_FormatErr = 0x05;
        public const byte RTN_InvaidDataErr = 0x06;
        public const byte RTN_AddrGroupErr = 0x07;
        public const byte RTN_MemExternalErr = 0x8;

        /// <summary>
        /// The setting is multiplied by 1000 to give milliseconds, so a setting of 3 becomes 3000.
        /// </summary>
        public int CommandReadTimeout = Properties.Settings.Default.CommOverTime * 1000;//读串口的超时值,单位ms
        public int CommandWaitTime = 0;//发送命令后等待多少毫秒后开始检查串口,以接收数据

        public ASCIIDataFrame() {
        }

        /// <summary>
        /// 根据指定参数构造数据帧
        /// </summary>
        /// <param name="ver"></param>
        /// <param name="adr"></param>
        /// <param name="asciiMode"></param>
        /// <param name="cid2"></param>
        /// <param name="paraArray"></param>
        public ASCIIDataFrame(byte ver, byte adr, ASCIIModeEnum asciiMode, byte cid2, params ParaInfo[] paraArray) {
            Direction = FrameDirection.Request;
            AsciiMode = asciiMode;
            this.VER = ver;
            // Normal2_0New and Self each select their own CID1, and every other mode falls back to
            // the standard value.
            switch (asciiMode) {
                case ASCIIModeEnum.Normal2_0New:
                    this.CID1 = CID1Class.CID1_2_0New;//兼容1.4规约
                    break;
                case ASCIIModeEnum.Self:
                    this.CID1 = CID1Class.CID1Self;
                    break;
                default:
                    this.CID1 = CID1Class.CID1;  
                    break;
            }
            this.CID2 = cid2;
            this.Adr = adr;

            // With no parameters INFO stays null, which ToTxdString treats as an empty information
            // field.
            if (paraArray.Length == 0) {
                LENGTH = 0;
                INFO = null;
            }
            else {
                INFO = new List<byte>();
                // Each parameter is written big-endian: ByteNum 4 emits four bytes, 2 emits two,
                // and any other ByteNum emits only the low byte, so a ByteNum 2 parameter with
                // Value 0x1234 adds 0x12 then 0x34.
                foreach (ParaInfo pi in paraArray) {
                    if (pi.ByteNum == 4) {
                        INFO.Add((byte)((pi.Value >> 24) & 0xFF));
                        INFO.Add((byte)((pi.Value >> 16) & 0xFF));
                        INFO.Add((byte)((pi.Value >> 8) & 0xFF));
                    }
                    if (pi.ByteNum == 2) {
                        INFO.Add((byte)((pi.Value >> 8) & 0xFF));
                    }
                    INFO.Add((byte)(pi.Value & 0xFF));
                }
                // LENGTH counts hex characters on the wire, two per byte, so the two bytes above
                // give 4; the framed field holds only 12 bits, so at most 0xFFF characters.
                LENGTH = (Int16)(INFO.Count * 2);
            }
        }

        /// <summary>
        /// 使用解析字符串数据构造数据帧
        /// </summary>
        /// <param name="frameStr"></param>
        /// <param name="isAscInfo">是否是字符型信息域</param>
        /// <returns>ASCIIDataFrame实例</returns>
        public static ASCIIDataFrame Parse(string frameStr, bool isAscInfo = false) {
            // Fields sit at fixed offsets: '~' at 0, VER 1-2, ADR 3-4, CID1 5-6, CID2 (the return
            // code in replies) 7-8, LENGTH 9-12, INFO from 13, then four checksum digits and '\r'.
            // A string shorter than this layout makes Substring throw ArgumentOutOfRangeException
            // instead of a format message.
            ASCIIDataFrame ascFrame = new ASCIIDataFrame();

            ascFrame.Direction = FrameDirection.Response;
            //STX: 0x7E = '~'
            if (frameStr[0] != '~')
                throw new Exception("Format error(SOI)");
            //VER
            ascFrame.VER = Convert.ToByte(frameStr.Substring(1, 2), 16);

            //target addr
            ascFrame.Adr = Convert.ToByte(frameStr.Substring(3, 2), 16);
            // The address must lie in 0..TotalPackNum-1; with TotalPackNum 16, an ADR of 0x10 is
            // rejected.
            if (ascFrame.Adr > Properties.Settings.Default.TotalPackNum - 1) {
                throw new Exception("Format error(ADR)");
            }
            //CID1
            ascFrame.CID1 = Convert.ToByte(frameStr.Substring(5, 2), 16);
            if (ascFrame.CID1 != CID1Class.CID1 && ascFrame.CID1 != CID1Class.CID1Self && ascFrame.CID1 != CID1Class.CID1_2_0New) {
                throw new Exception("Format error(CID1)");
            }

            //CID2 RTN
            ascFrame.CID2 = Convert.ToByte(frameStr.Substring(7, 2), 16);

            //LENGTH
            ascFrame.LENGTH = Convert.ToInt16(frameStr.Substring(9, 4), 16);
            //Length check
            ascFrame.LENGTH = ascFrame.LENGTH & 0xFFFF;
            // Convert.ToInt16 returns a negative number for words of 0x8000 and above, and the
            // mask on the line before turns it back into 0..0xFFFF. The word can then be compared
            // with the one rebuilt from its low 12 bits plus a freshly computed check nibble.
            int laLen = getLengthCRC(ascFrame.LENGTH & 0xFFF);
            if (ascFrame.LENGTH != laLen)
                throw new Exception("Length CRC error");
            //lengthToProcess
            ascFrame.LENGTH = ascFrame.LENGTH & 0xFFF;

            // Hex mode reads LENGTH/2 bytes of two characters each, while isAscInfo keeps each of
            // the LENGTH characters as one byte; either way the checksum starts at index
            // 13+LENGTH.
            if (ascFrame.LENGTH > 0) {
                ascFrame.INFO = new List<byte>();
                if (!isAscInfo) {
                    for (int loop = 0; loop < ascFrame.LENGTH / 2; loop++) {
                        ascFrame.INFO.Add(Convert.ToByte(frameStr.Substring(13 + 2 * loop, 2), 16));
                    }
                }
                else {
                    for (int loop = 0; loop < ascFrame.LENGTH; loop++) {
                        ascFrame.INFO.Add((byte)frameStr[13 + loop]);
                    }
                }
            }
            //checksum
            ascFrame.CHECKSUM = Convert.ToUInt16(frameStr.Substring(13 + ascFrame.LENGTH, 4), 16);
            // The checksum is compared before the terminator is checked, so a frame that fails
            // both reports the checksum error.
            if (ascFrame.CHECKSUM != getFrameCRC(frameStr))
                throw new Exception("Frame Checksum error");
            if (frameStr[frameStr.Length - 1] != '\r')
                throw new Exception("Format error(EOI)");

            return ascFrame;
        }

        /// <summary>
        /// The wire text is the hex fields, the LENGTH word with its check nibble, INFO as hex,
        /// then the checksum, wrapped in '~' and '\r'.
        /// </summary>
        public string ToTxdString() {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("{0:X2}", this.VER);
            sb.AppendFormat("{0:X2}", this.Adr);
            sb.AppendFormat("{0:X2}", this.CID1);
            sb.AppendFormat("{0:X2}", this.CID2);
            sb.AppendFormat("{0:X4}", getLengthCRC(LENGTH));
            if (INFO != null) {
                foreach (byte b in INFO)
                    sb.AppendFormat("{0:X2}", b);
            }
            //frame checksum
            int sum = 0;
            // The checksum sums the character codes of the hex text only, the same span
            // getFrameCRC covers on receive, and takes the two's complement mod 65536: a character
            // sum of 0x01A3 gives 0xFE5D.
            string temp = sb.ToString();
            foreach (char ch in temp)
                sum += ch;
            sum %= 0x10000;
            sum = ((~sum) & 0xFFFF) + 1;
            sb.AppendFormat("{0:X4}", (ushort)sum);

            // '~' and '\r' are added only after the checksum, so they stay outside it.
            sb.Insert(0, '~');
            sb.Append('\r');
            return sb.ToString();
        }
        /// <summary>
        /// Each transmitted character appears as its two-digit code and a space, so '~' shows as
        /// "7E ".
        /// </summary>
        public string ToViewHexString() {
            StringBuilder sb = new StringBuilder();
            string content = ToTxdString();
            for (int i = 0; i < content.Length; i++) {
                sb.AppendFormat("{0:X2} ", (int)content[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each character is padded with two spaces so it lines up under the three-character cells
        /// of ToViewHexString; the invisible '\r' is shown as '$'.
        /// </summary>
        public string ToViewAscString() {
            char space = ' ';
            StringBuilder sb = new StringBuilder();
            string content = ToTxdString();
            for (int i = 0; i < content.Length; i++) {
                if (content[i] == '\r') sb.Append('$'); else sb.Append(content[i]);
                sb.Append(space);
                sb.Append(space);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds the three nibbles of the 12-bit length, takes their two's complement in 4 bits and
        /// places it in the top nibble. For length 0x012 the nibble sum is 3, ~3 &amp; 0xF is 12,
        /// plus 1 is 13, so the word is 0xD012. A nibble sum that is a multiple of 16 yields 16,
        /// whose bit the final mask drops, leaving a check nibble of 0.
        /// </summary>
        private static int getLengthCRC(int len) {
            int sum = 0;
            int templen = len;
            for (int i = 0; i < 3; i++) {
                sum += templen & 0xF;
                templen >>= 4;
            }
            sum %= 16;
            sum = ~sum;
            sum &= 0xF;
            sum++;
            int retL = len & 0xFFF;
            retL += sum << 12;
            return retL & 0xFFFF;
        }

        /// <summary>
        /// Sums every character from index 1 up to, but not including, the last five (four checksum
        /// digits and '\r'), then applies the same two's complement as ToTxdString.
        /// </summary>
        private static int getFrameCRC(string frameStr) {
            int sum = 0;
            //Frame checksum check
            //VER/ADR/CID1/CID2/LENGTH/INFO
            for (int i = 1; i < frameStr.Length - 5; i++)
                sum += frameStr[i];
            sum %= 0x10000;
            sum = ((~sum) & 0xFFFF) + 1;
            return sum;
        }

        /// <summary>
        /// Codes 0x00-0x08 are looked up in the application resources, so Application.Current must
        /// be running; other codes from 0x80 to 0xEF are reported as user defined.
        /// </summary>
        public static string GetReturnMessage(byte RTN_code) {
            string rtnStr;
            switch (RTN_code) {
                case RTN_NoneErr:
                    rtnStr = (string)Application.Current.Resources["CSNormalCommunication"];
                    break;
                case RTN_VersionErr:
                    rtnStr = (string)Application.Current.Resources["CSProtocolError"];
                    break;
                case RTN_CheckSumErr:
                    rtnStr = (string)Application.Current.Resources["CSDataCheck"];
                    break;
                case RTN_LenCheckErr:
                    rtnStr =(string)Application.Current.Resources["CSLengthCheck"];
                    break;
                case RTN_CID2Err:
                    rtnStr = (string)Application.Current.Resources["CSUnsupportCommand"];
                    break;
                case RTN_FormatErr:
                    rtnStr =(string)Application.Current.Resources["CSDataFormat"];
                    break;
                case RTN_InvaidDataErr:
                    rtnStr =(string)Application.Current.Resources["CSDataSetted"];
                    break;
                case RTN_AddrGroupErr:
                    rtnStr =(string)Application.Current.Resources["CSAddressNum"];
                    break;
                case RTN_MemExternalErr:
                    rtnStr =(string)Application.Current.Resources["CSPeripheralStorage"];
                    break;
                default:
                    if (RTN_code >= 0x80 && RTN_code <= 0xEF)
                        rtnStr = "User Defined RTN error";
                    else
                        rtnStr = "Undefined RTN Error";
                    break;
            }
            return rtnStr;
        }

        /*****
         * 获取指定位置的INFO的Byte值
         * */
        public int GetByteData(int loc) {
            // loc must lie within INFO; a parsed frame with LENGTH 0 has a null INFO, so this and
            // the other getters throw for it.
            return INFO[loc];
        }

        /****
         *  获取指定位置，指定位数的整型数
         * @param start 起始字节
         * @param byteNum Byte数目
         * */
        public int GetIntData(int start, int byteNum) {
            // Bytes are combined big-endian: 0x01, 0x2C gives 300. With four bytes, a first byte
            // of 0x80 or more gives a negative int, and byteNum 0 returns 0.
            if (byteNum > 4)
                throw new Exception("Not Supported");
            int sum = 0;
            for (int i = 0; i < byteNum; i++) {
                sum <<= 8;
                sum |= INFO[start + i];
            }
            return sum;
        }

        public byte[] GetBytes(int start, int byteNum) {
            byte[] temp = new byte[byteNum];
            for (int i = 0; i < byteNum; i++) {
                temp[i] = INFO[start + i];
            }
            return temp;
        }

        /// <summary>
        /// The bytes are combined big-endian into a long and the integer is converted to float, not
        /// decoded as IEEE floating point, so 0x01, 0x2C gives 300.0.
        /// </summary>
        public float GetFloatData(int start, int byteNum) {
            long sum = 0;
            for (int i = 0; i < byteNum; i++) {
                sum <<= 8;
                sum |= INFO[start + i];
            }
            return sum;
        }

        /// <summary>
        /// Bytes outside printable ASCII 0x20-0x7E become spaces, so the result always has exactly
        /// charNum characters.
        /// </summary>
        public string GetStringData(int start, int charNum) {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < charNum; i++) {
                byte b = INFO[start + i];
                if (b >= 0x20 && b <= 0x7E) {
                    sb.Append((char)b);
                }
                else {
                    sb.Append(' ');
                }
            }
            return sb.ToString();
        }

        public DateTime GetDateTime(int start, int byteNum) {
            // Expects a two-byte big-endian year, then one byte each of month, day, hour, minute
            // and second; an out-of-range value such as month 0 makes the DateTime constructor
            // throw ArgumentOutOfRangeException.
            if (byteNum != 7)
                throw new Exception("Illeagle byte Num for DateTime");
            int year = GetIntData(start, 2);
            int month = INFO[start + 2];
            int day = INFO[start + 3];
            int hour = INFO[start + 4];
            int minute = INFO[start + 5];
            int second = INFO[start + 6];

            return new DateTime(year, month, day, hour, minute, second);
        }

        /// <summary>
        /// Applies the same printable-ASCII filter as GetStringData, building the text in a char
        /// array.
        /// </summary>
        public string GetTextData(int start, int charNum) {
            char[] cha = new char[charNum];
            for (int i = 0; i < charNum; i++) {
                byte b = INFO[start + i];
                if (b >= 0x20 && b <= 0x7E) {
                    cha[i] = (char)b;
                }
                else {
                    cha[i] = ' ';
                }
            }

            return new string(cha);
        }
    }
}
