/*
 * Checks the boot-loader code: SourceRecordsProcess turns Intel HEX records into packets that each
 * carry a start address, RecordAnalysis rejects malformed records, and DataFrame builds and parses
 * binary flash frames. Records are built here from their fields with a correct checksum, so each
 * test gives its input as addresses and data bytes rather than as text. Packet length comes from
 * the static SourceRecordsProcess.subLen, which every test sets through Split before constructing,
 * because the value outlives a test. DataFrame.Parse reports problems in its comment field instead
 * of throwing, so an empty comment means the frame was accepted.
 */
using System;
using System.Linq;
using BootLoaderTest;
using Xunit;
using BootFrame = BootLoaderTest.DataFrame;

namespace BatteryStudio.Tests
{
    public class BootLoaderTests
    {
        /// <summary>
        /// Lays out an Intel HEX record as count, address high byte, address low byte, type and
        /// data, then appends the two's-complement checksum so all record bytes sum to zero modulo
        /// 256; type 1 at address 0 with no data gives ":00000001FF".
        /// </summary>
        private static string Record(byte type, int address, params byte[] data)
        {
            byte[] body = new[] { (byte)data.Length, (byte)(address >> 8), (byte)address, type }.Concat(data).ToArray();
            byte checksum = (byte)(-body.Sum(b => b));
            return ":" + string.Concat(body.Select(b => b.ToString("X2"))) + checksum.ToString("X2");
        }

        private static byte[] Bytes(int first, int count)
        {
            return Enumerable.Range(first, count).Select(i => (byte)i).ToArray();
        }

        private static SourceRecordsProcess Split(int subLen, params string[] records)
        {
            // subLen is static, so it must be set before the constructor, and the tests read
            // packList straight after constructing.
            SourceRecordsProcess.subLen = subLen;
            return new SourceRecordsProcess(records);
        }

        [Fact]
        public void LeadingDataRecordSplitsIntoPacketsWithAShortLast()
        {
            // 40 contiguous bytes from 0x0100 with 16-byte packets give packets at 0x0100, 0x0110
            // and 0x0120, the last holding the remaining 8; the type 1 record sets IsEOF.
            SourceRecordsProcess src = Split(16, Record(0, 0x0100, Bytes(0, 16)), Record(0, 0x0110, Bytes(16, 16)), Record(0, 0x0120, Bytes(32, 8)), Record(1, 0));

            Assert.Equal(3, src.PackageCnt);
            Assert.Equal(new uint[] { 0x0100, 0x0110, 0x0120 }, src.packList.Select(p => p.PackInitialaddr));
            Assert.Equal(Bytes(16, 16), src.packList[1].PackageData);
            Assert.Equal(8, src.packList[2].PackageData.Count);
            Assert.True(src.IsEOF);
        }

        [Fact]
        public void AddressGapStartsANewPacketAtTheRecordAddress()
        {
            // The first record ends at 0x0108 with 8 bytes of room left in its packet, yet the
            // record at 0x0200 opens a second packet rather than filling the first.
            SourceRecordsProcess src = Split(16, Record(0, 0x0100, Bytes(0, 8)), Record(0, 0x0200, Bytes(8, 12)));

            Assert.Equal(new uint[] { 0x0100, 0x0200 }, src.packList.Select(p => p.PackInitialaddr));
            Assert.Equal(Bytes(0, 8), src.packList[0].PackageData);
            Assert.Equal(Bytes(8, 12), src.packList[1].PackageData);
        }

