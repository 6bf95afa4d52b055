/*
 * Runs one update command for the current user and reports the result. It starts tracing, reads
 * the listening TCP port into the SGUpdater, and lets an optional updater.config beside the
 * executable override server and path. A named mutex keeps a second instance from running. The
 * first argument picks the action: "check" (the default), "get" or "close". The resulting state
 * string goes to sendMessage when isSGAlive reports SGName alive.
 */
using System;


using System.Windows.Forms;

using System.IO;
using System.Threading;

namespace LanneLorUpdater
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            UpdTracer.Init(SelvaZo.AppGeneralInfo.DataFolder());

            SGUpdater updater = new SGUpdater();
            BHO.BHOParams.GetPort(out updater.listenTcpPort, SelvaZo.Properties.Resources.CompanyNameShort, SelvaZo.Properties.Resources.ProductNameShort);

            // Configuration for debug
            string updaterDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Each line is read as key=value; only "server" and "path" are used, and a repeated
            // key keeps its last value. Because of Split('='), "server=a=b" yields "a".
            if (File.Exists(updaterDir + "\\updater.config"))
            {
                string server = "";
                string path = "";
                // parse updater.config
                try
                {
                    string line;
                    StreamReader sr = new System.IO.StreamReader(updaterDir + "\\updater.config");
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] s = line.Split('=');
                        if (s.Length < 2) { continue; }
                        if (s[0] == "server") { server = s[1]; }
                        if (s[0] == "path") { path = s[1]; }
                    }
                    sr.Close();
                    // Only reached if reading raised no exception. A key that is absent is passed
                    // as an empty string.
                    updater.SetConfiguration(server, path);
                }
                catch (System.Exception)
                {
                }
            }
            // end configuration;

            if (!SelvaZo.AppGeneralInfo.IsCorrectUser())
            {
                UpdTracer.Message("LanneLorUpdater was not installed for current user");
                return;
            }

            // Check for mutex of another running instance of updater
            Mutex updater_mutex = null;
            try
            {
                // OpenExisting throws when no such mutex exists, so a null result means no other
                // instance is running.
                updater_mutex = Mutex.OpenExisting(updater.mutexName);
            }
            catch (System.Exception)
            {
            }

            if (updater_mutex != null)
            {
                UpdTracer.Message("Mutex exists. Exit.");
                return;
            }

            // This instance creates and owns the mutex until Close at the end.
            updater_mutex = new Mutex(true, updater.mutexName);

            string state = "";

            string cmd = "check";
            // The argument is lowercased, so "CHECK" and "check" behave the same.
            if (args.Length > 0) { cmd = args[0].ToLower(); }
            
            if (cmd == "check")
            {
                UpdTracer.Message("Check for update");
                state = updater.CheckUpdate();
            }
            else
            {
				if (cmd == "get")
				{
                    state = updater.GetUpdate();
					// The update is installed only after GetUpdate returns "get_ok"; any other
					// state is reported as it is.
					if (state == "get_ok")
					{
                        UpdTracer.Message("Install update");
                        state = updater.SetUpdate();
					}
                }
                else {
                    if (cmd == "close")
                    {
                        // Sends "sg_close" without the isSGAlive check and returns at once.
                        state = "sg_close";
                        updater.sendMessage(state);
                        return;
                    }
                }
            }
            // An unrecognised command leaves state empty, so nothing is sent.
            if (updater.isSGAlive(updater.SGName) && state != "")
            {
                updater.sendMessage (state);
            }

            updater_mutex.Close();
        }
    }
}
