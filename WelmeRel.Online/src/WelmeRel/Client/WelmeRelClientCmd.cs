/*
 * Runs the command protocol over the base client's NMEA sentence stream. m_SendCommand splits
 * outgoing commands into sentences and sends them under the base class lock. Incoming sentences
 * are either a server version record or go to a CmdParser, whose results are sorted into replies
 * ($FRRET, or parsed FRERR errors), raised as RetFromServer, and server requests ($FRCMD), raised
 * as CmdFromServer. CmdToServer builds a blocking call on top of this by hooking the reply, error
 * and disconnect events for the length of one send. The base class track-point members are
 * disabled in this mode.
 */
using System;
using System.Net.Sockets;
using System.Net;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using System.Threading;
using Privitix.Collections;
using Privitix.Threading;

namespace WelmeRel.Client
{
	public class WelmeRelClientCmd : WelmeRelClient
	{
		public delegate void RetFromServerHandle(WelmeRelClient client, GenericCmd retFromServer, FRERR errFromServer);
		public delegate void CmdFromServerHandle(WelmeRelClient client, GenericCmd cmdFromServer);

		static private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		private FRVER m_verServer = null;
		private CmdParser m_cmdParser = new CmdParser();
		/// <summary>
		/// Device name sent in the version sentence at login; the constructor that takes a device
		/// name replaces it only when that argument is not null.
		/// </summary>
		private string m_strDeviceName = "WelmeRel Client SDK 2.0";

		public WelmeRelClientCmd() : base()
		{
			m_init();
		}

		public WelmeRelClientCmd(string strHostname, int iPort) : base(strHostname, iPort)
		{
			m_init();
		}

		public WelmeRelClientCmd(IPEndPoint epBind, string strHostname, int iPort) : base(epBind, strHostname, iPort)
		{
			m_init();
		}

		public WelmeRelClientCmd(string strHostname, int iPort, string strDeviceName)
			: base(strHostname, iPort)
		{
			if (strDeviceName != null)
				m_strDeviceName = strDeviceName;
			m_init();
		}

		/// <summary>
		/// Every constructor calls this, so the parser is hooked exactly once per instance.
		/// </summary>
		private void m_init()
		{
			m_cmdParser.GenericCmdFound += new CmdParser.GenericCmdFoundHandle(m_cmdParser_GenericCmdFound);
			m_cmdParser.ErrorFound += new CmdParser.ErrorFoundHandle(m_cmdParser_ErrorFound);
		}

		override protected void OnConnected()
		{
			// The version sentence goes out only for a logged-in user on a connection the base
			// does not report as reused.
			if (!String.IsNullOrEmpty(this.Username) &&
				!this.ConnectionReused)
			{
				FRVER ver = new FRVER(new Version(1, 1), m_strDeviceName);
				SendCustomSentence(ver.ToSentence());
			}
			// Reset before base.OnConnected, so subscribers of Connected already see a parser free
			// of earlier input.
			m_cmdParser.Reset();
			base.OnConnected();
		}

		public string ServerName
		{
			// Null until the server has sent a version sentence.
			get { return (m_verServer != null ? m_verServer.ApplicationName : null); }
		}

		public event RetFromServerHandle RetFromServer = null;
		public event CmdFromServerHandle CmdFromServer = null;

		virtual protected void OnRetFromServer(GenericCmd retFromServer, FRERR errFromServer)
		{
			if (RetFromServer != null)
				RetFromServer(this, retFromServer, errFromServer);
		}

		virtual protected void OnCmdFromServer(GenericCmd cmdFromServer)
		{
			if (CmdFromServer != null)
				CmdFromServer(this, cmdFromServer);
		}

		/// <summary>
		/// Send command to the server but does not return anything
		/// </summary>
		/// <param name="cmdToSend"></param>
		public void CmdToServerAsync(FRCMD cmdToSend)
		{
			// Returns at once and sends on a thread-pool thread; any reply arrives later through
			// RetFromServer, which the caller must be subscribed to.
			ThreadPool.QueueUserWorkItem(new WaitCallback(m_SendCommand), cmdToSend);
		}

		/// <summary>
		/// Sends a command to the server and waits for a return value or a timeout (throws exception).
		/// If the command sent to the server has a FRERR response it will throw 
		/// an exception upon a FRERR response. Otherwise it will return the FRRET that 
		/// where send with the command.
		/// </summary>
		/// <param name="cmdToServer">The command to send</param>
		/// <returns>Either a FRRET response or a custom FRRET</returns>
		public GenericCmd CmdToServer(FRCMD cmdToServer)
		{
			// The local handlers below store the outcome in these variables and set evWait;
			// whichever of reply, error or disconnect comes first ends the wait.
			AutoResetEvent evWait = new AutoResetEvent(false);
			GenericCmd retServer = null;
			FRERR errServer = null;
			Exception exServer = null;
			bool bDisconnected = false;

			RetFromServerHandle hkRetFromServer = delegate(WelmeRelClient client, GenericCmd cmd, FRERR err)
			{
					retServer = cmd;
					errServer = err;
					evWait.Set();
			};

			ErrorHandle hkError = delegate(WelmeRelClient client, Exception ex)
			{
					exServer = ex;
					// An Error raised with a null exception still counts as a failure.
					if (exServer == null)
						exServer = new Exception("Unknown server error. Server disconnected.");
					evWait.Set();
			};

			DisconnectedHandle hkDisconnected = delegate(WelmeRelClient client)
			{
					bDisconnected = true;
					evWait.Set();
			};

			try
			{
				// Attached before sending so that a fast reply is not missed; the finally block
				// removes them so that they do not outlive the call.
				RetFromServer += hkRetFromServer;
				Error += hkError;
				Disconnected += hkDisconnected;

				// Sent on the calling thread. If sending fails, m_SendCommand raises Error and
				// Disconnected, which wake the wait at once.
				m_SendCommand(cmdToServer);

				// Waits at most the base class ConnectTimeout.
				if (evWait.WaitOne(ConnectTimeout, false) == false)
					throw new GateNoResponseException("No response from server");

				// Checked in this order: disconnect or error, then FRERR, then the reply.
				if (bDisconnected || exServer != null)
					throw new GateDisconnectedException("Client was disconnected from server", exServer);

				if (errServer != null)
					throw new GateCommandException(errServer.Code, errServer.Message);

				if (retServer != null)
					return retServer;
				else
					throw new InvalidOperationException("Internal error in WelmeRelClientCmd. Please check log file for more info.");
			}
			finally
			{
				RetFromServer -= hkRetFromServer;
				Error -= hkError;
				Disconnected -= hkDisconnected;
			}
		}

