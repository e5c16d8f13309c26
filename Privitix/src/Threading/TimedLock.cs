namespace Privitix.Threading
{
	using System;
	using System.Threading;

	/// <summary>
	/// Exceptions thrown when timing out on a lock.
	/// </summary>
	public class LockTimeoutException : Exception
	{
		/// <summary>
		/// Construct.
		/// </summary>
		/// <param name="o">The owner object.</param>
		public LockTimeoutException(object o)
			: base("Timeout waiting for lock " + o)
		{
		}

		/// <summary>
		/// Construct.
		/// </summary>
		/// <param name="strMessage">Message that describes the error.</param>
		public LockTimeoutException(string strMessage)
			: base(strMessage)
		{
		}
	}

	/// <summary>
	/// Helper class for locks with timeout.
	/// </summary>
	public struct TimedLock : IDisposable
	{
		/// <summary>
		/// Default wait in milliseconds for the overloads without a timeout.
		/// </summary>
		private const int TIMEOUT = 2000;
		private object target;

		/// <summary>
		/// Lock with a timeout.
		/// </summary>
		/// <param name="o">Object to lock.</param>
		/// <param name="iTimeout">Timeout in milliseconds.</param>
		/// <param name="strMessage">An optional lock message. null if not used. Inserted in thrown LockTimeoutException message.</param>
		/// <returns>This class.</returns>
		public static TimedLock Lock(object o, int iTimeout, string strMessage)
		{
			TimedLock tl = new TimedLock(o);

		    var lockObject = o as LockObject;

			// On timeout no lock is held and nothing is disposed. The message names the caller's
			// text, or else the object, plus the recorded owner when the target is a LockObject.
			if (false == Monitor.TryEnter(o, iTimeout))
			{
				strMessage = string.Format("{0} Owner: {1}", strMessage != null ? strMessage : o, lockObject?.ActiveMethod);
				throw new LockTimeoutException(strMessage);
			}

		    // Records the current holder's message so a thread that later times out can report who
		    // owns the lock.
		    if (lockObject != null)
		        lockObject.ActiveMethod = strMessage;

		    return tl;
		}

		/// <summary>
		/// Lock with a timeout.
		/// </summary>
		/// <param name="o">Object to lock.</param>
		/// <param name="iTimeout">Timeout in milliseconds.</param>
		/// <returns>This class.</returns>
		public static TimedLock Lock(object o, int iTimeout)
		{
			return Lock(o, iTimeout, null);
		}

		/// <summary>
		/// Lock with default 2 second timeout.
		/// </summary>
		/// <param name="o">Object to lock.</param>
		/// <returns>This class.</returns>
		/// <remarks>TIMEOUT is default 2000 milliseconds.</remarks>
		public static TimedLock Lock(object o)
		{
			return Lock(o, TIMEOUT, null);
		}

		/// <summary>
		/// Lock with default 2 second timeout.
		/// </summary>
		/// <param name="o">Object to lock.</param>
		/// <param name="strMessage">An optional lock message. null if not used. Inserted in thrown LockTimeoutException message.</param>
		/// <returns>This class.</returns>
		/// <remarks>TIMEOUT is default 2000 milliseconds.</remarks>
		public static TimedLock Lock(object o, string strMessage)
		{
			return Lock(o, TIMEOUT, strMessage);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="o">Object to lock.</param>
		private TimedLock(object o)
		{
			target = o;
		}

		/// <summary>
		/// Release lock.
		/// </summary>
		public void Dispose()
		{
			// Must be called on the thread that took the lock, as Monitor.Exit requires. Use
			// through a using block.
			Monitor.Exit(target);
		}
	}

	/// <summary>
	/// LockObject
	/// NOTE:
	/// DO NOT USE THIS CLASS DIRECTLY
	/// This class is only here to makeTimedLock possible.
	/// </summary>
	public class LockObject
	{
		/// <summary>
		/// Get active method using this object.
		/// </summary>
		internal string ActiveMethod = null;
	}
}
