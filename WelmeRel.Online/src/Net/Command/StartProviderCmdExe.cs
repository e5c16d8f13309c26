/*
 * Starts a provider by ID. The builder sends the ID as parameter 0 of "_StartProvider". Commit
 * parses that parameter and hands it to the provider manager's RegisterProvider, then calls the
 * base Commit. A parse failure becomes ArgumentException, and a manager failure becomes
 * GateCmdException; either way the base Commit is skipped.
 */
using System;
using System.Net.Sockets;
using WelmeRel.Online.Command;
using Privitix.Reflection;
using Privitix.Nmea;
using NLog;
namespace WelmeRel.Online.Net.Command
{
	#region StartProviderCmdBuilder
	public class StartProviderCmdBuilder : FRCMD
	{
		/// <summary>
		/// The ID travels as text in parameter 0, which Commit reads back with GetParameter(0).
		/// </summary>
		public StartProviderCmdBuilder(int iProviderID) : base(null, "_StartProvider", iProviderID.ToString())
		{
		}
	}
	#endregion

	[LoadableAttribute(Installable=true,Description="Starts provider")]
	public class StartProviderCmdExe : SystemCmd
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
			try
			{
				string providerIdStr = this.FRCMD.GetParameter(0);
				// int.Parse fails on text that is empty, non-numeric or outside the int range. For
				// example, "12" gives 12, while "abc" raises ArgumentException.
				providerID = int.Parse(providerIdStr);
			}
			catch (Exception exp)
			{
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
				throw new ArgumentException("Parameter 0 not an integer in _StartProvider", exp);
			}

			try
			{
                NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                // Any exception from the manager is logged and wrapped, so base.Commit below only
                // runs after a successful registration.
                app.ProviderManager.RegisterProvider(providerID);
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
			get{return "_StartProvider";}
		}
		
		public override string Namespace
		{
			get{return "WelmeRel";}
		}
	}
}
