/*
 * Runs the _DisconnectTerminalSession command. DoProcessSentence picks the TerminalSessionID value
 * out of incoming FRVAL sentences. Commit then finds the first registered TerminalManager plugin
 * and asks it to disconnect that session. Any failure in Commit reaches the caller as a
 * GateCmdException.
 */
using System;
using System.IO;

using Privitix.Nmea;
using WelmeRel.Online;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online.Command;

namespace WelmeRel.Terminal
{
	[Loadable(Installable = true, Description = "Disconnect all connections to a terminal session.")]
	public class DisconnectTerminalSessionCmdExe : SystemCmd
	{
		public override void Begin()
		{
		}

		#region data members

		/// <summary>
		/// Stays 0 if no TerminalSessionID sentence is processed before Commit, and then 0 is what
		/// gets passed to DisconnectSession.
		/// </summary>
		private long m_lngTerminalSessionID = 0;

		#endregion

		protected override void DoProcessSentence(Sentence sentence)
		{
			// Sentences that are not FRVAL are skipped. FRVALs with other names are parsed and
			// then ignored.
			if (FRVAL.IsFRVAL(sentence) == false)
				return;

			try
			{
				FRVAL val = new FRVAL(sentence);
				if (val.IsName("TerminalSessionID"))
				{
					// long.Parse throws on text such as "abc" or on a value outside the Int64
					// range. The error is logged and rethrown to the caller.
					m_lngTerminalSessionID = long.Parse(val.Value);
				}
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error parsing {0}", sentence);
				throw;
			}

		}

		public override void Rollback()
		{
		}

		public override void Commit()
		{
			try
			{
				NmeaServiceApplication g = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
				WelmeRel.Online.Directory.Service.ServicePluginBag[] bags = g.GetServicePluginInformation(typeof(TerminalManager));
				// Only the first plugin entry is used. If none is registered, or it is not a
				// TerminalManager, mgr is null and the command fails.
				TerminalManager mgr = (bags.Length >= 1) ? g.GetServicePlugin(bags[0].ID) as TerminalManager : null;
				if (mgr != null)
				{
					mgr.DisconnectSession(m_lngTerminalSessionID);
				}
				else
				{
					throw new GateCmdException("Terminal Service Plugin not enabled");
				}

				// base.Commit runs only after DisconnectSession has returned without throwing.
				base.Commit();
			}
			catch (System.Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);

				// The check compares exact types. A GateCmdException passes through unchanged,
				// while anything else, including a subclass, is wrapped with the command name
				// prefixed to its message.
				if (ex.GetType() == typeof(GateCmdException))
				{
					throw;
				}
				else
				{
					throw new GateCmdException("Error executing _DisconnectTerminalSession. " + ex.Message, ex);
				}
			}


		}



		public override string Name { get { return "_DisconnectTerminalSession"; } }
		public override string Namespace { get { return "WelmeRel"; } }

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
	}
}
