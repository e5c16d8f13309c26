/*
 * Lists every provider known to the service application's provider manager, for callers holding
 * the _SiteAdminUILogin privilege. The builder sends "_SelectProviders" with no parameters. The
 * executor checks the privilege in Begin and ignores incoming sentences. Commit then writes a
 * reply stream: an FRRET header, a schema row of column names, a schema row of column types, and
 * one FRROW per provider. Any exception in Commit is logged and rethrown as GateCmdException.
 */
using System;
using System.Net.Sockets;
using WelmeRel.Online.Command;
using Privitix.Reflection;
using Privitix.Nmea;
using NLog;
namespace WelmeRel.Online.Net.Command
{
	#region SelectProvidersCmdBuilder
	public class SelectProvidersCmdBuilder : FRCMD
	{
		/// <summary>
		/// Subclasses can reuse the builder under another command name; the public constructor
		/// supplies "_SelectProviders".
		/// </summary>
		protected SelectProvidersCmdBuilder(string strCommandName) : base(null, strCommandName, 0)
		{
		}
		public SelectProvidersCmdBuilder() : this("_SelectProviders")
		{
		}
	}
	#endregion

	/// <summary>
	/// Get a list of all providers. Uses NmeaServiceApplication.ProviderManager GetProviderInformation
	/// </summary>
	[LoadableAttribute(Installable=true,Description="Get a list of all providers")]
	public class SelectProvidersCmdExe : SystemCmd
	{
        protected static Logger m_nlog = LogManager.GetCurrentClassLogger(); 

		public override void Begin()
		{
			// Begin runs the privilege check, so Commit is only reached by a caller holding
			// _SiteAdminUILogin.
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
                //get a reference to the service application singleton
                NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

                //get all providers with Get information method
                ProviderBag[] providers = app.ProviderManager.GetProviderInformation();

                // The third argument equals the number of sentences written after this header: two
                // schema rows plus one row per provider. For example, 3 providers gives 5.
                FRRET ret = new FRRET(null, this.FRCMD.Command, providers.Length + 2);
                this.NmeaConnection.WelmeRelToProtocol(ret.ToSentence());

     
                //Create the FRSCH.
                string[] names = new string[]{"ProviderID", "BOType", "Name", "Enabled", "TypeID", "Url", "Username", "Password", "CallInterval", "CustomLong", "CustomString", "CallTimeout", "RouteLabel", "DefaultProvider", "IsStarted"};
                // These 15 names fix the column order; the types array and each row's values must
                // follow the same order, position by position.
                FRSCH schemaRow = new FRSCH(names);
                this.NmeaConnection.WelmeRelToProtocol(schemaRow.ToSentence());

                //Create the schema row...
                System.Type[] types = new Type[] {typeof(int), typeof(string), typeof(string), typeof(bool), typeof(string), typeof(string), 
                                                    typeof(string), typeof(string), typeof(int), typeof(long), typeof(string), typeof(int), typeof(string), typeof(bool), typeof(bool)};
                // The second FRSCH reuses the variable but carries one type per column, aligned
                // with the names sent just before it.
                schemaRow = new FRSCH(types);
                this.NmeaConnection.WelmeRelToProtocol(schemaRow.ToSentence());

                //Create FRROW for each Provider row...
                for (int i = 0; (i < providers.Length); i = (i + 1))
                {
                    ProviderBag provider = providers[i];

                    // Bool and int fields go through FRVAL.ToField. CustomLong is sent as its
                    // ToString text, while its schema type is long.
                    object[] values = new object[] {
                                                    provider.ID,
                                                    provider.BoType,
                                                    provider.Name,
                                                    FRVAL.ToField(provider.Enabled),
                                                    FRVAL.ToField(provider.TypeID),
                                                    provider.Url,
                                                    provider.Username,
                                                    provider.Password,
                                                    FRVAL.ToField(provider.CallInterval),
                                                    provider.CustomLong.ToString(),
                                                    provider.CustomString,
                                                    FRVAL.ToField(provider.Timeout),
                                                    provider.RouteLabel,
                                                    FRVAL.ToField(provider.DefaultProvider),
                                                    FRVAL.ToField(provider.IsStarted)                                                    
                                                };
                    FRROW providerRow = new FRROW(values);
                    this.NmeaConnection.WelmeRelToProtocol(providerRow.ToSentence());
                }
            }
            catch (System.Exception exp)
            {
                // If the exception comes partway through, the sentences already written to the
                // connection are not withdrawn.
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                throw new WelmeRel.Online.GateCmdException(exp.Message, exp);
            }
        }

		public override string Name
		{
			get{return "_SelectProviders";}
		}
		
		public override string Namespace
		{
			get{return "WelmeRel";}
		}
	}
}
