/*
 * Exposes event queries and event closing as JSON-RPC methods. Each method takes the application
 * id and passes its arguments straight on to a JsonEventFacade. The facade is built lazily by the
 * Facade property and shared by every call on the same service object. Results are returned as
 * they are, or wrapped in a SerializationWrapper named "result". GetUpdatedEvents also clamps its
 * start time and turns a lost connection into an empty result.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using GxJDirectory = WelmeRel.Directory.Service.view;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Nmea;
using WelmeRel.Online.Event;
using Privitix.Configuration;
using System.IO;
using System.Reflection;
using WelmeRel.Directory;
using Jayrock.JsonRpc;


namespace WelmeRel.Directory.Service.json
{
    /// <summary>
    /// Summary description for Event
    /// </summary>
    public class Event:JsonServiceBase
    {
        public Event() { }

        /// <summary>
        /// Backing field for Facade; it stays null until the property is first read.
        /// </summary>
        private JsonEventFacade m_facade;

        [JsonRpcMethod(Idempotent = true)]
        public Privitix.Serialization.SerializationWrapper GetRules(int appId, int iCount)
        {
            return this.Facade.GetRules(appId, iCount);
        }

        [JsonRpcMethod(Idempotent=true)]
        public view.EventQueryResult GetOpenEventsChunk(int appId, int[] users, long lIDWatermark, int iIndex, int iCount)
        {
            return this.Facade.GetOpenEventsChunk(appId, users, lIDWatermark, iIndex, iCount);
        }

        [JsonRpcMethod(Idempotent=true)]
        public view.EventQueryResult GetOpenEvents(int appId, int[] users, DateTime since, int iIndex, int iCount)
        {
            return this.Facade.GetOpenEvents(appId, users, since, iIndex, iCount);
        }

        [JsonRpcMethod(Idempotent=true)]
        public view.EventQueryResult GetEvents(int appId, int iHandleId, int[] users, int[] rules, DateTime date, int iIndex, int iCount)
        {
            return this.Facade.GetEvents(appId, iHandleId, users, rules, date, iIndex, iCount);
        }

        /// <summary>
        /// Dot not throw new exception when lost connection to remote database.
        /// Return empty list
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="users"></param>
        /// <param name="since"></param>
        /// <returns></returns>
        [JsonRpcMethod(Idempotent = true)]
        public Privitix.Serialization.SerializationWrapper GetUpdatedEvents(int appId, int[] users, DateTime since)
        {
          
            DateTime sinceLimited;
          
            // The start time is clamped to no earlier than seven days before the current UTC time.
            // A since of 30 days ago becomes now minus 7 days, while a since of 2 days ago is
            // kept. The result is labelled UTC whatever the kind of the incoming value.
            DateTime limit = DateTime.UtcNow;//for only query 7 days
            limit = limit.AddDays(-7);
            sinceLimited = new DateTime(Math.Max(limit.Ticks, since.Ticks),DateTimeKind.Utc);

            try
            {
                // Copying the facade's sequence into a List enumerates it here, inside the try, so
                // a ConnectionException raised during enumeration is also caught below.
                return new Privitix.Serialization.SerializationWrapper(new List<EventBag>(this.Facade.GetUpdatedEvents(appId, users, sinceLimited)), "result");
            }
            catch (Privitix.DAO.ConnectionException)
            {
                // A lost database connection gives the caller an empty result instead of an error,
                // and the caller's original since is passed to the wrapper.
                return new Privitix.Serialization.SerializationWrapper(Privitix.Collections.Enumerable.Empty<EventBag>(), "result", since);
            } 
        }

        [JsonRpcMethod(Idempotent=true)]
        public Privitix.Serialization.SerializationWrapper GetArguments(int appId, long[] events)
        {
            return new Privitix.Serialization.SerializationWrapper(this.Facade.GetArguments(appId, events), "result");
        }


        [JsonRpcMethod(Idempotent = true)]
        public Privitix.Serialization.SerializationWrapper GetArgumentInfo(int appId, int[] rules)
        {
            return new Privitix.Serialization.SerializationWrapper(this.Facade.GetArgumentInfo(appId, rules), "result");
        }

        [JsonRpcMethod(Idempotent=true)]
        public string GetNearbyDate(int appId, DateTime date, int[] users, int[] rules, string direction)
        {
            // The "o" format writes the ISO 8601 round-trip form, which keeps fractional seconds
            // and the UTC or offset marker.
            return this.Facade.GetNearbyDate(appId, date, users, rules, direction).ToString("o");
        }

        /// <summary>
        /// This is the only method here not marked Idempotent; its long result comes from the
        /// facade unchanged.
        /// </summary>
        [JsonRpcMethod]
        public long CloseEvents(int appId, long[] arrEventIDs)
        {
            return this.Facade.CloseEvents(appId, arrEventIDs);           
        }

        [JsonRpcMethod(Idempotent=true)]
        public Privitix.Serialization.SerializationWrapper GetScriptNotifierInfo(int appId, int[] rules)
        {
            return new Privitix.Serialization.SerializationWrapper(this.Facade.GetScriptNotifierInfo(appId, rules), "result");
        }

        public JsonEventFacade Facade
        {
            get
            {
                // The first read builds the facade, and later reads reuse the same instance.
                if (this.m_facade == null)
                    this.m_facade = new JsonEventFacade();

                return this.m_facade;
            }
        }

    }

}
