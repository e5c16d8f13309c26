/*
 * Stops a listener. The builder puts the listener ID in parameter 0. Commit parses it, asks the
 * service application singleton to unregister that listener, and replies with an FRRET that holds
 * the returned flag as an NMEA boolean. Parse failures surface as ArgumentException and unregister
 * failures as GateCmdException, both logged first. This Commit writes its own reply and does not
 * call base.Commit.
 */
using System;
using System.Net.Sockets;
using WelmeRel.Online.Command;
using Privitix.Reflection;
using Privitix.Nmea;
using NLog;
namespace WelmeRel.Online.Net.Command
{
	#region StopListenerCmdBuilder
	public class StopListenerCmdBuilder : FRCMD
	{
		public StopListenerCmdBuilder(int iListenerID) : base(null, "_StopListener", iListenerID.ToString())
		{
		}
	}
	#endregion

	[LoadableAttribute(Installable=true,Description="Stops listener")]
	public class StopListenerCmdExe : SystemCmd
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
			int listenerId = 0;
            bool isStopped = false;
            FRRET ret = null;

            try
			{
				string listenerIdStr = this.FRCMD.GetParameter(0);
				listenerId = int.Parse(listenerIdStr);
			}
			catch (Exception exp)
			{
				m_nlog.ErrorException(exp.GetType().ToString(), exp);
				throw new ArgumentException("Paramater 0 not an integer in _StopListener", exp);
			}

			try
			{
                NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
				//remove listener from Nmea/Service list						
				isStopped = app.UnregisterListener(listenerId);				
			}
			catch (Exception exp)
			{
				m_nlog.ErrorException(exp.GetType().ToString(), exp);
				throw new WelmeRel.Online.GateCmdException(exp.Message, exp);
			}

            //business as usual (with success value as a response)
            ret = new FRRET(null, this.FRCMD.Command, SentenceBuilder.BuildNmeaBool(isStopped));
            this.NmeaConnection.WelmeRelToProtocol(ret.ToSentence());
		}
        #endregion

		public override string Name
		{
			get{return "_StopListener";}
		}
		
		public override string Namespace
		{
			get{return "WelmeRel";}
		}
	}
}
