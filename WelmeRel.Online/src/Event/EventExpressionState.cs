/*
 * Holds persisted per-user, per-expression state. EventExpressionState wraps the last GateEvent,
 * and EventExpressionStateBag keeps custom state strings keyed by namespace. The bag's constructor
 * accepts three inputs: a JSON object of namespaces, an older raw string, or one string for a
 * named namespace. It always ends with a default-namespace entry. SetCustomState and SetID build a
 * new bag by exporting every namespace as one JSON object and passing it back through the
 * constructor with no namespace.
 */
using Privitix.IocSetup;
using System;
using System.Collections.Generic;
using Jayrock.Json.Conversion;

using Jayrock.Json;

namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Describes the persistent state of an event expression.
    /// </summary>
    public class EventExpressionState
    {
        /// <summary>
        /// Null when constructed without an event; only the constructor assigns it.
        /// </summary>
        private GateEvent? m_lastEvent = null;

        public EventExpressionState(GateEvent? lastEvent)
        {
            m_lastEvent = lastEvent;
        }

        /// <summary>
        ///  Returns the last event 
        /// </summary>
        public GateEvent? LastEvent
        {
            get { return m_lastEvent; }
        }
    }

    public struct EventExpressionStateBag
    {
        public static readonly string DEFAULT_NAMESPACE = "GGS_default";

        private int m_iEventExpressionStateId;
        private int m_iUserId;
        private int m_iEventExpressionId;
        /// <summary>
        /// Maps namespace to state string. Because the bag is a struct, every copy shares this one
        /// dictionary, so in-place writes by SetCustomState and RemoveCustomState are seen through
        /// all copies.
        /// </summary>
        private Dictionary<string, string> m_dictCustomState;

        public EventExpressionStateBag(
            int iEventExpressionStateId
            , int iUserId
            , int iEventExpressionId
            , string strCustomState) : this(iEventExpressionStateId, iUserId, iEventExpressionId, strCustomState, null)
        {
        }

        public EventExpressionStateBag(
            int iEventExpressionStateId
            , int iUserId
            , int iEventExpressionId
            , string strCustomState, string strNamespace)
        {
            m_iEventExpressionStateId = iEventExpressionStateId;
            m_iEventExpressionId = iEventExpressionId;
            m_iUserId = iUserId;
            m_dictCustomState = new Dictionary<string, string>();

            // With no namespace the string is treated as stored data: either a JSON object holding
            // all namespaces or an older raw value.
            if (strNamespace == null)
            {
                // object returned from older version, use default namespace
                JsonObject jo = null;
                try
                {
                    // The cast is inside the try, so valid JSON that is not an object, such as an
                    // array or a number, is caught like a parse error and leaves jo null.
                    jo = string.IsNullOrEmpty(strCustomState) ? null : (JsonObject)JsonConvert.Import(strCustomState);
                }
                catch
                {
                    // ignore failness
                }

                // Only a JSON object that has the default key is split into namespaces. For
                // example, {"GGS_default":"a","geo":"b"} yields two entries, while {"x":1} is kept
                // whole as the default value.
                if (jo != null && jo.Contains(DEFAULT_NAMESPACE))
                {
                    // V3.0 or later
                    foreach (object key in jo.Names)
                    {
                        string strKey = key.ToString();
                        object value = jo[strKey];
                        // Each top-level value is kept in its string form; a JSON null stays null.
                        m_dictCustomState[strKey] = value != null ? value.ToString() : null;
                    }
                }
                else
                {
                    // Prior to V3.0
                    m_dictCustomState[DEFAULT_NAMESPACE] = strCustomState;
                }
            }
            else
            {
                //object already has updated format, use provided namespace
                m_dictCustomState[strNamespace] = strCustomState;
            }

            // Runs after every branch. For example, a named namespace "geo" ends as {geo: state,
            // GGS_default: null}.
            if (!m_dictCustomState.ContainsKey(DEFAULT_NAMESPACE))
            {
                // must have a default namespace
                m_dictCustomState[DEFAULT_NAMESPACE] = null;
            }
        }

        #region properties

        public int EventExpressionStateId
        {
            get { return m_iEventExpressionStateId; }
        }

        public int EventExpressionId
        {
            get { return m_iEventExpressionId; }
        }

        public int UserId
        {
            get { return m_iUserId; }
        }

        public string CustomState
        {
            get { return m_dictCustomState.ContainsKey(DEFAULT_NAMESPACE) ? m_dictCustomState[DEFAULT_NAMESPACE] : null; }
        }
        #endregion

        public string GetCustomState()
        {
            return GetCustomState(null);
        }

        public string GetCustomState(string strNamespace)
        {
            if (strNamespace == null)
            {
                // return all data
                JsonObject jo = new JsonObject();
                foreach (KeyValuePair<string, string> pair in m_dictCustomState)
                {
                    jo[pair.Key] = pair.Value;
                }

                // SetCustomState and SetID parse this export back. Because the default key is
                // always present, the constructor takes the JSON branch and restores every
                // namespace.
                return JsonConvert.ExportToString(jo);
            }

            return m_dictCustomState.ContainsKey(strNamespace) ? m_dictCustomState[strNamespace] : null;
        }

        public EventExpressionStateBag SetCustomState(string strNewState)
        {
            return SetCustomState(strNewState, DEFAULT_NAMESPACE);
        }

        public EventExpressionStateBag SetCustomState(string strNewState, string strNamespace)
        {
            // Set the new state
            string strOldState = m_dictCustomState.ContainsKey(strNamespace) ? m_dictCustomState[strNamespace] : null;
            // An unchanged value returns this bag as it is. Otherwise the dictionary is written in
            // place and a new bag with the same IDs is built from the full JSON export.
            if (strOldState != strNewState)
            {
                m_dictCustomState[strNamespace] = strNewState;
                return new EventExpressionStateBag(EventExpressionStateId, UserId, EventExpressionId, GetCustomState());
            }
            return this;
        }

        public void RemoveCustomState(string strNamespace)
        {
            // The default namespace must always exist, so removing it is refused. Unlike
            // SetCustomState, this edits in place and returns nothing.
            if (strNamespace.Equals(DEFAULT_NAMESPACE))
            {
                throw new ArgumentException("Illegal value", "strNamespace");
            }
            // can allow removing non existing namespace
            m_dictCustomState.Remove(strNamespace);
        }

        // Not a property since we must return a new object

        public EventExpressionStateBag SetID(int iID)
        {
            // A different ID yields a new bag carrying all namespaces through JSON; the same ID
            // returns this.
            if (m_iEventExpressionStateId != iID)
            {
                return new EventExpressionStateBag(iID, UserId, EventExpressionId, GetCustomState());
            }
            return this;
        }
    }
}
