/*
 * Exposes the counter-type operations of an application over JSON-RPC. Each method hands its
 * application ID and arguments to the facade unchanged and returns the facade's result as is. The
 * three read methods are marked idempotent, add-or-modify returns the facade's int, and delete
 * returns nothing. Every method goes through the Facade property, so one facade serves all calls
 * made on a service instance.
 */
using Privitix.Json.Rpc;
using System.Collections.Generic;
using Jayrock.JsonRpc;
using Jayrock.JsonRpc.Web;
using Privitix.Serialization;
using WelmeRel.Online.Directory;
using Privitix.Web.Services.Validation;
using WelmeRel.Admin.Service.ViewBags;
namespace WelmeRel.Admin.Service.json 
{
    /// <summary>
    /// JSON-RPC wrapper for counter types; each method forwards to the facade, which does its own
    /// checks.
    /// </summary>
    public class AccumulatorType : JsonServiceBase
    {
        /// <summary>
        /// Stays null until the Facade getter first runs, so read it only through Facade.
        /// </summary>
        JsonAccumulatorTypeManagerFacade m_facade;

        [JsonRpcMethod(Idempotent = true)]
        public IDictionary<string, AccumulatorClassBag> GetAccumulatorClasses(int appId)
        {
            return Facade.GetAccumulatorClasses(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<AccumulatorTypeBag> GetAccumulatorTypes(int appId)
        {
            return Facade.GetAccumulatorTypes(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<AccumulatorTypeBag> GetAccumulatorTypesForUsersInApp(int appId)
        {
            return Facade.GetAccumulatorTypesForUsersInApp(appId);
        }

        [JsonRpcMethod]
        public int AddOrModifyAccumulatorType(int appId, AccumulatorTypeBag accType)
        {
            return Facade.AddOrModifyAccumulatorType(appId, accType);
        }

        [JsonRpcMethod]
        public void DeleteAccumulatorType(int appId, int iAccumulatorTypeID)
        {
            Facade.DeleteAccumulatorType(appId, iAccumulatorTypeID);
        }

        /// <summary>
        /// Created lazily, once per service instance.
        /// </summary>
        public JsonAccumulatorTypeManagerFacade Facade
        {
            get
            {
                // The null test and the assignment are not synchronized, so two concurrent first
                // calls can each build a facade and only the last one assigned is kept.
                if (m_facade == null)
                {
                    m_facade = new JsonAccumulatorTypeManagerFacade();
                }

                return m_facade;
            }
        }
    }
}