		/// <summary>
		/// Send an FRRET or a FRERR back to the server in response to a FRCMD from the server
		/// </summary>
		/// <param name="retToSend">Set to send a valid response to the server</param>
		/// <param name="errToSend">Set to send an error to the server</param>
		public void RetToServer(FRRET retToSend, FRERR errToSend)
		{
			// Exactly one of the two arguments must be given.
			if (retToSend == null && errToSend == null)
				throw new InvalidOperationException("Both arguments cannot be null");

			if (retToSend != null && errToSend != null)
				throw new InvalidOperationException("Both arguments cannot be set");

			// Cast to object so that m_SendCommand can tell the two kinds apart by type.
			m_SendCommand(retToSend != null ? (object)retToSend : (object)errToSend);
		}

		/// <summary>
		/// Accepts a CmdBase, which may span several sentences, or an FRERR, which is one sentence;
		/// any other object sends nothing. Holding the base lock keeps the sentences of concurrent
		/// sends from interleaving.
		/// </summary>
		private void m_SendCommand(object oToSend)
		{
			try
			{
				m_nlog.Info("oToSend {0}, Connection {1}", oToSend, this);

				CmdBase cmd = oToSend as CmdBase;
				FRERR err = oToSend as FRERR;

                using (TimedLock lk = TimedLock.Lock(oLock, "m_SendCommand"))
                {
                    // SEND
                    if (cmd != null)
                    {
                        Sentence sentToSend = null;
                        int iIndex = 0;
                        // ToSentence is called with 0, 1, 2 and so on until it returns null. A
                        // three-sentence command is sent as indexes 0 to 2, and the fourth call
                        // ends the loop.
                        while ((sentToSend = cmd.ToSentence(iIndex++)) != null)
                            SendCustomSentence(sentToSend);
                    }
                    else if (err != null)
                    {
                        SendCustomSentence(err.ToSentence());
                    }
                }
			}
			catch (Exception ex)
			{
				// Log error and assume disconnect
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				// A send failure is treated as a lost connection: Error and then Disconnected are
				// raised, which also wakes any CmdToServer wait.
				OnError(ex);
				OnDisconnected();
			}
		}

		protected override void OnCustomNmeaDataReceived(Sentence sentence)
		{
			if (sentence == null)
				return;

			// Version sentences only update ServerName; everything else goes to the parser, which
			// reports commands and errors through the two handlers below.
			if (FRVER.IsFRVER(sentence))
			{
				// Version control
				m_verServer = new FRVER(sentence);
			}
			else
			{
				// Must be a command
				m_cmdParser.WriteSentence(sentence);
			}
		}

		void m_cmdParser_ErrorFound(CmdParser parser, FRERR err)
		{
			// A parsed error is passed on as a reply with no command, which makes a waiting
			// CmdToServer throw GateCommandException.
			OnRetFromServer(null, err);
		}

		void m_cmdParser_GenericCmdFound(CmdParser parser, GenericCmd cmd)
		{
			// $FRRET is a reply to one of our commands and $FRCMD is a request from the server;
			// anything else is only logged.
			if (cmd.NmeaCmd == "$FRRET")
			{
				OnRetFromServer(cmd, null);
			}
			else if (cmd.NmeaCmd == "$FRCMD")
			{
				OnCmdFromServer(cmd);
			}
			else
			{
				m_nlog.Error("Unknown data from server {0}", cmd);
			}
		}

		/// <summary>
		/// This member and the track-point members below either throw InvalidOperationException or,
		/// for the received and sent notifications, do nothing, so this client cannot be used for
		/// track data.
		/// </summary>
		public sealed override Privitix.Geo.TrackPoint GetLastTrackPoint(string strUsername)
		{
			throw new InvalidOperationException("This method cannot be used in command mode");
		}

		sealed override protected void OnTrackPointReceived(Privitix.Geo.TrackPoint trackPoint, string strUsername)
		{
		}

		sealed override protected void OnTrackPointSent(Privitix.Geo.TrackPoint trackPoint)
		{
		}

		public sealed override string[] ReceiveUsernameList
		{
			get { throw new InvalidOperationException("This method cannot be used in command mode"); }
		}

		public sealed override void RequestBuddyListTrackPoints(double dblInterval)
		{
			throw new InvalidOperationException("This method cannot be used in command mode");
		}

		public sealed override void RequestTrackPoints(string strUsername, double dblInterval)
		{
			throw new InvalidOperationException("This method cannot be used in command mode");
		}

		public sealed override void SendTrackPoint(Privitix.Geo.TrackPoint trackPoint)
		{
			throw new InvalidOperationException("This method cannot be used in command mode");
		}

		public override void SendTrackPointAsync(Privitix.Geo.TrackPoint trackPoint)
		{
			throw new InvalidOperationException("This method cannot be used in command mode");
		}
	}
}
