using System;
using System.IO;
using System.Threading;
using Privitix.Buffer;

namespace Privitix.Nmea
{
	/// <summary>
	/// Input data is assumed to be one RMC sentence every second.
	/// After x seconds the next complete RMC sentence found in the
	/// input data is returned.
	/// If data is read from the stream when the RMC sentence is not available
	/// the Read call will block.
	///
	/// The timeskew compared to the input stream may be up to x seconds.
	/// </summary>
	public class RMCStream : Stream
	{
		/// <summary>
		/// Create a RMCStream which reads data from the wrapped stream
		/// once every x seconds.
		/// </summary>
		public RMCStream(Stream streamInput, int iIntervalRMC)
		{
			m_nlog.Trace ("Enter streamLower = {0}", streamInput);

			if (iIntervalRMC <= 0)
				throw new ArgumentException("iInterval may not be zero or negative");

			m_iIntervallRMC = iIntervalRMC;
			m_streamInput = streamInput;
			m_ParseNmeaFromInput();
			// The first sentence is queued before the timer starts, so the first Read does not
			// wait a whole interval.
			m_timerRead = new Timer(m_TimerDataRead, null, iIntervalRMC * 1000, iIntervalRMC * 1000);

			m_nlog.Trace ("Exit");
		}

		void m_TimerDataRead (object objState)
		{
			m_nlog.Trace ("Enter objState = {0}", objState);

			try
			{
				m_ParseNmeaFromInput();
			}
			catch (Exception x)
			{
				// Any parse failure, including input with no RMC data, closes the stream and wakes
				// any blocked reader.
				m_nlog.ErrorException ("Error parsing data from input stream", x);
				Close();
			}

			m_nlog.Trace ("Exit");
		}

		/// <summary>
		/// Reads until m_iIntervallRMC RMC sentences have been seen and queues only the first one,
		/// so with an interval of 5 one sentence out of every five is handed out.
		/// </summary>
		void m_ParseNmeaFromInput()
		{
			m_nlog.Trace ("Enter objState");

			byte[] arrBuf = new byte[512];
			int iReadCount = 0;
			int iRMCCount = 0;

			do
			{
				Sentence objSentence = m_parser.NextSentence();

				if (objSentence == null)
				{
					do
					{
						m_nlog.Trace ("m_streamInput.Read()");
						iReadCount = m_streamInput.Read (arrBuf, 0, arrBuf.Length);

						if (iReadCount == 0)
						{
							// At end of input, the stream rewinds and replays the recording only
							// if an RMC sentence was seen in this pass, otherwise the loop would
							// never end.
							if (m_bRMCFound)
							{
								// Requires an input stream that can seek. The RMC count restarts,
								// so the interval starts again from the top of the file.
								m_streamInput.Position = 0;
								iRMCCount = 0;
								m_bNoNmeaFile = false;
								m_bRMCFound = false;
							}
							else
							{
								m_nlog.Error ("Input stream contains no RMC data");
								throw new NmeaFormatException("No NMEA data in file");
							}
						}
					} while (iReadCount == 0);

					m_nlog.Trace ("m_parser.Write()");
					m_parser.Write (arrBuf, 0, iReadCount);
					objSentence = m_parser.NextSentence();
				}

				// A full buffer of fresh bytes that still gives no sentence is taken to mean the
				// input is not NMEA.
				if (objSentence == null)
				{
					if (iReadCount < arrBuf.Length)
						continue;

					m_bNoNmeaFile = true;
					m_nlog.Error ("Input stream does not contain any NMEA data {0}", m_streamInput);
					throw new NmeaFormatException("No NMEA data in file");
				}

				if (RMC.IsRMC(objSentence))
				{
					m_bRMCFound = true;

					if (iRMCCount == 0)
					{
						lock (m_cirRead)
						{
							byte[] data = objSentence.ToByteArray();

							// Discards older unread bytes to make room when the buffer is short of
							// space. The amount is the sentence length.
							if (data.Length > m_cirRead.EmptyLength)
								m_cirRead.Seek (data.Length - m_cirRead.EmptyLength);

							m_cirRead.Write (data, 0, data.Length);
						}

						// The event is auto-reset, so only one waiting reader wakes for each
						// queued sentence.
						m_evDataAvailable.Set();
					}

					iRMCCount++;
				}
			} while (iRMCCount < m_iIntervallRMC);

			m_nlog.Trace ("Exit");
		}

		/// <summary>
		/// Always returns true.
		/// </summary>
		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Always returns false.
		/// </summary>
		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Always returns false
		/// </summary>
		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Inherited from Stream. Thows an exception.
		/// </summary>
		public override void Flush()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Inherited from Stream. Thows an exception.
		/// </summary>
		public override long Length
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		/// <summary>
		/// Inherited from Stream. Thows an exception.
		/// </summary>
		public override long Position
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
			set
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		/// <summary>
		/// Inherited from Stream.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			m_CheckClosed();
			return m_Read (buffer, offset, count);
		}

