using Privitix.Geo;
using Privitix.Serialization;
using System;

namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Represents an event bag.
    /// Will contain all information needed to display this event.
    /// </summary>
    [Serialize()]
    public class EventBag
    {
        private long m_longID;
        private int m_applicationID;
        private int m_expressionEvaluatorID;
        private string m_ruleName;
        private int m_userID;
        private Position m_posStart;
        private Position m_posEnd;
        private BoundingBox m_boundingBox;
        private bool m_ongoing;
        private bool m_closed;
        private string m_strClosedByUserName;
        private DateTime m_dtClosed;
        private bool m_bSupportUI;

        /// <summary>
        /// The parameterless constructor leaves every field at its default. EventStage then reports
        /// STATE_POINT, because the default box has equal times.
        /// </summary>
        public EventBag()
        {
        }

        public EventBag(long longID, int applicationID, int expressionEvaluatorID, string ruleName, int userID, Position posStart, Position posEnd, BoundingBox boundingBox, bool ongoing, bool closed, string strClosedByUserName, DateTime dtClosed, bool bSupportUI)
        {
            m_longID = longID;
            m_applicationID = applicationID;
            m_expressionEvaluatorID = expressionEvaluatorID;
            m_ruleName = ruleName;
            m_userID = userID;
            m_posStart = posStart;
            m_posEnd = posEnd;
            m_boundingBox = boundingBox;
            m_ongoing = ongoing;
            m_closed = closed;
            m_strClosedByUserName = strClosedByUserName;
            m_dtClosed = dtClosed;
            m_bSupportUI = bSupportUI;
        }

        /// <summary>
        /// Gets the longID of this bag.
        /// </summary>
        [Serialize("id")]
        public long LongID
        {
            get { return m_longID; }
        }

        /// <summary>
        /// Gets the applicationID of this bag.
        /// </summary>
        [Serialize()]
        public int ApplicationID
        {
            get { return m_applicationID; }
        }

        /// <summary>
        /// Gets the expressionEvaluatorID of this bag.
        /// </summary>
        [Serialize()]
        public int ExpressionEvaluatorID
        {
            get { return m_expressionEvaluatorID; }
        }

        /// <summary>
        /// Gets the ruleName of this bag.
        /// </summary>
        [Serialize()]
        public string RuleName
        {
            get { return m_ruleName; }
        }

        /// <summary>
        /// Gets the userID of this bag.
        /// </summary>
        [Serialize()]
        public int UserID
        {
            get { return m_userID; }
        }

        /// <summary>
        /// Gets the posStart of this bag.
        /// </summary>
        [Serialize()]
        public Position StartPosition
        {
            get { return m_posStart; }
        }

        /// <summary>
        /// Gets the posEnd of this bag.
        /// </summary>
        [Serialize()]
        public Position EndPosition
        {
            get { return m_posEnd; }
        }

        /// <summary>
        /// Gets the boundingBox of this bag.
        /// </summary>
        [Serialize()]
        public BoundingBox BoundingBox
        {
            get { return m_boundingBox; }
        }

        /// <summary>
        /// Gets the ongoing of this bag.
        /// </summary>
        [Serialize()]
        public bool Ongoing
        {
            get { return m_ongoing; }
        }

        /// <summary>
        /// Gets the closed of this bag.
        /// </summary>
        [Serialize()]
        public bool Closed
        {
            get { return m_closed; }
        }


        /// <summary>
        /// Gets the name of the user who closed this bag.
        /// </summary>
        [Serialize()]
        public string ClosedByUser
        {
            get { return m_strClosedByUserName; }
        }

        /// <summary>
        /// Gets the time this bag was closed.
        /// </summary>
        [Serialize()]
        public DateTime ClosedTimeStamp
        {
            get { return m_dtClosed; }
        }

        [Serialize()]
        public bool SupportUI
        {
            get { return m_bSupportUI; }
        }

        [Serialize()]
        public int EventStage
        {
            get
            {
                // If the start and end times are equal, the event is a point, even when it is
                // ongoing or closed. Otherwise, a finished event is completed before it is treated
                // as ongoing.
                if (BoundingBox.MinTime == BoundingBox.MaxTime) return (int)GateEventState.STATE_POINT;
                if ( !Ongoing ) return (int)GateEventState.STATE_COMPLETED;
                return (int)GateEventState.STATE_ONGOING;
            }
        }
    }
}
