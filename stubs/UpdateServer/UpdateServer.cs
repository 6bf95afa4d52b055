// Stand-in for the update server (upd.updates.example). It is reached as an HTTP proxy
// (http_proxy=http://127.0.0.1:PORT) and serves files from a folder: the path of the URL is the
// path of the file under the folder. Where a folder holds catalog.xml and no catalog.zip, a request
// for catalog.zip gets catalog.xml zipped, so the catalog stays a text file to edit.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class UpdateServer
    {
        private string m_Root;
        private TcpListener m_Listener;

        public UpdateServer(string root, int port)
        {
            m_Root = root;
            m_Listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
        }

        static void Main(string[] args)
        {
            UpdateServer server = new UpdateServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 8321);
            server.Start();
            Console.WriteLine("Serving " + args[0] + " on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            m_Listener.Start();
            Thread accept = new Thread(Accept);
            accept.IsBackground = true;
            accept.Start();
        }

        public void Stop()
        {
            m_Listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = m_Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] request = (reader.ReadLine() ?? "").Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }

                    byte[] body = request.Length == 3 ? Find(request[1]) : null;
                    string head = (body != null ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found")
                                  + "\r\nContent-Length: " + (body != null ? body.Length : 0)
                                  + "\r\nConnection: close\r\n\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    if (body != null && request[0] != "HEAD")
                        stream.Write(body, 0, body.Length);
                }
                catch (IOException)
                {
                    // the client may close before it has read the whole answer
                }
            }
        }

        private byte[] Find(string url)
        {
            Uri uri;
            string path = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.AbsolutePath : url;
            string file = Path.Combine(m_Root, Uri.UnescapeDataString(path).TrimStart('/'));
            if (File.Exists(file))
                return File.ReadAllBytes(file);

            string catalog = Path.Combine(Path.GetDirectoryName(file), "catalog.xml");
            if (Path.GetFileName(file) != "catalog.zip" || !File.Exists(catalog))
                return null;
            using (MemoryStream zipped = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(zipped, ZipArchiveMode.Create, true))
                {
                    zip.CreateEntryFromFile(catalog, "catalog.xml");
                }
                return zipped.ToArray();
            }
        }
    }
}
