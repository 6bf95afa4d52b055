using System;

namespace SelvaZo
{
    /// <summary>
    /// Sets the engine going for the app and stops it on exit. Start runs on the UI thread, which
    /// drives the tray status form's timer.
    /// </summary>
    public class ObreZoStarter
    {
        private static BHOServer server = null;
        private static System.Windows.Forms.Timer statusTimer = null;

        /// <summary>
        /// Shown by the tray icon; kept up to date from FacebookThread.facebookResults while it is
        /// open.
        /// </summary>
        public static FormTrayIconStatus StatusForm = null;

        /// <summary>
        /// Loads the stores and starts the periodic routines and one poller per stored account,
        /// then the plug-in server on the port runFirst registered. A second call does nothing.
        /// </summary>
        public static void Start(IUIActions uiActions)
        {
            if (server != null)
                return;

            FacebookThread.InitMainThread();

            server = new BHOServer();
            server.start(uiActions);

            StatusForm = new FormTrayIconStatus();
            statusTimer = new System.Windows.Forms.Timer();
            statusTimer.Interval = 1000;
            statusTimer.Tick += delegate
            {
                if (!StatusForm.IsClosed)
                    StatusForm.update();
            };
            statusTimer.Start();
        }

        /// <summary>
        /// Stops the server before FacebookThread saves the stores. Before Start nothing was
        /// loaded, so nothing is saved over the files on disk.
        /// </summary>
        public static void Stop()
        {
            if (server == null)
                return;

            try
            {
                server.stop();
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
            FacebookThread.Abort();
        }
    }
}
