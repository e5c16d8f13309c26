/*
 * Stops a provider by ID. It mirrors the start command: it parses parameter 0 of "_StopProvider"
 * and passes it to the provider manager's UnregisterProvider. It does not call the base Commit.
 * Instead it writes its own FRRET carrying the boolean the manager returned. Parse errors become
 * ArgumentException, and manager errors become GateCmdException.
 */
using System;
using System.Net.Sockets;
using WelmeRel.Online.Command;
using Privitix.Reflection;
using Privitix.Nmea;
using NLog;
namespace WelmeRel.Online.Net.Command
{
	#region StopProviderCmdBuilder
	public class StopProviderCmdBuilder : FRCMD
	{
		public StopProviderCmdBuilder(int iProviderID) : base(null, "_StopProvider", iProviderID.ToString())
		{
		}
	}
	#endregion

	[LoadableAttribute(Installable=true,Description="Stops provider")]
	public class StopProviderCmdExe : SystemCmd
	{
        private static Logger m_nlog = LogManager.GetCurrentClassLogger(); 
        #region Command implementation
		public override void Begin()
		{
			this.AssertApplicationPrivileges(new string[] {"_SiteAdminUILogin"});
		}

		protected override void DoProcessSentence(Sentence sentence)
		{
			//no actual command parameters
		}

		public override void Rollback()
		{
			//no results of this command to rollback
		}

		public override void Commit()
		{
			int providerID = 0;
            bool isStopped = false;
            FRRET ret = null;

            try
			{
				string providerIdStr = this.FRCMD.GetParameter(0);
				providerID = int.Parse(providerIdStr);
			}
			catch (Exception exp)
			{
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
				throw new ArgumentException("Paramater 0 not an integer in _StopProvider", exp);
			}

			try
			{
                NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                // The boolean result is kept for the reply; a false value still produces a reply
                // rather than an exception.
                isStopped = app.ProviderManager.UnregisterProvider(providerID);
			}
			catch (Exception exp)
			{
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
				throw new WelmeRel.Online.GateCmdException(exp.Message, exp);
			}

            //business as usual (with success value as a response)
            ret = new FRRET(null, this.FRCMD.Command, SentenceBuilder.BuildNmeaBool(isStopped));
            // This point is reached only when parsing and unregistering both succeeded. The
            // reply's value is the BuildNmeaBool encoding of isStopped.
            this.NmeaConnection.WelmeRelToProtocol(ret.ToSentence());
        }
        #endregion

		public override string Name
		{
			get{return "_StopProvider";}
		}
		
		public override string Namespace
		{
			get{return "WelmeRel";}
		}
	}
}
