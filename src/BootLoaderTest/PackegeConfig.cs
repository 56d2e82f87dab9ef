/*
 * One download packet: its bytes and the flash address of its first byte.
 */
using System.Collections.Generic;

namespace BootLoaderTest
{
    public class PackegeConfig
    {
        public uint PackInitialaddr { get; set; }

        public List<byte> PackageData = new List<byte>();

        public PackegeConfig()
        {
        }
    }
}
