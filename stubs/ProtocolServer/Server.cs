// Stand-in for the protocol server: serves the protocol files of a folder to BatteryStudio over TCP,
// in the frames of CommProvider. Files: FOLDER/<part number>/<name>-<zh-CN|en-US|ru-RU>.xml for
// languages 0/1/2 and <name>.dat for 0xFF. Usage: ProtocolServer PORT [FOLDER]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BatteryStudio;

namespace ProtocolServer
{
    public class Server
    {
        private const int PageSize = 1024;
        private static readonly string[] languages = { "zh-CN", "en-US", "ru-RU" };
        private readonly string folder;
        private TcpListener listener;

        public Server(string folder)
        {
            this.folder = folder;
            CommProvider.InitialDefineList();
        }

        public static void Main(string[] args)
        {
            Server server = new Server(args.Length > 1 ? args[1] : "stubs/ProtocolServer/protocols");
            Console.WriteLine("Serving protocols on 127.0.0.1:" + server.Start(Convert.ToInt32(args[0])));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on the loopback port (0 for any free one) and returns the port.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener.Stop();
        }

        /// <summary>The protocol file of a part number in a language, or null.</summary>
        private string FindFile(string partNumber, byte language)
        {
            string dir = Path.Combine(folder, partNumber);
            if (partNumber.Length == 0 || partNumber.Contains("..") || !Directory.Exists(dir))
                return null;
            string pattern = language == 0xFF ? "*.dat" : language < languages.Length ? "*-" + languages[language] + ".xml" : null;
            return pattern == null ? null : Directory.GetFiles(dir, pattern).FirstOrDefault();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] file = null;
                try
                {
                    while (true)
                    {
                        ProtocolCommClass request = CommProvider.HandleAskReplay(ReadFrame(stream));
                        byte first = request.content.Count > 0 ? request.content[0] : (byte)0;
                        switch (request.flagType)
                        {
                            case CS_AskReply.ClientAskProtocol:
                                // Total: bytes, language, pages, name; no content when there is no file.
                                string path = FindFile(request.partID, first);
                                List<byte> total = new List<byte>();
                                file = null;
                                if (path != null)
                                {
                                    file = File.ReadAllBytes(path);
                                    string name = Path.GetFileNameWithoutExtension(path);
                                    if (first != 0xFF)
                                        name = name.Substring(0, name.Length - 6);
                                    total.AddRange(BitConverter.GetBytes(file.Length));
                                    total.Add(first);
                                    total.AddRange(BitConverter.GetBytes((file.Length + PageSize - 1) / PageSize));
                                    total.AddRange(Encoding.UTF8.GetBytes(name));
                                }
                                Write(stream, CS_AskReply.ServerSendTotal, request.partID, total);
                                break;
                            case CS_AskReply.ClientReplayTotal:
                                if (request.partID.Length == 0)
                                    Write(stream, CS_AskReply.ClientReplayTotal, "", Encoding.UTF8.GetBytes(List(first)).ToList());
                                else if (file != null && first == 0)
                                {
                                    for (int page = 0; page * PageSize < file.Length; page++)
                                    {
                                        List<byte> content = BitConverter.GetBytes(page + 1).ToList();
                                        content.AddRange(file.Skip(page * PageSize).Take(PageSize));
                                        Write(stream, CS_AskReply.ServerSendContent, request.partID, content);
                                    }
                                }
                                break;
                            case CS_AskReply.ClientReplayContent:
                            case CS_AskReply.CancelSign:
                                file = null;
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>Lines "part number,protocol name,version" of the protocols for a driver (0 ASCII, 1 RTU).</summary>
        private string List(byte driver)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string dir in Directory.GetDirectories(folder).OrderBy(d => d))
            {
                string path = Directory.GetFiles(dir, driver == 0 ? "*.xml" : "*.dat").OrderBy(f => f).FirstOrDefault();
                if (path == null)
                    continue;
                string name = Path.GetFileNameWithoutExtension(path);
                if (driver == 0)
                    name = name.Substring(0, name.LastIndexOf('-', name.Length - 4));
                sb.AppendFormat("{0},{1},{2:yyyyMMdd}\n", Path.GetFileName(dir), name, File.GetLastWriteTime(path));
            }
            return sb.ToString();
        }

        private static byte[] ReadFrame(Stream stream)
        {
            byte[] header = ReadExactly(stream, 18);
            byte[] frame = new byte[18 + BitConverter.ToInt32(header, 14)];
            header.CopyTo(frame, 0);
            ReadExactly(stream, frame.Length - 18).CopyTo(frame, 18);
            return frame;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new IOException("Connection closed");
            }
            return buffer;
        }

        private static void Write(Stream stream, byte flag, string partID, List<byte> content)
        {
            byte[] frame = CommProvider.GetSingleText(flag, partID, content).ToArray();
            stream.Write(frame, 0, frame.Length);
        }
    }
}
