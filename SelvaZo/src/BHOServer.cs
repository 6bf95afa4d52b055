using BHO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Facebook.Session;
using Facebook.Utility;
using Facebook.Rest;

using FBRest = Facebook.Rest;

namespace SelvaZo
{
    public class BHOServer
    {
        Thread serverThread;
        TcpListener server;
        bool stopServer;

        Updater updater;
        IUIActions uiActions;
        /// <summary>
        /// Holds the last startup or request error message; written from the server thread.
        /// </summary>
        public String error;
        /// <summary>
        /// Held while an update prompt is shown and released by the notifier callbacks on Yes, No
        /// or OK.
        /// </summary>
        Mutex updMutex = null;

        /// <summary>
        /// Starting port, raised by one on each address-in-use failure.
        /// </summary>
        int port = 5452;
        String updMutexName = @"Global\" + Properties.Resources.ProductNameUIShort + @"\";

        public BHOServer()
        {
        }

        public void start(IUIActions uiActions)
        {
            this.uiActions = uiActions;
            try
            {
                // Bound to the loopback address only. The listener is started later, on the server
                // thread.
                server = new TcpListener(new IPEndPoint(IPAddress.Parse("127.0.0.1"), port));
                this.serverThread = new Thread(new ThreadStart(serverFunc));
                this.serverThread.Name = "BHOServer Thread";
                this.serverThread.SetApartmentState(ApartmentState.STA);
                this.serverThread.Start();

                this.updater = new Updater();
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                this.error = e.Message;
            }
        }

        public void stop()
        {
            // Set before stopping the listener, so the accept failure caused by Stop is not
            // recorded as an error.
            this.stopServer = true;

            if (server != null)
                server.Stop();

            // Skips the abort and join when stop is called from the server thread itself, since
            // joining the current thread would wait forever.
            if (Thread.CurrentThread != serverThread)
            {
                serverThread.Abort();
                serverThread.Join();
            }
        }

        /*
         * returns the number embedded as "name: value" in data, throws if it fails.
         */
        private long getLongFromData(String data, String name)
        {
            long value = -1L;
            // Worked example: for name "sid" and data "sid: 42&", ipos is 0 and the value must end
            // at the next '&' or space.
            int ipos = data.IndexOf(name + ": ");
            if (ipos == -1)
                throw new Exception("Couldn't find embedded " + name + " in " + data);

            // The search starts after "name: ", so a value at the very end of data, with no '&' or
            // space after it, is reported as not found.
            int ipos2 = data.IndexOfAny(new char[] { '&', ' ' }, ipos + name.Length + 2);
            if (ipos2 == -1)
                throw new Exception("Couldn't find embedded " + name + " in " + data);

            // The substring begins at the space after the colon. For the example above, start is
            // 0+3+1=4 and length is 7-0-3-1=3, giving " 42". Int64.TryParse accepts the leading
            // space with its default style and returns 42.
            string embString = data.Substring(ipos + name.Length + 1, ipos2 - ipos - name.Length - 1);
            if (Int64.TryParse(embString, out value) == false)
                throw new Exception("Couldn't parse embedded " + name + " in " + data);
            return value;
        }

