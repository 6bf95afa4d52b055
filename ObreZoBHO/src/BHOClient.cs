using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BHO
{
    /// <summary>
    /// Asks the running app, over the port its BHOServer listens on, to act: one request per
    /// connection, sent in ASCII, with no reply for callForOpenCmd.
    /// </summary>
    public class BHOClient
    {
        static int port;

        public static void init(int port)
        {
            BHOClient.port = port;
        }

        /// <summary>
        /// Makes the running app open its window. Throws when nothing listens on the port.
        /// </summary>
        public static void openUI()
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                byte[] request = Encoding.ASCII.GetBytes(BHOParams.callForOpenCmd);
                client.GetStream().Write(request, 0, request.Length);
            }
        }
    }
}
