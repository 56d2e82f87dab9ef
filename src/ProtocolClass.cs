/*
 * Holds one row of the protocol table, giving the module name, protocol name, version, record id
 * and communication driver. It is built either from a DataRow or from explicit values.
 */
using System;
using System.Data;

namespace BatteryStudio
{
    /// <summary>
    /// 协议记录
    /// </summary>
    public class ProtocolClass
    {
        public ProtocolClass(DataRow dr)
        {
            ID = Convert.ToInt32(dr["id"]);
            // A DBNull column becomes an empty string; other values are trimmed.
            ModualName = dr["partnumber_name"].Equals(DBNull.Value) ? "" : dr["partnumber_name"].ToString().Trim();
            ProtocolName = dr["protocol_name"].Equals(DBNull.Value) ? "" : dr["protocol_name"].ToString().Trim();
            // Enum.Parse is case-sensitive and needs exactly ASCII or RTU, so a DBNull
            // commun_type, which becomes "", makes the constructor throw.
            this.CommunDriver = (CommunDriver)Enum.Parse(typeof(CommunDriver), dr["commun_type"].Equals(DBNull.Value) ? "" : dr["commun_type"].ToString().Trim());
            ProtocolVersion = dr["protocol_version"].Equals(DBNull.Value) ? 0 : Convert.ToInt32(dr["protocol_version"]);
        }

        public ProtocolClass(string _modual, string protocol, int _id, string communtype, int version)
        {
            ModualName = _modual;
            ProtocolName = protocol;
            ID = _id;
            ProtocolVersion = version;
            this.CommunDriver = (CommunDriver)Enum.Parse(typeof(CommunDriver), communtype);
        }

        /// <summary>
        /// 记录ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 模组名称
        /// </summary>
        public string ModualName { get; set; }

        /// <summary>
        /// 协议名称
        /// </summary>
        public string ProtocolName { get; set; }

        /// <summary>
        /// 协议版本
        /// </summary>
        public int ProtocolVersion { get; set; }

        /// <summary>
        /// 通讯方式
        /// </summary>
        public CommunDriver CommunDriver { get; set; }
    }
}
