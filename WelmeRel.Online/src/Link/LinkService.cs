/*
 * Runs the per-user link scripts against every gate message dispatched on authenticated NMEA
 * connections. Starting the service subscribes to the NMEA application's connection and
 * disconnection events, and each new connection then gets a message handler. That handler loads
 * the user's enabled scripts and a single evaluator once, keeps both on the connection, and runs
 * every script for each message. Scripts that fail fatally are disabled in storage and dropped
 * from the cached list, while other failures are only logged.
 */
using System.Collections.Generic;
using Privitix.Reflection;

using Privitix.Link;
using Privitix.DAO;
using WelmeRel.Online.Net;
using WelmeRel.Online.Message;
using WelmeRel.Online.Link.Scripting;
using Privitix.Scripting;
using Privitix.Directory;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.Directory.Service;
using System;
using NLog;

namespace WelmeRel.Online.Link
{
	[Loadable(Installable=true, Description="Link service")]
	public class LinkService : ServicePlugin
	{
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		// Set while the service is stopped so handlers still attached to open connections do nothing.
		private volatile bool m_bStopped;


		protected override void OnStart()
		{
			// Cleared before subscribing so that connection handlers act again after a restart.
			m_bStopped = false;
			NmeaServiceApplication nmeaApp = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
			nmeaApp.NewAuthenticatedConnection += new GateApplication.NewAuthenticatedConnectionHandler(nmeaApp_NewAuthenticatedConnection);
			nmeaApp.Disconnected += new GateApplication.DisconnectedHandle(nmeaApp_Disconnected);
		}

		protected override void OnStop()
		{
			// Raised first because only the application-level events are detached here. Message
			// handlers already attached to open connections keep firing and return early on this
			// flag.
			m_bStopped = true;
			NmeaServiceApplication nmeaApp = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
			// A new delegate over the same target and method compares equal to the one added in
			// OnStart, so this detaches it.
			nmeaApp.NewAuthenticatedConnection -= new GateApplication.NewAuthenticatedConnectionHandler(nmeaApp_NewAuthenticatedConnection);
			nmeaApp.Disconnected -= new GateApplication.DisconnectedHandle(nmeaApp_Disconnected);
		}

		void nmeaApp_NewAuthenticatedConnection(GateApplication service, NmeaListener nmeaListener, NmeaConnection nmeaConn)
		{
			nmeaConn.GateMessageDispatched += new NmeaConnection.GateMessageDispatchedHandler(nmeaConn_GateMessageDispatched);
		}

		void nmeaApp_Disconnected(GateApplication service, NmeaListener nmeaListern, NmeaConnection nmeaConn)
		{
			nmeaConn.GateMessageDispatched -= new NmeaConnection.GateMessageDispatchedHandler(nmeaConn_GateMessageDispatched);
		}
		
		/// <summary>
		/// Loads link scripts and saves them in the connection object if needed. Runs link scripts.
		/// </summary>
		void nmeaConn_GateMessageDispatched(NmeaConnection nmeaConn, GateMessage gMsg)
		{
			if (m_bStopped)
				return;
			// Scripts and evaluator are cached per connection and application. A null result is
			// taken to mean nothing has been loaded yet for this pair.
			List<LinkScriptBag> scriptList = m_getFromConn<List<LinkScriptBag>>(nmeaConn, "Scripts");
			if (scriptList == null)
			{
				LinkScriptReader reader = new LinkScriptReader();
				scriptList = reader.GetByApplicationAndUserID(nmeaConn.Session.ApplicationID, nmeaConn.GateUser.ID, true);
				m_saveToConn(nmeaConn, "Scripts", scriptList);

				// The evaluator is stored only when there is at least one script, which is why it
				// is read back only under the Count check below.
				if (scriptList.Count > 0)
				{
					LinkScriptEvaluator evaluator = new LinkScriptEvaluator();
					evaluator.SetScriptLogger(new TerminalScriptLogger(nmeaConn.TriggerConnectionInfo, "LinkScript: "));
					m_saveToConn(nmeaConn, "Evaluator", evaluator);
				}
			}

			if (scriptList.Count > 0)
			{
				LinkScriptEvaluator evaluator = m_getFromConn<LinkScriptEvaluator>(nmeaConn, "Evaluator");

				// If a script is disabled this is the price it has to pay
				List<int> listToDisable = new List<int>();
				{
					scriptList.ForEach(delegate(LinkScriptBag bag)
					{
						try
						{
                            // Namespace 0 keeps every record the script generates.
                            evaluator.Run(bag, nmeaConn.GateUser, gMsg, 0);
                        }
						catch (ScriptingFatalError e0)
						{
							// Only a fatal scripting error disables the script; any other
							// exception is logged and the script stays active.
							listToDisable.Add(bag.ID);
							m_nlog.Error(e0);
						}
						catch (Exception e)
						{
							m_nlog.Error(e);
						}
					});
				}
				// Disable them and reload
				if (listToDisable.Count > 0)
				{
					foreach (int iID in listToDisable)
					{
						LinkScriptWriter writer = new LinkScriptWriter();
						writer.LoadByID(iID);
						writer.Disabled = true;
						writer.Update();
						// Dropping the disabled script from the connection's list stops it from
						// running on later messages without a reload from storage.
						scriptList.RemoveAll(delegate(LinkScriptBag x) { return x.ID == iID;});
					}
					m_saveToConn(nmeaConn, "Scripts", scriptList);
				}
			}
		}

		void m_saveToConn(NmeaConnection nmeaConn, string strKey, object oValue)
		{
			// For example, key "Scripts" with application 5 becomes "Links.Scripts(appid=5)".
			nmeaConn.SetCustomObject("Links." + strKey + "(appid=" + nmeaConn.Session.ApplicationID + ")", oValue);
		}

		T m_getFromConn<T>(NmeaConnection nmeaConn, string strKey)
		{
			return (T)nmeaConn.GetCustomObject("Links." + strKey + "(appid=" + nmeaConn.Session.ApplicationID + ")");
		}

		void m_removeFromConn(NmeaConnection nmeaConn, string strKey)
		{
			nmeaConn.RemoveCustomObject("Links." + strKey + "(appid=" + nmeaConn.Session.ApplicationID + ")");
		}

		/// <summary>
		/// Called from the Loadable base class
		/// </summary>
		public override void Install(LoadableType typeInfo)
		{
			Enabled = true;
			base.Install(typeInfo);
		}
	}
}
