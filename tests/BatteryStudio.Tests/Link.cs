using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using BatteryStudio;
using BatteryStudio.Properties;

namespace BatteryStudio.Tests
{
    /// <summary>
    /// Two serial ports joined by socat: StudioCtrl opens A, the peer (the device stand-in or a
    /// scripted answer) opens B.
    /// </summary>
    public sealed class Link : IDisposable
    {
        public static readonly string ProtocolFile = Path.Combine(AppContext.BaseDirectory, "protocols", "BS16S100", "BS16S-en-US.xml");

        private readonly Process socat;
        public readonly SerialPort Peer;
        public readonly StudioCtrl Ctrl = new StudioCtrl { ReturnMessage = rtn => "RTN " + rtn };

        public Link()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string a = Path.Combine(dir, "a"), b = Path.Combine(dir, "b");
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={a} pty,raw,echo=0,link={b}") { RedirectStandardError = true });
            for (int i = 0; i < 100 && !(File.Exists(a) && File.Exists(b)); i++)
                Thread.Sleep(50);
            Peer = new SerialPort(b);
            Peer.Open();
            Settings.Default.PortName = a;
            Ctrl.OpenLink();
        }

        /// <summary>Runs the device stand-in on the peer port.</summary>
        public Link WithDevice()
        {
            BmsDevice.Device device = new BmsDevice.Device(ProtocolFile);
            Background(() => device.Run(Peer.BaseStream));
            return this;
        }

        /// <summary>Reads one request on the peer port and writes the given text, if any.</summary>
        public Link Answering(string reply)
        {
            Background(() =>
            {
                Peer.ReadTimeout = 5000;
                Peer.ReadTo("\r");
                if (reply != null)
                    Peer.Write(reply);
            });
            return this;
        }

        private static void Background(Action action)
        {
            new Thread(() =>
            {
                try { action(); } catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Sends the frame and waits for its exchange to end.</summary>
        public CommunicationRecord Exchange(ASCIIDataFrame frame, out ASCIIDataFrame reply)
        {
            ASCIIDataFrame got = null;
            CommunicationRecord record = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            Action<ASCIIDataFrame, ASCIIDataFrame, CommunicationRecord> handler = (req, rep, rec) =>
            {
                if (req != frame)
                    return;
                got = rep;
                record = rec;
                done.Set();
            };
            Ctrl.ExchangeDone += handler;
            Ctrl.SendRequest(frame);
            done.Wait(10000);
            Ctrl.ExchangeDone -= handler;
            reply = got;
            return record;
        }

        /// <summary>A reply frame with the RTN and INFO bytes, as Parse gives it.</summary>
        public static ASCIIDataFrame Reply(byte rtn, params byte[] info)
        {
            return ASCIIDataFrame.Parse(new ASCIIDataFrame(VERClass.VER, 0, ASCIIModeEnum.None, rtn, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(info, b => new ParaInfo { ByteNum = 1, Value = b }))).ToTxdString());
        }

        public void Dispose()
        {
            Ctrl.CloseLink();
            Peer.Close();
            socat.Kill();
        }
    }
}
