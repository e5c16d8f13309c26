/*
 * Handles _SendRawData on the server. DoProcessSentence parses the request's named values into
 * fields, then Commit resolves an outgoing connection and passes the data to it through
 * ProtocolToDevice. A nonzero DeviceID is resolved through the application's outgoing connection
 * for that device; otherwise a nonzero TerminalSessionID is resolved through the terminal manager
 * plugin. TemplateParserHex turns the data string into bytes before it is sent.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Data;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using NLog;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Directory;
using WelmeRel.Online;
using WelmeRel.Online.Net;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Template;
using Privitix.DAO;
using WelmeRel.Online.Directory.Service;

namespace WelmeRel.Terminal
{
    [Loadable(Installable = true, Description = "Send raw data to connection.")]
    public class SendRawDataCmdExe : SystemCmd
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Zero means the ID was not given; in Commit a nonzero DeviceID takes precedence over
        /// TerminalSessionID.
        /// </summary>
        private int m_iDevice = 0;
        private string m_strTransport = null;
        private string m_strData = null;
        private long m_lngTerminalSessionID = 0;

        public override void Begin()
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            FRVAL frval;
            if (FRVAL.IsFRVAL(sentence))
            {
                try
                {
                    frval = new FRVAL(sentence);

                    // Numeric IDs are parsed from the value text, so a non-numeric value throws,
                    // is logged and is rethrown below.
                    if (frval.IsName("DeviceID"))
                        m_iDevice = int.Parse(frval.Value);
                    else if (frval.IsName("Transport"))
                        m_strTransport = frval.Value;
                    else if (frval.IsName("TerminalSessionID"))
                        m_lngTerminalSessionID = long.Parse(frval.Value);
                    else if (frval.IsName("Data"))
                        m_strData = frval.Value;
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(String.Format("Error parsing {0}", sentence), ex);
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

                NmeaConnection conn = null;

                TemplateParserHex templateParser = new TemplateParserHex();
                Device dev = null;

                // If both IDs are set, only the device path runs. If neither is set, an
                // ArgumentException is raised and the catch block wraps it in a GateCmdException.
                if (m_iDevice != 0)
                {
                    dev = new Device();
                    dev.LoadByID(m_iDevice);
                    conn = app.GetOutgoingConnection(dev, m_strTransport, null);
                }
                else if (m_lngTerminalSessionID != 0)
                {
                    TerminalManager termMgr = null;
                    ServicePluginBag[] spb = app.GetServicePluginInformation(typeof(TerminalManager));
                    // The first registered TerminalManager plugin is used; if there is none, or
                    // the plugin is not a TerminalManager, the not-enabled error follows.
                    if (spb.Length >= 1)
                        termMgr = app.GetServicePlugin(spb[0].ID) as TerminalManager;

                    if (termMgr != null)
                    {
                        conn = termMgr.GetNmeaConnection(m_lngTerminalSessionID, m_strTransport);
                        // The device is taken from the connection only when the connection has a
                        // session. Otherwise dev stays null and template variables are not
                        // resolved.
                        if (conn.Session != null)
                        {
                            dev = conn.Device;
                        }
                    }
                    else
                    {
                        throw new GateCmdException("Terminal Service Plugin not enabled");
                    }
                }
                else
                {
                    throw new ArgumentException("Missing arguments. DeviceID or TerminalSessionID");
                }

                if (conn == null)
                {
                    throw new NotFoundException("Outgoing connection not found");
                }                
                
                if(dev != null)
                {
                    // Template variables in the data are looked up as parameters of the target
                    // device and replaced with the ASCII bytes of their values.
                    templateParser.ResolveVariable += delegate(TemplateParserHex source, String strKey)
                    {
                        string strValue = dev.GetParameter(strKey).Value;
                        return Encoding.ASCII.GetBytes(strValue);
                    };
                }

                byte[] data = templateParser.Parse(m_strData);

                conn.ProtocolToDevice(data);
                
                // This is reached only after the bytes have been handed to the connection, so a
                // failed send skips it.
                base.Commit();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                // This is an exact type match: a GateCmdException is rethrown as is, and other
                // exceptions are wrapped with the command name and their message.
                if (ex.GetType() == typeof(GateCmdException))
                    throw;
                else
                    throw new GateCmdException("Error executing _SendRawData. " + ex.Message, ex);
            }
        }

        public override string Name { get { return "_SendRawData"; } }
        public override string Namespace { get { return "WelmeRel"; } }
    }
}
