/*
 * Appends timestamped text and exception entries to a log file named Tracer.log in a chosen
 * folder. Init sets the path that every later write uses and opens a shared static writer. Each
 * write takes a static mutex, then checks the file size: past 10 MB the file is deleted and the
 * writer is reopened. If the writer is missing or closed, the file is reset and that entry is
 * dropped. Errors while logging are swallowed, so tracing never throws to callers.
 */
using System;
using System.IO;
using System.Threading;

namespace SelvaZo
{
	public class Tracer
	{
		public static bool isAborted = false;
		static string traceFilePath;
		static Mutex traceMutex = new Mutex();
		static StreamWriter sw = null;
        
		public Tracer()
		{
		}		
		public static void Init(string folderPath)
		{			
			traceFilePath = folderPath + @"\Tracer.log";
			InitTracer();
		}
        private static void InitTracer()
        {
			try
			{
				if (File.Exists(traceFilePath))
				{
					FileInfo fileInfo = new FileInfo(traceFilePath);
					if(fileInfo.Length > 0xA00000) // 10MB
					{
						File.Delete(traceFilePath);
					}
				}
				// Append mode keeps entries from earlier runs until the size limit deletes the
				// file.
				sw = new StreamWriter(traceFilePath, true);
				sw.Write("\n\n\n-------------------------------\nTracer started on " + DateTime.Now.ToString() + "\n");
				sw.Flush();
			}
			catch (Exception ex)
			{
				// On failure the writer is left unset; the next trace call sees this and retries
				// the reset.
				return;
			}
        }
		public static void Debug(string msg)
		{			
			Tracer.trace(null, msg);
		}
		public static void Debug(Exception ex)
		{			
			Tracer.trace(ex, null);
		}			
		private static void trace(Exception e, string msg)
		{												
			try
			{
                // Serializes writes from all threads on the shared writer; the finally block
                // releases the mutex on every path.
                traceMutex.WaitOne();
				FileInfo fileInfo = new FileInfo(traceFilePath);
				if(fileInfo.Length > 0xA00000) // 10MB
				{
					sw.Close();
					File.Delete(traceFilePath);
					InitTracer();
				}

				// The entry being logged is lost here; only the file reset happens on this call.
				if (sw == null || !sw.BaseStream.CanWrite)
				{
					File.Delete(traceFilePath);
					InitTracer();
					return;
				}
				if (e == null)
				{

					sw.Write("\n" + DateTime.Now.ToString() + "\n" + msg);
					sw.Flush();
				}
				else
				{
					String logMessage = e.Message;
					String logStackTrace = e.StackTrace;
					// Only oversized entries are cut, and then both parts are cut to at most
					// 2000 and 5000 characters, for example a 12000-character message becomes 2000.
					if ((logMessage != null && logMessage.Length > 10000) || (logStackTrace != null && logStackTrace.Length > 50000))
					{
						if (logMessage != null)
							logMessage = logMessage.Substring(0, Math.Min(2000, logMessage.Length));
						if (logStackTrace != null)
							logStackTrace = logStackTrace.Substring(0, Math.Min(5000, logStackTrace.Length));
					}

					// Null-reference exceptions are not logged once isAborted has been set.
					if(logMessage == "Object reference not set to an instance of an object." && isAborted == true)
					{
						return;
					}
                    
					sw.Write("\n" + DateTime.Now.ToString() + "\nmessage= " + logMessage + "\n" + DateTime.Now.ToString() + "\nstack= " + logStackTrace + "\n");
					sw.Flush();
				}
			}
			catch(Exception exc)
			{
                ;
			}
			finally
			{
	            traceMutex.ReleaseMutex();
			}
		}

	}
}
