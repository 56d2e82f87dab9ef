/*
 * Tests the protocol-file download path. GetProtocolClass joins a total header and numbered pages
 * into one byte list. AccessHelper reads and writes ProtocolTable through ODBC on SQLite. A live
 * ProtocolServer answers CommProvider frames over the network. Download drives the ask, total,
 * ready and pages exchange, feeds each reply into one GetProtocolClass and polls IsEnd until the
 * transfer finishes. The "server::" prefix names types from the assembly referenced under the
 * extern alias server.
 */
extern alias server;

using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Threading;
using BatteryStudio;
using BatteryStudio.Properties;
using Xunit;
using ZG.NetWork;

namespace BatteryStudio.Tests
{
    public class GetProtocolClassTests
    {
        /// <summary>
        /// Builds a total header from these parts in order: the byte count as a four-byte int in
        /// machine byte order, a single byte 1, the page count as a four-byte int, and the protocol
        /// name in UTF-8.
        /// </summary>
        private static byte[] Total(int bytes, int pages, string name)
        {
            return BitConverter.GetBytes(bytes).Concat(new byte[] { 1 }).Concat(BitConverter.GetBytes(pages)).Concat(System.Text.Encoding.UTF8.GetBytes(name)).ToArray();
        }

        /// <summary>
        /// Builds a page as its four-byte page number followed by the data bytes.
        /// </summary>
        private static List<byte> Page(int page, params byte[] data)
        {
            return BitConverter.GetBytes(page).Concat(data).ToList();
        }

        [Fact]
        public void PagesOutOfOrderAreJoinedInOrder()
        {
            GetProtocolClass gpc = new GetProtocolClass(1);
            gpc.SetTotalByte(Total(5, 3, "BS16S"));

            // Pages arrive in the order 3, 1, 2. After 3 and 1 the transfer stays open because
            // page 2 is still missing.
            gpc.CollectPageByte(Page(3, 5));
            gpc.CollectPageByte(Page(1, 1, 2));
            Assert.False(gpc.IsEnd);
            gpc.CollectPageByte(Page(2, 3, 4));

            Assert.True(gpc.IsEnd);
            Assert.Equal(0, gpc.ErrorFlag);
            Assert.Equal("BS16S", gpc.protocolName);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, gpc.protocolByteList);
        }

        [Fact]
        public void TotalThatDoesNotMatchIsATransferError()
        {
            GetProtocolClass gpc = new GetProtocolClass(1);
            // The header declares 6 bytes in one page, but that page carries only 3. The transfer
            // still ends, with ErrorFlag 2.
            gpc.SetTotalByte(Total(6, 1, "BS16S"));

            gpc.CollectPageByte(Page(1, 1, 2, 3));

            Assert.True(gpc.IsEnd);
            Assert.Equal(2, gpc.ErrorFlag);
        }