        private void serverFunc()
        {
            // Retries Start until it succeeds. Only address-in-use moves to the next port; any
            // other socket error ends the thread, and the server never listens.
            do
            {
                try
                {
                    server.Start();
                    break;
                }
                catch (SocketException e)
                {
                    this.error = "Listening..." + port + ", start failure: " + e.Message;
                    //let's try new port on other instances
                    if (e.SocketErrorCode == SocketError.AddressAlreadyInUse)
                    {
                        ++port;
                        // Records the new port so the browser side can connect to it.
                        BHO.BHOParams.RegisterPort(port, Properties.Resources.CompanyNameShort, Properties.Resources.ProductNameShort);
                        server = new TcpListener(new IPEndPoint(IPAddress.Parse("127.0.0.1"), port));
                        continue;
                    }
                    //another one failure - quitting
                    Tracer.Debug(e);
                    return;
                }
            } while (true);
            //none of above failed - we've started OK

            int toolbarSize = 0;
            while (!stopServer)
            {
                TcpClient client = null;
                try 
                {
                    client = server.AcceptTcpClient();
                    if (client != null && client.Client != null)
                    {
                        client.Client.RemoteEndPoint.Serialize(); //may throw error 
                        String remoteAddress = client.Client.RemoteEndPoint.ToString();
                        if (!remoteAddress.StartsWith("127.0.0.1"))
                        {
                            Tracer.Debug("Remote given, close connection, address = " + remoteAddress);
                            if(client.Connected)
                                client.Close();
                            continue;
                        }
                    }
                    if (!client.Connected)
                    {
                        client.Close();
                        continue;
                    }

                    NetworkStream recv = client.GetStream();
                    int numBytes = 0;
                    String message = String.Empty;
                    // Reads 1024-byte chunks until a read returns nothing or no more bytes are
                    // waiting. The command is whatever arrived by then, decoded as ASCII.
                    do
                    {
                        Byte[] recvBytes = new Byte[1024];
                        numBytes = recv.Read(recvBytes, 0, recvBytes.Length);
                        if (numBytes > 0)
                        {
                            message = message + System.Text.Encoding.ASCII.GetString(recvBytes, 0, numBytes);
                        }
                    } while (numBytes > 0 && recv.DataAvailable);

                    Byte[] sendBytes = null;
                    // The fixed commands match the whole message exactly; the later branches match
                    // prefixes because those commands carry parameters.
                    if (message == BHOParams.getBlockedThreadsCmd)
                    {
                        List<BrowseAction> blockedThreads = FacebookThread.policyManager.getBlockedUsers();
                        StringBuilder sb = new StringBuilder();
                        // With no blocked users the reply is just BHOParams.ERROR. Otherwise it is
                        // "<count>:" followed by each serialized entry and two crlf.
                        if(blockedThreads.Count == 0)
                            sb.Append(BHOParams.ERROR);
                        else
                        {
                            sb.Append(blockedThreads.Count.ToString());
                            sb.Append(":");
                        }
                        foreach (BrowseAction threadInfo in blockedThreads)
                        {
                            sb.Append(threadInfo.serialize());
                            sb.Append(BHOParams.crlf + BHOParams.crlf);
                        }
                        sendBytes = System.Text.Encoding.UTF8.GetBytes(sb.ToString().ToCharArray());

                    }
                    else if (message == BHOParams.callForOpenCmd)
                    {
                        // Commands that set no sendBytes get no reply; the connection is simply
                        // closed.
                        if (uiActions != null)
                            uiActions.CallForOpenUI();
                    }
                    else if (message == BHOParams.YesCmd)
                    {
                        // Created as initially owned, so this thread takes the named mutex if it
                        // is free. It stays held until the user answers the prompt.
                        updMutex = new Mutex(true, AppGeneralInfo.UpdMutexName());

                        String msg = TextUtils.NormalizeText(Properties.Resources.UpdateQuestion);
                        uiActions.ShowNotifier(msg, Properties.Resources.Yes, Properties.Resources.No, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxResult.Yes, Notifier_Closed);
                    }
                    else if (message == BHOParams.RemindTomorrowCmd)
                    {
                        // The timer interval becomes one day; the reminder branch below sets one
                        // hour.
                        uiActions.SetTimerInterval(TimeSpan.FromDays(1.0));
                    }
                    else if (message == BHOParams.RemindLaterCmd)
                    {
                        //1 hour for now
                        uiActions.SetTimerInterval(TimeSpan.FromHours(1.0));
                    }
                    else if (message == BHOParams.DownloadRetryCmd)
                    {
                        updMutex = new Mutex(true, AppGeneralInfo.UpdMutexName());

                        uiActions.ShowNotifier(Properties.Resources.UpdateErrorDownload, Properties.Resources.OK, Properties.Resources.Cancel, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxResult.OK, ProcessUpdateErrorOK);
                    }
                    else if (message == BHOParams.CertRetryCmd)
                    {
                        updMutex = new Mutex(true, AppGeneralInfo.UpdMutexName());

                        uiActions.ShowNotifier(Properties.Resources.UpdateErrorCertification, Properties.Resources.OK, Properties.Resources.Cancel, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxResult.OK, ProcessUpdateErrorOK);
                    }
                    else if (message == BHOParams.VerRetryCmd)
                    {
                        updMutex = new Mutex(true, AppGeneralInfo.UpdMutexName());

                        uiActions.ShowNotifier(Properties.Resources.UpdateErrorInstall, Properties.Resources.OK, Properties.Resources.Cancel, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxResult.OK, ProcessUpdateErrorOK);
                    }
                    else if (message == BHOParams.CancelCmd)
                    {
                        // Closes the whole application through the UI actions.
                        shutdown();
                    }
                    else if (message.StartsWith(BHOParams.getToolbar + ":")
                                || message.StartsWith(BHOParams.getToolbar2 + ":"))
                    {
                        String toolbar = FacebookThread.policyManager.GetToolbarXML();
                        // The announced size is the UTF-8 byte count of the XML, not its character
                        // count. The reply reads "<toolbar>:<size><crlf><xml>".
                        toolbarSize = System.Text.Encoding.UTF8.GetBytes(toolbar.ToCharArray()).Length;
                        sendBytes = System.Text.Encoding.UTF8.GetBytes(
                                             BHOParams.toolbar + ":" + toolbarSize.ToString() + BHOParams.sz_crlf + toolbar);
                    }
                    else if (message.StartsWith(BHOParams.getWarningsList) || message.StartsWith(BHOParams.getWarningsList2))
                    {
                        sendBytes = System.Text.Encoding.UTF8.GetBytes(BHOParams.okCmd);
                        if (uiActions != null)
                            uiActions.CallForOpenUIWarnings();
                    }
                    else if (message.StartsWith(BHOParams.openAppUserEmailCmd) || message.StartsWith(BHOParams.openAppUserUIDCmd))
                    {
                        // The ok reply is prepared before parsing. A parse failure throws to the
                        // catch below, which closes the connection without writing it.
                        sendBytes = System.Text.Encoding.UTF8.GetBytes(BHOParams.okCmd);
                        if (uiActions != null)
                        {
                            // Both parameters must appear as "name: value"; see getLongFromData.
                            long sessionID = getLongFromData(message, BHOParams.sessionIDParam);
                            long uid = getLongFromData(message, BHOParams.theUIDParam);

                            uiActions.CallForOpenUI(sessionID, uid);
                        }
                    }

                    if (sendBytes != null)
                        recv.Write(sendBytes, 0, sendBytes.Length);

                    // One command per connection; the client is closed after each one.
                    client.Close();
                }
                catch (Exception e)
                {
                    if (client != null)
                        client.Close();
                    // Errors after stop was requested come from the stopped listener and are not
                    // recorded.
                    if (!this.stopServer)
                    {
                        Tracer.Debug(e);
                        this.error = e.Message;
                    }
                }
            }
        }

        private void shutdown()
        {
            this.uiActions.CloseApp();
        }

        private void Notifier_Closed(System.Windows.MessageBoxResult clickedButton)
        {
            // Yes releases the mutex and then starts an update. No only releases it. Any other
            // result keeps it held.
            if (clickedButton == System.Windows.MessageBoxResult.Yes)
            {
                updMutex.Close();
                updMutex = null;

                Updater up = new Updater();
                up.UpdateNow(ScanningState.GET_UPDATE);
                return;
            }

            if (clickedButton == System.Windows.MessageBoxResult.No)
            {
                updMutex.Close();
                updMutex = null;
            }
        }

        private void ProcessUpdateErrorOK(System.Windows.MessageBoxResult clickedButton)
        {
            // Only OK releases the mutex; any other result keeps it held.
            if (clickedButton == System.Windows.MessageBoxResult.OK)
            {
                updMutex.Close();
                updMutex = null;
            }
        }
    }
}
