/*
 * Parses one Intel HEX record line into its fields: a start character, a byte count, a 16-bit
 * address, a record type, the data bytes and a checksum, each read from hex digits.
 */
using System;
using System.Collections.Generic;

namespace BootLoaderTest
{
    public class RecordAnalysis
    {
        
        public char Head { get; set; }

        public byte DataLen { get; set; }

        public int AddressField { get; set; }

        public byte RecordType { get; set; }

        public List<byte> DataField = new List<byte>();

        public byte Checksum { get; set; }

        /// <summary>
        /// Character position of the next field; every reader advances it, so each instance parses
        /// exactly one line.
        /// </summary>
        private int offset = 0;
        
        private char getHead(string record)
        {
            char head = Convert.ToChar(record.Substring(offset, 1));
            offset += 1;
            return head;
        }

        private byte getDataLen(string record)//获取数据长度字符个数
        {
            // Two hex digits: ":10..." gives DataLen 16, which getData uses as the number of bytes
            // to read.
            byte dataLen = Convert.ToByte(record.Substring(offset, 2), 16);
            offset += 2;
            return dataLen;
        }


        private int getAddress(string record)
        {
            // Four hex digits, so 0 to 65535; SourceRecordsProcess adds the base from extended
            // address records.
            int address = Convert.ToInt32(record.Substring(offset, 4), 16);
            offset += 4;
            return address;
        }


        private byte getRecordType(string record)
        {
            byte recordType = Convert.ToByte(record.Substring(offset, 2), 16);
            offset += 2;
            return recordType;
        }


        /// <summary>
        /// Reads DataLen pairs of hex digits; a line too short throws ArgumentOutOfRangeException
        /// from Substring, and a non-hex pair throws FormatException.
        /// </summary>
        private List<byte> getData(string record)
        {
            List<byte> data = new List<byte>();
            for (int i = 0; i < this.DataLen; i++)
            {
                byte dataVal = Convert.ToByte(record.Substring(offset, 2), 16);
                offset += 2;
                data.Add(dataVal);
            }
            return data;
        }


        private byte getCheckSum(string record)
        {
            byte checkSum = Convert.ToByte(record.Substring(offset, 2), 16);
            offset += 2;
            return checkSum;
        }
        
        public RecordAnalysis(string record)
        {
            // The call order follows the record layout, and DataLen must be set before getData
            // runs.
            this.Head = getHead(record);
            this.DataLen = getDataLen(record);
            this.AddressField = getAddress(record);
            this.RecordType = getRecordType(record);
            this.DataField = getData(record);
            this.Checksum = getCheckSum(record);
        }
    }
}
