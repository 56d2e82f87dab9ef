/*
 * Drives the request and answer cycle through the Link test helper and checks the
 * CommunicationRecord each exchange leaves, plus the CSV round trip of saved records. Each
 * exchange sends an ASCIIDataFrame and hands back the parsed reply through an out parameter, null
 * whenever the answer is missing or malformed; the record carries the request comment, the answer
 * text and an acknowledgement text. Failures show as IsAckError on the record rather than as
 * exceptions. CSVFileHelper.SaveCSV likewise returns null on success and a message on failure, so
 * callers check the string.
 */
using System;
using System.Data;
using System.IO;
using BatteryStudio;
using Xunit;

namespace BatteryStudio.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, so these exchanges
    /// don't overlap with other classes marked Link.
    /// </summary>
    [Collection("Link")]
    public class ExchangeTests
    {
        private static ASCIIDataFrame Frame(byte cid2, params ParaInfo[] paras)
        {
            // The Comment becomes the record's request text, and the 500 ms read timeout is what
            // the no-answer case waits out.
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
                // One exchange adds exactly one entry to the controller's record list.
                Assert.Single(link.Ctrl.RecordList);
                Assert.False(record.IsAckError);
                Assert.Equal("request 79", record.ReqInfoText);
                Assert.StartsWith("~", record.ResponseText);
                // The return code of the answer appears in the acknowledgement text as RTN
                // followed by its number.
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
                // A missing answer leaves ResponseText null, unlike the malformed one below, whose
                // received text is kept.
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
                // The trailing carriage return is dropped from the stored text, and the
                // acknowledgement is the same message ASCIIDataFrame.Parse gives for a wrong start
                // character.
                Assert.Equal("#2600460000FDAE", record.ResponseText);
                Assert.Equal("Format error(SOI)", record.AckInfoText);
            }
        }
    }

    public class RecordFileTests
    {
        [Fact]
        public void SavedCellsWithSeparatorsQuotesAndLineBreaksOpenInTheirColumns()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Request");
            dt.Columns.Add("Response");
            // The first row holds a separator, quotes, a tab and a line break, all of which must
            // survive the file; the empty cell in the second row must come back as an empty
            // string, not DBNull.
            dt.Rows.Add("a,b \"c\"", "tab\there" + Environment.NewLine + "next");
            dt.Rows.Add("plain", "");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");

            Assert.Null(CSVFileHelper.SaveCSV(dt, path));
            DataTable opened = CSVFileHelper.OpenCSV(path);
            // The file is deleted before asserting, so a failing assertion doesn't leave it in the
            // temp folder.
            File.Delete(path);

            Assert.Equal(new[] { "Request", "Response" }, new[] { opened.Columns[0].ColumnName, opened.Columns[1].ColumnName });
            Assert.Equal(2, opened.Rows.Count);
            Assert.Equal(dt.Rows[0].ItemArray, opened.Rows[0].ItemArray);
            Assert.Equal(dt.Rows[1].ItemArray, opened.Rows[1].ItemArray);
        }

        [Fact]
        public void TargetHeldByAnotherWriterGivesAMessage()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            // An open stream with FileShare.None blocks any other writer, so SaveCSV must report
            // the failure as a message instead of throwing; the file is deleted only after the
            // stream closes.
            using (new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Assert.NotNull(CSVFileHelper.SaveCSV(new DataTable(), path));
            }
            File.Delete(path);
        }
    }
}
