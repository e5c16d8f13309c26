/*
 * The builder creates a _StartListener command with the listener ID as its only parameter. The
 * executor checks the privilege in Begin. Commit then parses the ID and registers that listener
 * with the service application singleton. A non-integer ID surfaces as ArgumentException and a
 * registration failure as GateCmdException, and both are logged first.
 */
using System;
using System.Net.Sockets;
using WelmeRel.Online.Command;
using Privitix.Reflection;
using Privitix.Nmea;
using NLog;
namespace WelmeRel.Online.Net.Command
{
	#region StartListenerCmdBuilder
	public class StartListenerCmdBuilder : FRCMD
	{
		/// <summary>
		/// The ID is sent as a string, and Commit reads it back with int.Parse.
		/// </summary>
		public StartListenerCmdBuilder(int iListenerID) : base(null, "_StartListener", iListenerID.ToString())
		{
		}
	}
	#endregion

	[LoadableAttribute(Installable=true,Description="Starts listener")]
	public class StartListenerCmdExe : SystemCmd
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
			try
			{
				string listenerIdStr = this.FRCMD.GetParameter(0);
				listenerId = int.Parse(listenerIdStr);
			}
			catch (Exception exp)
			{
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
				throw new ArgumentException("Paramater 0 not an integer in _StartListener", exp);
			}

			try
			{
                //get the instance
                NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                //add listener to Nmea/Service list
                app.RegisterListener(listenerId);
			}
			catch (Exception exp)
			{
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
				throw new WelmeRel.Online.GateCmdException(exp.Message, exp);
			}

            //success
            base.Commit();
        }
        #endregion

		public override string Name
		{
			get{return "_StartListener";}
		}
		
		public override string Namespace
		{
			get{return "WelmeRel";}
		}
	}
}
