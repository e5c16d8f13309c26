/*
 * Keeps a command-mode connection open to the relay server for an SMS proxy, optionally asks to be
 * registered for outgoing SMS, and turns server requests into MessageFromServer events. Connect
 * logs in through the wrapped WelmeRelClientCmd, sends a SupportsProxyMessage and waits on the
 * shared reset event for the answer, then starts a ping timer that calls ExecuteCommand
 * periodically. ExecuteCommand sends one command at a time under a lock. Each reply arrives
 * through m_cmd_RetFromServer, which stores the result and error fields and then signals the event
 * that the waiting thread blocks on. Errors and timeouts go through m_DisconnectAndRetry, which in
 * fire-and-forget mode schedules a one-shot reconnect timer.
 */
using System;
using Privitix.Nmea.Command;
using Privitix.Nmea;
using WelmeRel.Client;
using System.Threading;

namespace WelmeRel.Client
{
	public class SmsProxyClient
	{
		static private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public delegate void ConnectedHandle(SmsProxyClient conn);
		public delegate void DisconnectedHandle(SmsProxyClient conn);
		public delegate void MessageFromServerHandle(SmsProxyClient conn, ProxyMessageCmdBuilder proxyMessage);
		public delegate void ConnectionErrorHandle(SmsProxyClient conn, Exception ex);

		public event ConnectedHandle Connected;
		public event DisconnectedHandle Disconnected;
		public event MessageFromServerHandle MessageFromServer;
		public event ConnectionErrorHandle ConnectionError;

		/// <summary>
		/// Milliseconds to wait for a reply, both in Connect and in ExecuteCommand; 30 * 1000 is 30
		/// seconds.
		/// </summary>
		private const int SERVER_RESPONSE_TIMEOUT = 30 * 1000;
		/// <summary>
		/// Delay in milliseconds before a fire-and-forget reconnect, one minute by default. It is
		/// read only when the next reconnect timer is created.
		/// </summary>
		private int m_iRetryConnectDelay = 60 * 1000;
		/// <summary>
		/// Ping period in milliseconds, three minutes by default. It is read only when Connect
		/// creates the ping timer, so a new value takes effect on the next connect.
		/// </summary>
		private int m_iPingInterval = 3 * 60 * 1000;
		/// <summary>
		/// Command name that marks a server request as a proxied message; m_cmdFromServer ignores
		/// any other incoming command.
		/// </summary>
		private readonly string _PROXYMESSAGECMD = "_ProxyMessage";

		// REFERENCES
		WelmeRelClientCmd m_ggClient = null;

		// DATA
		private AutoResetEvent m_evRetFromServer = new AutoResetEvent(false);
		/// <summary>
		/// Serialises ExecuteCommand, so only one command at a time waits on m_evRetFromServer and
		/// reads the shared reply fields.
		/// </summary>
		private readonly object m_cmdLock = new object();
		private GenericCmd m_retFromServer = null;
		/// <summary>
		/// Set by m_cmd_RetFromServer before it signals; a non-null value makes ExecuteCommand
		/// throw GateCommandException.
		/// </summary>
		private FRERR m_errFromServer = null;
		private string m_strServerAddress;
		private int m_iPort;
		private string m_strUsername;
		private string m_strPassword;
		/// <summary>
		/// Remembered so that reconnects from the timer and from ExecuteCommand repeat the same
		/// outgoing-SMS request.
		/// </summary>
		bool m_bAcceptOutgoingSMS = false;
		/// <summary>
		/// True only after the server answered SupportsProxyMessage in time and without an error.
		/// </summary>
		bool m_bAcceptedAsSmsProxy = false;
		/// <summary>
		/// When true, connection failures schedule a reconnect instead of throwing.
		/// </summary>
		bool m_bFireAndForget = false;

		System.Threading.Timer m_timerReconnect = null;
		System.Threading.Timer m_timerPing = null;

		public SmsProxyClient(string strServerAddress, int iPort, string strUsername, string strPassword, bool bFireAndForget)
		{
			m_strServerAddress = strServerAddress;
			m_iPort = iPort;
			m_strUsername = strUsername;
			m_strPassword = strPassword;
			m_bFireAndForget = bFireAndForget;

			// The event hooks are wired once here, so the same inner client and handlers are
			// reused across reconnects.
			m_ggClient = new WelmeRelClientCmd(m_strServerAddress, m_iPort);
			m_ggClient.Error += new WelmeRelClient.ErrorHandle(m_cmd_Error);
			m_ggClient.Disconnected += new WelmeRelClient.DisconnectedHandle(m_cmd_Disconnected);
			m_ggClient.CmdFromServer += new WelmeRelClientCmd.CmdFromServerHandle(m_cmdFromServer);
			m_ggClient.RetFromServer += new WelmeRelClientCmd.RetFromServerHandle(m_cmd_RetFromServer);
		}

