/*
 * Handles the return for a _ProxyMessage command. Sentences go to the base class unchanged. At
 * commit the return object itself is passed, with its connection, to the first
 * ProxyMessageProvider whose OwnerID equals the connection user's ID. If no provider matches, the
 * loop ends without delivering anything and base.Commit still runs.
 */
using System.Linq;
using Privitix.Nmea;
using Privitix.Message;
using Privitix.Reflection;
using WelmeRel.Online.Net;

namespace WelmeRel.Online.Command
{
     [Loadable(Installable = true, Description = "Handles messages from WelmeRel Proxy")]
     public class ProxyMessageRet : IncomingRet
     {
       public override void Begin()
        {
          
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            base.DoProcessSentence(sentence);
        }

        public override void Commit()
        {
      
                NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                foreach (MessageProvider mp in app.ProviderManager.GetMessageProvidersByType(typeof(ProxyMessageProvider)))
                {
                    ProxyMessageProvider pmp = (ProxyMessageProvider)mp;

                    // The loop breaks after the first match, so at most one provider receives the
                    // response.
                    if (NmeaConnection.GateUser.ID == pmp.OwnerID)
                    {
                    
                        pmp.ReceiveResponseFromProxy(this.NmeaConnection, this);
                      break;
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

     }
}
