/*
 * Implements the "Event" JSON-RPC namespace as thin wrappers over a session-bound RpcEventFacade.
 * Results are returned as they come or wrapped in a SerializationWrapper under the "result" key.
 * The facade is created on first use with this handler's session ID. GetUpdatedEvents limits how
 * far back it looks and returns an empty result when a ConnectionException occurs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Privitix.Collections;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Web.Services;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Net.Http.Rpc;
using WelmeRel.Online.Services.Event.ViewBag;
using Jayrock.Json;
using Jayrock.JsonRpc;

namespace WelmeRel.Online.Services.Event.Rpc
{
	/// <summary>
	/// Contains all methods for managing notification.
	/// </summary>
    [Loadable(Description = "Events RPC Service")]
    [MigratedService]
	public class RpcEventService : RpcHandler
	{
        /// <summary>
        /// Set lazily by the Facade property; never assigned anywhere else.
        /// </summary>
        private RpcEventFacade m_facade;

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetRuleList( int appId )
        {
            return new SerializationWrapper(Facade.GetRuleList(appId), "result");
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetRules( int appId, int iCount )
        {
            return Facade.GetRules(appId, iCount);
        }

        [JsonRpcMethod( Idempotent=true )]
        public SerializationWrapper GetOpenEvents( int appId, int[] users )
        {
            return new SerializationWrapper( Facade.GetOpenEvents( appId, users ), "result" );
        }

        [JsonRpcMethod(Idempotent = true)]
        public EventQueryResult GetEvents(int appId, int iHandleId, int[] users, int[] rules, DateTime date, int iIndex, int iCount)
        {
           return Facade.GetEvents(appId, iHandleId, users, rules, date, iIndex, iCount);
        }

		/// <summary>
		/// Retreives all updated events.
		/// </summary>
		/// <param name="users">array of users</param>
		/// <param name="since">date time</param>
		/// <returns>An array of events.</returns>
        [JsonRpcMethod(Idempotent = true)]
        [Obsolete("2016-02-01")]
        public SerializationWrapper GetUpdatedEvents( int appId, int[] users, DateTime since )
        {
            try
            {
                // Clamps the start time to no earlier than seven days before now: a since 30 days
                // back becomes now minus 7 days, while one 1 day back is kept. Raw ticks are
                // compared, and the result is always marked UTC.
                var clampedSince = new DateTime(Math.Max((DateTime.UtcNow.AddDays(-7)).Ticks, since.Ticks),
                    DateTimeKind.Utc);

                return new SerializationWrapper(
                    new List<EventBag>(Facade.GetUpdatedEvents(appId, users, clampedSince)),
                    "result");
            }
            catch (ConnectionException)
            {
                // On a connection failure, an empty event list is returned, and the original since
                // is passed into the wrapper rather than the clamped value.
                return new SerializationWrapper(
                    Enumerable.Empty<EventBag>(),
                    "result",
                    since);
            }
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetArgumentInfo(int appId, int[] rules)
        {
            return new SerializationWrapper(Facade.GetArgumentInfo(appId, rules), "result");
        }

        [JsonRpcMethod(Idempotent = true)]
        public string GetNearbyDate(int appId, DateTime date, int[] users, int[] rules, string direction)
		{
		    // The date is formatted with the round-trip "o" pattern, so it keeps full precision
		    // and its time zone kind.
		    return Facade.GetNearbyDate(appId, date, users, rules, direction).ToString("o");
		}

        [JsonRpcMethod(Idempotent=true)]
        public long CloseEvents(int appId, long[] arrEventIDs )
        {            
            return Facade.CloseEvents(appId, arrEventIDs);
        }

        [JsonRpcMethod( Idempotent=true )]
        public SerializationWrapper GetScriptNotifierInfo( int appId, int[] rules )
        {
            return new SerializationWrapper( Facade.GetScriptNotifierInfo( appId, rules ), "result" );
        }

        [JsonRpcMethod(Idempotent=true)]
        [MigratedService( DeprecatedNamespace="Directory")]
        public SerializationWrapper RunEventScript(int appId, string groupName, string strScript, int[] arrParameterFieldIds, string[] arrParameterValues, string strState, string strTrackPoint, string strUsername, double dDistance )
        {
            // Only the script and its arguments are forwarded, and the facade's result is returned
            // unwrapped.
            return Facade.RunEventScript(appId, strScript, arrParameterFieldIds, arrParameterValues, strState, strTrackPoint, strUsername, dDistance );
        }

	    public RpcEventFacade Facade
	    {
	        // Created once per handler instance on first access and then reused; SessionID is cast
	        // to int for the facade constructor.
	        get { return m_facade ?? (m_facade = new RpcEventFacade((int)SessionID)); }
        }

        public override string Namespace
        {
            get
            {
                // The namespace under which these RPC methods are registered.
                return "Event";
            }
        }

    }
}
