using BatteryStudio;
using Xunit;

namespace BatteryStudio.Tests
{
    [Collection("Link")]
    public class ExchangeTests
    {
        private static ASCIIDataFrame Frame(byte cid2, params ParaInfo[] paras)
        {
            return new ASCIIDataFrame(VERClass.VER, 0, ASCIIModeEnum.None, cid2, paras) { Comment = "request " + cid2, CommandReadTimeout = 500 };
        }

        [Fact]
        public void ExchangeReachesTheDeviceAndComesBack()
        {
            using (Link link = new Link().WithDevice())
            {
                ASCIIDataFrame reply;
                CommunicationRecord record = link.Exchange(Frame(79), out reply);

                Assert.Equal(ASCIIDataFrame.RTN_NoneErr, reply.CID2);
                Assert.Single(link.Ctrl.RecordList);
                Assert.False(record.IsAckError);
                Assert.Equal("request 79", record.ReqInfoText);
                Assert.StartsWith("~", record.ResponseText);
                Assert.Equal("RTN 0", record.AckInfoText);
            }
        }

        [Fact]
        public void NoAnswerWithinTheTimeoutIsAnErrorRecord()
        {
            using (Link link = new Link().Answering(null))
            {
                ASCIIDataFrame reply;
                CommunicationRecord record = link.Exchange(Frame(79), out reply);

                Assert.Null(reply);
                Assert.True(record.IsAckError);
                Assert.Null(record.ResponseText);
                Assert.Equal("Timeout", record.AckInfoText);
            }
        }

        [Fact]
        public void AnswerThatDoesNotParseIsAnErrorRecord()
        {
            using (Link link = new Link().Answering("#2600460000FDAE\r"))
            {
                ASCIIDataFrame reply;
                CommunicationRecord record = link.Exchange(Frame(79), out reply);

                Assert.Null(reply);
                Assert.True(record.IsAckError);
                Assert.Equal("#2600460000FDAE", record.ResponseText);
                Assert.Equal("Format error(SOI)", record.AckInfoText);
            }
        }
    }
}
