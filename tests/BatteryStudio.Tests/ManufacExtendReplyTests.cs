/*
 * Checks how StudioCtrl.HandleReply fills controller data from a reply; the tests vary only the
 * CID2 of the request, which decides how the reply is read. Each test sets up the variables to be
 * filled, sends a request with one zero parameter and a reply built by Link.Reply, then reads the
 * variables back. Each variable gives a byte index, byte count, data type and, for decimals, a
 * scale, and the INFO bytes are decoded through them into text or numbers.
 */
using System.Collections.Generic;
using System.Linq;
using BatteryStudio;
using Xunit;

namespace BatteryStudio.Tests
{
    public class ManufacExtendReplyTests
    {
        private static ASCIIDataFrame Request(byte cid2)
        {
            return new ASCIIDataFrame(VERClass.VER, 0, ASCIIModeEnum.None, cid2, new ParaInfo { ByteNum = 1, Value = 0 });
        }

        [Fact]
        public void ManufacturerReplyGivesEachValueInItsType()
        {
            StudioCtrl ctrl = new StudioCtrl();
            ctrl.ManufacVarList = new List<ManufacVar>
            {
                new ManufacVar("Maker", 0, 4, DataInfoType.Ascii),
                new ManufacVar("Hardware", 1, 2, DataInfoType.Hex),
                new ManufacVar("Date", 2, 3, DataInfoType.Decimal)
            };

            // The Ascii value drops its two trailing 32 (space) bytes, Hex gives uppercase byte
            // pairs separated by spaces, and Decimal gives each byte as a decimal number.
            ctrl.HandleReply(Request((byte)ASCIICommandCode.ObjectManufacEqReportP), Link.Reply(0, 0, 3, 4, (byte)'A', (byte)'B', 32, 32, 2, 0x0A, 0xFF, 3, 26, 12, 14));

            Assert.Equal("AB", ctrl.ManufacVarList[0].ManufacValue);
            Assert.Equal("0A FF", ctrl.ManufacVarList[1].ManufacValue);
            Assert.Equal("26 12 14", ctrl.ManufacVarList[2].ManufacValue);
            // GetBytesValue parses the hex text back into bytes.
            Assert.Equal(new byte[] { 0x0A, 0xFF }, ctrl.ManufacVarList[1].GetBytesValue());
        }

        [Fact]
        public void InternalReplyGivesBothTexts()
        {
            StudioCtrl ctrl = new StudioCtrl();
            // After two leading bytes come 10 characters of part number and 20 of product name,
            // each padded with spaces, and both texts must come back without the padding.
            byte[] info = new byte[] { 0, 30 }.Concat("PN-1".PadRight(10).Select(c => (byte)c)).Concat("Product X".PadRight(20).Select(c => (byte)c)).ToArray();

            ctrl.HandleReply(Request(0xE1), Link.Reply(0, info));

            Assert.Equal("PN-1", ctrl.InternalPartNumber);
            Assert.Equal("Product X", ctrl.InternalProduct);
        }

        [Fact]
        public void ExtendedInfoReplyUpdatesTheValuesItCoversAndMarksWholeSections()
        {
            StudioCtrl ctrl = new StudioCtrl();
            ExtendVar state = new ExtendVar { VarDataType = DataInfoType.Hex, VarByteIndex = 1, VarByteNum = 2 };
            ExtendVar cell1 = new ExtendVar { VarDataType = DataInfoType.Decimal, VarByteIndex = 3, VarByteNum = 2, VarScale = 0.001M, VarUnit = "V" };
            ExtendVar cell2 = new ExtendVar { VarDataType = DataInfoType.Decimal, VarByteIndex = 5, VarByteNum = 2, VarScale = 0.001M, VarUnit = "V" };
            ctrl.ExtendInfoDic = new Dictionary<string, List<ExtendVar>> { { "Balance", new List<ExtendVar> { state } }, { "Measurement", new List<ExtendVar> { cell1, cell2 } } };

            // Counting the bytes after the first argument from index 0: state takes 0x00 0x03 at
            // 1-2, shown as 0x0003; cell1 takes 0x0CE4 = 3300 at 3-4, times 0.001 gives 3.300 V;
            // cell2 needs bytes 5-6 but only byte 5 exists, so it stays null.
            ctrl.HandleReply(Request(250), Link.Reply(0, 0, 0x00, 0x03, 0x0C, 0xE4, 0x0D));

            Assert.Equal("0x0003", (string)state.VarValue);
            Assert.Equal(3.300M, (decimal)cell1.VarValue);
            Assert.Null(cell2.VarValue);
            // Measurement is left out because cell2 was not filled, so only sections whose every
            // variable the reply reached are listed.
            Assert.Equal(new[] { "Balance" }, ctrl.CoveredExtendSections);
        }

        [Fact]
        public void ExtendedParameterReplyGivesValuesAndFlagsFromTheMask()
        {
            StudioCtrl ctrl = new StudioCtrl();
            // Heater starts true, so the test shows the reply clearing the flag rather than
            // leaving it.
            BoolStringClass heater = new BoolStringClass { StrValue = "Heater", BoolValue = true };
            BoolStringClass comm = new BoolStringClass { StrValue = "Communication" };
            // HasSign reads the single byte as two's complement, so 0xFB becomes -5.
            ExtendVar on = new ExtendVar { VarDataType = DataInfoType.Decimal, VarByteIndex = 0, VarByteNum = 1, HasSign = true, VarScale = 1 };
            ExtendVar ip = new ExtendVar { VarDataType = DataInfoType.IP, VarByteIndex = 0, VarByteNum = 4 };
            ExtendVar baud = new ExtendVar { VarDataType = DataInfoType.Decimal, VarByteIndex = 4, VarByteNum = 1, VarScale = 1 };
            ctrl.ExtendParaDic = new Dictionary<BoolStringClass, List<ExtendVar>> { { heater, new List<ExtendVar> { on } }, { comm, new List<ExtendVar> { ip, baud } } };

            ctrl.HandleReply(Request(0xFB), Link.Reply(0, 0, 0x00, 0x02, 0, 0, 1, 0xFB, 5, 192, 168, 1, 10, 3));

            Assert.False(heater.BoolValue);
            Assert.True(comm.BoolValue);
            // Heater's value is still decoded although its flag is now off.
            Assert.Equal(-5M, (decimal)on.VarValue);
            // The IP type shows four bytes as dotted decimal.
            Assert.Equal("192.168.1.10", (string)ip.VarValue);
            Assert.Equal(3M, (decimal)baud.VarValue);
        }
    }
}
