/*
 * Describes one manufacturer field: its name, its value as text, an index, a fixed byte length and
 * the way the text is encoded. GetBytesValue turns the text into exactly ManufacByteNum bytes.
 * ASCII text is padded with spaces, and space-separated hex or decimal byte tokens are padded with
 * zeros, with anything beyond the length dropped. Every setter raises PropertyChanged, even when
 * the value is unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace BatteryStudio
{
    [Serializable]
    public class ManufacVar : INotifyPropertyChanged
    {

        private string manufacName;
        /// <summary>
        /// Manufac名字
        /// </summary>
        public string ManufacName
        {
            get { return manufacName; }
            set
            {
                manufacName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ManufacName"));
            }
        }

        private string manufacValue;
        /// <summary>
        /// Manufac value
        /// </summary>
        public string ManufacValue
        {
            get { return manufacValue; }
            set
            {
                manufacValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ManufacValue"));
            }
        }

        private int manufacIndex;
        /// <summary>
        /// Manufac index
        /// </summary>
        public int ManufacIndex
        {
            get { return manufacIndex; }
            set
            {
                manufacIndex = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ManufacIndex"));
            }
        }

        private int manufacByteNum;
        /// <summary>
        /// Manufac Byte数
        /// </summary>
        public int ManufacByteNum
        {
            get { return manufacByteNum; }
            set
            {
                manufacByteNum = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ManufacByteNum"));
            }
        }

        private DataInfoType manufacType;

        public DataInfoType ManufacType
        {
            get { return manufacType; }
            set
            {
                manufacType = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ManufacType"));
            }
        }

        public ManufacVar()
        {
        }

        /// <summary>
        /// ManufacValue stays null here and must be set before calling GetBytesValue, because both
        /// Encoding.GetBytes and Split need a string.
        /// </summary>
        public ManufacVar(string name, int index, int byteNum, DataInfoType type)
        {
            this.ManufacName = name;
            this.ManufacByteNum = byteNum;
            this.ManufacIndex = index;
            this.ManufacType = type;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// 按照Manufac的格式进行输出
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytesValue()
        {
            // The result always has exactly ManufacByteNum bytes: zero gives an empty array, and a
            // negative value makes the allocation throw.
            byte[] buffer = new byte[this.ManufacByteNum];
            switch (this.ManufacType)
            {
                case DataInfoType.Ascii:
                    // Characters outside ASCII become '?'. Example: "AB" with 4 bytes gives 41 42
                    // 20 20.
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(this.ManufacValue);
                    for(int i=0; i< this.ManufacByteNum; i++)
                    {
                        if(i < data.Length)
                        {
                            buffer[i] = data[i];
                        }
                        else
                        {
                            buffer[i] = 0x20;   //error check的時候要填充空格
                        }
                    }
                    break;
                case DataInfoType.Hex:
                    List<byte> listhex = new List<byte>();
                    // Example: "1A  2b" with 3 bytes gives 0x1A 0x2B 0x00, because repeated spaces
                    // produce empty tokens that are skipped. A token over FF, such as "1FF",
                    // throws OverflowException, and a non-hex token throws FormatException.
                    foreach(string strhex in this.ManufacValue.Split(' '))
                    {
                        if (!string.IsNullOrWhiteSpace(strhex))
                        {
                            listhex.Add(System.Convert.ToByte(strhex, 16));
                        }
                    }
                    for (int i = 0; i < this.ManufacByteNum; i++)
                    {
                        if (i < listhex.Count)
                        {
                            buffer[i] = listhex[i];
                        }
                        else
                        {
                            buffer[i] = 0x00;
                        }
                    }
                    break;
                case DataInfoType.Decimal:
                    List<byte> listDec = new List<byte>();
                    foreach (string strDec in this.ManufacValue.Split(' '))
                    {
                        if (!string.IsNullOrWhiteSpace(strDec))
                        {
                            // Each token must be 0 to 255. For example, "300" throws
                            // OverflowException.
                            listDec.Add(System.Convert.ToByte(strDec,10));
                        }
                    }
                    for (int i = 0; i < this.ManufacByteNum; i++)
                    {
                        if (i < listDec.Count)
                        {
                            buffer[i] = listDec[i];
                        }
                        else
                        {
                            buffer[i] = 0x00;
                        }
                    }
                    break;
                // Any other type returns all zero bytes.
                default:
                    break;
            }
            
            return buffer;
        }
       
    }
}
