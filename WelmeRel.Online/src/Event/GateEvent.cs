/*
 * Serializable, obsolete snapshot of an event: its user, track point, cause text, stage, bounding
 * box, arguments and a mock state log. FromEvent converts a stored EventBag into this shape. It
 * fills the user with placeholder values and rebuilds the log from the Ongoing and Closed flags.
 * Every property is read-only except EventLog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Privitix.Geo;
using Privitix.Serialization;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Event
{
    [Obsolete]
    [Serialize]
    public struct GateEvent
    {
        #region members

        private long m_lngEventId;
        private GateUserBag m_gubUser;
        private TrackPoint m_trackPoint;
        private string m_strCause;
        private EventStage m_stage;
        private List<EventArgument> m_listArgument;
        private BoundingBox m_bb;
        private bool m_bIsScheduled;
        private List<GateEventLogRecordMock> m_log;
        #endregion

        #region constructors

        public GateEvent(long lngEventId, GateUserBag gubUser, string strCause, EventStage stage, BoundingBox bb, bool bIsScheduled)
        {
            m_lngEventId = lngEventId;
            m_gubUser = gubUser;

            // No track point is given here, so it uses a default position and velocity stamped
            // with the current UTC time.
            m_trackPoint = new TrackPoint(new Position(),new Velocity(),System.DateTime.UtcNow,false);

            m_strCause = strCause;
            m_stage = stage;
            m_listArgument = new List<EventArgument>();
            m_bb = bb;

            m_bIsScheduled = bIsScheduled;

            m_log = new List<GateEventLogRecordMock>();
        }

        public GateEvent(long lngEventId, GateUserBag gubUser, TrackPoint tp, string strCause, EventStage stage, BoundingBox bb, bool bIsScheduled)
        {
            m_lngEventId = lngEventId;
            m_gubUser = gubUser;

            m_trackPoint = tp;

            m_strCause = strCause;
            m_stage = stage;
            m_listArgument = new List<EventArgument>();
            m_bb = bb;

            m_bIsScheduled = bIsScheduled;

            m_log = new List<GateEventLogRecordMock>();
        }
        #endregion

        #region properties

        [Serialize]
        public long EventId
        {
            get { return m_lngEventId; }
        }

        [Serialize]
        [Obsolete("kept for backward compatibility")]
        public List<GateEventLogRecordMock> EventLog
        {
            get { return m_log; }
            set { m_log = value; }
        }

        [Serialize]
        public ReadOnlyCollection<EventArgument> Arguments
        {
            // Read-only wrapper over the internal list, so callers cannot add arguments; both
            // constructors start the list empty.
            get { return m_listArgument.AsReadOnly(); }
        }
        

        public BoundingBox BoundingBox
        {
            get{ return m_bb;}
        }
                
        [Serialize]
        public int UserId
        {
            get { return m_gubUser.Id; }
        }

        public GateUserBag GateUserBag
        {
            get { return m_gubUser; }
        }

        [Serialize]
        public EventChannel Channel
        {
            // Returns a new default channel on every read; nothing is stored for it.
            get { return new EventChannel(); }
        }

        [Serialize]
        public TrackPoint TrackPoint
        {
            get { return m_trackPoint; }
        }

        [Serialize]
        public string Cause
        {
            get { return m_strCause; }
        }

        [Serialize]
        [Obsolete("kept for backward compatibility")]
        public GateEventLogRecordMock LastLogRecord
        {
            get
            {
                // The newest record is the last one added; an empty log gives null.
                if(m_log.Count > 0)
                    return m_log[m_log.Count-1];


                return null;
            }
        }


        public EventStage Stage
        {
            get
            {
                // Collapses the stored flags to two values: any stage with the Finished flag reads
                // as Finished and everything else as Pending, so other flags are not visible here.
                return (m_stage & EventStage.Finished) == EventStage.Finished ? EventStage.Finished : EventStage.Pending;
            }
        }

        [Serialize]
        public bool IsScheduled
        {
            get { return m_bIsScheduled; }
        }
        #endregion


        public static GateEvent FromEvent(EventBag e)
        {
            // Only the ID is known, so both name fields repeat it as text (user 42 gets "42"
            // twice), and the rest are null or minimum values.
            GateUserBag user =
                new GateUserBag(
                    e.UserID,
                    e.UserID.ToString(), 
                    e.UserID.ToString(),
                    null,
                    null,
                    null,
                    null,
                    System.DateTime.MinValue,
                    new TrackPoint(new Position(),new Velocity(),System.DateTime.MinValue),
                    null);

            // BoundingBox.MinTime serves as the event start for the track point and the NEW log
            // entry. Ongoing maps to Pending and otherwise to Finished, and RuleName becomes the
            // cause.
            GateEvent gateEvent = new GateEvent(e.LongID, user, new TrackPoint(e.StartPosition, new Velocity(), e.BoundingBox.MinTime)
                                                , e.RuleName, e.Ongoing ? EventStage.Pending : EventStage.Finished, e.BoundingBox, false);

            gateEvent.EventLog = new List<GateEventLogRecordMock>();
            gateEvent.EventLog.Add(new GateEventLogRecordMock { State = new EventState("NEW"), UTC = e.BoundingBox.MinTime, ModifiedByUser = user });

            if (e.Closed)
            {
                // The CLOSED entry is stamped with the conversion time, not a stored close time.
                // For example, a closed, finished event yields the log NEW then CLOSED, and
                // LastLogRecord returns CLOSED.
                gateEvent.EventLog.Add(new GateEventLogRecordMock { State = new EventState("CLOSED"), UTC = System.DateTime.UtcNow, ModifiedByUser = user });                
            }

            return gateEvent;
        }
    }
}
