using System;
using System.Collections.Generic;

using Jayrock.JsonRpc;
using WelmeRel.Online.Directory.ViewBags;
using Privitix.Reflection;
using WelmeRel.Online.Net.Http.Rpc;

namespace WelmeRel.Online.Services.Directory.Rpc
{
    /// <summary>
    /// Serves accumulator types under the "AccumulatorType" namespace. It is marked MigratedService
    /// with no deprecated namespace, unlike AccumulatorService.
    /// </summary>
    [Loadable(Description = "Accumulator Type RPC Service")]
    [MigratedService]
    public class AccumulatorTypeService : RpcHandler
    {
        private AccumulatorTypeFacade m_facade;
        /// <summary>
        /// Built lazily from the session ID and kept for this handler instance, so all calls share
        /// one facade.
        /// </summary>
        public AccumulatorTypeFacade Facade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade = new AccumulatorTypeFacade((int)this.SessionID);
                }
                return m_facade;
            }
        }

        public override string Namespace
        {
            get
            {
                return "AccumulatorType";
            }
        }

        #region Methods

        /// <summary>
        /// Returns a dictionary (accumulator class name(string) of all the accumulator types in the specified 
        /// application passed in and the corresponding accumulator class.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public IDictionary<string, AccumulatorClassBag> GetAccumulatorClasses(int appId)
        {
            // The facade's dictionary is returned as is, with no copy, keyed by accumulator class
            // name.
            return Facade.GetAccumulatorClasses(appId);
        }

        /// <summary>
        /// Returns a list of all the accumulator types in the specified application passed in.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public List<AccumulatorTypeBag> GetAccumulatorTypes(int appId)
        {
            // The facade result is copied into a new List so the RPC method returns a concrete
            // list type.
            return new List<AccumulatorTypeBag>(Facade.GetAccumulatorTypes(appId));
        }

        /// <summary>
        /// Returns a list of all the accumulator types for all users in the specified application passed in.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public List<AccumulatorTypeBag> GetAccumulatorTypesForUsersInApp(int appId)
        {
            // Covers the types for all users of the application, not only the caller's own.
            return new List<AccumulatorTypeBag>(Facade.GetAccumulatorTypesForUsersInApp(appId));
        }

        [JsonRpcMethod(Idempotent = true)]
        public int AddOrModifyAccumulatorType(int appId, AccumulatorTypeBag accType)
        {
            return Facade.AddOrModifyAccumulatorType(appId, accType);
        }

        /// <summary>
        /// Deletes the accumulator type with the supplied ID.
        /// </summary>
        /// <param name="iAccumulatorTypeID">ID of accumulator type to delete.</param>
        [JsonRpcMethod(Idempotent = true)]
        public void DeleteAccumulatorType(int appId, int iAccumulatorTypeID)
        {
            Facade.DeleteAccumulatorType(appId, iAccumulatorTypeID);
        }
        #endregion
    }
}
