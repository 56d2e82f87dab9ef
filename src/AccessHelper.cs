/*
 * Runs SQL against the protocol database over ODBC. Each call opens its own connection and
 * disposes it before returning. The static connection string is built once, when the class is
 * first used, and a relative Database path in it is rebased onto the program directory. Adapter
 * fills a DataTable, ExecuteNonQuery returns the affected row count and ExecuteScalar returns the
 * first cell. All three go through Command, which attaches the optional parameters in order.
 */
using System.Data;
using System.Data.Odbc;
using System.IO;

namespace BatteryStudio
{
    /// <summary>
    /// 协议数据库访问（ODBC，连接字符串取自设置ProtocolDbConnection）
    /// </summary>
    public static class AccessHelper
    {
        /// <summary>
        /// Built on the first use of the class. A malformed setting makes that first use throw a
        /// TypeInitializationException.
        /// </summary>
        public static string protocolMdbConn = InBaseDirectory(Properties.Settings.Default.ProtocolDbConnection);

        /// <summary>
        /// 相对的数据库路径取自程序目录，而非当前目录
        /// </summary>
        private static string InBaseDirectory(string connStr)
        {
            OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder(connStr);
            object db;
            // For example, Database=protocol.mdb becomes CommonFun.DefaultBaseDirectory joined
            // with protocol.mdb. An absolute path, or a string with no Database key, comes back
            // only re-serialised by the builder.
            if (builder.TryGetValue("Database", out db) && !Path.IsPathRooted(db.ToString()))
                builder["Database"] = Path.Combine(CommonFun.DefaultBaseDirectory, db.ToString());
            return builder.ConnectionString;
        }

        private static OdbcCommand Command(OdbcConnection conn, string sql, OdbcParameter[] pars)
        {
            OdbcCommand cmd = new OdbcCommand(sql, conn);
            if (pars != null)
                cmd.Parameters.AddRange(pars);
            return cmd;
        }

        /// <summary>
        /// 查询，结果为数据表
        /// </summary>
        public static DataTable Adapter(string connStr, string sql, params OdbcParameter[] pars)
        {
            using (OdbcConnection conn = new OdbcConnection(connStr))
            {
                DataTable dt = new DataTable();
                // There is no explicit Open here because the adapter opens the closed connection
                // for Fill and closes it again.
                new OdbcDataAdapter(Command(conn, sql, pars)).Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// 执行命令，返回受影响的行数
        /// </summary>
        public static int ExecuteNonQuery(string connStr, string sql, params OdbcParameter[] pars)
        {
            using (OdbcConnection conn = new OdbcConnection(connStr))
            {
                conn.Open();
                return Command(conn, sql, pars).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 查询第一行第一列，无结果时为null
        /// </summary>
        public static object ExecuteScalar(string connStr, string sql, params OdbcParameter[] pars)
        {
            using (OdbcConnection conn = new OdbcConnection(connStr))
            {
                conn.Open();
                // Returns null when the query yields no rows, and DBNull when the first cell
                // exists but is null.
                return Command(conn, sql, pars).ExecuteScalar();
            }
        }
    }
}
