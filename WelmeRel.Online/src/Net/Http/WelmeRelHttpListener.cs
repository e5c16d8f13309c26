/*
 * Concrete HTTP listener for the WelmeRel protocol on path WelmeRel. New requests get a
 * WelmeRelHttpConnection. Requests that carry a cmd query parameter are first matched to an
 * existing pooled connection by the IMEI read from that command.
 */
using System;
using System.Net;
using Privitix.Directory;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Tcp;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Http
{
    /// <summary>
    /// Listener for protocol WelmeRel over HTTP
    /// </summary>
    [Loadable(Installable = true, Description = "WelmeRel Protocol over HTTP")]
    public class WelmeRelHttpListener : HttpNmeaListener
    {
        /// <summary>
        /// Returns the connection object.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>A new connection object.</returns>
        protected override HttpNmeaConnection CreateHttpConnection(HttpListenerContext context)
        {
            return new WelmeRelHttpConnection(context);
        }

        /// <summary>
        /// The HTTP path
        /// </summary>
        /// <remarks>The path is case sensitive.</remarks>
        protected override string HttpPath
        {
            get { return "WelmeRel"; }
        }

        /// <summary>
        /// String ID identifying this protocol.
        /// </summary>
        public override string ProtocolID
        {
            get { return "WelmeRel"; }
        }

        /// <summary>
        /// Performs the installation of the listener
        /// </summary>
        /// <param name="typeInfo">The type info.</param>
        public override void Install(LoadableType typeInfo)
        {
            // Install sets port 8008 and enables the listener before the base install runs.
            ServerPort = 8008;
            Enabled = true;
            base.Install(typeInfo);
        }

        protected override HttpNmeaConnection FindConnection(HttpListenerContext context)
        {
            HttpNmeaConnection conn = null;

            string cmd = context.Request.QueryString["cmd"];
            if (null != cmd)
            {
                string imei = m_GetIMEI(cmd);

                // The result is cast with as, so a match that is not an HttpNmeaConnection counts
                // as none and a new connection is created instead.
                conn = FindConnection(imei) as HttpNmeaConnection;
            }

            return conn;
        }

        /// <summary>
        /// Parses the command without requiring a checksum. The first pass sees only the text as
        /// written; the second appends CRLF so that a final sentence without a line end is
        /// completed. An FRCMD sentence yields its trimmed field 1 when that is non-blank. An FRLIN
        /// sentence whose field 1 is "imei", in any case, yields field 2.
        /// </summary>
        private string m_GetIMEI(string strCmd)
        {
            string strReturn = null;
            Parser p = new Parser();
            p.ChecksumMandatory = false;
            p.Write(strCmd); // Write without CRLF
            Sentence s = null;
            for (int i = 0; i < 2; i++) // Second pass with CRLF appended
            {
                while (null != (s = p.NextSentence()))
                {
                    if (FRCMD.IsFRCMD(s))
                    {
                        if (false == string.IsNullOrEmpty(s.GetField(1)))
                        {
                            strReturn = s.GetField(1).Trim();
                            if (string.IsNullOrEmpty(strReturn))
                            {
                                strReturn = null;
                            }
                            else
                            {
                                // break leaves only the inner while. The outer loop still writes
                                // the CRLF and runs its second pass, where a later matching
                                // sentence would replace the value.
                                break;
                            }
                        }
                    }
                    else if (FRLIN.IsFRLIN(s))
                    {
                        if (String.Compare("imei", s.GetField(1), true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                        {
                            strReturn = s.GetField(2);
                            break;
                        }
                    }
                }

                p.Write("\r\n");
            }

            // Null when no FRCMD or FRLIN sentence supplied a value.
            return strReturn;
        }
    }
}
