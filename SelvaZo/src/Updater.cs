/*
 * Starts Updater.exe from the folder of the running assembly as a separate process, passing it a
 * task word taken from ScanningState.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace SelvaZo
{
    public class Updater
    {
        public Updater() { }

        /// <summary>
        /// Only GET_UPDATE and SHUTDOWN are forwarded; any other task starts the updater with no
        /// arguments.
        /// </summary>
        public void UpdateNow(string _task="")
        {
            if (_task == ScanningState.GET_UPDATE)
                executeUpdateApp(ScanningState.GET_UPDATE);
            else if (_task == ScanningState.SHUTDOWN)
                executeUpdateApp(ScanningState.SHUTDOWN);
            else
                executeUpdateApp(string.Empty);
        }

        /// <summary>
        /// Disposing the Process right after Start only releases the handle, and the child keeps
        /// running. Any exception during launch, such as a missing Updater.exe, is caught here, so
        /// callers get no result.
        /// </summary>
        private void executeUpdateApp(string _task)
        {
            try
            {
                using (Process p = new Process())
                {
                    string working_dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    p.StartInfo.WorkingDirectory = working_dir;
                    // The path is joined with a Windows backslash separator.
                    p.StartInfo.FileName = working_dir + @"\Updater.exe";

                    p.StartInfo.Arguments = _task;
                    p.Start();
                }

            }
            catch (Exception)
            {

            }

        }

    }
}
