/*
 * Collects a client address, message text and UTC timestamp from the FRVAL sentences of an
 * incoming command. At commit it wraps them in a ProxyMessage and hands it, with the connection,
 * to the ProxyMessageProvider whose OwnerID matches the connection user's ID. DoProcessSentence
 * fills the three fields and Commit reads them, so every sentence must be processed before Commit.
 * Errors while reading sentences are logged and swallowed. Errors while delivering are logged and
 * rethrown only for the listed exception types.
 */
using System;
using System.Linq;
using Privitix.Nmea;
using Privitix.Message;
using Privitix.Reflection;
using WelmeRel.Online.Net;


namespace WelmeRel.Online.Command
{
    [Loadable(Installable = true, Description = "Handles messages from WelmeRel Proxy")]
    public class ProxyMessageCmd : IncomingCmd
    {
        public override void Begin()
        {
          
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            try
            {
                // Sentences that are not FRVAL are ignored, and so are FRVAL names other than the
                // three below. A repeated name overwrites the earlier value.
                if (FRVAL.IsFRVAL(sentence))
                {
                    FRVAL val = new FRVAL(sentence);

                    if (val.IsName("ClientAddress"))
                    {
                        this.m_strClientAddress = val.Value;
                    }
                    else if (val.IsName("Message"))
                    {
                        this.m_strMessage = val.Value;
                    }
                    else if (val.IsName("TimeStamp"))
                    {
                        // A conversion failure here falls into the catch below, so the timestamp
                        // stays at DateTime.MinValue unless a later TimeStamp value converts.
                        this.m_dtUTC = (DateTime)val.ValueAsObject(typeof(DateTime));
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        public override void Commit()
        {
            ProxyMessage pm = null;
            // Delivery needs a non-empty client address and a message that is not null; an empty
            // message string still passes. Otherwise nothing is delivered and only base.Commit
            // runs.
            if (!string.IsNullOrEmpty(m_strClientAddress) && m_strMessage != null)
            {
                try
                {
                    NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                    bool foundProvider = false;
                    //NOTE: Find all ProxyMessageProvider that owns this connection and deliver the message to it
                    foreach (MessageProvider mp in app.ProviderManager.GetMessageProvidersByType(typeof(ProxyMessageProvider)))
                    {
                        ProxyMessageProvider pmp = (ProxyMessageProvider)mp;
                          
                        NmeaConnection conn = this.NmeaConnection;

                        // Only the first provider whose OwnerID equals the connection user's ID
                        // receives the message, because the loop breaks there.
                        if (NmeaConnection.GateUser.ID == pmp.OwnerID)
                        {
                            pm = new ProxyMessage(this.m_strClientAddress, this.m_strMessage, this.m_dtUTC);
                            pmp.ReceiveMessageFromProxy(conn, pm);                       
                            foundProvider = true;
                            break;
                        }
                    }
                    // Throwing NotFoundException sends the no-match case into the catch, where it
                    // is one of the rethrown types.
                    if (!foundProvider)
                        throw new Privitix.DAO.NotFoundException("ProxyMessageProvider not found");
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    // pm is still null if the failure happened before a provider matched, so the
                    // logged value can be null.
                    m_nlog.Error("{0}", pm);
                    // Any other exception type is logged and dropped, and base.Commit still runs
                    // afterwards. The listed types leave the method before base.Commit.
                    if (ex is Privitix.DAO.NotFoundException || ex is Privitix.Threading.LockTimeoutException || ex is Privitix.DAO.ConnectionException || ex is Privitix.Directory.Security.AuthorizationException || ex is AuthorizationException)
                        throw;
                }
            }
            base.Commit();
        }
        public override void Rollback()
        {
        }

        public override string Name
        {
            get
            {
                return "_ProxyMessage";
            }
        }

        public override string Namespace
        {
            get
            {
                return "WelmeRel";
            }
        }

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();


        string m_strClientAddress = null;
        string m_strMessage = null;
        DateTime m_dtUTC = DateTime.MinValue;
    }
}
