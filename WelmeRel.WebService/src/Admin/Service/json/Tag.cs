/*
 * Exposes tag management over JSON-RPC: list, fetch, save and remove. Each call forwards to a
 * JsonTagManagerFacade, which is created on first use and takes its session ID from the request's
 * session cookie.
 */
using Privitix.Json.Rpc;
using Jayrock.JsonRpc;
using Jayrock.JsonRpc.Web;
using Privitix.Serialization;
using Privitix.Web.Services.Validation;
using WelmeRel.Admin.Service.ViewBags;

namespace WelmeRel.Admin.Service.json
{
    public class Tag : JsonServiceBase
    {
        JsonTagManagerFacade m_facade;

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetTags(int appId)
        {
            return Facade.GetTags(appId);
        }

        /// <summary>
        /// The RPC name GetTagById maps to the facade's GetTagByID.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetTagById(int appId, int iTagID)
        {
            return Facade.GetTagByID(appId, iTagID);
        }

        /// <summary>
        /// The Validate attribute marks tagBag for validation before the save is forwarded.
        /// </summary>
        [JsonRpcMethod]
        [Validate]
        public void SaveTag(int appId, TagBag tagBag)
        {
            Facade.SaveTag(appId, tagBag);
        }

        [JsonRpcMethod]
        public void RemoveTag(int appId, int iTagID)
        {
            Facade.RemoveTag(appId, iTagID);
        }

        /// <summary>
        /// The facade is created on the first access and kept in m_facade for later calls on this
        /// instance.
        /// </summary>
        public JsonTagManagerFacade Facade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade = new JsonTagManagerFacade();
                }

                return m_facade;
            }
        }
    }
}
