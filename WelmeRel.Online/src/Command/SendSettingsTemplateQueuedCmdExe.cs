/*
 * Queues a settings profile to one device. FRVAL sentences set the device ID, transport and
 * profile ID, and Commit then loads the device, expands the profile's template with a hex template
 * parser whose variables come from that device's parameters, and sends the resulting bytes. Commit
 * relies on the fields that DoProcessSentence fills in, so all sentences must be processed before
 * it. Begin and Rollback do nothing.
 */
using System;
using System.Text;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Geo;
using Privitix.Message;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Message;
using WelmeRel.Online.Command.Template;
using WelmeRel.Online.Command.Outgoing;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Online.Command
{
    [Loadable(Installable = true, Description = "Queue settings profile to connection.")]
    public class SendSettingsTemplateQueuedCmdExe : OutgoingSystemCmd
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stays 0 unless a DeviceID value arrives, and Commit treats 0 as missing.
        /// </summary>
        private int m_iDevice = 0;
        private string m_strTransport = null;
        /// <summary>
        /// Stays 0 if no SettingProfileId value arrives, and Commit still looks up a profile with
        /// that ID.
        /// </summary>
        private int m_intSettingsProfileId = 0;

        public override void Begin()
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                try
                {
                    // Unknown names are ignored without error, and a repeated name overwrites the
                    // earlier value, so the last one wins.
                    FRVAL val = new FRVAL(sentence);

                    // A non-numeric device or profile ID is logged and rethrown, which aborts the
                    // command.
                    if (val.IsName("DeviceID"))
                        m_iDevice = int.Parse(val.Value);
                    else if (val.IsName("Transport"))
                        m_strTransport = val.Value;
                    else if (val.IsName("SettingProfileId"))
                        m_intSettingsProfileId = int.Parse(val.Value);
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(string.Format("Error parsing {0}", sentence), ex);
                    throw;
                }
            }
        }

        public override QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.DoNotCare; }
        }

        public override void Rollback()
        {
        }

        public override void Commit()
        {
            Directory.Device dev;
            TemplateParserHex parser = new TemplateParserHex();

            // DeviceID 0, whether missing or explicit, is a QueueFatalError, which keeps the
            // command from running at all.
            if (m_iDevice != 0)
            {
                // The device is loaded before the resolver is attached because the lambda captures
                // dev and reads it later, when Parse runs.
                dev = new Directory.Device();
                dev.LoadByID(m_iDevice);
            }
            else
                throw new QueueFatalError("Missing arguments. DeviceID or TerminalSessionID");

            // Each template variable resolves to the ASCII bytes of the device parameter with the
            // same name; non-ASCII characters become '?'.
            parser.ResolveVariable += (source, strKey) =>
                {
                    // Called from parser.Parse for the template's variables.
                    string strValue = dev.GetParameter(strKey).Value;
                    return Encoding.ASCII.GetBytes(strValue);
                };

            // The Transport value is read in but never used to choose a route here.
            byte[] data = parser.Parse(new SettingsProfileReader().GetById(m_intSettingsProfileId).Template);

            // base.Commit runs only after the bytes are sent, so a failed profile lookup, parse or
            // send skips it.
            SendToDevice(data);
            base.Commit();
        }

        public override bool RequiresAck
        {
            get
            {
                return false;
            }
        }

        public override string Name
        {
            get
            {
                return "_SendSettingsTemplateQueued";
            }
        }

        public override string Namespace
        {
            get
            {
                return "WelmeRel";
            }
        }
    }
}
