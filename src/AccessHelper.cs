using System.Data;
using System.Data.Odbc;

namespace BatteryStudio
{
    /// <summary>
    /// 协议数据库访问（ODBC，连接字符串取自设置ProtocolDbConnection）
    /// </summary>
    public static class AccessHelper
    {
        public static string protocolMdbConn = Properties.Settings.Default.ProtocolDbConnection;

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
                return Command(conn, sql, pars).ExecuteScalar();
            }
        }
    }
}
