/*
 * Accepts device TCP connections in a self-renewing asynchronous accept loop, builds each through
 * the subclass's CreateTcpConnection and starts it. It also opens outgoing connections to a
 * device's static IP and lets a new connection take over a pooled one with the same ID.
 */
using System;
using System.Net;
using System.Net.Sockets;

using WelmeRel.Online.Directory;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Directory;
using WelmeRel.Online;
using Privitix.Profiling;

namespace WelmeRel.Online.Net.Tcp
{
	public abstract class TcpNmeaListener : NmeaListener
	{
		private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		//members
		private System.Net.Sockets.TcpListener	m_tcpListener = null;

		/// <summary>
		/// Counts accepted sockets for the log only; incremented on the accept callback thread.
		/// </summary>
		private int				m_uiAcceptCount = 0;

		protected override void OnStart()
		{
			m_nlog.Info("ipAddress = {0}, Port = {1}, class: {2}", ServerAddress, ServerPort, GetType());
			m_tcpListener = new TcpListener(ServerAddress, ServerPort);

			m_tcpListener.Start();
			// One accept is pending at a time; m_Listen begins the next after handling the current
			// socket.
			m_tcpListener.BeginAcceptSocket(new AsyncCallback(m_Listen),null);
		}

		
		protected override void OnStop()
		{
			m_tcpListener.Stop();
		}

        protected abstract TcpConnection CreateTcpConnection(Socket socket);
		
		public override string Transport
		{
			get
			{
				return "tcp";
			}
		}

		/// <summary>
		/// Returns true only when a connection with strID exists, is pooled and took over connNew's
		/// socket; otherwise false.
		/// </summary>
		public virtual bool UsePooledConnection(TcpConnection connNew, byte[] arrData, string strID)
		{
			TcpConnection		conn = FindConnection(strID) as TcpConnection;
			

			if (conn != null)
			{
				if (conn.PoolConnection && conn.RestartPooledConnection(connNew, arrData))
				{
					m_nlog.Info("Replaced by pooled connection {0}", conn);
				}
				else
				{
					conn = null;
				}
			}

			return conn != null;
		}

		/// <summary>
		/// Returns the base's connection when there is one. Otherwise, for a device with a static
		/// IP, connects synchronously and marks the connection Outgoing before StartConnection and
		/// Start, so Start defers its first read until a Session exists; the device is logged in
		/// between. Returns null with no static IP or no IPv4 address.
		/// </summary>
		public override NmeaConnection GetOutgoingConnection(Device devTarget, Privitix.Directory.User userSender)
		{
			NmeaConnection				connection = base.GetOutgoingConnection (devTarget, userSender);
			string						strIP;
			int							iPort;
			System.Net.IPAddress		ipAddress;
			TcpClient					tcpClient;

			if (connection == null)
			{
				
				strIP = devTarget.StaticIP;
				iPort = devTarget.StaticPort;
				
				if (!string.IsNullOrEmpty(strIP))
				{
					m_nlog.Info("Create outgoing TCP connection to {0}:{1}", strIP, iPort);
					ipAddress = GetHostAddress(strIP);
					if (ipAddress == null)
					{
						m_nlog.Error("Could not get IPv4 address for device ID {0} (TCP).", devTarget.ID);
					}
					else
					{

						tcpClient = new TcpClient();

						try
						{
							tcpClient.Connect(ipAddress, iPort);
						}
						catch (Exception ex)
						{
							// Connect failures are recorded with the owner and target, then
							// rethrown to the caller.
							ProfilerManager.ProfileError(string.Format("{0} for username {1} connecting to {2}:{3}", ex.Message, devTarget.DeviceOwner, ipAddress, iPort));
							throw;
						}

						connection = CreateTcpConnection(tcpClient.Client);
						connection.Outgoing = true;
						this.StartConnection(connection);

						connection.Login(devTarget);
						connection.Start();
					}
				}
			}
			
			return connection;
		}

		/// <summary>
		/// Ends the accept, starts a connection for the socket and re-arms the accept. A
		/// SocketException from EndAcceptSocket skips the socket but still re-arms, and errors
		/// building the connection are logged without stopping the loop. An ObjectDisposedException
		/// ends the loop with an info log; a failed BeginAcceptSocket is rethrown to the fatal log,
		/// which also ends it.
		/// </summary>
		private void m_Listen(object state)
		{
			try
			{
				Socket				socket = null;
				try
				{
					socket = m_tcpListener.EndAcceptSocket(state as System.IAsyncResult);
				}
				catch (SocketException e)
				{
					m_nlog.InfoException(string.Format("EndAcceptSocket WinSock error code: {0}", e.ErrorCode), e);
				}
				if (socket != null)
				{
					try
					{
						m_nlog.Info("New incoming connection! m_uiAcceptCount = {0}, remoteEP = {1}, type = {2}", ++m_uiAcceptCount, socket.RemoteEndPoint, GetType());

						NmeaConnection			connection;
						connection = this.CreateTcpConnection(socket);
						StartConnection(connection);
					}
					catch (System.IO.IOException e)
					{
						m_nlog.InfoException(e.GetType().ToString(), e);
					}
					catch (Exception e)
					{
						m_nlog.ErrorException(e.GetType().ToString(), e);
					}
				}
				try
				{
					m_tcpListener.BeginAcceptSocket(new AsyncCallback(m_Listen), null);
				}
				catch (SocketException e)
				{
					m_nlog.Error(string.Format("BeginAcceptSocket WinSock error code: {0}", e.ErrorCode), e);
					throw;
				}
			}
			catch (ObjectDisposedException)
			{
				m_nlog.Info("Listener closed");
			}
			catch (Exception e)
			{
				m_nlog.FatalException(e.GetType().ToString(), e);
			}
		}
	}
}
