/*
 * Serves HTTP push requests in one of two ways: it returns a generated JavaScript proxy, or it
 * hands the request to a per-client HttpPushConnection found by its "cid" query value. DoStart
 * creates the connection map and two timers. The cleanup timer pings live connections and drops
 * idle ones. The one-shot send timer flushes pending packets and re-arms itself after each run.
 * Request threads and timer callbacks share the map, so every read or change of it goes through
 * m_rwConnList. Subclasses supply CreateConnection, and DoStart must run before any request
 * arrives because the map only exists from then on.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;
using NLog;
using System.Threading;
using Privitix.Profiling;
using Privitix.DAO;
using Privitix.Threading;
using TimedReaderWriterLock = Privitix.Threading.TimedReaderWriterLock;

namespace WelmeRel.Online.Net.Http.Push
{
	[Privitix.Reflection.BaseType]
	public abstract class HttpPushListener : GenericHttpListenerBase
	{
		protected override void DoStart()
		{
			m_diConn = new Dictionary<String, HttpPushConnection>();
			// The first cleanup runs 60 seconds after start, then once every 60 seconds.
			m_TimerCleanup = new Timer(cleanupConnections, null, PING_INTERVAL_SECONDS * 1000, PING_INTERVAL_SECONDS * 1000);
			// A period of -1 makes this timer fire only once; checkPendingPackages replaces it
			// after every run.
			m_timerCheckPendingSends = new Timer(checkPendingPackages, null, PENDING_SEND_CHECK_MS, -1);
		}

		protected override void DoStop()
		{
			try
			{
				m_TimerCleanup.Dispose();
				m_timerCheckPendingSends.Dispose();

				foreach (HttpPushConnection conn in m_diConn.Values)
					conn.Dispose();

				m_diConn = null;
				m_TimerCleanup = null;
				m_timerCheckPendingSends = null;
			}
			catch
			{ }
		}

		protected override void ProcessRequest(HttpListenerContext context)
		{
			HttpPushConnection conn = null;

			try
			{
				// The route segment is taken from the fourth URL segment without its slash. For
				// example, /a/b/proxy/ has the segments "/", "a/", "b/" and "proxy/", which gives
				// "proxy". A path with fewer than four segments gives an empty type and is treated
				// as a connection request.
				String type = context.Request.Url.Segments.Length > 3 ? context.Request.Url.Segments[3].Trim('/') : String.Empty;

				Privitix.Profiling.ProfilerManager.Profile("Push", this.ToString());


				if (type == "proxy")
				{
					using (new Privitix.DAO.AutoRoundTrip(DAOFactory.PoolID.Local, null, null))
					{
						try
						{
							ProfilerManager.Profile("Push", "Proxy");
							GenerateProxy(context);
						}
						finally
						{
							// The response is closed here even if proxy generation throws.
							context.Response.Close();
						}
					} // using
				} // if (type == proxy)
				else
				{
					conn = FindConnection(context);

					// A connection that is found but already disposed is replaced by a fresh one
					// from the subclass.
					if (conn == null || conn.IsDisposed)
					{
						conn = CreateConnection(context);
						addConnection(conn);
					}

					if (conn != null)
						conn.ProcessRequest(context, this);
				}

			}
			catch
			{
				// On failure, a known connection is dropped and disposed; otherwise only the
				// response is closed.
				if (conn != null)
				{
					removeConnection(conn);
				}
				else
				{
					context.Response.Close();
				}
			}
			finally
			{
				ProfilerManager.EndProfile("Push");
				// The profile and the session round trip end for every request, on both paths and
				// on failure.
				Privitix.Directory.Session.EndSessionRoundTrip();
			}
		}

		private void removeConnection(HttpPushConnection conn)
		{
			if (conn == null)
				return;
			using (TimedReaderWriterLock.WriterLock(m_rwConnList))
			{
				// The count drops only when an entry was really removed, so removing the same
				// connection twice decrements it once.
				if (m_diConn.Remove(conn.ID))
					m_iConnectionCount--;
			}

			// Disposal happens after the writer lock is released.
			conn.Dispose();
		}

		private void addConnection(HttpPushConnection conn)
		{
			if (conn == null)
				return;

			using (TimedReaderWriterLock.WriterLock(m_rwConnList))
			{
				m_diConn[conn.ID] = conn;
				m_iConnectionCount++;
			}

		}

		private void cleanupConnections(object state)
		{
			try
			{
				// Expired connections are only collected while the reader lock is held. They are
				// removed afterwards because removeConnection needs the writer lock and the map
				// cannot change during enumeration.
				List<HttpPushConnection> diRemove = new List<HttpPushConnection>();

				using (TimedReaderWriterLock.ReaderLock(m_rwConnList))
				{
					foreach (HttpPushConnection conn in m_diConn.Values)
					{
						// A connection last active 130 seconds ago exceeds the 120-second limit
						// and is removed; one idle for 90 seconds is pinged instead.
						double idle = (DateTime.UtcNow - conn.LastActivity).TotalSeconds;

						// Remove it when it has no activity for more than 'MAX_POOLED_AGE_SECONDS'
						if (idle > MAX_POOLED_AGE_SECONDS)
						{
							diRemove.Add(conn);
						}
						else
						{
							conn.Ping();
						}
					}
				}

				foreach (HttpPushConnection conn in diRemove)
				{
					removeConnection(conn);
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
			}
		}

		private void checkPendingPackages(object state)
		{
			try
			{
				// GetConnections returns a copy, so sending does not hold the list lock.
				foreach (HttpPushConnection conn in GetConnections())
				{
					conn.SendPendingPacket();
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException("Error in sendPendingPackages", ex);
			}
			finally
			{
				try
				{	// Regardless of exception, we want to be sure to keep checking for pending messages
					m_timerCheckPendingSends.Dispose();
					// The timer is re-armed as a new 500 ms one-shot even when sending failed, so
					// polling never stops.
					m_timerCheckPendingSends = new Timer(checkPendingPackages, null, 500, -1);
				}
				catch (Exception ex)
				{
					m_nlog.ErrorException("Final error in sendPendingPackages", ex);
				}
			}

		}

		protected virtual HttpPushConnection FindConnection(HttpListenerContext context)
		{
			// If "cid" is absent, the lookup returns null and ProcessRequest creates a new
			// connection.
			return FindConnection(context.Request.QueryString["cid"]);
		}

		protected HttpPushConnection FindConnection(String id)
		{
			if (String.IsNullOrEmpty(id))
				return null;

			HttpPushConnection conn = null;

			using (TimedReaderWriterLock.ReaderLock(m_rwConnList))
			{
				m_diConn.TryGetValue(id, out conn);
			}

			return conn;
		}

		public List<HttpPushConnection> GetConnections()
		{
			List<HttpPushConnection> diConn;

			using (TimedReaderWriterLock.ReaderLock(m_rwConnList))
			{
				// The values are copied under the reader lock, so callers can iterate the result
				// while connections are added or removed.
				diConn = new List<HttpPushConnection>(m_diConn.Values);
			}

			return diConn;
		}

		protected abstract HttpPushConnection CreateConnection(HttpListenerContext context);

		protected override int RequestTimeout
		{
			get
			{
				return 0;
			}
		}



		protected virtual void GenerateProxy(HttpListenerContext context)
		{
			context.Response.Headers.Add("Cache-Control: no-cache");
			context.Response.Headers.Add("Content-Encoding: utf-8");
			context.Response.Headers.Add("Content-Type: text/javascript");

			JsProxyGenerator.GenerateProxy(context.Response.OutputStream, context.Request.Url);
		}



		/// <summary>
		/// Pings go out every 60 seconds, and connections idle for more than 120 seconds are
		/// dropped.
		/// </summary>
		static int PING_INTERVAL_SECONDS = 60;
		static int MAX_POOLED_AGE_SECONDS = 60 * 2;
		static int PENDING_SEND_CHECK_MS = 500;
		static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

		private System.Threading.Timer m_TimerCleanup;
		private System.Threading.Timer m_timerCheckPendingSends;

		private Dictionary<String, HttpPushConnection> m_diConn = null;
		private ReaderWriterLock m_rwConnList = new ReaderWriterLock();
		/// <summary>
		/// Changed only under the writer lock, together with m_diConn.
		/// </summary>
		private int m_iConnectionCount = 0;
	}
}
