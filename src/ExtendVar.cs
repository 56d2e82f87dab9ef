/*
 * Describes one field of a byte packet: where it starts, how many bytes it spans, whether it is
 * signed, how it is shown (ASCII, hex, decimal, IP or binary), and its scale and unit. A DataRow
 * fills these settings. UpdateValue then slices the field out of a received byte list and turns it
 * into VarValue; for decimal fields ConvertFill applies sign folding, scale and temperature
 * conversion. GetBytesValue runs the path the other way to build bytes for sending. Every setter
 * raises PropertyChanged, so bound views follow each change, and the VarUnit setter also keeps the
 * temperature flag in step with the unit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;


namespace BatteryStudio
{
	/// <summary>
	/// Multi-byte fields are read and written big-endian: the first byte of the field in the packet
	/// is the most significant.
	/// </summary>
	[Serializable]//序列化属性
	public class ExtendVar: INotifyPropertyChanged//实现interface
	{
		#region 变量

		/// <summary>
		/// 数据在byte数组中的索引
		/// </summary>
		private int byteIndex;

		/// <summary>
		/// 是否有符号
		/// </summary>
		private bool hasSign;

		/// <summary>
		/// 数据类型
		/// </summary>
		private DataInfoType varDataType;

		/// <summary>
		/// 信息类型
		/// </summary>
		private string varInfoType;

        /// <summary>
		/// 名称
		/// </summary>
		private string varName;

		/// <summary>
		/// 数值
		/// </summary>
		private dynamic varValue;

		/// <summary>
		/// 单位
		/// </summary>
		private string varUnit;

		/// <summary>
		/// 比例因子
		/// </summary>
		private decimal varScale;

		/// <summary>
		/// 数值字节数
		/// </summary>
		private int varByteNum;

        /// <summary>
        /// 告警状态
        /// </summary>
        private string varPromptStatus;

        /// <summary>
		/// 是否上送数据
		/// </summary>
        private bool isDisplay = true;
		#endregion

		#region 属性

		/// <summary>
		/// 数据在byte数组中的索引
		/// </summary>
		public int VarByteIndex
		{
			get
			{
				return byteIndex;
			}
			set
			{
				byteIndex = value;

				OnPropertyChanged(new PropertyChangedEventArgs("VarByteIndex"));
			}
		}

		/// <summary>
		/// 是否有符号
		/// </summary>
		public bool HasSign
		{
			get
			{
				return hasSign;
			}
			set
			{
				hasSign = value;
				
				OnPropertyChanged(new PropertyChangedEventArgs("HasSign"));
			}
		}

		/// <summary>
		/// 数据类型
		/// </summary>
		public DataInfoType VarDataType
		{
			get
			{
				return varDataType;
			}
			set
			{
				varDataType = value;

				OnPropertyChanged(new PropertyChangedEventArgs("VarDataType"));
			}
		}

        /// <summary>
        /// 信息类型
        /// </summary>
        public string VarInfoType
        {
            get
            {
                return varInfoType;
            }
            set
            {
                varInfoType = value;

                OnPropertyChanged(new PropertyChangedEventArgs("VarInfoType"));
            }
        }

        /// <summary>
        /// Filled from the isDisplay column, which counts as true only when it equals 1; it starts
        /// true when the parameterless constructor is used.
        /// </summary>
        public bool IsDisplay
        {
            get
            {
                return isDisplay;
            }
            set
            {
                isDisplay = value;

                OnPropertyChanged(new PropertyChangedEventArgs("IsDisplay"));
            }
        }
		/// <summary>
		/// 名称
		/// </summary>
		public string VarName
		{
			get
			{
				return varName;
			}
			set
			{
				varName = value;

				OnPropertyChanged(new PropertyChangedEventArgs("VarName"));

			}
		}

		/// <summary>
		/// 数值
		/// </summary>
		public dynamic VarValue
		{
			get
			{
				return varValue;
			}
			set
			{
				varValue = value;
				OnPropertyChanged(new PropertyChangedEventArgs("VarValue"));
			}
		}

		/// <summary>
		/// 单位
		/// </summary>
		public string VarUnit
		{
			get
			{
				return varUnit;
			}
			set
			{
				varUnit = value;
                // The flag is recomputed on every unit change so ConvertFill knows whether to fold
                // negatives and call Temperature.Get; a unit that Temperature.GetType reports as
                // NonTmpr clears it.
                if (Temperature.GetType(varUnit) == Temperature.TmprType.NonTmpr)
                    isTemperatureVar = false;
                else isTemperatureVar = true;


                OnPropertyChanged(new PropertyChangedEventArgs("VarUnit"));
			}
		}

		/// <summary>
		/// Built on each read, so name Cell1 with unit V gives Cell1(V); setting VarName or VarUnit
		/// raises no notification for this property, so bindings to it don't refresh by themselves.
		/// </summary>
		public string VarNameUnit
		{
            get { return varName + "(" + VarUnit + ")"; }
		}

		/// <summary>
		/// 比例因子
		/// </summary>
		public decimal VarScale
		{
			get
			{
				return varScale;
			}
			set
			{
				varScale = value;

				OnPropertyChanged(new PropertyChangedEventArgs("VarScale"));
			}
		}

		/// <summary>
		/// 数值字节数
		/// </summary>
		public int VarByteNum
		{
			get
			{
				return varByteNum;
			}
			set
			{
				varByteNum = value;

				OnPropertyChanged(new PropertyChangedEventArgs("VarByteNum"));
			}
		}

		/// <summary>
		/// 显示用的状态字符串
		/// </summary>
		public string VarPromptStatus
		{
			get
			{
				return varPromptStatus;
			}
			set
			{
				varPromptStatus = value;

				OnPropertyChanged(new PropertyChangedEventArgs("VarPromptStatus"));
			}
		}
		#endregion

		/// <summary>
		/// 拷贝变量属性
		/// </summary>
		public static void CopyTo(ExtendVar desVar, ExtendVar srcVar)
		{
			// Copies layout, scale, unit, value and flags but not VarInfoType or VarPromptStatus,
			// and each assignment raises PropertyChanged on desVar. isTemperatureVar is copied
			// after VarUnit, whose setter has already derived it from the same unit.
			desVar.VarName = srcVar.VarName;
			desVar.VarUnit = srcVar.VarUnit;
			desVar.VarScale = srcVar.VarScale;
			desVar.VarByteNum = srcVar.VarByteNum;
            desVar.isTemperatureVar = srcVar.isTemperatureVar;
            desVar.VarValue = srcVar.VarValue;
            desVar.IsDisplay = srcVar.IsDisplay;
            desVar.VarDataType = srcVar.VarDataType;
            desVar.VarByteIndex = srcVar.VarByteIndex;
            desVar.HasSign = srcVar.HasSign;
        }

        public ExtendVar()
        {
        }

        /// <summary>
        /// The caption column is picked by App.Language, and hasSign and isDisplay are true only
        /// when equal to 1. datatype is parsed case-insensitively into DataInfoType and throws
        /// ArgumentException for an unknown name. Conversion failures on any column propagate out
        /// of the constructor.
        /// </summary>
        public ExtendVar(DataRow dr)
        {
            VarName = dr["caption_" + App.Language].ToString();
            VarUnit = dr["unit"].ToString();
            string scaleValue = dr["scale"].ToString();
            int position = scaleValue.IndexOfAny(new char[]{',', '.','\'',' '});

            // Only a separator after the first character is swapped, and every occurrence of that
            // character becomes DefaultPoint, so 0,01 becomes 0, DefaultPoint, 01; a string that
            // starts with a separator is parsed as it is.
            if (position > 0)
            {
                // 替换自动截取的分隔位
                scaleValue = scaleValue.Replace(scaleValue[position], Properties.Settings.Default.DefaultPoint);
            }
            // Parsed with the current culture's number format; text that doesn't fit it throws
            // FormatException.
            VarScale = Convert.ToDecimal(scaleValue);
            VarByteNum = Convert.ToInt32(dr["byte"]);
            VarByteIndex = Convert.ToInt32(dr["byteIndex"]);
            HasSign = Convert.ToInt32(dr["hasSign"]) == 1;
            VarDataType = (DataInfoType)Enum.Parse(typeof(DataInfoType), Convert.ToString(dr["datatype"]), true);
            IsDisplay = Convert.ToInt32(dr["isDisplay"]) == 1;
            VarInfoType = Convert.ToString(dr["infotype"]);//信息类型：均衡控制、测量数据、电源系统
        }

        /// <summary>
        /// 对比例因子进行转换
        /// </summary>
        /// <param name="rawValue">单片机上传的原始数据</param>
        /// <returns>实际使用的数据</returns>
        public decimal ConvertFill(dynamic rawValue, string para = null)
        {
            // 转换补码
            rawValue = (decimal)rawValue;

            // Values of 32768 and up are read as 16-bit two's complement only for amps and
            // temperature units, so other quantities keep their unsigned range. For example 65535
            // gives (~65535 + 1) & 65535 = 1, hence -1, and 40000 gives 25536, hence -25536. The
            // mask keeps only the low 16 bits.
            if (rawValue >= 32768)
            {
                if (VarUnit == "A" || (isTemperatureVar && Temperature.GetType(VarUnit) != Temperature.TmprType.NonTmpr))//温度类型的数据包含正负数
                {
                    decimal tmp = -((~(long)rawValue + 1) & 65535);
                    rawValue = tmp;
                }
            }
            // 对数值根据比例因子进行转换
            rawValue *= VarScale;
            // Scaling comes first, so Temperature.Get receives the scaled reading together with
            // para, and its result is both stored in VarValue and returned.
            if (isTemperatureVar)
            {
                rawValue = Temperature.Get(VarUnit, rawValue, para);
            }
            VarValue = rawValue;
            return rawValue;
        }

		/// <summary>
		/// 将byte数组数据转换
		/// </summary>
		private dynamic GetObjectByIndex(byte[] digitByte)
		{
            // 如果是小端，要进行反转
            if (BitConverter.IsLittleEndian)
            {
                // The reversal works in place on the array passed in, which UpdateValue made with
                // ToArray, so the received list is untouched. On a little-endian host index 0 then
                // holds the least significant byte, so the 2 bytes 12 34 give 0x1234 = 4660.
                Array.Reverse(digitByte);
            }

			// Widths other than 1 to 4 decode as 0.
			if(VarByteNum == 2)
			{
				if(HasSign)
				{
					return BitConverter.ToInt16(digitByte, 0);
				}
				else
				{
					return BitConverter.ToUInt16(digitByte, 0);
				}
			}
			else
			if(VarByteNum == 1)
			{
				if(HasSign)
				{
					return (sbyte)digitByte[0];
				}
				else
				{
					return digitByte[0];
				}
			}
			else
			if(VarByteNum == 3)
			{
				// Three bytes decode unsigned whatever HasSign is: the reversed bytes plus a zero
				// high byte form a 32-bit integer, so 01 02 03 gives 0x010203 = 66051.
				return BitConverter.ToInt32(new byte[] { digitByte[0], digitByte[1], digitByte[2], 0 }, 0);
			}
			else
			if(VarByteNum == 4)
			{
				if(HasSign)
				{
					return BitConverter.ToInt32(digitByte, 0);
				}
				else
				{
					return BitConverter.ToUInt32(digitByte, 0);
				}
			}
            else
			return 0;
		}

		/// <summary>
		/// 由上位机接收到的数据进行更新
		/// </summary>
		public void UpdateValue(List<byte> arrData, string para = null)
		{
			// GetRange throws ArgumentException when VarByteIndex plus VarByteNum runs past the
			// end of arrData, so the field layout must fit inside the received packet.
			byte[] digitByte = arrData.GetRange(VarByteIndex,VarByteNum).ToArray();
			switch(VarDataType)
			{
                case DataInfoType.Ascii:
                    VarValue = Encoding.ASCII.GetString(digitByte);
                    break;
				case DataInfoType.Hex:
					// Each byte adds two uppercase hex digits after 0x, so 0A FF gives 0x0AFF;
					// every += raises PropertyChanged again.
					VarValue = "0x";
					for(int i = 0; i < digitByte.Length; i++)
					{
						VarValue += digitByte[i].ToString("X").PadLeft(2, '0');
					}
					break;
				case DataInfoType.Decimal:
					ConvertFill(GetObjectByIndex(digitByte),para);
					break;
				case DataInfoType.IP:
					// One decimal section per byte, so a 4-byte field C0 A8 01 01 gives
					// 192.168.1.1.
					List<string> ipSectionList = new List<string>();
					foreach(byte ipSection in digitByte)
					{
						ipSectionList.Add(ipSection.ToString());
					}
					this.VarValue = string.Join(".", ipSectionList);
					break;
                case DataInfoType.Binary:
                    // Eight bits per byte, most significant first, so 05 gives 00000101.
                    VarValue = string.Empty;
                    for (int i = 0; i < digitByte.Length; i++)
                    {
                        VarValue += Convert.ToString(digitByte[i], 2).PadLeft(8, '0');
                    }
                    break;
				// Any other type leaves VarValue unchanged.
				default:
					break;
			}
		}

        /// <summary>
        /// Sets the value from text without touching the byte layout. Ascii, Hex, IP and Binary
        /// keep the string as given. Decimal parses it and throws FormatException on non-numeric
        /// text, and the number is taken as a final value that GetValueBytes later divides by
        /// VarScale. Any other type leaves VarValue as it was.
        /// </summary>
        public void SetInitialValue(string str)
        {
            switch (VarDataType)
            {
                case DataInfoType.Ascii:
                case DataInfoType.Hex:
                case DataInfoType.IP:
                case DataInfoType.Binary:
                    VarValue = str;
                    break;
                case DataInfoType.Decimal:
                    VarValue = Convert.ToDecimal(str);
                    break;
            }
        }

		/// <summary>
		/// 由数据转换成发送时的字节流
		/// </summary>
		public byte[] GetBytesValue()
		{
            // The result always has VarByteNum bytes; a negative width throws here and zero gives
            // an empty array.
            byte[] res = new byte[VarByteNum];
			switch(VarDataType)
			{
                case DataInfoType.Ascii:
                    dynamic tmp = Encoding.ASCII.GetBytes(VarValue);
                    // Text is cut to the width or padded with spaces (32), so AB in 4 bytes gives
                    // 41 42 20 20.
                    for (int i = 0; i < VarByteNum; i++)
                    {
                        if (i < tmp.Length)
                        {
                            res[i] = tmp[i];
                        }
                        else
                        {
                            res[i] = 32;
                        }
                    }
                    break;
				case DataInfoType.IP:
					List<byte> tmpArray = new List<byte>();

                    // Blank sections are skipped, and Convert.ToByte throws for a section that is
                    // non-numeric or above 255. Missing trailing bytes become 0, so 10.0.0 in 4
                    // bytes gives 0A 00 00 00.
                    dynamic arr = VarValue.Split('.');
                    foreach(dynamic str in arr)
					{
                        if (!string.IsNullOrWhiteSpace(str))
                        {
                            tmpArray.Add(Convert.ToByte(str, 10));
                        }
					}

					for(int i = 0; i < VarByteNum; i++)
					{
						if(i < tmpArray.Count)
						{
							res[i] = tmpArray[i];
						}
						else
						{
							res[i] = 0;
						}
					}
					break;
				case DataInfoType.Decimal:
					GetValueBytes(ref res);
					break;
				case DataInfoType.Hex:
					GetValueBytes(ref res);
					break;
                case DataInfoType.Binary:
                    GetValueBytes(ref res);
                    break;
				default:
					break;
			}
            return res;
		}

		/// <summary>
		/// 根据数据类型转换成不同的字节流
		/// </summary>
        /// <param name="array">计算前的原始byte数组</param>
		public void GetValueBytes(ref byte[] array)
		{
			List<byte> tmpArray = new List<byte>();
			// tmpData stays 0 for types with no case below, and widths outside 1 to 4 add no
			// bytes, so the copy loop writes zeros; a zero VarScale throws DivideByZeroException
			// in the Decimal case.
			UInt32 tmpData = 0;

            switch(VarDataType)
			{
				case DataInfoType.Decimal:
					// The value is divided by the scale to recover the raw count, the inverse of
					// ConvertFill. For example, 3.25 with a scale of 0.01 gives 325. The cast
					// truncates the fraction, and a negative result is sent in two's complement,
					// e.g. -1 in 2 bytes gives FF FF. Any temperature unit conversion done by
					// ConvertFill is not undone here.
					tmpData = (UInt32)(Int64)(Convert.ToDecimal(VarValue) / VarScale);
					break;
				case DataInfoType.Hex:
					// Base-16 parsing accepts the 0x prefix that UpdateValue writes, so a hex
					// value read in can be sent back unchanged.
					tmpData = Convert.ToUInt32(VarValue, 16);
					break;
				case DataInfoType.Binary:
					// Binary text longer than 32 digits throws OverflowException.
					tmpData = Convert.ToUInt32(VarValue, 2);
					break;
				default:
					break;
			}

			// The encoding is big-endian to match the decode order, and the high bytes beyond the
			// width are dropped.
			if(VarByteNum == 4)
			{
				tmpArray.Add((byte)((tmpData >> 24) & 0xFF));
				tmpArray.Add((byte)((tmpData >> 16) & 0xFF));
				tmpArray.Add((byte)((tmpData >> 8) & 0xFF));
				tmpArray.Add((byte)(tmpData & 0xFF));
			}
			else
			if(VarByteNum == 3)
			{
				tmpArray.Add((byte)((tmpData >> 16) & 0xFF));
				tmpArray.Add((byte)((tmpData >> 8) & 0xFF));
				tmpArray.Add((byte)(tmpData & 0xFF));
			}
			else
			if(VarByteNum == 2)
			{
				tmpArray.Add((byte)((tmpData >> 8) & 0xFF));
				tmpArray.Add((byte)(tmpData & 0xFF));
			}
			else
			if(VarByteNum == 1)
			{
				tmpArray.Add((byte)(tmpData & 0xFF));
			}

			// Writes into the caller's array, which must hold at least VarByteNum bytes.
			for(int i = 0; i < VarByteNum; i++)
			{
				if(i < tmpArray.Count)
				{
					array[i] = tmpArray[i];
				}
				else
				{
					array[i] = 0;
				}
			}
		}

		#region INotifyPropertyChanged 成员

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Every property setter calls this with its property name; the method is public, so other
		/// code can also raise the event for this instance.
		/// </summary>
		public void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if(PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}
		}

        /// <summary>
        /// Set only by the VarUnit setter and by CopyTo, and read by ConvertFill to choose sign
        /// folding and temperature conversion; it stays false until a unit is assigned.
        /// </summary>
        private bool isTemperatureVar = false;

        #endregion
    }
}