		/// <summary>
		/// Connects the to server.
		/// </summary>
		/// <param name="bAcceptOutgoingSMS">if set to <c>true</c> try to setup communication for outgoing SMSes</param>
		public void Connect(bool bAcceptOutgoingSMS)
		{
			try
			{
				// Returns early when already connected, which lets ExecuteCommand call Connect
				// before every command.
				if (IsConnected)
					return;

				m_nlog.Info("Connecting...");

				m_bAcceptOutgoingSMS = bAcceptOutgoingSMS;
				// Cleared on every attempt so that an earlier acceptance does not survive a
				// reconnect.
				m_bAcceptedAsSmsProxy = false;

				m_ggClient.Connect(m_strUsername, m_strPassword);

				if (bAcceptOutgoingSMS)
				{
					SupportsProxyMessage cmd = new SupportsProxyMessage("sms");
					// Queued on the thread pool. The answer comes back on another thread through
					// m_cmd_RetFromServer, which sets the event waited on below.
					m_ggClient.CmdToServerAsync(cmd);

					bool bTimeout = !m_evRetFromServer.WaitOne(SERVER_RESPONSE_TIMEOUT, false);
					// On timeout the connection still goes ahead, but AcceptedAsSmsProxy stays
					// false.
					if (!bTimeout)
					{
						if (m_errFromServer != null)
						{
							m_nlog.Error("Server does not support outgoing SMS");
						}
						else
						{
							m_bAcceptedAsSmsProxy = true;
						}
					}
				}

				OnConnected();

				// Fires first after one interval and then every interval; with the default 180000
				// ms that is every three minutes.
				m_timerPing = new System.Threading.Timer(new System.Threading.TimerCallback(m_KeepAlive), null, m_iPingInterval, m_iPingInterval);
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException("Failed to connect to " + m_strServerAddress, ex);

				// In fire-and-forget mode the exception is swallowed and a reconnect is scheduled;
				// otherwise the caller gets a GateConnectException wrapping the cause.
				if (m_bFireAndForget)
					m_DisconnectAndRetry();
				else
					throw new GateConnectException("Failed to connect to server", ex);
			}
		}

		/// <summary>
		/// If connected, stops the ping timer and drops the inner connection. In fire-and-forget
		/// mode it then replaces any pending reconnect timer with a new one-shot timer (period -1)
		/// that fires after RetryConnectDelay.
		/// </summary>
		private void m_DisconnectAndRetry()
		{
			if (this.IsConnected)
			{
				if (m_timerPing != null)
				{
					m_timerPing.Dispose();
					m_timerPing = null;
				}
				m_ggClient.Disconnect();
			}

			if (m_bFireAndForget)
			{
				if (m_timerReconnect != null)
				{
					m_timerReconnect.Dispose();
				}
				m_timerReconnect = new System.Threading.Timer(new System.Threading.TimerCallback(m_Reconnect), null, m_iRetryConnectDelay, -1); 
			}
		}

		/// <summary>
		/// Ping timer callback on a thread-pool thread. It goes through ExecuteCommand, so it
		/// shares the command lock and, on timeout, the disconnect-and-retry path; failures are
		/// only logged.
		/// </summary>
		private void m_KeepAlive(Object o)
		{
			try
			{
				Ping p = new Ping();
				ExecuteCommand(p);
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException("Failed sending _Ping", ex);
			}
		}

		private void m_Reconnect(Object o)
		{
			// Skips the reconnect when Disconnect has cleared the timer field before this callback
			// ran.
			if (m_timerReconnect != null)
				Connect(m_bAcceptOutgoingSMS);
		}

		/// <summary>
		/// Disconnects from server
		/// </summary>
		public void Disconnect()
		{
			// Unlike m_DisconnectAndRetry, this also disposes and clears the reconnect timer, so
			// no reconnect follows an explicit disconnect.
			if (IsConnected)
			{
				if (m_timerPing != null)
				{
					m_timerPing.Dispose();
					m_timerPing = null;
				}
				m_ggClient.Disconnect();
			}

			if (m_timerReconnect != null)
			{
				m_timerReconnect.Dispose();
				m_timerReconnect = null;
			}
		}

		public bool IsConnected
		{
			get { return m_ggClient.IsConnected; }
		}

		void m_cmd_Disconnected(WelmeRelClient client)
		{
			// Exceptions from Disconnected subscribers are logged here so that they do not
			// propagate into the inner client.
			try
			{
				OnDisconnected();
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(string.Format("Error OnDisconnect Client = {0}", client), ex);
			}
		}

		public int RetryConnectDelay
		{
			set { m_iRetryConnectDelay = value; }
			get { return m_iRetryConnectDelay; }
		}