		int m_Read (byte[] buffer, int offset, int count)
		{
			int iRead = 0;

			// Blocks until data arrives or the stream closes. After close, it returns 0.
			while (iRead == 0 && !m_bIsClosed)
			{
				lock (m_cirRead)
					iRead = m_cirRead.Read (buffer, offset, count);

				if (iRead == 0)
					m_evDataAvailable.WaitOne();
			}

			return iRead;
		}

		/// <summary>
		/// Inherited from Stream. Thows an exception.
		/// </summary>
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Inherited from Stream. Thows an exception.
		/// </summary>
		public override void SetLength(long value)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Inherited from Stream. Thows an exception.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			m_CheckClosed();
			RMCStreamAsyncResult asyncResult = new RMCStreamAsyncResult(buffer, offset, count, callback, state);
			ThreadPool.QueueUserWorkItem(m_ReadWorker, asyncResult);
			return asyncResult;
		}

		public override int EndRead(IAsyncResult asyncResult)
		{
			m_CheckClosed();
			// Blocks the caller until the worker has finished the read.
			ManualResetEvent waitHandle = (ManualResetEvent)asyncResult.AsyncWaitHandle;
			waitHandle.WaitOne();
			return ((RMCStreamAsyncResult)asyncResult).ReadLength;
		}

		void m_ReadWorker(object objThreadState)
		{
			RMCStreamAsyncResult asyncResult = (RMCStreamAsyncResult)objThreadState;
			asyncResult.ReadLength = m_Read (asyncResult.Buffer, asyncResult.Offset, asyncResult.Count);
			// The wait handle is signalled before the callback runs, so EndRead called inside the
			// callback does not block.
			asyncResult.SetIsCompleted(true);
			((ManualResetEvent)asyncResult.AsyncWaitHandle).Set();

			if (asyncResult.AsyncCallback != null)
				asyncResult.AsyncCallback(asyncResult);
		}

		public override void Close()
		{
			bool bSuccessfulClose = false;

			// The flag is set under a lock, so the timer and the event are released only once when
			// Close runs from more than one thread.
			lock (this)
			{
				if (!m_bIsClosed)
				{
					m_bIsClosed = true;
					bSuccessfulClose = true;
				}
			}

			if (bSuccessfulClose)
			{
				m_timerRead.Dispose();
				// Wakes a reader blocked in m_Read so it can see m_bIsClosed and return.
				m_evDataAvailable.Set();
				base.Close();
			}
		}

		void m_CheckClosed()
		{
			// Throws only when the close was caused by non-NMEA input. Otherwise reads on a closed
			// stream return 0.
			if (m_bIsClosed)
			{
				if (m_bNoNmeaFile)
					throw new ObjectDisposedException("Stream is closed or disposed");
			}
		}

		static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger ();

		bool			m_bNoNmeaFile = false;
		bool			m_bRMCFound = false;
		Circular		m_cirRead = new Circular(1024);
		int				m_iIntervallRMC = 0;
		bool			m_bIsClosed = false;
		AutoResetEvent	m_evDataAvailable = new AutoResetEvent(false);
		Parser			m_parser = new Parser();
		Stream			m_streamInput = null;
		Timer			m_timerRead = null;
	}


	class RMCStreamAsyncResult : IAsyncResult
	{
		internal RMCStreamAsyncResult (byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			m_arrBuffer = buffer;
			m_iOffset = offset;
			m_iCount = count;
			m_asyncCallback = callback;
			m_asyncState = state;
		}


		public object AsyncState
		{
			get
			{
				return m_asyncState;
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				return m_bCompletedSynchronously;
			}
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get
			{
				return m_waitHandle;
			}
		}


		public bool IsCompleted
		{
			get
			{
				return m_bIsCompleted;
			}
		}

		public byte[] Buffer
		{
			get
			{
				return m_arrBuffer;
			}
		}

		internal void SetIsCompleted (bool v)
		{
			m_bIsCompleted = v;
		}

		internal void SetCompletedSynchronously (bool v)
		{
			m_bCompletedSynchronously = v;
		}

		internal void SetAsyncState (object v)
		{
			m_asyncState = v;
		}


		internal int Offset
		{
			get
			{
				return m_iOffset;
			}
		}

		internal int Count
		{
			get
			{
				return m_iCount;
			}
		}

		internal int ReadLength
		{
			get
			{
				return m_iReadLength;
			}
			set
			{
				m_iReadLength = value;
			}
		}

		internal AsyncCallback AsyncCallback
		{
			get
			{
				return m_asyncCallback;
			}
		}

		bool				m_bIsCompleted = false;
		bool				m_bCompletedSynchronously = false;
		System.Threading.WaitHandle		m_waitHandle = new System.Threading.ManualResetEvent(false);
		object				m_asyncState = null;
		byte[]				m_arrBuffer = null;
		int					m_iOffset = 0;
		int					m_iCount = 0;
		AsyncCallback		m_asyncCallback = null;
		int					m_iReadLength = 0;
	}
}
