/*
 * Holds one serializable entry of an event log: the event log row, the new event state, who made
 * the change and when in UTC. The constructors fix the values, and read-only properties marked for
 * serialization expose them.
 */
using System;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Event.DAO;
using Privitix.Serialization;

using WelmeRel.Online.Reporting;
using WelmeRel.Online.DAO;


namespace WelmeRel.Online.Event
{
    [Serialize]
    public struct GateEventLogRecord
    {
        private long m_lngEventLogId;
        private EventState m_EventState;
        private int m_iModByUserId;
        private GateUserBag? m_gubModByUser;
        private DateTime m_dtTimeStampUTC;


        /// <summary>
        /// Copies the bag's Id into ModifiedByUserId and also keeps the bag itself, so both
        /// properties are filled.
        /// </summary>
        public GateEventLogRecord( long lngEventLogId, GateUserBag gubModByUser, EventState state, DateTime dtTimeStampUTC ) :
            this(lngEventLogId, gubModByUser.Id, state, dtTimeStampUTC)
        {
            m_gubModByUser = gubModByUser;
        }
        public GateEventLogRecord(long lngEventLogId, int iModByUserId, EventState state, DateTime dtTimeStampUTC)
        {
            m_lngEventLogId = lngEventLogId;
            m_iModByUserId = iModByUserId;
            m_EventState = state;
            m_dtTimeStampUTC = dtTimeStampUTC;
            // A struct constructor must assign every field, so this sets the bag to null;
            // ModifiedByUser stays null unless the bag overload overwrites it afterwards.
            m_gubModByUser = null;
        }

        [Serialize]
        public Int64 EventLogId { get { return m_lngEventLogId; } }

        [Serialize]
        public Int32 ModifiedByUserId { get { return m_iModByUserId; } }

        [Serialize]
        public GateUserBag? ModifiedByUser { get { return m_gubModByUser; } }

        /// <summary>
        /// Serialized under the name utc rather than under the property name.
        /// </summary>
        [Serialize( Name="utc")]
        public DateTime UTC { get { return m_dtTimeStampUTC; } }

        [Serialize]
        public EventState State { get { return m_EventState; } }

    }
}
