/*
 * Push message describing one event for subscribed sessions, built from an EventBag and its
 * arguments. Route limits delivery to sessions of the same application that hold the
 * _ReadEventRule privilege for the expression evaluator and pass the user-level check; AcceptID
 * then filters by the subscription's view. MergeAndSlimForPush updates a stored bag in place from
 * a newer one and returns a slim copy. That copy carries the identity fields, flags and bounding
 * box, plus only the other fields whose values changed. Most fields are fixed at construction, and
 * the private setters exist for the merge.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Directory;
using Privitix.Serialization;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Http.Push;
using Privitix.Geo;
using Route = WelmeRel.Online.Net.Http.Push.Route;

namespace WelmeRel.Online.Event.Push
{
    [SerializeAttribute]
    public class EventPushMessageBag : ISubscribedPushMessage
    {
        #region Fields
        private readonly long _lID;
        private readonly int _iAppID;
        private readonly int _iUserID;
        private readonly int _iExpressionEvaluatorID;
        /// <summary>
        /// Not readonly because the merge writes the newer Ongoing value into the stored bag.
        /// </summary>
        private bool _bOngoing;
        private readonly bool _bClosed;
        private readonly bool _bSupportUI;
        private readonly DateTime _dtClosed;
        #endregion

        #region Properties

        /// <summary>
        /// Sets the fixed fields and creates empty argument dictionaries; rule name, positions,
        /// bounding box and ClosedByUser stay at their defaults, which the slim copy in the merge
        /// depends on.
        /// </summary>
        private EventPushMessageBag(long lID, int iAppID, int iUserID, int iExpressionEvaluatorID, bool bOngoing, bool bClosed, DateTime dtClosed, bool bSupportUI)
        {
            _arguments = new Dictionary<string, string>();
            _argumentsSIValues = new Dictionary<string, string>();
            _lID = lID;
            _iAppID = iAppID;
            _iUserID = iUserID;
            _iExpressionEvaluatorID = iExpressionEvaluatorID;
            _bOngoing = bOngoing;
            _bClosed = bClosed;
            _dtClosed = dtClosed;
            _bSupportUI = bSupportUI;
        }

        /// <summary>
        /// Copies the event's fixed fields through the private constructor, then the descriptive
        /// fields and arguments.
        /// </summary>
        internal EventPushMessageBag(EventBag bag, IEnumerable<EventArgument> arguments) :
            this(bag.LongID, bag.ApplicationID, bag.UserID, bag.ExpressionEvaluatorID, bag.Ongoing, bag.Closed, bag.ClosedTimeStamp, bag.SupportUI)
        {
            _strRuleName = bag.RuleName;
            _startPosition = bag.StartPosition;
            _endPosition = bag.EndPosition;
            _boundingBox = bag.BoundingBox;
            _strClosedByUser = bag.ClosedByUser;
            // Arguments are keyed by Variable through the indexer, so a later argument with the
            // same variable overwrites an earlier one instead of throwing.
            foreach(var argument in arguments)
            {
                _arguments[argument.Variable] = argument.Value;
                _argumentsSIValues[argument.Variable] = argument.SIValue;
            }
        }

        public int ApplicationID
        {
            get { return _iAppID; }
        }

        [SerializeAttribute]
        public int ExpressionEvaluatorID
        {
            get { return _iExpressionEvaluatorID; }
        }

        private string _strRuleName;
        [SerializeAttribute(OmitEmpty = true)]
        public string RuleName
        {
            get { return _strRuleName; }
            private set { _strRuleName = value; }
        }

        [SerializeAttribute]
        public int UserID
        {
            get { return _iUserID; }
        }

        private Position _startPosition;
        [SerializeAttribute(OmitEmpty = true)]
        public Position StartPosition
        {
            get { return _startPosition; }
            private set { _startPosition = value; }
        }

        private Position _endPosition;
        [SerializeAttribute(OmitEmpty = true)]
        public Position EndPosition
        {
            get { return _endPosition; }
            private set { _endPosition = value; }
        }

        private BoundingBox _boundingBox;
        [SerializeAttribute]
        public BoundingBox BoundingBox
        {
            get { return _boundingBox; }
            private set { _boundingBox = value; }
        }

        [SerializeAttribute]
        public bool Ongoing
        {
            get { return _bOngoing; }
            private set { _bOngoing = value; }
        }

        [SerializeAttribute]
        public bool Closed
        {
            get { return _bClosed; }
        }

        private string _strClosedByUser;
        [SerializeAttribute(OmitEmpty = true)]
        public string ClosedByUser
        {
            get { return _strClosedByUser; }
            private set { _strClosedByUser = value; }
        }

        [SerializeAttribute]
        public DateTime ClosedTimeStamp
        {
            get { return _dtClosed; }
        }

        [SerializeAttribute]
        public bool SupportUI
        {
            get { return _bSupportUI; }
        }

        /// <summary>
        /// Checked in order, so a zero-length time box reports 1 even when Ongoing is false; a box
        /// from 10:00 to 10:05 reports 4 if not ongoing and 2 if ongoing.
        /// </summary>
        [SerializeAttribute]
        public int EventStage
        {
            get
            {
                if (BoundingBox.MinTime == BoundingBox.MaxTime)
                    return 1; // started
                else if (!Ongoing)
                    return 4; // stopped
                else
                    return 2; // onOngoingGotUpdate
            }
        }

        [SerializeAttribute("id")]
        public long ID
        {
            get { return _lID; }
        }

        private Dictionary<string, string> _arguments;
        [SerializeAttribute(OmitEmpty = true)]
        public Dictionary<string, string> Arguments
        {
            get { return _arguments; }
            private set { _arguments = value; }
        }
        
        private Dictionary<string, string> _argumentsSIValues;
        [SerializeAttribute(OmitEmpty = true)]
        public Dictionary<string, string> ArgumentSIValues
        {
            get { return _argumentsSIValues; }
            private set { _argumentsSIValues = value; }
        }

        #endregion

        /// <summary>
        /// Builds a new route on each read, and its delegate reads this bag's ids, not those of the
        /// message passed in.
        /// </summary>
        public Route Route
        {
            get
            {
                return Route.CreateCustomRoute(
                    delegate(IPushMessage message, Session session)
                    {
                        // The application id is compared first, so the privilege checks run only
                        // for sessions of the same application; all three conditions must hold.
                        return session.ApplicationID == ApplicationID && session.CheckApplicationPrivilege("_ReadEventRule", ExpressionEvaluatorID) && session.CheckUserLevelAccess(UserID);
                    });
            }
        }

        public bool AcceptID(Session session, long subscriptionID)
        {

            // A positive subscription id is cast to int and looked up as a view of the session's
            // application; zero or a negative id uses a NOPViewFilter.
            ViewFilter filter = subscriptionID > 0 ? ViewStore.GetSingleton().GetFilter(session.ApplicationID, (int)subscriptionID) : new NOPViewFilter();
            // A positive id with no matching view throws.
            if (filter == null)
                throw new Exception(string.Format("View was not found for ApplicationID: {0}, ViewID: {1}", session.ApplicationID, subscriptionID));
            // View membership is decided by the event's UserID.
            return filter.IsInView(UserID);
        }

        /// <summary>
        /// The stored bag is changed in place, and the returned bag holds only what a client needs
        /// to apply the update.
        /// </summary>
        internal static EventPushMessageBag MergeAndSlimForPush(EventPushMessageBag inStoreBag, EventPushMessageBag updatedBag)
        {
            // Id, application, user, evaluator, Ongoing, Closed, ClosedTimeStamp and SupportUI
            // always come from the updated bag; Closed and ClosedTimeStamp are never written to
            // the stored bag because they are readonly.
            EventPushMessageBag slimUpdatedBag = new EventPushMessageBag(updatedBag.ID, updatedBag.ApplicationID,
                updatedBag.UserID, updatedBag.ExpressionEvaluatorID, updatedBag.Ongoing,
                updatedBag.Closed, updatedBag.ClosedTimeStamp, updatedBag.SupportUI);
            // Ongoing and the bounding box are always copied, whether or not they changed.
            inStoreBag.Ongoing = updatedBag.Ongoing;
            inStoreBag.BoundingBox = slimUpdatedBag.BoundingBox = updatedBag.BoundingBox;
            // A null or empty rule name never clears a stored one: with stored "A" and updated "",
            // the store keeps "A" and the slim RuleName stays null.
            if (!string.IsNullOrEmpty(updatedBag.RuleName) && !updatedBag.RuleName.Equals(inStoreBag.RuleName))
                inStoreBag.RuleName = slimUpdatedBag.RuleName = updatedBag.RuleName;
            // Positions follow the same rule, with null standing for no value.
            if (updatedBag.StartPosition != null && !updatedBag.StartPosition.Equals(inStoreBag.StartPosition))
                inStoreBag.StartPosition = slimUpdatedBag.StartPosition = updatedBag.StartPosition;
            if (updatedBag.EndPosition != null && !updatedBag.EndPosition.Equals(inStoreBag.EndPosition))
                inStoreBag.EndPosition = slimUpdatedBag.EndPosition = updatedBag.EndPosition;
            if (!string.IsNullOrEmpty(updatedBag.ClosedByUser) && !updatedBag.ClosedByUser.Equals(inStoreBag.ClosedByUser))
                inStoreBag.ClosedByUser = slimUpdatedBag.ClosedByUser = updatedBag.ClosedByUser;
            // Only new or changed keys go into the store and the slim copy, and keys missing from
            // the update are never removed. For example, store {speed:"5", dir:"N"} merged with
            // update {speed:"7"} gives store {speed:"7", dir:"N"} and slim {speed:"7"}.
            foreach (var updatedArgument in updatedBag.Arguments)
            {
                string argumentValue;
                if (!inStoreBag.Arguments.TryGetValue(updatedArgument.Key, out argumentValue) || !argumentValue.Equals(updatedArgument.Value))
                    inStoreBag.Arguments[updatedArgument.Key] = slimUpdatedBag.Arguments[updatedArgument.Key] = updatedArgument.Value;
            }
            foreach (var updatedArgument in updatedBag.ArgumentSIValues)
            {
                string argumentSIValue;
                // Here the static string.Equals compares the values, so a null on either side
                // counts as a change and does not throw.
                if (!inStoreBag.ArgumentSIValues.TryGetValue(updatedArgument.Key, out argumentSIValue) || !string.Equals(argumentSIValue, updatedArgument.Value))
                    inStoreBag.ArgumentSIValues[updatedArgument.Key] = slimUpdatedBag.ArgumentSIValues[updatedArgument.Key] = updatedArgument.Value;
            }
            // Empty dictionaries become null, so an update with no argument changes carries no
            // arguments.
            if (slimUpdatedBag.Arguments.Count == 0)
                slimUpdatedBag.Arguments = null;
            if (slimUpdatedBag.ArgumentSIValues.Count == 0)
                slimUpdatedBag.ArgumentSIValues = null;
            return slimUpdatedBag;
        }
    }
}