        [Fact]
        public void EmptyTotalMeansNoProtocol()
        {
            GetProtocolClass gpc = new GetProtocolClass(1);

            // An empty total ends the transfer at once with ErrorFlag 1.
            // UnknownPartNumberGetsTheEmptyTotal reaches the same state through the server.
            gpc.SetTotalByte(new byte[0]);

            Assert.True(gpc.IsEnd);
            Assert.Equal(1, gpc.ErrorFlag);
        }
    }

    public class ProtocolDatabaseTests
    {
        [Fact]
        public void ProtocolRowsAreInsertedUpdatedReadAndDeleted()
        {
            // The test works on a copy in the temp folder, so the shipped ProtocolManage.db is
            // never changed.
            string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "ProtocolManage.db"), db);
            // The connection goes through ODBC with the SQLite3 driver.
            string conn = "Driver=SQLite3;Database=" + db;

            // ProtocolDT's insert and update.
            Assert.Equal(1, AccessHelper.ExecuteNonQuery(conn, "insert into ProtocolTable(partnumber_name,protocol_name,commun_type,protocol_version) values(?,?,?,0)",
                new OdbcParameter("partnumber_name", "BS16S100"), new OdbcParameter("protocol_name", "BS16S"), new OdbcParameter("commun_type", "ASCII")));
            // ODBC binds the ? markers by position, so the parameters must follow marker order;
            // their names are only labels. This statement moves BS16S100 to BS16S-B over RTU.
            Assert.Equal(1, AccessHelper.ExecuteNonQuery(conn, "update ProtocolTable set protocol_name = ?,commun_type = ? where partnumber_name = ?",
                new OdbcParameter("protocol_name", "BS16S-B"), new OdbcParameter("commun_type", "RTU"), new OdbcParameter("partnumber_name", "BS16S100")));
            // ProtocolTransferWindow's check, insert and version update.
            Assert.NotNull(AccessHelper.ExecuteScalar(conn, "select * from ProtocolTable where partnumber_name = 'BS16S100'"));
            // There is no BS8S50 row yet, so ExecuteScalar gives null.
            Assert.Null(AccessHelper.ExecuteScalar(conn, "select * from ProtocolTable where partnumber_name = 'BS8S50'"));
            Assert.Equal(1, AccessHelper.ExecuteNonQuery(conn, "insert into ProtocolTable(partnumber_name,protocol_name,commun_type,protocol_version) values('BS8S50','BS16S-B','ASCII',3)"));
            // Both rows now have protocol_name BS16S-B, so this update touches 2 rows. It stores
            // the text '7', which ProtocolClass reads back as the number 7.
            Assert.Equal(2, AccessHelper.ExecuteNonQuery(conn, "update ProtocolTable set protocol_version = '7' where protocol_name = 'BS16S-B'"));

            List<ProtocolClass> rows = AccessHelper.Adapter(conn, "select * from ProtocolTable;", new OdbcParameter[0]).Rows.Cast<System.Data.DataRow>().Select(dr => new ProtocolClass(dr)).ToList();
            // Rows come back in insertion order, with BS16S100 first.
            Assert.Equal(new[] { "BS16S100", "BS8S50" }, rows.Select(r => r.ModualName));
            // The stored commun_type "RTU" maps to CommunDriver.RTU.
            Assert.Equal(CommunDriver.RTU, rows[0].CommunDriver);
            Assert.Equal("BS16S-B", rows[0].ProtocolName);
            Assert.All(rows, r => Assert.Equal(7, r.ProtocolVersion));

            // ProtocolDT's delete.
            Assert.Equal(1, AccessHelper.ExecuteNonQuery(conn, string.Format("delete from ProtocolTable where ID = {0}", rows[0].ID), null));
            // After the delete by ID, only the BS8S50 row is left.
            Assert.Single(AccessHelper.Adapter(conn, "select * from ProtocolTable;", new OdbcParameter[0]).Rows);
            File.Delete(db);
        }

        [Fact]
        public void RelativeDatabaseIsTakenFromTheProgramFolder()
        {
            // The current directory is process-wide, so it is restored in finally and later tests
            // see the original one.
            string cwd = Directory.GetCurrentDirectory();
            string elsewhere = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // The current directory now points at an empty folder. The query can only find the
            // database if the relative path in protocolMdbConn is resolved against the program
            // folder.
            Directory.SetCurrentDirectory(elsewhere);
            try
            {
                Assert.NotNull(AccessHelper.Adapter(AccessHelper.protocolMdbConn, "select * from ProtocolTable;", new OdbcParameter[0]));
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(elsewhere, true);
            }
        }
    }

    [Collection("Link")]
    public class ProtocolServerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own server serving
        /// the "protocols" folder from the test output.
        /// </summary>
        private readonly server::ProtocolServer.Server server = new server::ProtocolServer.Server(Path.Combine(AppContext.BaseDirectory, "protocols"));
        private readonly int port;

        public ProtocolServerTests()
        {
            // Port 0 lets the system choose a free port. Start returns the port actually bound,
            // and the clients use it.
            port = server.Start(0);
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>The exchange of ProtocolTransferWindow: ask, total, ready, pages.</summary>
        private GetProtocolClass Download(string partNumber)
        {
            GetProtocolClass gpc = new GetProtocolClass(1);
            // The client connects to Settings.Default.RemoteIP on this test's server port.
            NetWorkClass client = NetWorkFactory.CreateNetWork(NetWorkType.ZGIOTService, Settings.Default.RemoteIP, port, 1024 * 1024, true);
            // The handler is attached before Run and before the ask, so the first reply already
            // finds it.
            client.NetWorkEventHandler += (s, e) =>
            {
                NetWorkEvent ev = (NetWorkEvent)e;
                if (ev.eventType != NetWorkEventType.RecvData)
                    return;
                ProtocolCommClass pcc = CommProvider.HandleAskReplay(ev.commBuffer);
                // Only a nonempty total gets the ready reply. An empty total has already ended gpc
                // inside SetTotalByte, so nothing more is sent.
                if (pcc.flagType == (byte)QuestionType.TotalProtocol)
                {
                    gpc.SetTotalByte(pcc.content.ToArray());
                    if (pcc.contentLength != 0)
                        client.Send(CommProvider.GetSingleText((byte)QuestionType.ReplyStatus, partNumber, new List<byte> { 0 }).ToArray(), "ready");
                }
                else if (pcc.flagType == (byte)QuestionType.ProtocolContent)
                    gpc.CollectPageByte(pcc.content);
            };
            // Run returns null when the connection comes up.
            Assert.Null(client.Run());
            client.Send(CommProvider.GetSingleText((byte)QuestionType.AskProtocol, partNumber, new List<byte> { 1 }).ToArray(), "ask");
            // The handler fills gpc. The loop waits at most 100 × 50 ms, about 5 seconds, so a
            // stalled transfer returns unfinished instead of hanging the test.
            for (int i = 0; i < 100 && !gpc.IsEnd; i++)
                Thread.Sleep(50);
            client.Dispose();
            return gpc;
        }

        [Fact]
        public void DownloadGivesTheServedFile()
        {
            CommProvider.InitialDefineList();

            GetProtocolClass gpc = Download("BS16S100");

            Assert.Equal(0, gpc.ErrorFlag);
            Assert.Equal("BS16S", gpc.protocolName);
            // More than one page shows that the served file was split on sending and joined again
            // on receipt.
            Assert.True(gpc.TotalPageNum > 1);
            // The downloaded bytes must match Link.ProtocolFile byte for byte.
            Assert.Equal(File.ReadAllBytes(Link.ProtocolFile), gpc.protocolByteList);
        }

        [Fact]
        public void UnknownPartNumberGetsTheEmptyTotal()
        {
            CommProvider.InitialDefineList();

            GetProtocolClass gpc = Download("NOSUCHPART");

            Assert.True(gpc.IsEnd);
            // No ready reply is sent for an empty total, so this result comes from SetTotalByte
            // alone.
            Assert.Equal(1, gpc.ErrorFlag);
        }

        [Fact]
        public void RemoteListHasTheServedProtocolsAndIsEmptyWithNoServer()
        {
            CommProvider.InitialDefineList();
            // Points GetRemoteProtocol at this test's server through the settings.
            Settings.Default.RemoteProtocolPort = port;

            List<ProtocolClass> list = CommonFun.GetRemoteProtocol(0);
            server.Stop();
            // With the server stopped, the call gives an empty list instead of throwing.
            List<ProtocolClass> none = CommonFun.GetRemoteProtocol(0);

            ProtocolClass served = Assert.Single(list);
            Assert.Equal("BS16S100", served.ModualName);
            Assert.Equal("BS16S", served.ProtocolName);
            Assert.Equal(CommunDriver.ASCII, served.CommunDriver);
            Assert.Empty(none);
        }
    }
}
