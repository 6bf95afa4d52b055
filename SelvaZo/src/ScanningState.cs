namespace SelvaZo
{
    /// <summary>
    /// Updater.exe commands that Updater.UpdateNow forwards: GET_UPDATE downloads and installs the
    /// version a check found, SHUTDOWN closes the running app.
    /// </summary>
    public class ScanningState
    {
        public const string GET_UPDATE = "get";
        public const string SHUTDOWN = "close";
    }
}
