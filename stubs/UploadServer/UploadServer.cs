// Stand-in for the game's feedback server (upload_feedback.php), which can't be had here: it listens on a loopback port,
// takes the game's POSTs (WebClient.UploadFile's multipart form, sent to it as the http_proxy) and writes each uploaded
// file into a folder. Start: mono UploadServer.exe [port, 8080] [folder, uploads]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UploadServer
{
    public class UploadServer
    {
        private readonly TcpListener listener;
        private readonly string folder;
        private int count;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        // Port 0 takes any free port.
        public UploadServer(int port, string folder)
        {
            this.folder = Path.GetFullPath(folder);
            count = Directory.CreateDirectory(this.folder).GetFiles().Length;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Stop();

        public static void Main(string[] args)
        {
            UploadServer server = new UploadServer(args.Length > 0 ? int.Parse(args[0]) : 8080, args.Length > 1 ? args[1] : "uploads");
            Console.WriteLine("Feedback server stand-in on 127.0.0.1:" + server.Port + ", writing uploads to " + server.folder);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); } catch (SocketException) { return; } catch (ObjectDisposedException) { return; }
                using (client)
                {
                    try { Take(client.GetStream()); } catch (IOException) { }
                }
            }
        }

        // One request: its head, a 100 Continue if asked, the body of Content-Length bytes; each file part is written out.
        private void Take(NetworkStream stream)
        {
            string head = "";
            while (!head.EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) return;
                head += (char)b;
            }
            string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            int length = 0;
            string boundary = null;
            foreach (string line in lines)
            {
                int colon = line.IndexOf(':');
                if (colon < 0) continue;
                string name = line.Substring(0, colon).Trim().ToLowerInvariant(), value = line.Substring(colon + 1).Trim();
                if (name == "content-length") length = int.Parse(value);
                if (name == "content-type" && value.Contains("boundary=")) boundary = value.Substring(value.IndexOf("boundary=") + 9).Trim('"');
                if (name == "expect" && value.ToLowerInvariant() == "100-continue") Send(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            byte[] body = new byte[length];
            for (int read = 0; read < length; )
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0) return;
                read += n;
            }
            Console.WriteLine(lines[0] + ", " + length + " bytes");
            if (lines[0].StartsWith("POST ") && boundary != null) SaveFiles(Encoding.GetEncoding(28591).GetString(body), boundary);
            Send(stream, "HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
        }

        // A part with a filename in its Content-Disposition is a file: it is written as <number>_<filename>.
        private void SaveFiles(string body, string boundary)
        {
            foreach (string part in body.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int end = part.IndexOf("\r\n\r\n"), at = part.IndexOf("filename=\"");
                if (end < 0 || at < 0 || at > end) continue;
                string fileName = part.Substring(at + 10, part.IndexOf('"', at + 10) - at - 10);
                string content = part.Substring(end + 4, part.Length - end - 4 - (part.EndsWith("\r\n") ? 2 : 0));
                string path = Path.Combine(folder, Interlocked.Increment(ref count) + "_" + Path.GetFileName(fileName));
                File.WriteAllBytes(path, Encoding.GetEncoding(28591).GetBytes(content));
                Console.WriteLine("  wrote " + path);
            }
        }

        private static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
