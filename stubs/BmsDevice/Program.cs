// Stand-in for the BMS: answers BatteryStudio's requests on a serial port (see Device).
// Usage: BmsDevice PORT [--protocol FILE] [--load ADDRESS]
using System;
using System.IO.Ports;

namespace BmsDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string protocol = "stubs/ProtocolServer/protocols/BS16S100/BS16S-en-US.xml";
            int load = -1;
            for (int i = 1; i < args.Length - 1; i++)
            {
                if (args[i] == "--protocol")
                    protocol = args[i + 1];
                if (args[i] == "--load")
                    load = Convert.ToInt32(args[i + 1]);
            }
            using (SerialPort port = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One))
            {
                port.Open();
                Device device = new Device(protocol);
                if (load >= 0)
                    device.RunLoad(port.BaseStream, (byte)load);
                else
                    device.Run(port.BaseStream);
            }
        }
    }
}
