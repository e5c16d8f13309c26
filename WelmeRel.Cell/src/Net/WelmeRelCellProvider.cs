/*
 * Resolves or reports a cell measurement over one shared WelmeRel client connection.
 * DoResolveCell, reached through the base ResolveCell, holds a lock while it connects lazily using
 * Url, Username and Password and then sends either a resolve command or a learn command. DoStop
 * disconnects and clears the client so that the next call reconnects.
 */
using Privitix.IO;
using System;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Cell.Command;
using Privitix.Nmea;
using WelmeRel.Cell.Directory;
using Privitix.Reflection;
using Privitix.Threading;

namespace WelmeRel.Cell.Net
{
	/// <summary>
	/// Provides cell resolution over the WelmeRel protocol.
	/// </summary>
	[Loadable(Installable=false, Description="Resolves cell locations using WelmeRel Protocol.")]
	public class WelmeRelCellProvider : CellProvider
	{
		#region declarations
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		private WelmeRelClientCmd m_ggClient = null;
		private Object m_oLock = new Object();
		#endregion declarations
				
		#region methods
		/// <summary>
		/// This is where the cell is resolved.
		/// </summary>
		/// <param name="cellTP">Cell to resolved.</param>
		/// <returns>Resolved cell.</returns>
		protected override CellTrackPoint DoResolveCell(CellTrackPoint cellTP)
		{
			WelmeRel.Cell.Directory.CellTrackPoint ResolvedCellPoint = null;
			
			// The connection setup and every command share the one m_ggClient, so all of them run
			// under this lock.
			using (TimedLock.Lock(m_oLock, 10000, "WelmeRelCellProvider.DoResolveCell"))
			{
				if ((m_ggClient == null) || (!m_ggClient.IsConnected))
				{
					//Connect to server
					string strIp = null;
					int iPort = 30175;
					try
					{
						// Url is split as host:port, so "host:4000" gives port 4000 and a plain
						// "host" keeps the default 30175; a bad port number is rethrown as
						// ArgumentException.
						string[] arrParts = Url.Split(':');
						strIp = arrParts[0];
						iPort = (arrParts.Length > 1) ? int.Parse(arrParts[1]) : 30175;
					}
					catch (Exception ex)
					{
						throw new ArgumentException(String.Format("Could not parse URL {0}",Url), ex);
					}
					m_ggClient = new WelmeRelClientCmd(strIp, iPort);
					m_ggClient.Connect(Username, Password);
				}

				// An invalid fix asks the server for a position, while a valid fix is sent only as
				// a learn sample and null is returned.
				if (!cellTP.Valid)
				{
					ResolveCellCmdBuilder frcmd = new ResolveCellCmdBuilder(cellTP);
					GenericCmd response = m_ggClient.CmdToServer(frcmd);
					if ((response.SentenceCount >= 1) && FRPOS.IsFRPOS(response.GetSentenceArgument(0)))
					{
						FRPOS frPos = new FRPOS(response.GetSentenceArgument(0)); 
						// The result keeps the request's velocity, time and measure, takes the
						// server's position and is marked not valid.
						ResolvedCellPoint = new WelmeRel.Cell.Directory.CellTrackPoint(frPos.Position, cellTP.Velocity, cellTP.UTC, false, cellTP.CellMeasure);
						m_nlog.Info("Cell resolved {0}", ResolvedCellPoint);
					}
				}
				else //report this and don't resolve
				{
					LearnCellCmdBuilder frcmd = new LearnCellCmdBuilder(cellTP);
					m_ggClient.CmdToServer(frcmd);
				}
			}
			return ResolvedCellPoint;
		}

		/// <summary>
		/// Called after successfull Start()
		/// </summary>
		protected override void DoStart()
		{
		}

		/// <summary>
		/// Called to stop the client.
		/// </summary>
		protected override void DoStop()
		{
			if (m_ggClient != null)
			{
				m_ggClient.Disconnect();
				m_ggClient = null;
			}
		}
		#endregion methods
	}
}
