/*
 * Lets a client connection announce that it can handle outgoing _ProxyMessage commands. Commit
 * looks through the ProxyMessageProvider instances for the first one whose OwnerID equals the
 * connection user's ID. It then registers the connection with that provider as an outgoing proxy.
 * Sentences are ignored.
 */
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Message;
using Privitix.Reflection;
using WelmeRel.Online.Net;

namespace WelmeRel.Online.Command
{
    [Loadable(Installable = true, Description = "Client, e.g. a SMS Proxy, announces it can process outgoing _ProxyMessage commands")]
    public class SupportsProxyMessageCmdExe : IncomingCmd
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public override void Begin()
        {

        }

        protected override void DoProcessSentence(Sentence sentence)
        {
    
        }

        public override void Commit()
        {
           
              NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

            System.Collections.IEnumerable proxyProviders = app.ProviderManager.GetMessageProvidersByType(typeof(ProxyMessageProvider));
            bool bFoundProvider = false;
            foreach (MessageProvider mp in proxyProviders)
            {
                // The as-cast with a null check skips objects of another type instead of throwing,
                // unlike the direct casts in ProxyMessageCmd and ProxyMessageRet.
                ProxyMessageProvider pmp = mp as ProxyMessageProvider;

                //NOTE: Find all ProxyMessageProvider that owns this connection and attach this connection.
                if (pmp != null && pmp.OwnerID == NmeaConnection.GateUser.ID)
                {
                    pmp.RegisterOutgoingProxy(NmeaConnection);
                    bFoundProvider = true;
                    break;
                }
            }

            // Without a matching provider the command throws before base.Commit, so the
            // announcement is not committed.
            if (!bFoundProvider)
                throw new Privitix.DAO.NotFoundException("No ProxyMessageProvider is found. Please start/add under SiteAdmin -> Service -> Providers");

            base.Commit();
        }

        public override void Rollback()
        {
        }

        public override string Name
        {
            get
            {
                return "_SupportsProxyMessage";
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
