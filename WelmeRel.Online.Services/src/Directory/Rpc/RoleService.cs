/*
 * Exposes role and privilege operations over JSON-RPC by forwarding each call to a RoleFacade that
 * is created once per handler instance from the session id. Read methods wrap the facade result in
 * a SerializationWrapper under the key "result". Write methods return nothing. The only state is
 * the cached facade.
 */
using Privitix.Json.Rpc;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.ViewBags;
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.JsonRpc;
using Privitix.Serialization;
using Privitix.Reflection;

namespace WelmeRel.Online.Services.Directory.Rpc
{
    /// <summary>
    /// JSON-RPC front for roles and privileges, published under "Role". The TypeInformation
    /// attributes register the role bag types for serialization.
    /// </summary>
    [MigratedService]
    [Loadable(Description = "Role RPC Service")]
    [TypeInformation(typeof(RoleDetailsBag))]
    [TypeInformation(typeof(RoleBag))]
    public class RoleService : RpcHandler
    {
        /// <summary>
        /// Holds null until Facade is first read, then the instance is reused.
        /// </summary>
        RoleFacade m_facade;

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetRoles(int appId)
        {
            // Every read method wraps its result under the same "result" key.
            return new SerializationWrapper(Facade.GetRoles(appId), "result");
        }

        [JsonRpcMethod(Idempotent = true)]
        public void DeleteRole(int appId, int iRoleID)
        {
            Facade.DeleteRole(appId, iRoleID);
        }

        [JsonRpcMethod(Idempotent = true)]
        public void SaveRole(int appId, Online.Directory.ViewBags.RoleSaveBag rsBag)
        {
            Facade.SaveRole(appId, rsBag);
        }

        /// <summary>
        /// iRoleID and bCopy are forwarded unchanged, and the facade decides what bCopy changes in
        /// the returned role.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetRoleByID(int appId, int iRoleID, bool bCopy)
        {
            return new SerializationWrapper(Facade.GetRoleByID(appId, iRoleID, bCopy), "result");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetPrivileges(int appId)
        {
            return new SerializationWrapper(Facade.GetPrivileges(appId), "result");
        }

        /// <summary>
        /// Reads per-role state for the privilege described by pib. UpdateRoles takes the same bag
        /// type when writing state back.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetRoleState(int appId, Online.Directory.ViewBags.PrivilegeInfoBag pib)
        {
            return new SerializationWrapper(Facade.GetRoleState(appId, pib), "result");
        }

        /// <summary>
        /// Applies the given state of every role in the array to the single privilege described by
        /// privilegeInfoBag.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void UpdateRoles(int appId, Online.Directory.ViewBags.PrivilegeInfoBag privilegeInfoBag, Online.Directory.ViewBags.RoleStateBag[] arrRolesState)
        {
            Facade.UpdateRoles(appId, privilegeInfoBag, arrRolesState);
        }

        protected RoleFacade Facade
        {
            get
            {
                // The facade is built on first access from SessionID cast to int, and the same
                // instance is returned afterwards.
                return m_facade ?? (m_facade = new RoleFacade((int)SessionID));
            }
        }

        public override string Namespace
        {
            get { return "Role"; }
        }
    }
}
