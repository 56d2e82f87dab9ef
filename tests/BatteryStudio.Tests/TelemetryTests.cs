/*
 * Tests how a telemetry reply is decoded into DigitVarList and marks its pack online. While
 * recording is on, it also appends a row to RealRecordDataTable and a tab-separated line to a
 * per-pack file. The last test checks that ScanPacks sends TeleMeter requests only for the packs
 * set in PacksScanFlag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BatteryStudio;
using Xunit;

namespace BatteryStudio.Tests
{
    [Collection("Link")]
    public class TelemetryTests
    {
        private static StudioCtrl WithTelemetry(StudioCtrl ctrl)
        {
            // Both values are two bytes at 0.01 per count. The voltage starts at byte 3 and is
            // unsigned; the current starts at byte 5 and is signed.
            ctrl.DigitVarList = new List<DigitVar>
            {
                new DigitVar { VarName = "Total voltage", VarUnit = "V", VarScale = 0.01f, VarByteIndex = 3, VarByteNum = 2, VarDataType = DataInfoType.Decimal },
                new DigitVar { VarName = "Current", VarUnit = "A", VarScale = 0.01f, VarByteIndex = 5, VarByteNum = 2, HasSign = true, VarDataType = DataInfoType.Decimal }
            };
            ctrl.CreateRecordTable("No", "Date", "Time", "Mode", "Alarm");
            // A unique base name in the temp folder gives each test its own pack files.
            ctrl.DigitRecordSyncFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            return ctrl;
        }

        private static ASCIIDataFrame TeleMeter(StudioCtrl ctrl, byte pack)
        {
            // The pack number is passed twice: to the frame itself and as its one-byte payload.
            return new ASCIIDataFrame(VERClass.VER, pack, ASCIIModeEnum.None, ctrl.ProtocolCmd.CID2_TeleMeter, new ParaInfo { ByteNum = 1, Value = pack });
        }

        [Fact]
        public void ReplySetsValuesMarksThePackAndRecordsWhileRecording()
        {
            StudioCtrl ctrl = WithTelemetry(new StudioCtrl());
            ctrl.DigitReocrding = true;

            // Bytes 3–4 are 0x1482, or 5250, which times 0.01 gives 52.50 V. Bytes 5–6 are 0xFF38,
            // or -200 signed, which gives -2.00 A.
            ctrl.HandleReply(TeleMeter(ctrl, 1), Link.Reply(0, 1, 1, 0, 0x14, 0x82, 0xFF, 0x38));

            Assert.Equal(52.50M, (decimal)ctrl.DigitVarList[0].VarValue);
            Assert.Equal(-2.00M, (decimal)ctrl.DigitVarList[1].VarValue);
            // Only the pack named in the request, index 1, is marked online.
            Assert.True(ctrl.PackItemsList[1].IsOnline);
            Assert.False(ctrl.PackItemsList[0].IsOnline);
            Assert.Equal(1, ctrl.DigitRecordCount);
            object[] row = ctrl.RealRecordDataTable.Rows[0].ItemArray;
            // The row holds two 1s, then date and time at positions 2 and 3, then the mode and
            // alarm text, then the values as floats.
            Assert.Equal(new object[] { 1, 1, "Charge", "Normal", 52.5f, -2f }, new[] { row[0], row[1], row[4], row[5], row[6], row[7] });
            // A value column's caption is the name followed by the unit in parentheses.
            Assert.Equal("Total voltage(V)", ctrl.RealRecordDataTable.Columns[6].Caption);
            // The file suffix is the pack index plus one, so pack 1 writes "_Pack_2.xls".
            string[] line = File.ReadAllText(ctrl.DigitRecordSyncFileName + "_Pack_2.xls").Split('\t');
            // Every field is followed by a tab, so splitting the line gives the fields plus a
            // final "\r\n".
            Assert.Equal(new[] { "1", ((DateTime)row[2]).ToString("yyyy-MM-dd"), ((DateTime)row[3]).ToString("HH:mm:ss"), "Charge", "Normal", "52.5", "-2", "\r\n" }, line);
        }

        [Fact]
        public void ReplyAddsNothingWhileNotRecording()
        {
            StudioCtrl ctrl = WithTelemetry(new StudioCtrl());

            // The values still update while recording is off.
            ctrl.HandleReply(TeleMeter(ctrl, 0), Link.Reply(0, 0, 0, 0, 0x14, 0x82, 0, 0));

            Assert.Equal(52.50M, (decimal)ctrl.DigitVarList[0].VarValue);
            Assert.Empty(ctrl.RealRecordDataTable.Rows);
            // Pack 0 would have written "_Pack_1.xls".
            Assert.False(File.Exists(ctrl.DigitRecordSyncFileName + "_Pack_1.xls"));
        }

        [Fact]
        public void ScanAsksOnlyThePacksInTheFlag()
        {
            using (Link link = new Link().WithDevice())
            {
                List<CommunicationRecord> records = new List<CommunicationRecord>();
                link.Ctrl.ExchangeDone += (request, reply, record) => records.Add(record);
                // 0x05 has bits 0 and 2 set, so only packs 0 and 2 are asked.
                link.Ctrl.PacksScanFlag = 0x05;

                link.Ctrl.ScanPacks();
                // The test waits up to 5 seconds for two exchanges. It then waits 200 ms more so
                // that an extra request, such as one to pack 1, would still be caught.
                for (int i = 0; i < 100 && records.Count < 2; i++)
                    Thread.Sleep(50);
                Thread.Sleep(200);

                Assert.Equal(new[] { "TeleMeter(Pack#0)", "TeleMeter(Pack#2)" }, records.Select(r => r.ReqInfoText));
                Assert.All(records, r => Assert.False(r.IsAckError));
                // The reply marks pack 2 online, while pack 1 was never asked.
                Assert.True(link.Ctrl.PackItemsList[2].IsOnline);
                Assert.False(link.Ctrl.PackItemsList[1].IsOnline);
            }
        }
    }
}
