/*
 * Exposes listing and closing of sessions over JSON-RPC. Both calls forward to a
 * JsonSessionManagerFacade, which is created on first use and takes its session ID from the
 * request's session cookie.
 */
using Privitix.Json.Rpc;
using Jayrock.JsonRpc;
using Jayrock.JsonRpc.Web;
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.json
{
    public class Session : JsonServiceBase
    {
        JsonSessionManagerFacade m_facade;

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSessions(int appId)
        {
            return Facade.GetSessions(appId);
        }

        /// <summary>
        /// Forwards the whole array of session IDs to close in a single facade call.
        /// </summary>
        [JsonRpcMethod]
        public void CloseSessions(int appId, int[] IDsToClose)
        {
            Facade.CloseSessions(appId, IDsToClose);
        }

        public JsonSessionManagerFacade Facade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade = new JsonSessionManagerFacade();
                }

                return m_facade;
            }
        }
    }
}
