/*
 * A telemetry variable that exposes ExtendVar's decimal scale factor as a float, leaving DataRow
 * loading to ExtendVar.
 */
using System;
using System.Data;

namespace BatteryStudio
{
    /// <summary>
    /// 遥测变量
    /// </summary>
    [Serializable]
    public class DigitVar : ExtendVar
    {
        /// <summary>
        /// 比例因子（float）
        /// </summary>
        public new float VarScale
        {
            get { return (float)base.VarScale; }
            // Converting float to decimal throws OverflowException for NaN, infinity or values
            // beyond decimal range. Reading back may round to float precision.
            set { base.VarScale = (decimal)value; }
        }

        public DigitVar()
        {
        }

        public DigitVar(DataRow dr) : base(dr)
        {
        }
    }
}
