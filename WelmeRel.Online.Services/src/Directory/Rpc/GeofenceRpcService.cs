/*
 * Exposes geofence and tag operations as JSON-RPC methods under the "Geofence" namespace. Each
 * method forwards its arguments to a GeofenceRpcFacade and wraps the result under a fixed key
 * ("tag", "tags", "result" or "geofences"). One facade is created lazily per service instance from
 * the session ID, and every call on that instance shares it.
 */
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.JsonRpc;
using Privitix.Serialization;
using WelmeRel.Online.Geofence;
using Jayrock.Json;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Online.Services.Directory.Rpc
{
    [MigratedService]
    [Loadable(Description = "Geofence JSON-RPC Service")]    
    public class GeofenceRpcService : RpcHandler
    {        
        /// <summary>
        /// Shared by all instances of the service.
        /// </summary>
        protected static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private GeofenceRpcFacade _facade;

        public override string Namespace
        {
            get { return "Geofence"; }
        }

        protected GeofenceRpcFacade Facade
        {
            get
            {
                // Created on first use with the current SessionID cast to int, then reused for
                // every later call on this instance.
                return _facade ?? (_facade = new GeofenceRpcFacade((int)SessionID));
            }
        }
    
        /// <summary>
        /// The facade takes appId as its third argument here, after the name and description,
        /// unlike the order the RPC caller uses.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper AddTag(int appId, string strName, string strDescription, bool bAlwaysVisible, bool bUseInGeocoding, string strColor, int[] arrGeofences)
        {
            return new SerializationWrapper(Facade.AddTag(strName, strDescription, appId, bAlwaysVisible, bUseInGeocoding, strColor, arrGeofences), "tag");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper EditTag(int appId, int iTagID, string strNewName, string strNewDescription, bool bAlwaysVisible, bool bUseInGeocoding, string strColor, int[] arrNewGeofences)
        {
            return new SerializationWrapper(Facade.EditTag(appId, iTagID, strNewName, strNewDescription, bAlwaysVisible, bUseInGeocoding, strColor, arrNewGeofences), "tag");
        }

        [JsonRpcMethod(Idempotent = true)]
        public void RemoveTag(int appId, int iTagID)
        {
            Facade.RemoveTag(appId, iTagID);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetAllTags(int appId)
        {
            return new SerializationWrapper(Facade.GetTagsByApplication(appId), "tags");
        }
        
        /// <summary>
        /// Result list comes from GeofenceRpcFacade.AddGeofences; the first failing entry raises an
        /// exception instead of returning partial results.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper AddGeofences(int appId, JsonObject[] arrJoGeofence)
        {
            return new SerializationWrapper(Facade.AddGeofences(appId, arrJoGeofence), "result");
        }

        /// <summary>
        /// Same "result" key as AddGeofences, holding the saved bags in input order.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper EditGeofences(int appId, JsonObject[] arrJoGeofence)
        {
            return new SerializationWrapper(Facade.EditGeofences(appId, arrJoGeofence), "result");
        }

        /// <summary>
        /// Returns nothing; failures reach the caller only as exceptions from the facade.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void RemoveGeofences(int appId, int[] arrGeofenceIDs)
        {
            Facade.RemoveGeofences(appId, arrGeofenceIDs);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetGeofencesByTag(int appId, int iTagID)
        {
            return new SerializationWrapper(Facade.GetGeofencesByTag(appId, iTagID), "geofences");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetAllGeofences(int appId)
        {
            return new SerializationWrapper(Facade.GetAllGeofences(appId), "geofences");
        }
    }
}
