/*
 * Data holder for a gate event's stored fields. The full constructor fills them once, and they are
 * exposed through getters only.
 */
using System.Collections.Generic;
using Privitix.Geo;

namespace WelmeRel.Online.Event
{
    public class GateEventBag
    {
        #region members
        private long m_longID;
        private int m_userID;
        private int m_eventExpressionEvaluatorID;
        private EventStage m_Stage;
        private int m_applicationID;
        private BoundingBox m_boundingBox;
        private bool m_bIsScheduled;
        private System.DateTime m_dtScheduleTime;
        /// <summary>
        /// Nested map from an outer key to inner key/value strings. The constructor keeps the
        /// caller's dictionary rather than a copy, so later changes through either reference are
        /// shared.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> m_functionState;
        private long m_lUIEventID;
        private string m_strNamespace;
        private string m_strNotifierGroup;
        private bool m_bIsMarkedForRemoval;
        #endregion

        #region constructors
        /// <summary>
        /// Leaves every field at its default: IDs 0, references null, flags false, Stage at the
        /// enum's zero value and ScheduleTime at DateTime.MinValue.
        /// </summary>
        public GateEventBag()
        {
        }

        /// <summary>
        /// Parameter order differs from field order: bIsMarkedForRemoval comes right after
        /// boundingBox and before bIsScheduled, so positional calls must follow this signature.
        /// </summary>
        public GateEventBag(long longID, int userID, int eventExpressionEvaluatorID, EventStage stage, int applicationID, BoundingBox boundingBox, bool bIsMarkedForRemoval, bool bIsScheduled, System.DateTime scheduleTime, Dictionary<string, Dictionary<string, string>> functionState, long lUIEventID, string strNamespace, string strNotifierGroup)
        {
            m_longID = longID;
            m_userID = userID;
            m_eventExpressionEvaluatorID = eventExpressionEvaluatorID;
            m_Stage = stage;
            m_applicationID = applicationID;
            m_boundingBox = boundingBox;
            m_bIsScheduled = bIsScheduled;
            m_dtScheduleTime = scheduleTime;
            m_functionState = functionState;
            m_lUIEventID = lUIEventID;
            m_strNamespace = strNamespace;
            m_strNotifierGroup = strNotifierGroup;
            m_bIsMarkedForRemoval = bIsMarkedForRemoval;
        }


        #endregion

        #region properties
        public long LongID
        {
            get { return m_longID; }
        }

        public int UserID
        {
            get { return m_userID; }
        }

        public int EventExpressionEvaluatorID
        {
            get { return m_eventExpressionEvaluatorID; }
        }

       
        public int ApplicationID
        {
            get { return m_applicationID; }
        }

        public BoundingBox BoundingBox
        {
            get { return m_boundingBox; }
        }

        public bool IsScheduled
        {
            get { return m_bIsScheduled; }
        }

        public System.DateTime ScheduleTime
        {
            get { return m_dtScheduleTime; }
        }

        public Dictionary<string, Dictionary<string, string>> FunctionState
        {
            get { return m_functionState; }
        }

        public long UIEventID
        {
            get { return m_lUIEventID; }
        }

        public string Namespace
        {
            get { return m_strNamespace; }
        }

        public string NotifierGroup
        {
            get { return m_strNotifierGroup; }
        }

        public bool IsMarkedForRemoval
        {
            get { return m_bIsMarkedForRemoval; }
        }

        /// <summary>
        /// Returned exactly as stored, with all flags; GateEvent.Stage, by contrast, reduces it to
        /// Finished or Pending.
        /// </summary>
        public EventStage Stage
        {
            get { return m_Stage; }
        }
        #endregion
    }
}
