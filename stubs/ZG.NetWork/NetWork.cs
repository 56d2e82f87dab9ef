// Stand-in for the ZG.NetWork client library, which no package registry here serves. It holds only
// the members BatteryStudio calls: a TCP client that splits the received stream into frames by the
// 18-byte header of CommProvider (content length as an int32 at bytes 14-17) and reports connection,
// frames, sends and disconnection through NetWorkEventHandler.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ZG.NetWork
{
    public enum NetWorkType
    {
        ZGIOTService
    }

    public enum NetWorkEventType
    {
        Connectioned,
        RecvData,
        SendData,
        DisConnected
    }

    public class NetWorkEvent : EventArgs
    {
        public NetWorkEventType eventType;
        public byte[] commBuffer;
        public string remark;
        public string localAddress;
    }

    public static class NetWorkFactory
    {
        public static NetWorkClass CreateNetWork(NetWorkType type, string ip, int port, int bufferSize, bool isClient)
        {
            return new NetWorkClass(ip, port, bufferSize);
        }
    }

    public class NetWorkClass : IDisposable
    {
        private const int HeaderLength = 18;
        private readonly string ip;
        private readonly int port;
        private readonly int bufferSize;
        private TcpClient client;
        private NetworkStream stream;
        private string localAddress;

        public event EventHandler NetWorkEventHandler;

        public bool IsRunning { get; private set; }

        public bool IsDisposed { get; private set; }

        public NetWorkClass(string ip, int port, int bufferSize)
        {
            this.ip = ip;
            this.port = port;
            this.bufferSize = bufferSize;
        }

        /// <summary>Connects and starts receiving; null when connected, else the reason.</summary>
        public string Run()
        {
            try
            {
                client = new TcpClient();
                if (!client.ConnectAsync(ip, port).Wait(3000))
                    return "Connection to " + ip + ":" + port + " timed out";
                stream = client.GetStream();
                localAddress = client.Client.LocalEndPoint.ToString();
            }
            catch (Exception e)
            {
                return (e.InnerException ?? e).Message;
            }
            IsRunning = true;
            Raise(NetWorkEventType.Connectioned, null, null);
            new Thread(Receive) { IsBackground = true }.Start();
            return null;
        }

        private void Receive()
        {
            try
            {
                while (true)
                {
                    byte[] header = ReadExactly(HeaderLength);
                    int length = BitConverter.ToInt32(header, 14);
                    if (length < 0 || length > bufferSize)
                        break;
                    byte[] frame = new byte[HeaderLength + length];
                    header.CopyTo(frame, 0);
                    ReadExactly(length).CopyTo(frame, HeaderLength);
                    Raise(NetWorkEventType.RecvData, frame, null);
                }
            }
            catch (Exception)
            {
            }
            IsRunning = false;
            Raise(NetWorkEventType.DisConnected, null, null);
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        public void Send(byte[] data, string remark)
        {
            stream.Write(data, 0, data.Length);
            Raise(NetWorkEventType.SendData, data, remark);
        }

        private void Raise(NetWorkEventType type, byte[] buffer, string remark)
        {
            EventHandler handler = NetWorkEventHandler;
            if (handler != null)
                handler(this, new NetWorkEvent { eventType = type, commBuffer = buffer, remark = remark, localAddress = localAddress });
        }

        public void Dispose()
        {
            IsDisposed = true;
            if (client != null)
                client.Close();
        }
    }
}
