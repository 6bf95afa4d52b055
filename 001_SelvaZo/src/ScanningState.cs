namespace SelvaZo
{
    /// <summary>
    /// Updater.exe commands that Updater.UpdateNow forwards: FINISHED downloads and installs the
    /// version a check found, SHOUTDOWN closes the running app.
    /// </summary>
    public class ScanningState
    {
        public const string FINISHED = "get";
        public const string SHOUTDOWN = "close";
    }
}
