/*
 * Holds one frame parsed by HandleAskReplay: flag byte, trimmed part ID, declared length and
 * content bytes.
 */
using System.Collections.Generic;

namespace BatteryStudio
{
    public class ProtocolCommClass
    {
        public byte flagType { get; set; }
        public string partID { get; set; }

        public int contentLength { get; set; }

        public List<byte> content { get; set; }

    }
}
