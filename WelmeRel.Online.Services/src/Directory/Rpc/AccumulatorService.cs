/*
 * Exposes accumulator reads and writes as JSON-RPC methods under the "Accumulator" namespace. Each
 * method passes its arguments unchanged to one AccumulatorFacade, and read methods wrap the
 * facade's result in a SerializationWrapper. The facade is built on first use from the handler's
 * session ID, so all calls on the same handler instance share it. Every method except
 * GetAccumulatorValueByName also carries MigratedService with "Directory" as its deprecated
 * namespace.
 */
using System;
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.JsonRpc;
using WelmeRel.Online.Directory.ViewBags;
using Privitix.Serialization;
using Privitix.Reflection;
using Privitix.Directory;

namespace WelmeRel.Online.Services.Directory.Rpc
{
    [Loadable(Description="Accumulator RPC Service")]
    public class AccumulatorService : RpcHandler
    {
        public override string Namespace
        {
            get
            {
                return "Accumulator";
            }
        }

        private AccumulatorFacade _facade;
        /// <summary>
        /// Creates the facade the first time any RPC method needs it. SessionID is cast to int, so
        /// the facade is tied to the session that owns this handler instance.
        /// </summary>
        public AccumulatorFacade Facade
        {
            get
            {
                if (_facade == null)
                {
                    _facade = new AccumulatorFacade((int)this.SessionID);
                }
                return _facade;
            }
        }

        #region Methods

        [JsonRpcMethod(Idempotent = true)]
        [MigratedService(DeprecatedNamespace = "Directory")]
        public SerializationWrapper GetAccumulator(int appId, int userId, string name)
        {
            return new SerializationWrapper(Facade.GetAccumulator(appId, userId, name));
        }

        [MigratedService(DeprecatedNamespace = "Directory")]
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetAccumulators(int appId, int iUserID)
        {
            // Unlike the other wrapped results in this class, this one passes "result" as a second
            // argument to SerializationWrapper.
            return new SerializationWrapper(Facade.GetAccumulators(appId, iUserID),"result");
        }

        [MigratedService(DeprecatedNamespace = "Directory")]
        [JsonRpcMethod(Idempotent = true)]
        public void CreateAccumulator(int appId, int iUserID, string strName, double dblInitialValue, DateTime dtTime)
        {
            // Write methods return nothing, so the facade call's outcome reaches the caller only
            // through an exception it throws.
            Facade.CreateAccumulator(appId, iUserID, strName, dblInitialValue, dtTime);
        }

        [MigratedService(DeprecatedNamespace = "Directory")]
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetAccumulatorValue(int appId, int accumulatorID ,DateTime time)
        {
            return new SerializationWrapper(Facade.GetAccumulatorValue(appId, accumulatorID,time));
        }

        /// <summary>
        /// This is the only method here without the MigratedService attribute, so no deprecated
        /// "Directory" namespace is declared for it.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetAccumulatorValueByName(int appId, int iUserID, string strAccName, DateTime dtTime)
        {
            return new SerializationWrapper(Facade.GetAccumulatorValueByName(appId, iUserID, strAccName, dtTime));
        }

        [MigratedService(DeprecatedNamespace = "Directory")]
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetAccumulatorValues(int appId, int accumulatorID, DateTime[] arrTime)
        {
            return new SerializationWrapper(Facade.GetAccumulatorValues(appId, accumulatorID, arrTime));
        }

        [MigratedService(DeprecatedNamespace = "Directory")]
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetLatestAccumulatorValues(int appId, int userId)
        {
            return new SerializationWrapper(Facade.GetLatestAccumulatorValues(appId, userId));
        }

        [MigratedService(DeprecatedNamespace = "Directory")]
        [JsonRpcMethod(Idempotent = true)]
        public void SetAccumulatorValue(int appId, int accumulatorId, double newValue, DateTime time)
        {
            Facade.SetAccumulatorValue(appId, accumulatorId, newValue, time);
        }


        #endregion

    }
}
