/*
 * Answers the _SelectSmsRouteProviders command by writing a table of the sms route providers known
 * to the provider manager of the singleton service application. Commit fetches the provider list,
 * then sends, in this order, an FRRET header with the sentence count, a schema of field names, a
 * schema of field types and one FRROW per provider built from its provider bag. The three lists of
 * names, types and row values are matched by position only. Any exception is logged and rethrown
 * as GateCmdException.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Net.Command;
using Privitix.Nmea;

namespace WelmeRel.Online.Net.Providers.Command
{
    [Privitix.Reflection.Loadable(
     Installable = true,
     Description="Get a list of all sms route providers")]
    public class SelectSmsRouteProvidersCmdExe : SelectProvidersCmdExe
    {
        /// <summary>
        /// All work happens here; apart from FRCMD.Command, nothing from the incoming command is
        /// read.
        /// </summary>
        public override void Commit()
        {
            try
            {
                NmeaServiceApplication nsa = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                List<SmsRouteProvider> providers = nsa.ProviderManager.GetSmsRouteProviderInformation(false);
                // The count is providers.Count + 2: the two schema sentences plus one row per
                // provider. With 4 providers it is 6.
                FRRET ret = new FRRET(null, FRCMD.Command, (providers.Count + 2));
                // The header goes out before any schema or row and carries the number of sentences
                // that follow it.
                NmeaConnection.WelmeRelToProtocol(ret.ToSentence());

                // The order of these names must match valueTypes and the fields in each row; a
                // column added to one list must be added to all three.
                string[] strFieldNames = new string[] { 
                    "ProviderID",
					"BOType",
					"Name", 
					"Enabled", 
					"TypeID",
					"Url", 
					"Username",
					"Password",
					"CallInterval", 
					"CustomLong", 
					"CustomString", 
					"CallTimeout", 
					"RouteLabel", 
					"DefaultProvider", 
					"IsStarted", 
                    "ExecutionOrder",
                    "ApplicationTags",
                    "PhoneNumbers",
                    "MSISDN",
                    "SupportsIncoming",
                    "ListenerURL",
                    "VirtualASCXFilePath"
                };

                FRSCH sch = new FRSCH(strFieldNames);
                // The name schema is sent before the type schema, so the type at each position
                // describes the column named at the same position.
                NmeaConnection.WelmeRelToProtocol(sch.ToSentence());

                // There are 22 types, one for each of the 22 names above and the 22 values in each
                // row.
                Type[] valueTypes = new Type[] { 
                    typeof(int),	      // "ProviderID",
					typeof(string),	      // "BOType",
					typeof(string),	      // "Name",
					typeof(Boolean),	  // "Enabled"
					typeof(string),       // "TypeID",
					typeof(string),		  // "Url", 
					typeof(string),		  // "Username",
					typeof(string),		  // "Password",
					typeof(int),		  // "CallInterval", 
					typeof(long),		  // "CustomLong",
					typeof(string),		  // "CustomString"
					typeof(int),		  // "CallTimeout", 
					typeof(string), 	  // "RouteLabel", 
					typeof(Boolean),	  // "DefaultProvider",
					typeof(Boolean),	  // "IsStarted", 
					typeof(int),		  // "ExecutionOrder", 
                    typeof(string),       // "ApplicationTags",
                    typeof(string),       // "PhoneNumbers",
                    typeof(string),       // "MSISDN",
                    typeof(bool),         // "SupportsIncoming",
                    typeof(string),       // "ListenerURL",
                    typeof(string),       // "VirtualASCXFilePath"
                };

                FRSCH typesSch = new FRSCH(valueTypes);
                NmeaConnection.WelmeRelToProtocol(typesSch.ToSentence());

                // With an empty list no row is sent and the header count is 2, so only the two
                // schemas follow.
                foreach (SmsRouteProvider provider in providers)
                {
                    SmsRouteProviderBag bag = provider.ToProviderBag();

                    // Tag IDs and phone numbers are each sent as one string separated by ";", so
                    // tags 1 and 2 become "1;2".
                    string[] appTags = Array.ConvertAll<int, string>(bag.ApplicationTags, item => item.ToString());

                    // Numbers and booleans pass through FRVAL.ToField, except CustomLong, which is
                    // formatted with ToString. The CallTimeout column carries bag.Timeout, and the
                    // MSISDN is sent in its Raw form.
                    object[] strFields = new object[] { 
                        FRVAL.ToField(bag.ID),
						bag.BoType,
						bag.Name,
						FRVAL.ToField(bag.Enabled), 
						FRVAL.ToField(bag.TypeID),
						bag.Url,
						bag.Username,
						bag.Password,
						FRVAL.ToField(bag.CallInterval),
						bag.CustomLong.ToString(),
						bag.CustomString,
						FRVAL.ToField(bag.Timeout), 
						bag.RouteLabel,
						FRVAL.ToField(bag.DefaultProvider),
						FRVAL.ToField(bag.IsStarted),
                        FRVAL.ToField(bag.ExecutionOrder),
                        String.Join(";", appTags),
                        String.Join(";", bag.PhoneNumbers),
                        bag.MSISDN.Raw,
                        FRVAL.ToField(bag.SupportsIncoming),
                        bag.ListenerURL,
                        bag.VirtualASCXFilePath
                    };

                    FRROW row = new FRROW(strFields);
                    // Each provider goes out as its own sentence, right after its row is built.
                    NmeaConnection.WelmeRelToProtocol(row.ToSentence());
                }
            }
            catch (Exception e)
            {
                // The log entry is keyed by the exception's type name, and the rethrown
                // GateCmdException keeps the same message with the original exception as its inner
                // exception.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw new GateCmdException(e.Message, e);
            }
        }

        public override string Name
        {
            // The command name this executor answers to. It is the same name that the FRRET header
            // echoes back through FRCMD.Command.
            get { return "_SelectSmsRouteProviders"; }
        }
    }
}