		public int PingInterval
		{
			set { m_iPingInterval = value; }
			get { return m_iPingInterval; }
		}

		public bool AcceptedAsSmsProxy
		{
			get { return m_bAcceptedAsSmsProxy; }
		}

		/// <summary>
		/// Executes a FRCMD on the server
		/// </summary>
		/// <param name="cmdToSend">The FRCMD to send to the server</param>
		public void ExecuteCommand(FRCMD cmdToSend)
		{
			if (cmdToSend == null)
				throw new ArgumentException("Argument cannot be null");

			lock (m_cmdLock)
			{
				// Reconnects if needed, using the outgoing-SMS choice from the last Connect; when
				// already connected it returns at once.
				Connect(m_bAcceptOutgoingSMS);

				// Needed because a failed Connect does not throw in fire-and-forget mode.
				if (!this.IsConnected)
					throw new GateConnectException("Client not connected");
				// Clears any stale signal so that the wait below matches this command's reply.
				m_evRetFromServer.Reset();
				m_ggClient.CmdToServerAsync(cmdToSend);

				bool bTimeout = !m_evRetFromServer.WaitOne(SERVER_RESPONSE_TIMEOUT, false);
				if (bTimeout)
				{
					// A timeout drops the connection, and in fire-and-forget mode schedules a
					// reconnect, before the failure is reported.
					m_DisconnectAndRetry();
					throw new GateConnectException("Response from server timed out");
				}

				if (m_errFromServer != null)
				{
					throw new GateCommandException(m_errFromServer.Code, m_errFromServer.Message);
				}
			}
		}

		/// <summary>
		/// Only _ProxyMessage is acted on. It is raised as MessageFromServer, then an FRRET
		/// carrying the handler's exception, or null, is sent back, so the server learns whether
		/// delivery worked.
		/// </summary>
		private void m_cmdFromServer(WelmeRelClient client, GenericCmd cmdFromServer)
		{
			try
			{
				if (cmdFromServer.Command == _PROXYMESSAGECMD)
				{
					Exception thrownException = null;

					// Catch the Error if one
					try
					{
						OnMessageFromServer(new ProxyMessageCmdBuilder(cmdFromServer));
					}
					catch (Exception ex)
					{
						m_nlog.ErrorException(ex.GetType().ToString(), ex);
						thrownException = ex;
					}

					// Here we build the return command
					FRRET proxyMessageResult = new FRRET(_PROXYMESSAGECMD, thrownException);
					
					m_ggClient.RetToServer(proxyMessageResult, null);
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException("Failed to deliver SMS", ex);
			}
		}

		void m_cmd_RetFromServer(WelmeRelClient client, GenericCmd retFromServer, FRERR errFromServer)
		{
			m_nlog.Error("Error from server: {0}", errFromServer);

			// Both fields are stored before Set, so the thread woken in Connect or ExecuteCommand
			// reads this reply's values.
			m_retFromServer = retFromServer;
			m_errFromServer = errFromServer;
			m_evRetFromServer.Set();
		}

		void m_cmd_Error(WelmeRelClient client, Exception ex)
		{
			OnConnectionError(ex);
		}

		virtual protected void OnConnected()
		{
			if (Connected != null) Connected(this);
		}

		virtual protected void OnDisconnected()
		{
			if (Disconnected != null) Disconnected(this);
		}

		virtual protected void OnMessageFromServer(ProxyMessageCmdBuilder msg)
		{
			if (MessageFromServer != null) MessageFromServer(this, msg);
		}

		virtual protected void OnConnectionError(Exception ex)
		{
			if (ConnectionError != null) ConnectionError(this, ex);

			// Every connection error from the inner client ends here: subscribers are told first,
			// then the connection is torn down and, in fire-and-forget mode, retried.
			m_DisconnectAndRetry();
		}

		/// <summary>
		/// Function for testing server connection
		/// </summary>
		/// <param name="strServerAddress">The Server address</param>
		/// <param name="iPort">Port number</param>
		/// <param name="strUsername">User name</param>
		/// <param name="strPassword">User password</param>
		/// <returns>Test result</returns>
		static public bool TestServerConnection(string strServerAddress, int iPort, string strUsername, string strPassword)
		{
			bool bReturn = false;

			try
			{
				// Create the client
				SmsProxyClient cliRemote = new SmsProxyClient(strServerAddress, iPort, strUsername, strPassword, false);

				cliRemote.Connect(true);

				// True only if the server accepted the SMS proxy request; a successful login alone
				// returns false.
				bReturn = cliRemote.AcceptedAsSmsProxy;

				// At this point Disconnect to server
				cliRemote.Disconnect();
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
			}

			return bReturn;
		}
	}
}
