/*
 * Exposes role management over JSON-RPC. Each method forwards to a JsonRoleManagerFacade, which is
 * created on first use and takes its session ID from the request's session cookie. Some calls
 * return the facade's own SerializationWrapper, while GetPrivileges and GetRoleState wrap the
 * facade's raw result here under the key "result".
 */
using Privitix.Json.Rpc;
using Jayrock.JsonRpc;
using Jayrock.JsonRpc.Web;
using Privitix.Serialization;
using Privitix.Web.Services.Validation;
using WelmeRel.Admin.Service.ViewBags;

namespace WelmeRel.Admin.Service.json
{
    public class Role : JsonServiceBase
    {
        JsonRoleManagerFacade m_facade;

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetRoles(int appId)
        {
            return Facade.GetRoles(appId);
        }

        [JsonRpcMethod]
        public void DeleteRole(int appId, int iRoleID)
        {
            Facade.DeleteRole(appId,iRoleID);
        }

        /// <summary>
        /// The Validate attribute marks rsBag for validation before the save is forwarded.
        /// </summary>
        [JsonRpcMethod]
        [Validate]  
        public void SaveRole(int appId, RoleSaveBag rsBag)
        {
            Facade.SaveRole(appId,rsBag);
        }

        /// <summary>
        /// bCopy is forwarded unchanged with the role ID.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetRoleByID(int appId, int iRoleID, bool bCopy)
        {
            return Facade.GetRoleByID(appId, iRoleID, bCopy);
        }

        /// <summary>
        /// Here the facade result is wrapped by this method, unlike GetRoles, which returns the
        /// facade's wrapper as it is.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetPrivileges(int appId)
        {
            return new SerializationWrapper(Facade.GetPrivileges(appId), "result");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetRoleState(int appId, PrivilegeInfoBag pib)
        {
            return new SerializationWrapper(Facade.GetRoleState(appId, pib), "result");
        }

        /// <summary>
        /// Forwards one PrivilegeInfoBag together with an array of role states in a single call.
        /// </summary>
        [JsonRpcMethod]
        public void UpdateRoles(int appId, PrivilegeInfoBag privilegeInfoBag, RoleStateBag[] arrRolesState)
        {
            Facade.UpdateRoles(appId, privilegeInfoBag, arrRolesState);
        }

        /// <summary>
        /// The facade is created on the first access and kept in m_facade for later calls.
        /// </summary>
        public JsonRoleManagerFacade Facade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade = new JsonRoleManagerFacade();
                }
                return m_facade;
            }
        }
    }
}
