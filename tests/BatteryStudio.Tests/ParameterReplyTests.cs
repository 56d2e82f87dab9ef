/*
 * Tests that StudioCtrl.HandleReply decodes parameter and time replies into the controller's
 * state, and that an error reply leaves that state untouched. Each test builds a request frame,
 * then either feeds a reply straight to HandleReply or exchanges it over a Link. It then checks
 * the lists that WithParameters set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BatteryStudio;
using Xunit;

namespace BatteryStudio.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so these tests never overlap with
    /// the other tests in the "Link" collection.
    /// </summary>
    [Collection("Link")]
    public class ParameterReplyTests
    {
        /// <summary>
        /// Sets up eight integer parameters P0 to P7 in volts at 0.001 per count. P4 is the
        /// exception: it is a temperature at 0.1 per count. Also sets up two bit groups and one bit
        /// flag, and asks for temperatures in °F.
        /// </summary>
        private static StudioCtrl WithParameters(StudioCtrl ctrl)
        {
            ctrl.IntParaList = Enumerable.Range(0, 8).Select(i => new ParaIntVar { VarName = "P" + i, ParaIndex = i, VarUnit = "V", VarScale = 0.001M, VarDataType = DataInfoType.Decimal }).ToList();
            ctrl.IntParaList[4].VarUnit = "℃";
            ctrl.IntParaList[4].VarScale = 0.1M;
            ctrl.BitParaGroupList = new List<ParaIntVar> { new ParaIntVar { VarName = "G0", ParaIndex = 8 }, new ParaIntVar { VarName = "G1", ParaIndex = 9 } };
            // B reads bit 1 of group G1, so when the reply sets G1 to 0x02 it comes out true.
            ctrl.BitParaList = new List<ParaBitVar> { new ParaBitVar { VarName = "B", GroupParaVar = ctrl.BitParaGroupList[1], BitIndex = 1 } };
            ctrl.CP_ParaTmprType = "°F";
            return ctrl;
        }

        /// <summary>
        /// Values fill IntParaList in order, so the one extra value lands at index 7. The group
        /// bytes go to G0 and then G1, and the last ten bytes carry the module name.
        /// </summary>
        private static readonly byte[] allParas =
        {
            2, 0x0E, 0x42, 0, 1, 0, 2, 0, 3, 0xFF, 0x9C, 0, 5, 0, 6,    // pack 2, seven values (3.650 V, -10.0 ℃)
            1, 0x0D, 0x48,                                              // one more: 3.400 V
            2, 0x05, 0x02,                                              // two groups
            (byte)'B', (byte)'S', (byte)'1', (byte)'6', (byte)'S', (byte)'1', (byte)'0', (byte)'0', 32, 32
        };

        [Fact]
        public void AllParametersReplyFillsValuesGroupsAndModuleName()
        {
            StudioCtrl ctrl = WithParameters(new StudioCtrl());
            ASCIIDataFrame request = new DataFrame(VERClass.VER, ctrl.ProtocolCmd.CID2_GetAllParas, new ParaInfo { ByteNum = 1, Value = 2 });

            ctrl.HandleReply(request, Link.Reply(0, allParas));

            // 0x0E42 is 3650, which at 0.001 per count gives 3.650 V.
            Assert.Equal(3.650M, (decimal)ctrl.IntParaList[0].VarValue);
            // 0xFF9C is -100, which scaled by 0.1 is -10.0 ℃ and is reported in °F as 14.0.
            Assert.Equal(14.0M, (decimal)ctrl.IntParaList[4].VarValue);
            // 0x0D48 is 3400, giving 3.400 V.
            Assert.Equal(3.400M, (decimal)ctrl.IntParaList[7].VarValue);
            Assert.Equal(0x05, ctrl.BitParaGroupList[0].GroupData);
            Assert.True(ctrl.BitParaList[0].VarValue);
            // The two trailing spaces (32) in the reply are not part of the expected name.
            Assert.Equal("BS16S100", ctrl.ParaModualName);
            Assert.True(ctrl.ParamLoaded);
        }

        [Fact]
        public void TimeReplyGivesTheDeviceTime()
        {
            StudioCtrl ctrl = new StudioCtrl();

            // The year comes as two bytes, high byte first. It is followed by one byte each for
            // month, day, hour, minute and second.
            ctrl.HandleReply(new DataFrame(VERClass.VER, ctrl.ProtocolCmd.CID2_GetTime), Link.Reply(0, 0x07, 0xEA, 12, 14, 18, 30, 5));

            Assert.Equal(new DateTime(2026, 12, 14, 18, 30, 5), ctrl.BoardTime);
        }

        [Fact]
        public void ErrorReplyLeavesTheParametersAndIsRecorded()
        {
            // The link answers with an RTN_CID2Err frame that still carries the full, well-formed
            // parameter payload. The checks below therefore show that the return code alone keeps
            // the payload out.
            using (Link link = new Link().Answering(new ASCIIDataFrame(VERClass.VER, 0, ASCIIModeEnum.None, ASCIIDataFrame.RTN_CID2Err,
                allParas.Select(b => new ParaInfo { ByteNum = 1, Value = b }).ToArray()).ToTxdString()))
            {
                WithParameters(link.Ctrl);
                ASCIIDataFrame reply;

                CommunicationRecord record = link.Exchange(new DataFrame(VERClass.VER, link.Ctrl.ProtocolCmd.CID2_GetAllParas, new ParaInfo { ByteNum = 1, Value = 2 }), out reply);

                Assert.Null(link.Ctrl.IntParaList[0].VarValue);
                Assert.Equal(0, link.Ctrl.BitParaGroupList[0].GroupData);
                Assert.False(link.Ctrl.ParamLoaded);
                // The exchange is still recorded, but it is flagged as an acknowledgement error.
                Assert.True(record.IsAckError);
                Assert.Equal("RTN 4", record.AckInfoText);
            }
        }
    }
}
