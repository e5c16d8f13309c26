/*
 * Exposes an application's event rules over JSON-RPC. GetRules forwards to a JsonEventRuleFacade,
 * which is created on first use and takes its session ID from the request's session cookie.
 */
using Privitix.Json.Rpc;
using Jayrock.JsonRpc;
using Jayrock.JsonRpc.Web;
using Privitix.Serialization;
using WelmeRel.Admin.Service.ViewBags;
using WelmeRel.Online.Directory;
using Privitix.Reflection;

namespace WelmeRel.Admin.Service.json
{
    public class EventRule : JsonServiceBase
    {
        JsonEventRuleFacade m_facade;

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetRules(int appId)
        {
            return Facade.GetRules(appId);
        }

        /// <summary>
        /// The facade is created on the first access and kept in m_facade for later calls on this
        /// instance.
        /// </summary>
        public JsonEventRuleFacade Facade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade = new JsonEventRuleFacade();
                }

                return m_facade;
            }
        }
    }
}
