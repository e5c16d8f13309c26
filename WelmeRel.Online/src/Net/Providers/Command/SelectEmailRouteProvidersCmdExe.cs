/*
 * Answers _SelectEmailRouteProviders by streaming the installed email route providers as protocol
 * sentences. It sends a return header, then a schema of field names, then a schema of field types,
 * then one row per provider. The names, the types and each row's values are positional and must
 * stay aligned. Each holds 25 entries, so a new column has to be added at the same index in all
 * three.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Net.Command;
using Privitix.Nmea;

namespace WelmeRel.Online.Net.Providers.Command
{
    [Privitix.Reflection.Loadable(
     Installable = true,
     Description="Get a list of all email route providers")]
    public class SelectEmailRouteProvidersCmdExe : SelectProvidersCmdExe
    {
        public override void Commit()
        {
            try
            {
                NmeaServiceApplication nsa = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                List<EmailRouteProvider> providers = nsa.ProviderManager.GetEmailRouteProviderInformation(false);
                // The header count is the provider rows plus the two schema sentences, so 3
                // providers give 5, and no providers give 2 with no rows following.
                FRRET ret = new FRRET(null, FRCMD.Command, (providers.Count + 2));
                NmeaConnection.WelmeRelToProtocol(ret.ToSentence());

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
                    "EmailAddressPatterns",
					"SmtpSender",
					"SmtpHostname",
					"SmtpPortNumber",
					"SmtpUsername",
					"SmtpPassword",
					"SmtpSslEnabled",
					"VirtualASCXFilePath"
                };

                FRSCH sch = new FRSCH(strFieldNames);
                NmeaConnection.WelmeRelToProtocol(sch.ToSentence());

                // Entry i gives the type of the field named at index i in strFieldNames.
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
                    typeof(string),       // "EmailAddressPatterns",
					typeof(string),		  // "SmtpSender",
					typeof(string),		  // "SmtpHostname",
					typeof(int),		  // "SmtpPortNumber",
					typeof(string),		  // "SmtpUsername",
					typeof(string),		  // "SmtpPassword",
					typeof(Boolean),	  // "SmtpSslEnabled",
					typeof(string),       // "VirtualASCXFilePath"
                };

                FRSCH typesSch = new FRSCH(valueTypes);
                NmeaConnection.WelmeRelToProtocol(typesSch.ToSentence());

                foreach (EmailRouteProvider provider in providers)
                {
                    EmailRouteProviderBag bag = provider.ToProviderBag();

                    // Tag IDs are joined with ";", so {3, 7} becomes "3;7" and an empty array
                    // gives an empty string; email address patterns are joined the same way below.
                    string[] appTags = Array.ConvertAll<int, string>(bag.ApplicationTags, item => item.ToString());

                    // The CallTimeout column is filled from bag.Timeout. Unset SMTP port or SSL
                    // values are sent as null fields rather than being converted.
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
                        String.Join(";", bag.EmailAddressPatterns),

						bag.SmtpSender,
						bag.SmtpHostname,
						bag.SmtpPortNumber.HasValue ? FRVAL.ToField(bag.SmtpPortNumber.Value) : null,
						bag.SmtpUsername,
						bag.SmtpPassword,
						bag.SmtpSslEnabled.HasValue ? FRVAL.ToField(bag.SmtpSslEnabled.Value) : null,
						bag.VirtualASCXFilePath
                    };

                    FRROW row = new FRROW(strFields);
                    NmeaConnection.WelmeRelToProtocol(row.ToSentence());
                }
            }
            catch (Exception e)
            {
                // Sentences already sent are not withdrawn. The error is logged under the
                // exception's type name and rethrown as a GateCmdException that carries the same
                // message.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw new GateCmdException(e.Message, e);
            }
        }

        public override string Name
        {
            get { return "_SelectEmailRouteProviders"; }
        }
    }
}
