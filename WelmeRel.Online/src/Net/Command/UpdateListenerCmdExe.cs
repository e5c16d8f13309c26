using System;
using System.Net.Sockets;
using WelmeRel.Online.Command;
using Privitix.Reflection;
using Privitix.Nmea;
using NLog;
using WelmeRel.Online.Configuration;

namespace WelmeRel.Online.Net.Command
{
	/// <summary>
	/// A command to update the parameters of a listener.
	/// 
	/// If the update parameters are all parseble and no errors 
	/// occur - the command will be stored and committed, if 
	/// something goes wrong a exception will be thrown
	/// </summary>
	public class UpdateListenerCmdBuilder : Privitix.Nmea.FRCMD 
	{
		/// <summary>
		/// Each field is sent as a named FRVAL. The executor matches them by name, so their order
		/// does not matter.
		/// </summary>
		public UpdateListenerCmdBuilder(NmeaListenerBag bag) : base(null, "_UpdateListener", 0)
		{
			//store listener id to be able to get the listener later
			AddSentence(new FRVAL("ListenerID",bag.ListenerID));
						
			//Store fields to be updated
			AddSentence(new FRVAL("ServerAddress",bag.ServerAddress));
			AddSentence(new FRVAL("ServerPort",bag.ServerPort));
		}
	}

    /// <summary>
    /// A cmd to update the parameters of the listener
    /// </summary>
    [LoadableAttribute(Installable=true,Description="Updates listener parameters")]
	public class UpdateListenerCmdExe : SystemCmd
	{
        private static Logger m_nlog = LogManager.GetCurrentClassLogger(); 
        #region Command implementation
		public override void Begin()
		{
			this.AssertApplicationPrivileges(new string[] {"_SiteAdminUILogin"});
		}

		/// <summary>
		/// Non-FRVAL sentences and unknown names are ignored. Fields never sent keep their
		/// defaults: null address, port 0, ID 0.
		/// </summary>
		protected override void DoProcessSentence(Sentence sentence)
		{
			if(FRVAL.IsFRVAL(sentence))
			{
				FRVAL val = new FRVAL(sentence);
				try
				{
					if(val.IsName("ServerAddress"))
						m_strServerAddress = val.Value;
					if(val.IsName("ServerPort"))
						m_iServerPort = int.Parse(val.Value);
					if(val.IsName("ListenerID"))
						m_iListenerID = int.Parse(val.Value);
				}
				catch (System.Exception exp)
				{
					// The error names the field and value that failed to parse.
					throw new WelmeRel.Online.GateCmdException("Error executing " + this.Namespace + "." + this.Name+" FRVAL "+ val.Name + " Value "+val.Value, exp);
				}

			}
        }

		public override void Rollback()
		{
			//no results of this command to rollback (because this command doesn't create any results)
		}

		public override void Commit()
		{
            NmeaListenerBag iface;
			try
			{
                // The bag is built as not started, with 0 connections and a null description. Only
                // ID, address and port come from the command.
                iface = new NmeaListenerBag(this.m_iListenerID, false, this.m_strServerAddress, this.m_iServerPort, 0, null);
			}
			catch (Exception exp)
			{
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                throw new ArgumentException("Paramaters incorrect _UpdateListener", exp);
			}

			try
			{                
                NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                //update the listener				
                app.UpdateListener(iface);
			}
			catch (Exception exp)
			{
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
				throw new WelmeRel.Online.GateCmdException(exp.Message, exp);
			}
            base.Commit();
        }
        #endregion

        private string m_strServerAddress = null;
		private int m_iServerPort = 0;
		private int m_iListenerID = 0;

		public override string Name
		{
			get{return "_UpdateListener";}
		}
		
		public override string Namespace
		{
			get{return "WelmeRel";}
		}
	}
}
