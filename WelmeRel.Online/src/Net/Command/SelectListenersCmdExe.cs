/*
 * An admin command that lists the listeners known to the service application singleton. Begin
 * requires the _SiteAdminUILogin privilege, and DoProcessSentence ignores its input. Commit writes
 * the reply in a fixed order: an FRRET header, a schema row of column names, a schema row of
 * column types, then one FRROW per listener in the same column order. Any failure inside Commit is
 * logged and rethrown as GateCmdException.
 */
using System;
using System.Net.Sockets;
using WelmeRel.Online.Command;
using Privitix.Reflection;
using Privitix.Nmea;
using NLog;
namespace WelmeRel.Online.Net.Command
{
	/// <summary>
	/// Get a list of all listener. Uses NmeaServiceApplication.GetListenerInformation
	/// </summary>
	[LoadableAttribute(Installable=true,Description="Get a list of all listeners")]
	public class SelectListenersCmdExe : SystemCmd
	{
        private static Logger m_nlog = LogManager.GetCurrentClassLogger(); 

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
			try
			{

                NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

                NmeaListenerBag[] listeners = app.GetListenerInformation();

                // The count is one row per listener plus the two FRSCH rows. For example, 3
                // listeners give 5.
                FRRET ret = new FRRET(null, this.FRCMD.Command, listeners.Length + 2);
                this.NmeaConnection.WelmeRelToProtocol(ret.ToSentence());

                //Create the FRSCH.
                string[] names = new string[]{"ListenerID", "IsStarted", "ServerAddress", "ServerPort", "Connections", "Description", "Transport", "ProtocolID"};
                FRSCH schemaRow = new FRSCH(names);
                this.NmeaConnection.WelmeRelToProtocol(schemaRow.ToSentence());

                //Create the schema row...
                System.Type[] types = new Type[] {typeof(int),  typeof(bool), typeof(string), typeof(int), typeof(int), typeof(string), typeof(string), typeof(string)};
                schemaRow = new FRSCH(types);
                this.NmeaConnection.WelmeRelToProtocol(schemaRow.ToSentence());

                if ((null != listeners))
                {
                    //Create FRROW for each Listener row...
                    for (int i = 0; (i < listeners.Length); i = (i + 1))
                    {
                        NmeaListenerBag listener = listeners[i];								
                        object[] values = new object[] {
                                 listener.ListenerID,
                                 FRVAL.ToField(listener.IsStarted),
                                 listener.ServerAddress,
                                 listener.ServerPort,
                                 listener.Connections,
                                 listener.Description,
                                 listener.Transport,
                                 listener.ProtocolID
                                };
                        FRROW listenerRow = new FRROW(values);
                        this.NmeaConnection.WelmeRelToProtocol(listenerRow.ToSentence());
                    }
                }
            }
            catch (System.Exception exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                throw new WelmeRel.Online.GateCmdException(exp.Message, exp);
            }
        }

		public override string Name
		{
			get{return "_SelectListeners";}
		}
		
		public override string Namespace
		{
			get{return "WelmeRel";}
		}
	}
}
