// Stand-in for the device, which cannot be had here: it stores the files the configurator sends to
// http://<address>:<port>/cb/<file>, returns them to a GET (404 for a file it lacks), and answers
// the detection datagram on UDP port 5001.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Device
{
    public sealed class DeviceStandIn : IDisposable
    {
        public const int DiscoveryPort = 5001;

        private readonly HttpListener http = new HttpListener();
        private readonly UdpClient udp;
        private readonly string folder;

        /// <summary>
        /// Serves HTTP on address:port and keeps the files in folder.
        /// </summary>
        public DeviceStandIn(string address, int port, string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            http.Prefixes.Add($"http://{address}:{port}/cb/");
            http.Start();
            udp = new UdpClient(new IPEndPoint(IPAddress.Any, DiscoveryPort));
            new Thread(ServeHttp) { IsBackground = true }.Start();
            new Thread(AnswerDetection) { IsBackground = true }.Start();
        }

        private void ServeHttp()
        {
            while (http.IsListening)
            {
                HttpListenerContext context;
                try { context = http.GetContext(); }
                catch (Exception) { return; }
                string path = Path.Combine(folder, Path.GetFileName(context.Request.Url.AbsolutePath));
                HttpListenerResponse response = context.Response;
                if (context.Request.HttpMethod == "POST")
                {
                    using (var body = File.Create(path)) context.Request.InputStream.CopyTo(body);
                }
                else if (File.Exists(path))
                {
                    byte[] contents = File.ReadAllBytes(path);
                    response.OutputStream.Write(contents, 0, contents.Length);
                }
                else
                {
                    response.StatusCode = 404;
                }
                response.Close();
            }
        }

        private void AnswerDetection()
        {
            byte[] reply = Encoding.ASCII.GetBytes("CBM");
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    if (Encoding.ASCII.GetString(udp.Receive(ref from)) == "001234FFFFFF")
                        udp.Send(reply, reply.Length, from);
                }
                catch (Exception) { return; }
            }
        }

        public void Dispose()
        {
            http.Close();
            udp.Close();
        }

        /// <summary>
        /// Device ADDRESS PORT FOLDER: runs until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Device ADDRESS PORT FOLDER");
                Environment.Exit(2);
            }
            new DeviceStandIn(args[0], int.Parse(args[1]), args[2]);
            Console.WriteLine($"Device stand-in: http://{args[0]}:{args[1]}/cb/, detection on UDP {DiscoveryPort}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
