/*
 * Handles _SelectTerminalSessions on the server. DoProcessSentence collects the request's named
 * values into fields, then Commit queries the terminal manager plugin and streams the result back
 * as a table. The reply is one FRRET header, a sentence of column names, a sentence of column
 * types, then one FRROW per session, all written through NmeaConnection.WelmeRelToProtocol. Fields
 * that are not set keep their defaults, so a request with no AppID runs the flag-filtered query
 * with both flags true.
 */
using System;
using System.Net.Sockets;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using NLog;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Directory;
using Privitix.DAO;
using WelmeRel.Online;
using WelmeRel.Online.Net;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Template;
using WelmeRel.Online.Directory.Service;

namespace WelmeRel.Terminal
{
    [Loadable(Installable = true, Description = "Get a list of all terminal sessions.")]
    public class SelectTerminalSessionsCmdExe : SystemCmd
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A value of 0 means no application filter; Commit picks the GetTerminalSessions overload
        /// by testing this field against zero.
        /// </summary>
        private int m_iAppID = 0;
        private DateTime m_dtLastUsed = DateTime.MinValue;
        /// <summary>
        /// Both include flags default to true and are read only when AppID is 0.
        /// </summary>
        private bool m_bIncludeUnknown = true;
        private bool m_bIncludeAuthenticated = true;

        public override void Begin()
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Sentences that are not named values are ignored, and so are names other than the
            // four below.
            if (FRVAL.IsFRVAL(sentence))
            {
                try
                {
                    FRVAL frval = new FRVAL(sentence);

                    if (frval.IsName("AppID"))
                        m_iAppID = (int)frval.ValueAsObject(typeof(int));
                    else if (frval.IsName("LastUsed"))
                        m_dtLastUsed = (DateTime)frval.ValueAsObject(typeof(DateTime));
                    else if (frval.IsName("IncludeUnknown"))
                        m_bIncludeUnknown = (bool)frval.ValueAsObject(typeof(bool));
                    else if (frval.IsName("IncludeAuthenticated"))
                        m_bIncludeAuthenticated = (bool)frval.ValueAsObject(typeof(bool));
                }
                catch (Exception ex)
                {
                    // A parse failure is logged together with the sentence that caused it and
                    // rethrown, so the command fails instead of running with a default value.
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    m_nlog.Error("Error parsing {0}", sentence);
                    throw;
                }
            }
        }

        public override void Rollback()
        {
        }

        public override void Commit()
        {
            try
            {
                NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

                TerminalManager termMgr = null;
                // Only the first registered TerminalManager plugin is used. If none is registered,
                // or the returned plugin is not a TerminalManager, termMgr stays null and the else
                // branch reports the plugin as not enabled.
                ServicePluginBag[] spb = app.GetServicePluginInformation(typeof(TerminalManager));
                if (spb.Length >= 1)
                    termMgr = app.GetServicePlugin(spb[0].ID) as TerminalManager;

                if (termMgr != null)
                {
                    TerminalSessionBag[] bags = null;

                    if (m_iAppID == 0)
                        bags = termMgr.GetTerminalSessions(m_dtLastUsed, m_bIncludeUnknown, m_bIncludeAuthenticated);
                    else
                        bags = termMgr.GetTerminalSessions(m_iAppID, m_dtLastUsed);

                    // The count covers the two schema sentences plus one row per session; for
                    // example, 3 sessions give 5 sentences after this header.
                    FRRET frret = new FRRET(null, base.FRCMD.Command, (bags.Length + 2));
                    NmeaConnection.WelmeRelToProtocol(frret.ToSentence());

                    // The column order here must match the types array below and the order of
                    // values in each row.
                    string[] names1 = new string[] { "TerminalSessionID", "DeviceID", "DeviceName", "Username",
                        "LastUsed", "PhoneNumner", "IMEI", "Protocol", 
                        "ListenerPort", "ListenerTransport" };
                    FRSCH frsch1 = new FRSCH(names1);
                    NmeaConnection.WelmeRelToProtocol(frsch1.ToSentence());

                    Type[] types1 = new Type[] { typeof(long), typeof(int), typeof(string), typeof(string), 
                        typeof(DateTime), typeof(string), typeof(string), typeof(string),
                        typeof(int), typeof(string) };
                    FRSCH frsch2 = new FRSCH(types1);
                    NmeaConnection.WelmeRelToProtocol(frsch2.ToSentence());

                    if (bags != null)
                    {
                        foreach (TerminalSessionBag bag in bags)
                        {
                            DeviceBag? dev = bag.Device; // store in a local variable so we don't get new object from get property everytime we access the member

                            // A session without a device gets ID 0, the name "Unknown" and a null
                            // phone number and IMEI. LastUsed is converted with FRVAL.ToField
                            // rather than sent as a raw DateTime.
                            object[] fields = new object[] { 
                                bag.ID
                                , dev.HasValue ? dev.Value.ID : 0
                                , dev.HasValue ? dev.Value.Name : "Unknown"
                                , bag.Username                                 
                                , FRVAL.ToField(bag.LastUsed)
                                , dev.HasValue ? dev.Value.MSISDN.ToString() : null
                                , dev.HasValue ? dev.Value.IMEI : null
                                , bag.Protocol
                                , bag.ListenerPort
                                , bag.ListenerTransport                                 
                            };
                            FRROW frrow = new FRROW(fields);
                            NmeaConnection.WelmeRelToProtocol(frrow.ToSentence());
                        }
                    }
                }
                else
                {
                    throw new GateCmdException("Terminal Service Plugin not enabled");
                }

            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                // This is an exact type match: a GateCmdException passes through unchanged, and
                // anything else, subclasses included, is wrapped with the command name and the
                // original message.
                if (ex.GetType() == typeof(GateCmdException))
                    throw;
                else
                    throw new GateCmdException("Error executing _SelectTerminalSessions. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Matches the command name that SelectTerminalSessionsCmdBuilder sends.
        /// </summary>
        public override string Name { get { return "_SelectTerminalSessions"; } }
        public override string Namespace { get { return "WelmeRel"; } }
    }
}
