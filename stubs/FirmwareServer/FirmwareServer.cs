// Stand-in for the support server that FirmwareChecker downloads firmware catalogues, firmware,
// applications, manifests and the Sedona tools from. It is a small HTTP server on a loopback port
// that serves the files of a folder by the request's path; the program reaches it as its proxy
// (http_proxy=http://127.0.0.1:PORT), so a request for http://support.example/FCU_Updater/X is
// answered with FOLDER/FCU_Updater/X.
//
//   mono FirmwareServer.exe PORT FOLDER
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FirmwareServer
{
    public static class StaticFileServer
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Serving {0} on 127.0.0.1:{1}", args[1], Start(int.Parse(args[0]), args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Serves the folder on a loopback port (0 takes a free one) and returns the port.
        /// </summary>
        public static int Start(int port, string folder)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client, folder));
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static void Serve(TcpClient client, string folder)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                if (request.Length < 2)
                    return;

                // A proxy request names the whole address; a direct one only the path.
                string path = request[1].StartsWith("http://") ? new Uri(request[1]).AbsolutePath : request[1];
                string file = Path.Combine(folder, Uri.UnescapeDataString(path).TrimStart('/'));
                bool found = File.Exists(file);
                byte[] body = found ? File.ReadAllBytes(file) : Encoding.ASCII.GetBytes("Not found");
                // Each connection answers one request; through a proxy, Mono's client keeps the
                // connection for the next request unless Proxy-Connection says close.
                byte[] header = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0}\r\nContent-Length: {1}\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n",
                    found ? "200 OK" : "404 Not Found", body.Length));
                Console.WriteLine("{0} {1}", found ? 200 : 404, path);
                stream.Write(header, 0, header.Length);
                stream.Write(body, 0, body.Length);
            }
        }
    }
}
