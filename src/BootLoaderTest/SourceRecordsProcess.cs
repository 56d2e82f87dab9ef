/*
 * Turns the lines of an Intel HEX file into the packets the bootloader download sends. The window
 * first sets the static subLen from the device's reply. The constructor then runs getDataByte at
 * once, filling packList and PackageCnt and recording the extended address type in PackAddrType.
 * Extended address records set startAddress, which is added to the 16-bit address of each later
 * data record. getDataPackege is a separate slicer whose cursor dataOffset is static and shared by
 * all instances, so the window resets it after each download.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace BootLoaderTest
{
    /// <summary>
    /// Splits hex records into packets of subLen data bytes, each tagged with the flash address of
    /// its first byte. An address gap ends a packet early.
    /// </summary>
    public class SourceRecordsProcess
    {
        /// <summary>
        /// Packet size in bytes; it is static, so it must be set before constructing and applies to
        /// every instance.
        /// </summary>
        public static int subLen = 512;

        public string[] SourceRecords { get; set; }
        public int PackageCnt { get; set; }
        /// <summary>
        /// Set by an end-of-file record; the loop still reads any lines after it.
        /// </summary>
        public bool IsEOF { get; set; }

        public bool IsExt { get; set; }

        /// <summary>
        /// "02" or "04" after a segment or linear extended address record, with the last one read
        /// winning; null when the file has none.
        /// </summary>
        public string PackAddrType { get; set; }
        

        /// <summary>
        /// Start offset of the last slice returned by getDataPackege.
        /// </summary>
        public uint RealAddr { get; set; }
        
        public List<PackegeConfig> packList = new List<PackegeConfig>();
        /// <summary>
        /// Base address from the latest extended address record, added to each data record's
        /// address.
        /// </summary>
        public uint startAddress = 0x00000000;
        /// <summary>
        /// Address of the first byte of the packet being filled.
        /// </summary>
        public uint currentAdderss = 0x00000000;
        public SourceRecordsProcess()
        {
        }


        public SourceRecordsProcess(string[] sourceRecords)
        {
            this.SourceRecords = sourceRecords;
            this.PackageCnt = getDataByte(subLen);
        }

        /// <summary>
        /// Walks every record, appending data bytes to the current packet and closing it when it
        /// holds packLen bytes or the next record's address does not follow on; returns
        /// packList.Count. With packLen 4, records of 3 bytes at 0 and at 3 give a 4-byte packet at
        /// 0 and a 2-byte packet at 4.
        /// </summary>
        public int getDataByte(int packLen)
        {
            PackegeConfig singlePack = new PackegeConfig();
            for (int i = 0;i < SourceRecords.Length; i++)
            {
                RecordAnalysis recordAna = new RecordAnalysis(SourceRecords[i]);
                
                switch (recordAna.RecordType)
                {
                    case 0x00:
                        {
                            // The first data record, or the second when the first is not a data
                            // record, seeds currentAdderss; startAddress is still zero at index 0.
                            if (i <= 1)
                            {
                                if (i == 0)
                                {
                                    currentAdderss = (uint)recordAna.AddressField;
                                }
                                else if (new RecordAnalysis(SourceRecords[0]).RecordType!=0)
                                {
                                    currentAdderss = (uint)(recordAna.AddressField+startAddress);
                                }
                            }
                            // A record that does not follow on from the bytes already packed (an
                            // address gap) closes the packet; the next one starts at its address.
                            uint recordAddress = (uint)recordAna.AddressField + startAddress;
                            if (recordAddress != currentAdderss + (uint)singlePack.PackageData.Count)
                            {
                                if (singlePack.PackageData.Count != 0)
                                {
                                    singlePack.PackInitialaddr = currentAdderss;
                                    packList.Add(singlePack);
                                    singlePack = new PackegeConfig();
                                }
                                currentAdderss = recordAddress;
                            }
                            for (int j = 0; j < recordAna.DataField.Count; j++)
                            {
                                singlePack.PackageData.Add(recordAna.DataField[j] );
                                if (singlePack.PackageData.Count == packLen)
                                {
                                    singlePack.PackInitialaddr = currentAdderss;
                                    packList.Add(singlePack);
                                    singlePack = new PackegeConfig();
                                    // The next packet starts at the byte after the one just added:
                                    // byte j=0 of a record at 3 sets 4.
                                    currentAdderss = (uint)(recordAna.AddressField + j + 1)+startAddress;
                                }
                            }
                            break;
                        }
                    case 0x01: IsEOF = true; break;
                    //扩展段地址记录
                    case 0x02:
                        {
                            IsExt = true;
                            startAddress = getExtendedAddress(recordAna.RecordType, recordAna.DataField);
                            PackAddrType = "02";
                            break;
                        }
                    case 0x04:
                        {
                            startAddress = getExtendedAddress(recordAna.RecordType, recordAna.DataField);
                            PackAddrType = "04";
                            break;
                        }
                    default: break;
                }
            }
            // A partly filled packet is kept at the end; a full one was already added inside the
            // loop.
            if (singlePack.PackageData.Count!=0&&singlePack.PackageData.Count<packLen)
            {
                singlePack.PackInitialaddr = currentAdderss;
                packList.Add(singlePack);
            }
            return packList.Count;
        }

        //指明当前包的初始地址
        public static int dataOffset = 0;
        /// <summary>
        /// Returns the next length bytes from dataByte starting at the static dataOffset, or the
        /// rest when fewer remain, and records the start in RealAddr. With 10 bytes and length 4,
        /// calls return 4, 4 and 2 bytes starting at 0, 4 and 8.
        /// </summary>
        public byte[] getDataPackege(List<byte> dataByte, int length)//data为除待烧写数据的其他数据，length为一个包可发送的长度
        {
            byte[] subDataByte;
            if (dataOffset + length < dataByte.Count)
            {
                subDataByte = new byte[length];
            }
            else//不足length的包发送
            {
                subDataByte = new byte[dataByte.Count - dataOffset];
            }
            RealAddr = (uint)dataOffset;
            for (int i = 0; i < subDataByte.Length; i++)
            {
                subDataByte[i] = dataByte[dataOffset++];
            }
            return subDataByte;
        }

        /// <summary>
        /// Turns an extended address record's data into a base address: for bytes 0x12 0x34, type
        /// 02 gives 0x12340 and type 04 gives 0x12340000; other types return the plain value.
        /// </summary>
        public uint getExtendedAddress(byte type,List<byte> data )
        {
            uint extendedAddr = byteToint(data);
            if (type == 0x02)
            {
                extendedAddr = extendedAddr << 4;
            }
            else if (type == 0x04)
            {
                extendedAddr = extendedAddr << 16;
            }
            return extendedAddr;
        }
        /// <summary>
        /// Reads the bytes as a big-endian number; with more than four bytes only the last four
        /// remain, since left shifts of a uint drop the high bits.
        /// </summary>
        public uint byteToint(List<byte> data)
        {
            uint dataInt = 0;
            for(int i = 0;i< data.Count;i++)
            {
                dataInt = dataInt << 8 ;
                dataInt |= data[i];
            }
            return dataInt;
        }
    }
}
