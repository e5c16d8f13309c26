namespace Privitix.Threading
{
	using System;
	using System.Threading;

	/// <summary>
	/// Helper class for ReaderWriterLocks with timeout.
	/// </summary>
	public class TimedReaderWriterLock : IDisposable
	{
		private const int TIMEOUT = 2000;

		private ReaderWriterLock m_rwLock;
		private bool m_bIsReaderLock;

		private bool m_bUpgrade;
		private LockCookie m_lockCookie;

		/// <summary>
		/// Helper function to acquire a reader lock with a timeout.
		/// </summary>
		/// <param name="rwLock">The lock to acquire.</param>
		/// <param name="iTimeout">Timeout in milliseconds.</param>
		/// <param name="strMessage">A detailed exception message.</param>
		/// <returns>A timed reader/writer lock object.</returns>
		public static TimedReaderWriterLock ReaderLock(ReaderWriterLock rwLock, int iTimeout, string strMessage)
		{
			try
			{
				// Any failure, not just a timeout, is reported as a LockTimeoutException.
				rwLock.AcquireReaderLock(iTimeout);
				return new TimedReaderWriterLock(rwLock, true);
			}
			catch (Exception)
			{
				strMessage = strMessage != null ? strMessage : "Reader lock timed out after " + iTimeout + " milliseconds";
				throw new LockTimeoutException(strMessage);
			}
		}

		/// <summary>
		/// Helper function to acquire a reader lock with a default timeout of 2 seconds.
		/// </summary>
		/// <param name="rwLock">The lock to acquire.</param>
		/// <returns>A timed reader/writer lock object.</returns>
		/// <remarks>TIMEOUT is default 2000 milliseconds.</remarks>
		public static TimedReaderWriterLock ReaderLock(ReaderWriterLock rwLock)
		{
			return ReaderLock(rwLock, TIMEOUT, null);
		}

		/// <summary>
		/// Helper function to acquire a reader lock with a default timeout of 2 seconds.
		/// </summary>
		/// <param name="rwLock">The lock to acquire.</param>
		/// <param name="strMessage">A detailed exception message.</param>
		/// <returns>A timed reader/writer lock object.</returns>
		/// <remarks>TIMEOUT is default 2000 milliseconds.</remarks>
		public static TimedReaderWriterLock ReaderLock(ReaderWriterLock rwLock, string strMessage)
		{
			return ReaderLock(rwLock, TIMEOUT, strMessage);
		}

		/// <summary>
		/// Helper function to acquire a writer lock with a timeout.
		/// </summary>
		/// <param name="rwLock">The lock to acquire.</param>
		/// <param name="iTimeout">Timeout in milliseconds.</param>
		/// <param name="strMessage">A detailed exception message.</param>
		/// <returns>A timed reader/writer lock object.</returns>
		public static TimedReaderWriterLock WriterLock(ReaderWriterLock rwLock, int iTimeout, string strMessage)
		{
			try
			{
				// A thread already holding a reader lock cannot take a writer lock directly,
				// because it would wait on itself. So it upgrades, and disposing downgrades back
				// to reader.
				if (rwLock.IsReaderLockHeld)
				{
					// Upgrade failures are wrapped a second time here. The outer message replaces
					// the upgrade message only when strMessage is null.
					return UpgradeToWriterLock(rwLock, iTimeout, strMessage);
				}
				else
				{
					rwLock.AcquireWriterLock(iTimeout);
					return new TimedReaderWriterLock(rwLock, false);
				}
			}
			catch (Exception)
			{
				strMessage = strMessage != null ? strMessage : "Writer lock timed out after " + iTimeout + " milliseconds";
				throw new LockTimeoutException(strMessage);
			}
		}

		/// <summary>
		/// Helper function to acquire a writer lock with a default timeout of 2 seconds.
		/// </summary>
		/// <param name="rwLock">The lock to acquire.</param>
		/// <returns>A timed reader/writer lock object.</returns>
		/// <remarks>TIMEOUT is default 2000 milliseconds.</remarks>
		public static TimedReaderWriterLock WriterLock(ReaderWriterLock rwLock)
		{
			return WriterLock(rwLock, TIMEOUT, null);
		}

		/// <summary>
		/// Helper function to acquire a writer lock with a default timeout of 2 seconds.
		/// </summary>
		/// <param name="rwLock">The lock to acquire.</param>
		/// <param name="strMessage">A detailed exception message.</param>
		/// <returns>A timed reader/writer lock object.</returns>
		/// <remarks>TIMEOUT is default 2000 milliseconds.</remarks>
		public static TimedReaderWriterLock WriterLock(ReaderWriterLock rwLock, string strMessage)
		{
			return WriterLock(rwLock, TIMEOUT, strMessage);
		}

		/// <summary>
		/// Helper function to upgrade between locks with a timeout.
		/// </summary>
		/// <param name="rwLock">The lock to acquire.</param>
		/// <param name="iTimeout">Timeout in milliseconds.</param>
		/// <param name="strMessage">A detailed exception message.</param>
		/// <returns>A timed reader/writer lock object.</returns>
		public static TimedReaderWriterLock UpgradeToWriterLock(ReaderWriterLock rwLock, int iTimeout, string strMessage)
		{
			try
			{
				// The cookie records the reader state to restore when the lock is disposed.
				LockCookie lockCookie = rwLock.UpgradeToWriterLock(iTimeout);
				return new TimedReaderWriterLock(rwLock, lockCookie);
			}
			catch (Exception)
			{
				strMessage = strMessage != null ? strMessage : "Upgrade to Writer lock timed out after " + iTimeout + " milliseconds";
				throw new LockTimeoutException(strMessage);
			}
		}

		/// <summary>
		/// Helper function to upgrade between locks with a default timeout of 2 seconds.
		/// </summary>
		/// <param name="rwLock">The lock to acquire.</param>
		/// <returns>A timed reader/writer lock object.</returns>
		/// <remarks>TIMEOUT is default 2000 milliseconds.</remarks>
		public static TimedReaderWriterLock UpgradeToWriterLock(ReaderWriterLock rwLock)
		{
			return UpgradeToWriterLock(rwLock, TIMEOUT, null);
		}

		/// <summary>
		/// Helper function to upgrade between locks with a default timeout of 2 seconds.
		/// </summary>
		/// <param name="rwLock">The lock to acquire.</param>
		/// <param name="strMessage">A detailed exception message.</param>
		/// <returns>A timed reader/writer lock object.</returns>
		/// <remarks>TIMEOUT is default 2000 milliseconds.</remarks>
		public static TimedReaderWriterLock UpgradeToWriterLock(ReaderWriterLock rwLock, string strMessage)
		{
			return UpgradeToWriterLock(rwLock, TIMEOUT, strMessage);
		}

		/// <summary>
		/// Construct a Timed ReaderWriteLock where an upgrade from reader to writer has been requested.
		/// </summary>
		/// <param name="rwLock">The lock to unlock when done.</param>
		/// <param name="lockCookie">UpgradeToWriterLock.</param>
		private TimedReaderWriterLock(ReaderWriterLock rwLock, LockCookie lockCookie)
		{
			m_rwLock = rwLock;
			m_lockCookie = lockCookie;
			m_bUpgrade = true;
		}

		/// <summary>
		/// Construct a Timed ReaderWriterLock.
		/// </summary>
		/// <param name="rwLock">The lock to unlock when done.</param>
		/// <param name="bIsReaderLock">Whether a reader (true) or writer (false) lock.</param>
		private TimedReaderWriterLock(ReaderWriterLock rwLock, bool bIsReaderLock)
		{
			m_rwLock = rwLock;
			m_bIsReaderLock = bIsReaderLock;
		}

		/// <summary>
		/// Release lock.
		/// </summary>
		public void Dispose()
		{
			// An upgraded lock only downgrades. The original reader lock stays held and must still
			// be released by its own owner.
			if (m_bUpgrade)
			{
				m_rwLock.DowngradeFromWriterLock(ref m_lockCookie);
			}
			else if (m_bIsReaderLock)
			{
				m_rwLock.ReleaseReaderLock();
			}
			else
			{
				m_rwLock.ReleaseWriterLock();
			}
		}
	}
}
