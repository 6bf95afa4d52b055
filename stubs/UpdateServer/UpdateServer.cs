// Stand-in for the update server (upd.updates.example), the mail and stats service
// (mail.service.example) and the link reputation and category services. It is reached as an HTTP
// proxy (http_proxy=http://127.0.0.1:PORT) and serves files from a folder: the path of the URL is the
// path of the file under the folder. Where a folder holds catalog.xml and no catalog.zip, a request
// for catalog.zip gets catalog.xml zipped, so the catalog stays a text file to edit.
// Each POST (a mail or stats message) is recorded as a file in the folder's "mail" folder and
// answered "RESULT: OK". GET /reputation?url=URL answers "malicious" or "clean" and
// GET /categories?url=URL the link's categories, one a line, from the folder's links.txt: one line a
// host, "HOST<tab>malicious|clean<tab>CATEGORY,CATEGORY"; a link's host or a parent domain of it
// matches, and a host not listed is clean and has no categories.
using System;
using System.Collections.Generic;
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
        private int m_Mails;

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
                    // Latin-1 reads each byte as one char, so Content-Length counts chars here.
                    StreamReader reader = new StreamReader(stream, Encoding.GetEncoding(28591));
                    string[] request = (reader.ReadLine() ?? "").Split(' ');
                    int length = 0;
                    string header;
                    while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                    {
                        string[] pair = header.Split(new char[] { ':' }, 2);
                        if (pair[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                            length = int.Parse(pair[1].Trim());
                        if (pair[0].Trim().Equals("Expect", StringComparison.OrdinalIgnoreCase))
                            WriteAscii(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    }

                    byte[] body = null;
                    if (request.Length == 3 && request[0] == "POST")
                    {
                        char[] posted = new char[length];
                        for (int read = 0; read < length; )
                            read += reader.Read(posted, read, length - read);
                        body = Record(request[1], Encoding.GetEncoding(28591).GetBytes(posted));
                    }
                    else if (request.Length == 3)
                    {
                        body = LookUp(request[1]) ?? Find(request[1]);
                    }
                    string head = (body != null ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found")
                                  + "\r\nContent-Length: " + (body != null ? body.Length : 0)
                                  + "\r\nConnection: close\r\n\r\n";
                    WriteAscii(stream, head);
                    if (body != null && request[0] != "HEAD")
                        stream.Write(body, 0, body.Length);
                }
                catch (IOException)
                {
                    // the client may close before it has read the whole answer
                }
            }
        }

        private static void WriteAscii(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private byte[] Record(string url, byte[] posted)
        {
            string folder = Path.Combine(m_Root, "mail");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Interlocked.Increment(ref m_Mails).ToString("D4") + ".txt");
            File.WriteAllText(file, "POST " + url + "\n\n" + Encoding.UTF8.GetString(posted));
            return Encoding.ASCII.GetBytes("RESULT: OK");
        }

        private byte[] LookUp(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.AbsolutePath != "/reputation" && uri.AbsolutePath != "/categories"))
                return null;

            string link = null;
            foreach (string pair in uri.Query.TrimStart('?').Split('&'))
            {
                if (pair.StartsWith("url="))
                    link = Uri.UnescapeDataString(pair.Substring(4).Replace('+', ' '));
            }
            Uri linkUri;
            string host = link != null && Uri.TryCreate(link, UriKind.Absolute, out linkUri) ? linkUri.Host : link ?? "";

            string malicious = "clean";
            List<string> categories = new List<string>();
            string data = Path.Combine(m_Root, "links.txt");
            foreach (string line in File.Exists(data) ? File.ReadAllLines(data) : new string[0])
            {
                string[] fields = line.Split('\t');
                if (fields.Length < 2 || (host != fields[0] && !host.EndsWith("." + fields[0])))
                    continue;
                malicious = fields[1];
                if (fields.Length > 2)
                    categories.AddRange(fields[2].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                break;
            }
            string answer = uri.AbsolutePath == "/reputation" ? malicious : string.Join("\n", categories);
            return Encoding.UTF8.GetBytes(answer);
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
