/*
 * Appends timestamped trace lines and exception reports to updtrace.txt in a folder given to Init,
 * through one shared static StreamWriter. Init must run first: it sets the path and opens the
 * writer in append mode with a start banner. Message and Debug each hold a named system-wide mutex
 * while writing. They start a fresh file once it passes 10 MB, and they reopen the writer when it
 * is missing or unwritable, which drops that entry. Exceptions inside their bodies are swallowed.
 */
using System;
using System.IO;
using System.Threading;

namespace LanneLorUpdater
{
    public class UpdTracer
    {
        private const int TRACE_SIZE = 10*1024*1024; //10 MB
        private static string _path;
        private static StreamWriter _writer;
        /// <summary>
        /// Named and initially unowned, so separate processes opening the same name share one lock
        /// on the log.
        /// </summary>
        private static Mutex _fileGuard = new Mutex(false, "__SGUPDATER_LOG_MUTEX__");
        /// <summary>
        /// Set by callers; while true, entries whose text equals the thread-abort message are
        /// skipped.
        /// </summary>
        public static bool isAborted = false;

        public static void Init(string folderPath)
        {

            _path = folderPath + @"\updtrace.txt";

            RecreateFile();
        }

        /// <summary>
        /// Debug and Message call this while holding the mutex, but Init does not. If opening
        /// fails, _writer keeps its old value, which is null on the first call.
        /// </summary>
        private static void RecreateFile()
        {
            try
            {
                if (File.Exists(_path))
                {
                    FileInfo currLog = new FileInfo(_path);
                    if (currLog.Length > TRACE_SIZE)
                        File.Delete(_path);
                }

                // Append mode keeps entries from earlier runs until the size check deletes the
                // file.
                _writer = new StreamWriter(_path, true);
                _writer.Write("\r\n" + DateTime.Now.ToString() + "\tSGUpdater started\r\n");
                _writer.Flush();
            }
            catch (Exception)
            {

            }
        }

        public static void Debug(string text, Exception ex)
        {
            Message(text);
            // The mutex is taken twice in turn, so another writer can interleave between the text
            // and the exception report.
            Debug(ex);
        }

        public static void Debug(Exception ex)
        {
            try
            {
                _fileGuard.WaitOne();
                FileInfo currLog = new FileInfo(_path);
                if (currLog.Length > TRACE_SIZE)
                {
                    // The writer is closed before the delete because the open stream holds the
                    // file.
                    _writer.Close();
                    File.Delete(_path);
                    RecreateFile();
                }
                // A writer that never opened or was closed triggers a delete and recreate; the
                // current entry is not written.
                if (_writer == null || !_writer.BaseStream.CanWrite)
                {
                    File.Delete(_path);
                    RecreateFile();

                    return;
                }

                string message = ex.Message;
                string stackTrace = ex.StackTrace;
                
                // If either limit is exceeded, both parts are cut: a 12,000-character message
                // keeps its first 2,000 characters, and the stack trace keeps at most 5,000.
                if ((message != null && message.Length > 10000) || (stackTrace != null && stackTrace.Length > 50000))
                {
                    message = message.Substring(0, Math.Min(2000, message.Length));
                    stackTrace = stackTrace.Substring(0, Math.Min(5000, stackTrace.Length));
                }

                if (message == "Thread was being aborted." && isAborted)
                    return;

                _writer.Write(DateTime.Now.ToString() + "\t_______________________________________________\r\n");
                _writer.Write(DateTime.Now.ToString() + "\tException occured. Reason: " + message + "\r\n\r\n");
                _writer.Write("Stack Trace:\r\n" + stackTrace + "\r\n\r\n");
                _writer.Write(DateTime.Now.ToString() + "\t_______________________________________________\r\n");
         
                _writer.Flush();
            }
            catch (Exception)
            {

            }
            finally
            {
                _fileGuard.ReleaseMutex();
            }
        }

        public static void Message(string msg)
        {
            try
            {
                _fileGuard.WaitOne();
                FileInfo currLog = new FileInfo(_path);
                if (currLog.Length > TRACE_SIZE)
                {
                    _writer.Close();
                    File.Delete(_path);
                    RecreateFile();
                }
                if (_writer == null || !_writer.BaseStream.CanWrite)
                {
                    File.Delete(_path);
                    RecreateFile();

                    return;
                }
                // Unlike Debug, the text is cut to exactly 2,000 characters.
                if (msg != null && msg.Length > 10000)
                    msg = msg.Substring(0, 2000);

                if (msg == "Thread was being aborted." && isAborted)
                    return;

                // Message lines end in "\n" alone, while banners and exception blocks use "\r\n".
                _writer.Write(DateTime.Now.ToString() + "\t" + msg + "\n");
                _writer.Flush();
            }
            catch (Exception)
            {

            }
            finally
            {
                // Released in finally so that swallowed errors do not leave the mutex held.
                _fileGuard.ReleaseMutex();
            }
        }
 

    }
}
