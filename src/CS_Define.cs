/*
 * Pairs a CSDefineType with an index and a byte count. The constructor sets all three, and they
 * stay writable afterwards through public properties.
 */
namespace BatteryStudio
{
   public class CS_Define
    {
        public CS_Define(CSDefineType dn,int di,int db)
        {
            defineName = dn;
            defineIndex = di;
            defineByteNum = db;
        }
        public CSDefineType defineName { get; set; }
        public int defineIndex { get; set; }
        public int defineByteNum { get; set; }
    }
}
