/*
 * Integer parameter that holds its index, a GroupData byte for a group of function switches, and
 * the conversion from a display value back to the raw integer sent to the device.
 */
using System;
using System.ComponentModel;
using System.Data;

namespace BatteryStudio
{
    /// <summary>
    /// 整型参数（含功能开关组）
    /// </summary>
    [Serializable]
    public class ParaIntVar : ExtendVar
    {
        /// <summary>
        /// 参数序号
        /// </summary>
        public int ParaIndex { get; set; }

        private byte groupData;

        /// <summary>
        /// 功能开关组的字节值
        /// </summary>
        public byte GroupData
        {
            get { return groupData; }
            set
            {
                groupData = value;
                // Raised on every set, even for an unchanged value; ParaBitVar relays it as
                // VarValue.
                OnPropertyChanged(new PropertyChangedEventArgs("GroupData"));
            }
        }

        public ParaIntVar()
        {
        }

        public ParaIntVar(DataRow dr) : base(dr)
        {
            ParaIndex = Convert.ToInt32(dr["paraIndex"]);
        }

        /// <summary>
        /// 将显示值换算回发送的原始值：温度由tmprType换回本单位，再除以比例因子并取整
        /// </summary>
        public int ConvertBack(string tmprType)
        {
            decimal value = Convert.ToDecimal(VarValue);
            if (Temperature.GetType(VarUnit) != Temperature.TmprType.NonTmpr)
                value = Temperature.Get(tmprType, value, VarUnit);
            // Example: display 3.65 with VarScale 0.01 gives 365; Math.Round on a decimal rounds
            // halves to even.
            return (int)Math.Round(value / VarScale);
        }
    }
}
