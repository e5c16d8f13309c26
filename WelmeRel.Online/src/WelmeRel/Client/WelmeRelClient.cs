/*
 * Logs into a tracking server over TCP and then either sends the client's own track points or
 * receives other users' track points, never both on one instance. Connecting sends a login
 * sentence and waits on an event that the asynchronous read loop sets when a session or error
 * sentence arrives. The read loop parses incoming bytes into sentences and moves the client
 * through its modes. Optional static pooling keeps sockets open after disconnect, and connect
 * retries on pooled sockets that turn out to be dead. Instance state is shared between the
 * caller's thread, thread-pool work items and read callbacks, guarded by oLock and by a lock on
 * the track point list.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System;
using System.Collections.Specialized;
using Privitix.Nmea;
using Privitix.Geo;
using Privitix.Threading;

using WelmeRel.Client;


namespace WelmeRel.Client
{
	public class WelmeRelClient
	{
		// This logger will be used for both the static initializer class and the instance methods...
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Must match the 1024-byte internal buffer of GateStream, because EndRead copies up to
		/// that many bytes into this array.
		/// </summary>
		private const int m_arrReceiveLength = 1024;
		/// <summary>
		/// Static, so the setting and the pool are shared by every client instance in the process.
		/// </summary>
		private static bool m_bPoolEnabled = false;
		private static ConnectionPool m_pool = null;
		public static bool ConnectionPoolEnabled
		{
			get { return m_bPoolEnabled; }
			set { m_bPoolEnabled = value; }
		}
		/// <summary>
		/// Pooling applies only when it is enabled globally, no local bind endpoint is given and a
		/// username is set, so the parameterless Connect never pools.
		/// </summary>
		protected bool UsePoolForConnection
		{
			get 
			{
				return 
					ConnectionPoolEnabled &&
					m_epBind == null && !
					string_net1.IsNullOrEmpty(m_strUsername);
			}
		}
		protected bool ConnectionReused
		{
			get
			{
				return m_gateStream != null && m_gateStream.Reused;
			}
		}
		/// <summary>
		/// Creates the pool on first access while pooling is enabled; it returns null if pooling
		/// was never enabled, and returns the existing pool even after pooling is turned off.
		/// </summary>
		private static ConnectionPool Pool
		{
			get
			{
				if (ConnectionPoolEnabled && m_pool == null)
				{
					m_pool = new ConnectionPool();
				}
				return m_pool;
			}

		}
		private string m_strDomain = null;
		private string m_strUsername = null;
		private string m_strPassword = null;
		private int m_iAppID = 0;
		private string m_strHostname = null;
		private int m_iPort = 0;
		private IPEndPoint m_epBind = null;
		private GateStream m_gateStream = null;
		protected readonly object oLock = new object();
		private byte[] m_arrReceive = new byte[m_arrReceiveLength];
		private Parser m_parser = null;

		//Connection timeout in milli seconds
		private int m_iConnectTimeout = 30*1000; 
		// True if connection is made asynchronous
		private bool m_bIsConnectAsync = false;
		// True while connecting, false if connection is connected or failed
		private bool m_bConnecting = false;
		private bool m_bConnectTimeout = false;
		/// <summary>
		/// Set by the read loop when a session or error reply arrives or when reading fails before
		/// a session exists; m_Connect waits on it.
		/// </summary>
		private ManualResetEvent m_evConnect = new ManualResetEvent(false);
		/// <summary>
		/// After login the mode is Connected, and it moves one way to WriteData on the first track
		/// point sent or to ReadData on a track point request.
		/// </summary>
		private enum ClientMode{NotSet, Connected, Error, Disconnected, ReadData, WriteData};
		private ClientMode m_clientMode = ClientMode.NotSet;
		/// <summary>
		/// Set when the connect attempt ends or the read loop fails after a session exists;
		/// m_Disconnect waits up to 5 seconds on it.
		/// </summary>
		private ManualResetEvent m_evDisconnect = new ManualResetEvent(false);

		private FRERR m_frerr = null;
		private FRSES m_frses = null;
		/// <summary>
		/// Keyed by lowercased username with the latest TrackPoint as value; m_listUsernames keeps
		/// names in their received case, and both are locked through this object.
		/// </summary>
		private ListDictionary m_listTrackPoints = new ListDictionary();
		private ListDictionary m_listUsernames = new ListDictionary();
		/// <summary>
		/// Lets m_Disconnect skip its wait when it is called from an Error handler, because the
		/// read callback sets m_evDisconnect only after the handler returns.
		/// </summary>
		private bool m_bOnErrorExecuting = false;
		private bool m_bDisconnectCalled = false;
		private bool m_bTrackPointAsync = false;
		private string m_strBuddyUsername = null;

		public WelmeRelClient(IPEndPoint epBind, string strHostname, int iHostPort)
		{
			m_epBind = epBind;
			m_strHostname = strHostname;
			m_iPort = iHostPort;
			m_parser = new Parser();
			// Incoming sentences are accepted without a checksum.
			m_parser.ChecksumMandatory = false;
		}
		public WelmeRelClient(string strHostname, int iPort)
			:this(null, strHostname, iPort)
		{
		}
		public WelmeRelClient()
			:this(null, "tracking-server.example", 30175)
		{
		}

		public int ConnectTimeout
		{
			set { m_iConnectTimeout = value; }
			get { return m_iConnectTimeout; }
		}

		public virtual void Connect(string strUsername, string strPassword)
		{
			Connect(null, strUsername, strPassword);
		}
		/// <summary>
		/// The app ID stays in the field and is also sent by later logins that use the other
		/// overloads.
		/// </summary>
		public virtual void Connect(string strDomain, string strUsername, string strPassword, int iAppID)
		{
			m_iAppID = iAppID;
			Connect(strDomain, strUsername, strPassword);
		}

		public virtual void Connect(string strDomain, string strUsername, string strPassword)
		{
			m_ConnectSetup(strDomain, strUsername, strPassword, false);
			m_Connect(null);
		}

		/// <summary>
		/// Opens a plain socket without logging in and uses a placeholder session, so that
		/// IsConnected is true and the mode is Connected without a server reply.
		/// </summary>
		public virtual void Connect()
		{
			if (!IsConnected)
			{
				try
				{
					m_ConnectSetup(null, null, null, false);
					m_ConnectTcpClient();
					m_frses = new FRSES("dummy");

					m_clientMode = ClientMode.Connected;
					OnConnected();
				}
				catch(Exception ex)
				{
					m_ClearSession();
					throw new GateConnectException("Could not connect to server", ex);
				}
			}
		}

		public virtual void ConnectAsync(string strUsername, string strPassword)
		{
			ConnectAsync(null, strUsername, strPassword);
		}
		/// <summary>
		/// Errors from an asynchronous connect reach the caller only through the Error event,
		/// because m_Connect rethrows only for synchronous calls.
		/// </summary>
		public virtual void ConnectAsync(string strDomain, string strUsername, string strPassword)
		{
			m_ConnectSetup(strDomain, strUsername, strPassword, true);
			ThreadPool.QueueUserWorkItem(new WaitCallback(m_Connect));
		}

		/// <summary>
		/// Throws when a session exists, then resets both events, the mode and the track point
		/// caches so each attempt starts from a clean state.
		/// </summary>
		private void m_ConnectSetup(string strDomain, string strUsername, string strPassword, bool bIsAsync)
		{
			if (IsConnected)
			{
				throw new System.InvalidOperationException("Client is already logged into server");
			}
			m_strDomain = strDomain;
			m_strUsername = strUsername;
			m_strPassword = strPassword;
			m_evConnect.Reset();
			m_evDisconnect.Reset();
			m_bIsConnectAsync = bIsAsync;
			m_bConnecting = true;
			m_bDisconnectCalled = false;
			m_clientMode = ClientMode.NotSet;

			using (Privitix.Threading.TimedLock.Lock(m_listTrackPoints, "m_ConnectSetup"))
			{
				m_listTrackPoints.Clear();
				m_listUsernames.Clear();
			}
		}

		/// <summary>
		/// Sends the login while holding oLock and waits for the reply outside it, because the read
		/// callback needs oLock to end its read and signal m_evConnect. Any failure clears the
		/// session, closes the stream unless Disconnect was called, and sets m_evDisconnect.
		/// </summary>
		private void m_Connect(object objState)
		{
			try
			{
				m_nlog.Info("Try connect {0}", this);
				bool bTryAgain = false;
				do
				{
					bool bConnecting = true;
					bool bSendLogin = false;

					using(Privitix.Threading.TimedLock.Lock(oLock, "m_Connect"))
					{
						// A Disconnect that ran before this lock was taken has cleared
						// m_bConnecting; the login is then skipped and the disconnect wait is
						// released.
						bConnecting = m_bConnecting;
						if(!bConnecting)
							m_evDisconnect.Set();
						else
						{
							FRLIN frlin = new FRLIN(m_strDomain, m_strUsername, m_strPassword, m_iAppID);
							byte[] arrData = frlin.ToByteArray();
							m_ConnectTcpClient();

							try
							{
								m_gateStream.Write(arrData, 0, arrData.Length);
							}
							catch(Exception)
							{
								// A write failure on a pooled stream is ignored; the wait then
								// times out or the read loop reports Disconnected, and the loop
								// retries.
								if (!m_gateStream.Reused)
								{
									throw;
								}
							}
							bSendLogin = true;
						}
					}
					if (bSendLogin)
					{
						// Returns false once m_iConnectTimeout milliseconds pass, 30000 by
						// default, without a session or error reply.
						bool bWait = m_evConnect.WaitOne(m_iConnectTimeout, false);
						if(!bWait)
						{
							if (m_gateStream.Reused)
							{
								m_nlog.Info("No response from server, will try next in pool or new socket");
								// Repeats the setup to reset the events and mode, then sets
								// Disconnected so the loop condition below retries.
								m_ConnectSetup(m_strDomain, m_strUsername, m_strPassword, m_bIsConnectAsync);
								m_clientMode = ClientMode.Disconnected;
							}
							else
							{
								throw new GateNoResponseException("No response from server. Timeout.");
							}
						}
						else
						{
							if (m_clientMode == ClientMode.Error)
							{
								throw new GateAuthenticationException(m_frerr.Message);
							}
							else if (m_clientMode == ClientMode.Disconnected)
							{
								if (m_gateStream.Reused)
								{
									m_nlog.Info("Socket from pool was bad, will try next in pool or new socket");
									m_ConnectSetup(m_strDomain, m_strUsername, m_strPassword, m_bIsConnectAsync);
									m_clientMode = ClientMode.Disconnected;
								}
								else
								{
									throw new GateDisconnectedException("Server disconnected");
								}
							}

							else if (m_clientMode == ClientMode.Connected)
							{
								m_bConnecting = false;
								OnConnected();
							}
							else
							{
								throw new System.InvalidOperationException(string.Format("Unknown connection state - {0}", m_clientMode));
							}
						}
					}
					// Retries only when the last stream came from the pool; for example, two dead
					// pooled streams are tried in turn before a new socket is opened, while a
					// failure on a new socket throws.
					bTryAgain = (m_clientMode == ClientMode.Disconnected && m_gateStream.Reused);
				} while (bTryAgain);
			}
			catch (Exception ex)
			{
				m_bConnecting = false;
				if (!m_bDisconnectCalled)
				{
					m_nlog.InfoException(ex.GetType().ToString(), ex);
					OnError(ex);
				}
				m_ClearSession();
				if (m_gateStream != null && !m_bDisconnectCalled)
					m_gateStream.Close();
				m_evDisconnect.Set();
				if (!m_bIsConnectAsync  && !m_bDisconnectCalled)
				{
					throw ex;
				}
			}
		}
		/// <summary>
		/// Takes pooled streams until one accepts BeginRead; pooled streams that fail are dropped
		/// and the next is tried, and errors on a new socket propagate.
		/// </summary>
		private void m_ConnectTcpClient()
		{
			bool bHasConnected = false;
			do 
			{
				m_gateStream = null;
				if (UsePoolForConnection)
				{
					m_gateStream = Pool.GetStream(this);
				}
				if (m_gateStream == null)
				{
					TcpClient tcpClient = null;
					NetworkStream stream = null;
					if (m_epBind != null)
					{
						tcpClient = new TcpClient(m_epBind);
					}
					else
					{
						tcpClient = new TcpClient();
					}
					tcpClient.Connect(m_strHostname, m_iPort);
					stream = tcpClient.GetStream();
					m_gateStream = new GateStream(stream, tcpClient);
				}
				try 
				{
					m_gateStream.BeginRead(m_arrReceive, 0, m_arrReceive.Length, new AsyncCallback(m_ReadCallback), null);
					bHasConnected = true;
				}
				catch (Exception)
				{
					if (!m_gateStream.Reused)
					{
						throw;
					}
				}
			} while (!bHasConnected);
		}

		public delegate void ConnectedHandle(WelmeRelClient client);
		public event ConnectedHandle Connected;
		protected virtual void OnConnected()
		{
			if (Connected != null)
				Connected(this);
		}
		/// <summary>
		/// True from the moment a session sentence is stored, or the placeholder from Connect(),
		/// until m_ClearSession runs.
		/// </summary>
		public virtual bool IsConnected
		{
			get
			{
				return (m_frses != null);
			}
		}

		public delegate void ErrorHandle(WelmeRelClient client, Exception ex);
		public event ErrorHandle Error;
		protected virtual void OnError(Exception ex)
		{
			m_bOnErrorExecuting = true;
			if (Error != null)
				Error(this, ex);
			m_bOnErrorExecuting = false;
		}

		/// <summary>
		/// Does nothing unless a connect is in progress or a session exists; the flag stops the
		/// connect and read paths from raising Error for the shutdown.
		/// </summary>
		public virtual void Disconnect()
		{
			if (m_bConnecting || IsConnected)
			{
				m_bDisconnectCalled = true;
				m_Disconnect(null);
			}
		}
		public virtual void DisconnectAsync()
		{
			if (m_bConnecting || IsConnected)
			{
				m_bDisconnectCalled = true;
				ThreadPool.QueueUserWorkItem(new WaitCallback(m_Disconnect));
			}
		}

		/// <summary>
		/// With pooling, the stream goes back to the pool still open and Disconnected is raised at
		/// once. Without pooling, closing the socket makes the pending read fail, and the read
		/// callback then clears the session, raises Disconnected and sets m_evDisconnect, which
		/// this method waits up to 5 seconds for.
		/// </summary>
		private void m_Disconnect(object obj)
		{
			using(Privitix.Threading.TimedLock.Lock(oLock, "m_Disconnect"))
			{
				m_bConnecting = false;
				if (m_gateStream != null)
				{
					m_gateStream.Flush();
					if (UsePoolForConnection)
					{
						Pool.StoreStream(this, m_gateStream);
						m_ClearSession();
						OnDisconnected();
					}
					else
					{
						m_gateStream.Close();
					}
				}
			}
			if (!UsePoolForConnection)
			{
				if (m_bOnErrorExecuting)
					return;
				if(!m_evDisconnect.WaitOne(5000, false))
					throw new System.InvalidOperationException("Could not disconnect");
			}
		}

		private void m_ClearSession()
		{
			m_frses = null;
			m_frerr = null;
			m_clientMode = ClientMode.Disconnected;
		}

		public delegate void DisconnectedHandle(WelmeRelClient client);
		public event DisconnectedHandle Disconnected;
		protected virtual void OnDisconnected()
		{
			if (Disconnected != null)
				Disconnected(this);
		}


		public virtual void SendTrackPoint(TrackPoint trackPoint)
		{
			m_bTrackPointAsync = false;
			m_SendTrackPoint(trackPoint, false);
		}
		public virtual void SendTrackPointAsync(TrackPoint trackPoint)
		{
			m_bTrackPointAsync = true;
			ThreadPool.QueueUserWorkItem(delegate(object o) { m_SendTrackPoint(o, true); }, trackPoint);
		}
		/// <summary>
		/// The first call in Connected mode sends the FRWDT header and switches to WriteData, so
		/// later calls send only the RMC sentence; the mode check rejects clients that are in
		/// ReadData mode or have no session.
		/// </summary>
		private void m_SendTrackPoint(object objTrackPoint, bool bAsync)
		{
			try
			{
				m_nlog.Info("TrackPoint {0}, Connection {1}", objTrackPoint, this);
				byte[] arrWrite = null;
				if (m_clientMode == ClientMode.Connected)
				{
					FRWDT frwdt = new FRWDT("NMEA");
					arrWrite = frwdt.ToByteArray();
					using (Privitix.Threading.TimedLock.Lock(oLock, "m_SendTrackPoint"))
					{
						m_gateStream.Write(arrWrite, 0, arrWrite.Length);
					}
					m_clientMode = ClientMode.WriteData;
				}
				m_CheckClientMode(ClientMode.WriteData);
				RMC rmc = new RMC((TrackPoint)objTrackPoint);
				arrWrite = rmc.ToByteArray();
				using (Privitix.Threading.TimedLock.Lock(oLock, "m_SendTrackPoint 2"))
				{
					m_gateStream.Write(arrWrite, 0, arrWrite.Length);
				}
				OnTrackPointSent((TrackPoint)objTrackPoint);
			}
			catch (Exception ex)
			{
				// Asynchronous failures are reported through the Error and then Disconnected
				// events, while synchronous callers get the exception.
				if (bAsync)
				{
					OnError(ex);
					OnDisconnected();
				}
				else
				{
					throw;
				}
			}
		}

		public delegate void TrackPointSentHandle(WelmeRelClient client, TrackPoint trackPoint);
		public event TrackPointSentHandle TrackPointSent;
		protected virtual void OnTrackPointSent(TrackPoint trackPoint)
		{
			if (TrackPointSent != null)
				TrackPointSent(this, trackPoint);
		}

		public virtual void RequestTrackPoints(string strUsername, double dblInterval)
		{
			m_strBuddyUsername = strUsername;
			m_RequestTrackPoints(strUsername, dblInterval);
		}
		public virtual void RequestBuddyListTrackPoints(double dblInterval)
		{
			// Passes the literal "_buddies" in the username position; the FRPOS replies carry each
			// user's own name.
			m_RequestTrackPoints("_buddies", dblInterval);
		}
		/// <summary>
		/// Allowed only in Connected mode and switches to ReadData, so one instance can make only
		/// one request per connection.
		/// </summary>
		private void m_RequestTrackPoints(string strUsername, double dblInterval)
		{
			m_nlog.Info("strUsername = {0}, dblInterval = {1}", strUsername, dblInterval);
			if (this.m_clientMode == ClientMode.WriteData)
			{
				throw new System.InvalidOperationException("Cannot send and receive data in same WelmeRelClient instance");
			}
			else if (this.m_clientMode == ClientMode.ReadData)
			{
				throw new System.InvalidOperationException("You must reconnect before a new request can be made");
			}
			else if (this.m_clientMode == ClientMode.Connected)
			{
				this.m_clientMode = ClientMode.ReadData;
				FRRDT frrdt = new FRRDT(strUsername, dblInterval);
				byte[] arrWrite = frrdt.ToByteArray();
				using (Privitix.Threading.TimedLock.Lock(oLock, "m_RequestTrackPoints"))
				{
					m_gateStream.Write(arrWrite, 0, arrWrite.Length);
				}
			}
			else
			{
				throw new System.InvalidOperationException("Client not connected to server");
			}

		}

		/// <summary>
		/// The lookup matches names regardless of case because keys are stored lowercased, and it
		/// returns null when no point has arrived for the name.
		/// </summary>
		public virtual TrackPoint GetLastTrackPoint(string strUsername)
		{
			TrackPoint tp = null;
			using(Privitix.Threading.TimedLock.Lock(m_listTrackPoints, "GetLastTrackPoint"))
			{
				tp = (TrackPoint)m_listTrackPoints[strUsername.ToLower()];
			}
			return tp;
		}
		public delegate void TrackPointReceivedHandle(WelmeRelClient client, TrackPoint trackPoint, string strUsername);
		public event TrackPointReceivedHandle TrackPointReceived;
		protected virtual void OnTrackPointReceived(TrackPoint trackPoint, string strUsername)
		{
			if (TrackPointReceived != null)
				TrackPointReceived(this, trackPoint, strUsername);
		}

		/// <summary>
		/// Returns a copy made under the lock, with names in the case they first arrived in.
		/// </summary>
		public virtual string[] ReceiveUsernameList
		{
			get
			{
				string[] arrUsernames = null;
				using(Privitix.Threading.TimedLock.Lock(m_listTrackPoints, "ReceiveUsernameList"))
				{
					arrUsernames = new string[m_listUsernames.Count];
					int i = 0;
					foreach(string strUsername in m_listUsernames.Keys)
					{
						arrUsernames[i++] = strUsername;
					}
				}
				return arrUsernames;
			}
		}


		/// <summary>
		/// Writes any sentence whatever the mode, as long as a session exists.
		/// </summary>
		protected virtual void SendCustomSentence(Sentence sentence)
		{
			if (!this.IsConnected)
				throw new GateConnectException("Client not connected to server");
			using (Privitix.Threading.TimedLock.Lock(oLock, "SendCustomSentence"))
			{
				byte[] arrWrite = sentence.ToByteArray();
				m_gateStream.Write(arrWrite, 0, arrWrite.Length);
			}
		}
		/// <summary>
		/// Does nothing by default; it is called for sentences received in Connected mode and for
		/// unrecognised sentences in ReadData mode.
		/// </summary>
		protected virtual void OnCustomNmeaDataReceived(Sentence sentence)
		{
		}

		/// <summary>
		/// Connected, ReadData and WriteData all require a session, and ReadData and WriteData also
		/// require the current mode to match exactly.
		/// </summary>
		private void m_CheckClientMode(WelmeRelClient.ClientMode modeExpected)
		{
			if ( modeExpected == ClientMode.Connected
				|| modeExpected == ClientMode.ReadData
				|| modeExpected == ClientMode.WriteData)
			{
				if (!IsConnected)
					throw new System.InvalidOperationException("Client is not connected to server");
			}

			if (modeExpected == ClientMode.ReadData)
			{
				if (m_clientMode != ClientMode.ReadData)
					throw new System.InvalidOperationException("Cannot send and receive data in same WelmeRelClient instance");
			}
			if (modeExpected == WelmeRelClient.ClientMode.WriteData)
			{
				if (m_clientMode != ClientMode.WriteData)
					throw new System.InvalidOperationException("Cannot send and receive data in same WelmeRelClient instance");
			}

		}

		/// <summary>
		/// Gives "bob@host" on port 30175 and "bob@host:1234" on any other port.
		/// </summary>
		public override string ToString()
		{
			if (m_strUsername != null && m_strHostname != null)
				return m_strUsername + "@" + m_strHostname + (m_iPort != 30175 ? ":" + m_iPort : "");
			else
				if (m_strUsername != null)
				return m_strUsername + "@WelmeRelClient";
			else
				return base.ToString();
		}

		public virtual string Username
		{
			get { return m_strUsername; }
		}
		internal string Password
		{
			get { return m_strPassword; }
		}
		public string Hostname
		{
			get { return m_strHostname; }
		}
		public int Port
		{
			get { return m_iPort; }
		}



		/// <summary>
		/// Ends the read under oLock and treats zero bytes as the server closing the socket. The
		/// parser keeps partial sentences between reads, and the next read starts only after every
		/// complete sentence has been handled. A failure after login clears the session and raises
		/// Disconnected, and a failure during login marks Disconnected and wakes m_Connect.
		/// </summary>
		private void m_ReadCallback(IAsyncResult asyncResult)
		{
			try 
			{
				int iLength = 0;
				using(Privitix.Threading.TimedLock.Lock(oLock, "m_ReadCallback"))
				{
					iLength = m_gateStream.EndRead(asyncResult);
				}

				if (iLength == 0)
				{
					throw new System.ObjectDisposedException("Server closed connection " + m_strHostname);
				}

				m_parser.Write(m_arrReceive, 0, iLength);
				Sentence sentence = null;
				while((sentence = m_parser.NextSentence()) != null)
				{
					m_ProcessSentence(sentence);
				}
				using(Privitix.Threading.TimedLock.Lock(oLock, "m_ReadCallback 2"))
				{
					m_gateStream.BeginRead(m_arrReceive, 0, m_arrReceive.Length, new AsyncCallback(m_ReadCallback), null);
				}
			} 
			catch (Exception ex) 
			{
				if (IsConnected)
				{
					if (!m_bDisconnectCalled)
					{
						m_nlog.InfoException(ex.GetType().ToString(), ex);
						OnError(ex);
					}
					m_ClearSession();
					OnDisconnected();
					m_evDisconnect.Set();
				}
				else
				{
					m_clientMode = ClientMode.Disconnected;
					m_evConnect.Set();
				}
			}

		}
		/// <summary>
		/// Before a session exists, only session and error sentences are acted on and all others
		/// are dropped.
		/// </summary>
		private void m_ProcessSentence(Sentence sentence)
		{
			if (!IsConnected)
			{
				if (FRSES.IsFRSES(sentence))
				{
					m_frses = new FRSES(sentence);
					// The stream keeps only its first session, so a pooled stream holds the
					// session from its original login.
					m_gateStream.FRSES = m_frses;
					m_clientMode = ClientMode.Connected;
					m_evConnect.Set();
				}
				else if (FRERR.IsFRERR(sentence))
				{
					m_frerr = new FRERR(sentence);
					m_clientMode = ClientMode.Error;
					m_evConnect.Set();
				}
			}
			else 
			{
				if (m_clientMode == ClientMode.Connected)
				{
					OnCustomNmeaDataReceived(sentence);
				}
				else if (m_clientMode == ClientMode.ReadData)
				{
					TrackPoint tp = null;
					string strUsername = null;
					if (RMC.IsRMC(sentence))
					{
						RMC rmc = new RMC(sentence);
						tp = new TrackPoint(rmc.Position, rmc.Velocity, rmc.UTC);
						// RMC carries no username, so the point is filed under the name last
						// passed to RequestTrackPoints.
						strUsername = m_strBuddyUsername;
					}
					else if (FRPOS.IsFRPOS(sentence))
					{
						FRPOS frpos = new FRPOS(sentence);
						tp = new TrackPoint(frpos.Position, frpos.Velocity, frpos.UTC);
						strUsername = frpos.Username;
					}
					else
					{
						OnCustomNmeaDataReceived(sentence);
					}
					if (tp != null)
					{
						using (Privitix.Threading.TimedLock.Lock(m_listTrackPoints, "m_listTrackPoints"))
						{
							string strKey = strUsername.ToLower();
							// Removes first because ListDictionary.Add throws on a duplicate key,
							// so each user keeps only the newest point.
							m_listTrackPoints.Remove(strKey);
							m_listTrackPoints.Add(strKey, tp);
							// The name list uses the received case, so "Bob" and "bob" each get an
							// entry while sharing one cached track point.
							if (!m_listUsernames.Contains(strUsername))
								m_listUsernames.Add(strUsername, null);
						}
						OnTrackPointReceived(tp, strUsername);
						m_nlog.Info("TrackPoint received {0}, {1}", this, tp);
					}
				}
			}
		}
	}
}
