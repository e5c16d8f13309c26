/*
 * Handles the _DeleteProvider command. Begin requires the site-admin privilege. Commit parses the
 * provider ID from the first parameter, asks the application's provider manager to delete that
 * provider, and sends back a return sentence holding a boolean.
 */
using System;
using WelmeRel.Online.Command;
using Privitix.Nmea;
using NLog;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Command
{
	[Loadable(Installable = true, Description="Deletes provider")]
	public class DeleteProviderCmdExe : SystemCmd
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public override void Begin()
		{
			this.AssertApplicationPrivileges(new string[] {"_SiteAdminUILogin"});
		}
		protected override void DoProcessSentence(Sentence sentence)
		{
		}
		public override void Rollback()
		{
		}
		/// <summary>
		/// All work happens in Commit; Begin only checks the caller's rights, Rollback and sentence processing are no-ops.
		/// </summary>
		public override void Commit()
		{
			int iProviderID = 0;
			bool bDeleted = false;
			try
			{
				string strProviderID = FRCMD.GetParameter(0);
				// int.Parse throws on null, empty or non-numeric text such as "abc". The catch
				// logs that failure and rethrows it as ArgumentException, so the provider manager
				// is never called.
				iProviderID = int.Parse(strProviderID);
			}
			catch (Exception x)
			{
				m_nlog.ErrorException(x.GetType().ToString(), x);
				throw new ArgumentException("Paramater 0 not an integer in _DeleteProvider", x);
			}
			try
			{
				NmeaServiceApplication s = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
				s.ProviderManager.DeleteProvider(iProviderID);
				// bDeleted becomes true only after DeleteProvider returns. Every failure is
				// rethrown, so the reply at the end is reached only with true.
				bDeleted = true;
			}
			catch (Exception x)
			{
				m_nlog.ErrorException(x.GetType().ToString(), x);
				throw new GateCmdException(x.Message, x);
			}

			FRRET sto = new FRRET(null, FRCMD.Command, SentenceBuilder.BuildNmeaBool(bDeleted));
			NmeaConnection.WelmeRelToProtocol(sto.ToSentence());
		}
		public override string Name
		{
			get
			{
				return "_DeleteProvider";
			}
		}
		public override string Namespace
		{
			get
			{
				return "WelmeRel";
			}
		}
	}
}
