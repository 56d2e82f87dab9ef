/*
 * Exposes one bit of a ParaIntVar's GroupData byte as a bool, reading and writing the shared group
 * byte and turning each GroupData change of the group into a VarValue change.
 */
namespace BatteryStudio
{
    /// <summary>
    /// 功能开关：所属参数组中的一位
    /// </summary>
    public class ParaBitVar : ObservableObject
    {
        private ParaIntVar groupParaVar;

        public string VarName { get; set; }

        public int BitIndex { get; set; }

        /// <summary>
        /// 所属参数组；组值变化时通知VarValue
        /// </summary>
        public ParaIntVar GroupParaVar
        {
            get { return groupParaVar; }
            set
            {
                groupParaVar = value;
                groupParaVar.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "GroupData")
                        RaisePropertyChanged("VarValue");
                };
            }
        }

        public bool VarValue
        {
            // Example: GroupData 0x05 with BitIndex 2 gives (5 >> 2) & 1 = 1, so true; clearing
            // that bit writes 5 & ~4 = 1.
            get { return ((GroupParaVar.GroupData >> BitIndex) & 1) == 1; }
            set
            {
                if (value)
                    GroupParaVar.GroupData |= (byte)(1 << BitIndex);
                else
                    GroupParaVar.GroupData &= (byte)~(1 << BitIndex);
            }
        }
    }
}
