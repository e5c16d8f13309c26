/*
 * Creates, updates and closes stored events, and pushes each change to an EventPushPublisher when
 * one is registered. Field values live in a DAO from the factory. AddArgumentValue and
 * SetAsUiEvent buffer extra data in the writer. Update persists through the base class, enqueues a
 * message built by ToBag with the buffered arguments, then resets that buffer, so arguments and
 * the UI name must be set before Update. Close works on many IDs at once and pushes by reloading
 * the closed events through EventReader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.ObjectEvent;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.Event.Push;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net.Http.Push;

namespace WelmeRel.Online.Event
{
    public class EventWriter : BOItem, IPublisher
    {
        public EventWriter()
        {
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetEventWriterDAO());
        }

        /// <summary>
        /// Builds an unsaved event from a gate event. Start and end are both the message's current
        /// position, the event starts open, and it is ongoing unless the gate event has reached the
        /// Finished stage.
        /// </summary>
        public EventWriter(GateEventWriter gateEvent, GateMessage message) : this()
        {            
            UserID = gateEvent.UserId;
            ApplicationID = gateEvent.ApplicationID;
            BoundingBox = gateEvent.BoundingBox;
            ExpressionEvaluatorID = gateEvent.EventExpressionEvaluatorID;
            StartPosition = message.TrackPoint.Position;
            EndPosition = message.TrackPoint.Position;
            Closed = false;
            Ongoing = !gateEvent.IsStage(EventStage.Finished);
        }

        #region properties

        protected virtual EventWriterDAOSQL DAO
        {
            get { return (EventWriterDAOSQL)DaoBaseObject; }
        }

        /// <summary>
        /// Obsolete as an error, so any compiled use fails. It narrows LongID to int, which
        /// truncates IDs beyond the int range.
        /// </summary>
        [Obsolete("Do not use. Use LongID instead", true)]
        public sealed override int ID
        {
            get { return (int)LongID; }
        }

        public virtual long LongID
        {
            get { return DAO.LongID; }
        }

        public int ApplicationID
        {
            get { return DAO.ApplicationID; }
            set { DAO.ApplicationID = value; }
        }

        public int ExpressionEvaluatorID
        {
            get { return DAO.ExpressionEvaluatorID; }
            set { DAO.ExpressionEvaluatorID = value; }
        }

        public int UserID
        {
            get { return DAO.UserID; }
            set { DAO.UserID = value; }
        }

        public Position StartPosition
        {
            get { return DAO.StartPosition; }
            set { DAO.StartPosition = value; }
        }

        public Position EndPosition
        {
            get { return DAO.EndPosition; }
            set { DAO.EndPosition = value; }
        }

        public BoundingBox BoundingBox
        {
            get { return DAO.BoundingBox; }
            set { DAO.BoundingBox = value; }
        }
        public bool Ongoing
        {
            get { return DAO.Ongoing; }
            set { DAO.Ongoing = value; }
        }

        public bool Closed
        {
            get { return DAO.Closed; }
            set
            {
                // The timestamp is taken only on a false-to-true change. Closing twice keeps the
                // first time, and reopening leaves the old timestamp in place.
                if (!DAO.Closed && value)
                {
                    DAO.ClosedTimeStamp = DateTime.UtcNow;
                }
                DAO.Closed = value;
            }
        }

        public int ClosedByUserID
        {
            get { return DAO.ClosedByUserID; }
            set { DAO.ClosedByUserID = value; }
        }
        #endregion

        public void UpdatePosition(Position position, DateTime time)
        {
            // Special case, when start position is unknown e.g just loaded from DB, client see 0.0 as start pos...
            if (position != null && 
                (DAO.StartPosition == null || DAO.StartPosition.Equals(new Position(0, 0))))
            {
                DAO.StartPosition = position;
            }


            // A missing or empty box is started from the first non-null position; a null position
            // leaves it unset.
            if (DAO.BoundingBox == null || DAO.BoundingBox.IsEmpty())
            {
                if (position != null)
                {
                    DAO.BoundingBox = new BoundingBox(position, time);
                }
            }
            else
            {
                if (position != null)
                {
                    DAO.BoundingBox = DAO.BoundingBox.Expand(position, time);
                }
                else
                {
                    // With no position, an existing box is expanded with its own center and the
                    // new time.
                    DAO.BoundingBox = DAO.BoundingBox.Expand(DAO.BoundingBox.Center, time);
                }
            }

            // End position follows the latest non-null position; null keeps the previous one.
            if (position != null)
            {
                DAO.EndPosition = position;
            }
        }

        public void AddArgumentValue(int iArgumentID, string strValue, string strSIValue, string strArgumentName)
        {
            DAO.AddArgumentValue(iArgumentID, strValue, strSIValue);
            // The buffered argument records LongID at the time of this call, so for an event not
            // yet stored it carries whatever ID the DAO holds before Update.
            m_lstArguments.Add(new EventArgument(LongID, strArgumentName, strValue, strSIValue, iArgumentID));
        }

        /// <summary>
        /// The name and flag go only into the next pushed bag; Update resets them.
        /// </summary>
        internal void SetAsUiEvent(string strEventRuleName,bool bSupportUi)
        {
            m_strEventName = strEventRuleName;
            m_bSupportUi = bSupportUi;
        }

        [Obsolete("Use LoadByLongID instead", true)]
        public override void LoadByID(int iID)
        {
            throw new NotSupportedException("Use LoadByLongID() instead");
        }

        public virtual void LoadByLongID(long longID)
        {
            DAO.LoadByLongID(longID);
        }

        public void LoadCurrent(int iExpressionEvaluatorID, int iUserID)
        {
            DAO.LoadCurrent(iExpressionEvaluatorID, iUserID);
        }

        public static int RemoveEventsByUser(int iUserID, int iCount)
        {
            EventWriterDAOSQL dao = GateDAOFactory.GetDAOFactory().GetEventWriterDAO();
            return dao.RemoveEventsByUser(iUserID, iCount);
        }

        public static int RemoveEventsByRule(int iRuleID, int iCount)
        {
            EventWriterDAOSQL dao = GateDAOFactory.GetDAOFactory().GetEventWriterDAO();
            return dao.RemoveEventsByRule(iRuleID, iCount);
        }

        public static void Close(IEnumerable<long> IDs, int iClosingUser)
        {
            // Materialised once so the same IDs feed both the DAO close and the push, even when
            // the source sequence is lazy.
            var ids = IDs.ToList();
            EventWriterDAOSQL dao = GateDAOFactory.GetDAOFactory().GetEventWriterDAO();
            dao.Close(ids, iClosingUser);

            // Push

            m_pushClosedEvents(ids);
        }

        private static void m_pushClosedEvents(List<long> lstIDs)
        {
            // Without a registered publisher, nothing is read back. With one, each closed event is
            // reloaded and pushed with an empty argument list.
            EventPushPublisher publisher = MessagePublisherRepository.GetPublisher<EventPushPublisher>();
            if (publisher != null)
            {                
                EventReader reader = new EventReader();
                var lstEvents = reader.GetEvents(lstIDs).ToList();
                foreach (EventBag eb in lstEvents)
                {
                    publisher.EnqueueMessage(new EventPushMessageBag(eb, new List<EventArgument>()));
                }
            }
        }

        public static EventWriter GetCurrent(int iRuleID, int iUserID)
        {
            EventWriter ew = new EventWriter();
            ew.LoadCurrent(iRuleID, iUserID);
            // Returns null instead of an empty writer when no current event is found (LongID not
            // positive). The rule ID is passed to LoadCurrent as the expression evaluator ID.
            return ew.LongID > 0 ? ew : null;
        }

        private static void m_pushEvent(EventBag eventBag, List<EventArgument> arguments)
        {
            EventPushPublisher publisher = MessagePublisherRepository.GetPublisher<EventPushPublisher>();

            if (publisher != null)
                publisher.EnqueueMessage(new EventPushMessageBag(eventBag, arguments));
        }
        
        public override void Update()
        {
            base.Update();
            // The push happens only after base.Update returns. The arguments are copied before the
            // buffer is cleared, so the queued message keeps its own list.
            m_pushEvent(ToBag(), new List<EventArgument>(m_lstArguments));
            m_lstArguments.Clear();
            m_strEventName = string.Empty;
            m_bSupportUi = false;
        }

        public virtual EventBag ToBag()
        {
            // The closing user's name is fetched once and cached. If the user is not found, the
            // name stays null, so the lookup is retried on the next call and the bag gets an empty
            // string.
            if (ClosedByUserID > 0 && _closedByUserName == null)
            {
                try
                {
                    var user = new User();
                    user.LoadByID(ClosedByUserID);
                    _closedByUserName = user.Name ?? string.Empty;
                }
                catch (NotFoundException)
                { }
            }

            return new EventBag(LongID, ApplicationID, ExpressionEvaluatorID
                , m_strEventName, UserID
                , StartPosition, EndPosition, BoundingBox
                , Ongoing, Closed, _closedByUserName ?? string.Empty, DAO.ClosedTimeStamp, m_bSupportUi);
        }

        #region ######################## private members ################
        private bool m_bSupportUi = false;
        private string _closedByUserName;
        /// <summary>
        /// Arguments added since the last Update; emptied after each push.
        /// </summary>
        private readonly List<EventArgument> m_lstArguments = new List<EventArgument>();
        private string m_strEventName = String.Empty;
        #endregion
    }
}
