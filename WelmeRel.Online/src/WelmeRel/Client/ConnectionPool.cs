/*
 * Keeps idle GateStream connections for reuse, grouped by one key per client that is built from
 * its username, password, hostname and port. StoreStream puts a stream at the head of its client's
 * list and detaches it from its old owner. GetStream takes the head item, so the most recently
 * stored stream is handed out first. All access to the shared hashtable happens under a TimedLock
 * on that hashtable.
 */
using System;
using System.Collections;
using Privitix.Threading;
using NLog;

namespace WelmeRel.Client
{
	internal class ConnectionPool
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Maps each client key to an ArrayList of idle GateStream objects, and also serves as the
		/// lock object for every pool operation.
		/// </summary>
		private Hashtable m_hashTcpClient = new Hashtable();
		/// <summary>
		/// Returns null when the key has no list or its list is empty, and the caller then opens a
		/// new socket; passing false means a lookup never adds an empty list.
		/// </summary>
		public GateStream GetStream(WelmeRelClient gClient)
		{
			GateStream gs = null;
			using (Privitix.Threading.TimedLock.Lock(m_hashTcpClient, "GetStream"))
			{
				ArrayList alGS = m_GetStreamList(gClient, false);
				if (alGS != null && alGS.Count > 0)
				{
					gs = (GateStream)alGS[0];
					alGS.RemoveAt(0);
					m_nlog.Info("Use pooled connection. # left in pool {0}", alGS.Count);
				}
			}
			return gs;
		}
		public void StoreStream(WelmeRelClient gClient, GateStream pooledStream)
		{
			using (Privitix.Threading.TimedLock.Lock(m_hashTcpClient, "StoreStream"))
			{
				ArrayList alGS = m_GetStreamList(gClient, true);
				alGS.Insert(0, pooledStream);
				// Clears the stream's read callback so a read finishing while the stream is pooled
				// does not call into the previous client, and marks it Reused so a failed connect
				// on it is retried.
				pooledStream.Detach();
				m_nlog.Info("Connection pooled. # in pool {0}", alGS.Count);
			}
		}
		private ArrayList m_GetStreamList(WelmeRelClient gClient, bool bCreateIfNotExists)
		{
			string key = m_CreateKey(gClient);
			ArrayList alGS = null;
			if(m_hashTcpClient.ContainsKey(key))
			{
				alGS = (ArrayList)m_hashTcpClient[key];
			}
			else if(bCreateIfNotExists)
			{
				alGS = new ArrayList();
				m_hashTcpClient.Add(key, alGS);
			}
			return alGS;
		}
		/// <summary>
		/// Joins the four values with '+': username "a", password "b", host "h" and port 1 give the
		/// key "a+b+h+1".
		/// </summary>
		private string m_CreateKey(WelmeRelClient gClient)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(gClient.Username);
			sb.Append("+");
			sb.Append(gClient.Password);
			sb.Append("+");
			sb.Append(gClient.Hostname);
			sb.Append("+");
			sb.Append(gClient.Port);
			
			return sb.ToString();
		}

	}
}