        [Fact]
        public void ExtendedAddressRecordsGiveTheBase()
        {
            // A type 4 record with 0x0800 sets the upper 16 address bits, so offsets from 0x0000
            // become 0x08000000 onward; 40 bytes with 32-byte packets give 32 bytes at 0x08000000
            // and 8 at 0x08000020.
            SourceRecordsProcess linear = Split(32, Record(4, 0, 0x08, 0x00), Record(0, 0x0000, Bytes(0, 16)), Record(0, 0x0010, Bytes(16, 16)), Record(0, 0x0020, Bytes(32, 8)));
            // A type 2 record with 0x1000 gives a base of 0x1000 shifted left by four, 0x00010000,
            // so the record at 0x0040 lands at 0x00010040 and its 20 bytes split 16 then 4.
            SourceRecordsProcess segment = Split(16, Record(2, 0, 0x10, 0x00), Record(0, 0x0040, Bytes(0, 16)), Record(0, 0x0050, Bytes(16, 4)));

            Assert.Equal(new uint[] { 0x08000000, 0x08000020 }, linear.packList.Select(p => p.PackInitialaddr));
            Assert.Equal(Bytes(0, 32), linear.packList[0].PackageData);
            // PackAddrType keeps the extended record type as two-digit hex text, the same form
            // DataFrameToByteArray takes as its third argument below.
            Assert.Equal("04", linear.PackAddrType);
            Assert.Equal(new uint[] { 0x00010040, 0x00010050 }, segment.packList.Select(p => p.PackInitialaddr));
            Assert.Equal("02", segment.PackAddrType);
            Assert.True(segment.IsExt);
        }

        [Fact]
        public void ShortOrNonHexRecordThrows()
        {
            // Both failures surface as framework exceptions rather than a program-specific one:
            // too few characters as ArgumentOutOfRangeException, a non-hex digit as
            // FormatException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new RecordAnalysis(":1000"));
            Assert.Throws<FormatException>(() => new RecordAnalysis(":10G00000"));
        }

        [Fact]
        public void WriteRequestIsParsedBackWithItsAddressAndData()
        {
            byte[] packet = Bytes(1, 20);
            // A write request carries the target address and the address type alongside the data,
            // and all three must come back from Parse.
            byte[] bytes = new BootFrame((char)FrameCategory.CMD_SET, (char)CMDDirection.Flash, (char)FrameCID.CID3_WRITEDATA, packet).DataFrameToByteArray(packet, 0x08000400, "04");

            BootFrame parsed = BootFrame.Parse(bytes, true);

            Assert.Equal("", parsed.comment);
            // The codes are compared as raw values, so renumbering CMD_SET, Flash or
            // CID3_WRITEDATA breaks this round trip.
            Assert.Equal(new[] { (char)0x02, (char)0x01, (char)0x12 }, new[] { parsed.CID1, parsed.CID2, parsed.CID3 });
            Assert.Equal(0x04, parsed.AddressType);
            Assert.Equal(0x08000400u, parsed.Address);
            Assert.Equal(packet, parsed.Data);
        }

        [Fact]
        public void ReplyAfterOtherBytesIsFoundAndBrokenRepliesGetAComment()
        {
            byte[] reply = new BootFrame((char)FrameCategory.CMD_GET, (char)CMDDirection.Flash, (char)FrameCategory.INFO_RES, new byte[] { 0x01, 0x00 }).DataFrameToByteArray();
            byte[] badSum = (byte[])reply.Clone();
            // Each copy breaks one byte near the end, every bit of the second-to-last or the last
            // set to zero, and both must give a non-empty comment.
            badSum[badSum.Length - 2] ^= 0xFF;
            byte[] badEnd = (byte[])reply.Clone();
            badEnd[badEnd.Length - 1] = 0x00;

            // A whole text frame placed in front of the binary reply checks that Parse searches
            // past leading bytes instead of expecting the reply at offset 0.
            BootFrame parsed = BootFrame.Parse(System.Text.Encoding.ASCII.GetBytes("~2601460000FDB0\r").Concat(reply).ToArray(), false);

            Assert.Equal("", parsed.comment);
            Assert.Equal((char)FrameCategory.INFO_RES, parsed.CID3);
            // byteToInt16 reads the first byte as the high one: 0x01, 0x00 gives 256.
            Assert.Equal(256, BootFrame.byteToInt16(parsed.Data));
            Assert.NotEqual("", BootFrame.Parse(badSum, false).comment);
            Assert.NotEqual("", BootFrame.Parse(badEnd, false).comment);
            // The first seven bytes alone, a truncated reply, also yield a comment rather than an
            // exception.
            Assert.NotEqual("", BootFrame.Parse(reply.Take(7).ToArray(), false).comment);
        }
    }
}
