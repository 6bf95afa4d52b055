/*
 * Wraps a System.Threading.ReaderWriterLock and keeps counts of acquire and release calls plus the
 * id of the most recent writer thread. Timeouts from the acquire methods reach the caller, but
 * errors from the release methods are only passed to Tracer.Debug.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Threading;
using System.Resources;
using System.Runtime.CompilerServices;
namespace SelvaZo
{
	public class FZReaderWriterLock
	{
		private ReaderWriterLock rwLock;
		/// <summary>
		/// The counters change on every call and are not read inside this class.
		/// </summary>
		private int writerCount;
		private int readerCount;
		private int writerThreadId;
		public FZReaderWriterLock()
		{
			this.writerCount = 0;
			this.readerCount = 0;
			this.writerThreadId = 0;
			this.rwLock = new ReaderWriterLock();
		}
		public void AcquireWriterLock(int timeout)
		{
			// Set before the wait, so it holds the caller's id while it is blocked and after it
			// times out.
			this.writerThreadId = Thread.CurrentThread.ManagedThreadId;
			this.writerCount++;
			try
			{
				this.rwLock.AcquireWriterLock(timeout);
			}
			catch (ApplicationException e)
			{
				throw e;
			}
		}
		public void AcquireReaderLock(int timeout)
		{
			// Counted even when the acquire then times out.
			this.readerCount++;
			try
			{
				this.rwLock.AcquireReaderLock(timeout);
			}
			catch (ApplicationException e)
			{
				throw e;
			}
		}
		public void ReleaseWriterLock()
		{
			try
			{
				// Both fields change before the release, so if the release throws, they stay
				// changed and the error is only logged.
				this.writerThreadId = 0;
				this.writerCount--;
				this.rwLock.ReleaseWriterLock();
			}
			catch (Exception e)
			{
				Tracer.Debug(e);
			}
		}
		public void ReleaseReaderLock()
		{
			try
			{
				this.readerCount--;
				this.rwLock.ReleaseReaderLock();
			}
			catch (Exception e)
			{
				Tracer.Debug(e);
			}
		}
	}
}
