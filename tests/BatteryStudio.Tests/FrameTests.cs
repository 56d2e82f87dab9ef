/*
 * Pins the wire formats: the ASCII text frame built and parsed by ASCIIDataFrame, the binary RTU
 * frame with its CRC, the header frame of CommProvider and the unit conversions of Temperature.
 * Each format is checked by a round trip from builder to parser, plus hand-made broken inputs
 * whose error messages must match exactly or contain a fixed part. The broken ASCII frames come
 * from one good request by replacing characters at fixed offsets, recomputing the checksum
 * wherever the field under test is not the checksum, so only that field is wrong.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BatteryStudio;
using Xunit;

namespace BatteryStudio.Tests
{
    public class ASCIIDataFrameTests
    {
        /// <summary>
        /// Three parameters of 1, 2 and 4 bytes, each written high byte first, make 7 INFO bytes.
        /// </summary>
        private static string Request()
        {
            return new ASCIIDataFrame(VERClass.VER, 3, ASCIIModeEnum.None, 71,
                new ParaInfo { ByteNum = 1, Value = 0x12 },
                new ParaInfo { ByteNum = 2, Value = 0x3456 },
                new ParaInfo { ByteNum = 4, Value = 0x789ABCDE }).ToTxdString();
        }

        [Fact]
        public void RequestComesBackFromParse()
        {
            ASCIIDataFrame frame = ASCIIDataFrame.Parse(Request());

            Assert.Equal(VERClass.VER, frame.VER);
            Assert.Equal(3, frame.Adr);
            Assert.Equal(CID1Class.CID1, frame.CID1);
            Assert.Equal(71, frame.CID2);
            // LENGTH counts INFO in hex characters: 7 bytes give 14.
            Assert.Equal(14, frame.LENGTH);
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE }, frame.INFO);
            // GetIntData(1, 2) reads two bytes from INFO offset 1, high byte first: 0x34, 0x56
            // gives 0x3456.
            Assert.Equal(0x3456, frame.GetIntData(1, 2));
        }

        [Fact]
        public void ModeSelectsCID1()
        {
            // Each mode gives its own CID1; ASCIIModeEnum.None gives CID1Class.CID1, as the round
            // trip above shows.
            Assert.Equal(CID1Class.CID1_2_0New, new ASCIIDataFrame(VERClass.VER2_0, 0, ASCIIModeEnum.Normal2_0New, 66).CID1);
            Assert.Equal(CID1Class.CID1Self, new ASCIIDataFrame(VERClass.VERSelf, 0, ASCIIModeEnum.Self, 66).CID1);
        }

        public static IEnumerable<object[]> BrokenFrames()
        {
            string good = Request();
            // The start character is swapped without recomputing the checksum, since Resum sums
            // only from the second character onward.
            yield return new object[] { "#" + good.Substring(1), "Format error(SOI)" };
            // ADR above TotalPackNum - 1 (16 packs by default); the checksum is made right again.
            yield return new object[] { Resum(good.Substring(0, 3) + "10" + good.Substring(5)), "Format error(ADR)" };
            // Offsets 5-6 hold CID1; the value 47 in its place must be rejected.
            yield return new object[] { Resum(good.Substring(0, 5) + "47" + good.Substring(7)), "Format error(CID1)" };
            // Offset 9 is the first of the four LENGTH digits; setting it to 0 must fail the
            // length check though the frame checksum is recomputed.
            yield return new object[] { Resum(good.Substring(0, 9) + "0" + good.Substring(10)), "Length CRC error" };
            // Changes the last checksum digit without recomputing, so only the frame checksum
            // fails.
            yield return new object[] { good.Substring(0, good.Length - 2) + (good[good.Length - 2] == '0' ? "1" : "0") + "\r", "Frame Checksum error" };
            yield return new object[] { good.Substring(0, good.Length - 1) + "\n", "Format error(EOI)" };
        }

        /// <summary>
        /// Sums the characters between the start character and the four checksum digits, takes the
        /// two's complement modulo 0x10000 and writes it as four uppercase hex digits before a new
        /// carriage return; a sum of 0x0300 gives FD00.
        /// </summary>
        private static string Resum(string frame)
        {
            int sum = frame.Substring(1, frame.Length - 6).Sum(c => (int)c);
            return frame.Substring(0, frame.Length - 5) + ((~sum + 1) & 0xFFFF).ToString("X4") + "\r";
        }

        [Theory]
        [MemberData(nameof(BrokenFrames))]
        public void ParseRejectsBrokenFrames(string frame, string message)
        {
            // Assert.Throws matches the exact type, so Parse must throw a plain Exception, not a
            // subclass.
            Exception e = Assert.Throws<Exception>(() => ASCIIDataFrame.Parse(frame));
            Assert.Equal(message, e.Message);
        }
    }

    public class RTUDataFrameTests
    {
        /// <summary>
        /// Address 1, function 3, start register 768 (0x0300) and a count of 0; the replies below
        /// are checked against it.
        /// </summary>
        private static readonly RTUDataFrame request = new RTUDataFrame(1, 3, 768, 0, new SendParaInfo[0]);

        private static byte[] WithCRC(params byte[] bytes)
        {
            // The CRC covers every given byte and is appended low byte first.
            ushort crc = RTUDataFrame.GetCRC(bytes, bytes.Length);
            return bytes.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        [Fact]
        public void ReadRequestHasBigEndianFieldsAndCRCLowByteFirst()
        {
            // Start and count go high byte first while the CRC goes low byte first, as in Modbus
            // RTU; 01 03 00 00 00 0A gives C5 CD.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x03, 0x00, 0x00, 0x00, 0x45, 0x8E }, request.GetSendByteArray());
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, new RTUDataFrame(1, 3, 0, 10, null).GetSendByteArray());
        }

        [Fact]
        public void ReplyGivesItsDataBytes()
        {
            // A valid reply is address, function, byte count 2 and the data, and RTUFormat returns
            // only the data bytes.
            Assert.Equal(new byte[] { 0x12, 0x34 }, RTUDataFrame.RTUFormat(WithCRC(1, 3, 2, 0x12, 0x34), request));
        }

        public static IEnumerable<object[]> BadReplies()
        {
            yield return new object[] { new byte[0], "too short" };
            byte[] badCrc = WithCRC(1, 3, 2, 0x12, 0x34);
            // Flipping the last byte spoils the CRC's high byte while the body stays valid.
            badCrc[badCrc.Length - 1] ^= 0xFF;
            yield return new object[] { badCrc, "CRC" };
            // The CRC is valid but the address differs, so the address check must fire on its own.
            yield return new object[] { WithCRC(2, 3, 2, 0x12, 0x34), "address" };
            yield return new object[] { WithCRC(1, 4, 2, 0x12, 0x34), "function" };
            // Function 0x83 is function 3 with the top bit set, an exception reply, and code 2
            // must be named illegalAddress.
            yield return new object[] { WithCRC(1, 0x83, 0x02), "illegalAddress" };
            // The byte count claims 4 but only 2 data bytes follow, which also counts as too
            // short.
            yield return new object[] { WithCRC(1, 3, 4, 0x12, 0x34), "too short" };
        }

        [Theory]
        [MemberData(nameof(BadReplies))]
        public void BadRepliesThrowReadableMessages(byte[] reply, string part)
        {
            Exception e = Assert.Throws<Exception>(() => RTUDataFrame.RTUFormat(reply, request));
            Assert.Contains(part, e.Message);
        }
    }

    public class CommProviderTests
    {
        [Fact]
        public void SingleTextComesBackFromHandleAskReplay()
        {
            CommProvider.InitialDefineList();
            List<byte> frame = CommProvider.GetSingleText((byte)QuestionType.TotalProtocol, "BS-1", new List<byte> { 9, 8, 7 });

            // 21 bytes are the 18-byte header plus the 3 content bytes.
            Assert.Equal(21, frame.Count);
            Assert.Equal(CSProtocolPack.headInit, CommProvider.GetValue<byte>(CSDefineType.headSign, frame.ToArray()));
            ProtocolCommClass pcc = CommProvider.HandleAskReplay(frame.ToArray());
            Assert.Equal((byte)QuestionType.TotalProtocol, pcc.flagType);
            Assert.Equal("BS-1", pcc.partID);
            Assert.Equal(3, pcc.contentLength);
            Assert.Equal(new byte[] { 9, 8, 7 }, pcc.content);
        }
    }

    public class TemperatureTests
    {
        [Fact]
        public void ConvertsBothWays()
        {
            // ℃ and °C, and °F and ℉, are all accepted as unit names; 100 ℃ is 100 × 9/5 + 32 =
            // 212 °F.
            Assert.Equal(212M, Temperature.Get("℃", 100M, "°F"));
            Assert.Equal(100M, Temperature.Get("°F", 212M, "℃"));
            Assert.Equal(273.15M, Temperature.Get("°C", 0M, "K"));
            // 233.15 K is -40 ℃, where Celsius and Fahrenheit meet, so -40 ℉.
            Assert.Equal(-40M, Temperature.Get("K", 233.15M, "℉"));
        }

        [Fact]
        public void NonTemperatureLeavesTheValue()
        {
            Assert.Equal(Temperature.TmprType.NonTmpr, Temperature.GetType("V"));
            // A null target unit, or a source unit that isn't a temperature, returns the value
            // unchanged.
            Assert.Equal(25M, Temperature.Get("℃", 25M, null));
            Assert.Equal(25M, Temperature.Get("V", 25M, "°F"));
        }
    }
}
