/*
 * Exposes dispatch job operations as JSON-RPC methods, each passing its arguments to one
 * JsonDispatchFacade that takes the session from the request cookie. Methods that receive a job as
 * a JSON object deserialize it into a Job first; reads are marked idempotent and changing calls
 * are not.
 */
using Privitix.Json.Rpc;
using System;
using System.Web;
using Jayrock.Json;
using Jayrock.JsonRpc;

using Privitix.Serialization;

using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Web;


namespace WelmeRel.Dispatch.Web.Service.json
{
    public class Dispatch : JsonServiceBase
    {
        /// <summary>
        /// Created on first use and then reused for the life of this service instance.
        /// </summary>
        private JsonDispatchFacade m_dispatchFacade = null;

        public JsonDispatchFacade DispatchFacade
        {
            get
            {
                if(m_dispatchFacade == null) 
                    m_dispatchFacade = new JsonDispatchFacade();
                return (m_dispatchFacade); 
            }
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetJobs(int appId, DateTime dtFrom, DateTime dtTo, int[] arrVehicleIDs, int[] arrStates)
        {
 	        return this.DispatchFacade.GetJobs(appId, dtFrom, dtTo, arrVehicleIDs, arrStates);
        }

        [JsonRpcMethod(Idempotent = false)]
        public SerializationWrapper AddJob(int appId, JsonObject job, int iWorkerID)
        {
            // Deserialization happens here so the facade works with a typed Job rather than raw
            // JSON.
            Job deserializedJob = Privitix.Serialization.Json.Deserialize<Job>(job);
            return this.DispatchFacade.AddJob(appId, deserializedJob, iWorkerID);
        }

        [JsonRpcMethod(Idempotent = false)]
        public void RemoveJob(int appId, int iJobID)
        {
            this.DispatchFacade.RemoveJob(appId, iJobID);
        }

        [JsonRpcMethod(Idempotent = false)]
        public void SendJob(int appId, JsonObject job, int[] arrUserIDs, int iMaxJobID)
        {
            Job deserializedJob = Privitix.Serialization.Json.Deserialize<Job>(job);
            // The job is deserialized the same way as in AddJob before the facade sends it to the
            // given users.
            this.DispatchFacade.SendJob(appId, deserializedJob, arrUserIDs, iMaxJobID);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetJobStatus(int appId, int iJobID)
        {
            return this.DispatchFacade.GetJobStatus(appId, iJobID);
        }

        [JsonRpcMethod(Idempotent = false)]
        public void AbortSendJob(int appId, int iDeviceID)
        {
            this.DispatchFacade.AbortSendJob(appId, iDeviceID);
        }
    }
}
