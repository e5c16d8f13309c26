/*
 * Holds one gate event record: a nested builder keeps the event's fields in memory, and the outer
 * writer exposes them, tracks stage changes and flags, and pushes them to a lazily created writer
 * DAO on Update. An event starts in one of two ways. A constructor or Recycle builds it from a
 * message, user and rule, with stage New, ID 0 and a box around the message's track point.
 * LoadByLongID, LoadCurrent or LoadByDict instead rebuild the builder from values the DAO loaded.
 * Per-function state is a nested string dictionary stored as a small XML string; it is parsed
 * whenever a builder is made and serialized only when Update finds it dirty. Static helpers delete
 * events in bulk through a fresh DAO from the factory.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

using Privitix.DAO; 
using Privitix.Directory;
using Privitix.ObjectEvent;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.Message;
using WelmeRel.Online.DAO;
using Privitix.Geo;

namespace WelmeRel.Online.Event
{

    /// <summary>
    /// Class for writing and reading GateEvents
    /// </summary>
    public class GateEventWriter : BOItem, IPublisher
    {
        /// <summary>
        /// Default namespace for event data
        /// </summary>
        public static readonly string DefaultNamespace = "default";

        /// <summary>
        /// Event builder
        /// </summary>
        protected class GateEventWriterBuilder
        {
            /// <summary>
            /// Zero means the event has not been stored yet; Update copies the database ID back
            /// here after the DAO writes the row.
            /// </summary>
            long _lngID = default(long);        
            EventStage _Stage;
            int _iGateUserID;
            int _iRuleID;
            int _iApplicationID;
            bool _bIsScheduled;
            BoundingBox _box;
            string _strNamespace;
            string _strNotifierGroup;
            /// <summary>
            /// Set by Remove; Update then deletes the stored row instead of writing fields.
            /// </summary>
            bool _bRemoved = false;

            public GateEventWriterBuilder()
            { }            

            /// <summary>
            /// Same as the full constructor with a null notifier group.
            /// </summary>
            public GateEventWriterBuilder(long lngID, EventStage stage, int iUserID, int evExpEvalId, int iApplicationID, 
                BoundingBox box, bool bIsScheduled, string strFunctionState, string strNamespace, long lUIEventID) :
                this(lngID, stage, iUserID, evExpEvalId, iApplicationID, box, bIsScheduled, strFunctionState, strNamespace, null, lUIEventID)
            {
            }
 
            public GateEventWriterBuilder(long lngID, EventStage stage, int iUserID, int evExpEvalId, int iApplicationID,
                BoundingBox box, bool bIsScheduled, string strFunctionState, string strNamespace, string strNotifierGroup, long lUIEventID)
            {
                _lngID = lngID;
                _Stage = stage;
                _iGateUserID = iUserID;
                _iRuleID = evExpEvalId;
                _iApplicationID = iApplicationID;
                _bIsScheduled = bIsScheduled;
                _box = box;
                // Assigned through the property so the XML string is parsed into _functionState; a
                // null or empty string gives an empty dictionary.
                this.FunctionStateAsString = strFunctionState;
                _strNamespace = strNamespace;
                _strNotifierGroup = strNotifierGroup;
                _lUIEventID = lUIEventID;
            }
 
            public long LongID
            {
                get { return _lngID; }
                set { _lngID = value; }
            }
            
            long _lUIEventID;
            public long UIEventID
            {
                get { return _lUIEventID; }
                set { _lUIEventID = value; }
            }

            
            public int UserID
            {
                get { return _iGateUserID; }
            }

            /// <summary>
            /// Returns the rule ID that triggered this event
            /// </summary>
            public int EventExpressionEvaluatorID
            {
                get { return _iRuleID; }
            }

            public int ApplicationID
            {
                get { return _iApplicationID; }
            }

            public BoundingBox BoundingBox
            {
                get { return _box; }
                set { _box = value; }
            }

            public bool IsScheduled
            {
                get { return _bIsScheduled; }
                set { _bIsScheduled = value; }
            }

            public string Namespace
            {
                get { return _strNamespace; }
                set { _strNamespace = value; }
            }

            public string NotifierGroup
            {
                get { return _strNotifierGroup; }
                set { _strNotifierGroup = value; }
            }

            /// <summary>
            /// Outer key is a function name and inner keys are that function's variable names,
            /// mapping directly onto the fun and var elements of the XML form.
            /// </summary>
            public Dictionary<string, Dictionary<string, string>> _functionState;
            public Dictionary<string, Dictionary<string, string>> FunctionState
            {
                get { return _functionState; }
                set { _functionState = value; }
            }

            /// <summary>
            /// Converts between the nested dictionary and XML made of a state root, one fun element
            /// per function with a name attribute, and inside it var elements with a name attribute
            /// whose text is the value.
            /// </summary>
            public string FunctionStateAsString
            {
                get
                {
                    try
                    {
                        // With a null dictionary nothing is written and the result is an empty
                        // string, which the setter turns back into an empty dictionary; any
                        // exception while writing returns null instead.
                        StringBuilder sb = new StringBuilder();
                        using (TextWriter tw = new StringWriter(sb))
                        {
                            using (XmlTextWriter xtw = new XmlTextWriter(tw))
                            {
                                // No indentation, so one function f with variable x set to 1
                                // serializes as a single line of state, fun and var elements with
                                // no whitespace between them.
                                xtw.Formatting = Formatting.None;
                                if (_functionState != null)
                                {
                                    xtw.WriteStartElement("state");
                                    foreach (KeyValuePair<string, Dictionary<string, string>> kv in _functionState)
                                    {
                                        xtw.WriteStartElement("fun");
                                        xtw.WriteAttributeString("name", kv.Key);
                                        foreach (KeyValuePair<string, string> subkv in kv.Value)
                                        {
                                            xtw.WriteStartElement("var");
                                            xtw.WriteAttributeString("name", subkv.Key);
                                            xtw.WriteValue(subkv.Value);
                                            xtw.WriteEndElement();
                                        }
                                        xtw.WriteEndElement();
                                    }
                                    xtw.WriteEndElement();
                                }
                            }
                        }
                        // Read only after both writers are disposed, which flushes the XML into
                        // the StringBuilder.
                        return sb.ToString();
                    }
                    catch
                    {
                        return null;
                    }
                }
                set
                {
                    try
                    {
                        // Null or empty resets to an empty dictionary rather than null, so
                        // FunctionState is non-null after a successful set.
                        if (string.IsNullOrEmpty(value))
                        {
                            _functionState = new Dictionary<string, Dictionary<string, string>>();
                            return;
                        }

                        // Parsed into a fresh dictionary that is assigned only at the end, so
                        // malformed XML, a wrong element name or a missing name attribute (a null
                        // dictionary key throws) is swallowed by the catch and leaves the previous
                        // state in place.
                        Dictionary<string, Dictionary<string, string>> state = new Dictionary<string, Dictionary<string, string>>();

                        using (StringReader sr = new StringReader(value))
                        {
                            XmlTextReader xtr = new XmlTextReader(sr);
                            // DTDs are rejected, so a stored string containing a DOCTYPE throws
                            // and falls into the catch.
                            xtr.DtdProcessing = DtdProcessing.Prohibit;
                            xtr.ReadStartElement("state");

                            // An empty state element is consumed whole by ReadStartElement and
                            // leaves the reader at end of input with NodeType None; the function
                            // loop and the closing ReadEndElement are then skipped.
                            if (xtr.NodeType != XmlNodeType.None)
                            {
                                while (xtr.IsStartElement())
                                {
                                    xtr.MoveToContent();

                                    string funname = xtr.GetAttribute("name");

                                    // Must be read before ReadStartElement moves past the element;
                                    // an empty fun element has no children and no end tag, so the
                                    // inner loop and its ReadEndElement are both skipped.
                                    bool funEmpty = xtr.IsEmptyElement;

                                    xtr.ReadStartElement("fun");

                                    // A repeated function name replaces the earlier entry, and a
                                    // repeated variable name within one function keeps the last
                                    // value read.
                                    Dictionary<string, string> vars = state[funname] = new Dictionary<string, string>();

                                    while (!funEmpty && xtr.IsStartElement())
                                    {
                                        xtr.MoveToContent();

                                        string varname = xtr.GetAttribute("name");

                                        bool varEmpty = xtr.IsEmptyElement;

                                        xtr.ReadStartElement("var");

                                        // An empty var element maps to an empty string and has no
                                        // end tag to consume.
                                        string varvalue = varEmpty ? string.Empty : xtr.ReadContentAsString();

                                        if (!varEmpty)
                                            xtr.ReadEndElement(); // Ends reading element

                                        vars[varname] = varvalue;
                                    }
                                    if (!funEmpty)
                                        xtr.ReadEndElement();
                                }
                                xtr.ReadEndElement();
                            }
                        }

                        _functionState = state;
                    }
                    catch
                    { }
                }
            }

            public EventStage Stage
            {
                get { return _Stage; }
                set { _Stage = value; }
            }

            public bool Removed
            {
                get { return _bRemoved; }
                set { _bRemoved= value; }
            }


            /// <summary>
            /// Expands the bounding box of this writer with the message.
            /// </summary>
            /// <param name="msg"></param>
            public void ExpandBoundingBox(GateMessage msg)
            {
                // Widens the box to include the message's track point; the result of Expand
                // replaces the stored box.
                _box = _box.Expand(msg.TrackPoint);
            }

            public override string ToString()
            {
                return string.Format("Rule:[{0}], UserID:[{1}], Stage:[{2}]", _iRuleID, _iGateUserID, _Stage.ToString());
            }
        }

        /// <summary>
        /// Event builder singel
        /// </summary>
        GateEventWriterBuilder _builder = null;

        
        /// <summary>
        /// Constructor
        /// </summary>
        public GateEventWriter()
        {
            // Leaves every builder field at its default: ID 0, the enum's default stage, and null
            // namespace, notifier group and function state.
            _builder = new GateEventWriterBuilder();
        }

        /// <summary>
        /// Shortcut for an unscheduled event with no function state, namespace, notifier group or
        /// UI event ID.
        /// </summary>
        public GateEventWriter(GateMessage gateMessage, GateUser user, int evExpEvalId, int iApplicationID, List<EventArgumentWriter> args) :
            this(gateMessage, user, evExpEvalId, iApplicationID, args, false, null)
        {
        }

        public GateEventWriter(GateMessage gateMessage, GateUser user, int evExpEvalId, int iApplicationID, List<EventArgumentWriter> args,
            bool bIsScheduled, string strFunctionState) : this(gateMessage, user, evExpEvalId, iApplicationID, args, bIsScheduled, strFunctionState, null, null, 0)
        {
        }

        public GateEventWriter(GateMessage gateMessage, GateUser user, int evExpEvalId, int iApplicationID, List<EventArgumentWriter> args,
            bool bIsScheduled, string strFunctionState, string strNamespace, string strNotifierGroup, long lUIEventID)
        {
            // A new event has ID 0 and stage New, and its box starts at the message's single track
            // point; marking function state dirty makes the first Update write it even when it is
            // empty.
            SetBuilder(new GateEventWriterBuilder(0, EventStage.New, user.ID, evExpEvalId, iApplicationID, new BoundingBox(gateMessage.TrackPoint), bIsScheduled, strFunctionState, strNamespace, strNotifierGroup, lUIEventID));
            _bFunctionStateDirty = true;
        }

        public void Recycle(GateMessage gateMessage, GateUser user, int evExpEvalId, int iApplicationID, List<EventArgumentWriter> args,
            bool bIsScheduled, string strFunctionState, string strNamespace, string strNotifierGroup, long lUIEventID)
               
        {
            // Reuses this instance for another event: the builder is replaced exactly as in the
            // full constructor, and the flags held on the writer itself are reset so nothing
            // carries over from the previous event.
            SetBuilder(new GateEventWriterBuilder(0, EventStage.New, user.ID, evExpEvalId, iApplicationID, new BoundingBox(gateMessage.TrackPoint), bIsScheduled, strFunctionState, strNamespace, strNotifierGroup, lUIEventID));
            _bFunctionStateDirty = true;
            _bMakeFalse = false;
            _dtScheduleTime = DateTime.MinValue; ;
            _bEndsOnPrevious = false;
        }

        protected void SetBuilder(GateEventWriterBuilder builder)
        {
            _builder = builder;
        }


        /// <summary>
        /// Overrides BOItem's ID as a different ID is needed for Gate Events
        /// </summary>
        [Obsolete("Do not use. Use LongID instead", true)]
        public override int ID
        {
            // GateEvent IDs are 64-bit and do not fit BOItem's int ID, so the inherited accessor
            // is blocked both at compile time and at run time.
            get { throw new InvalidOperationException("Use LongID instead. GateEvent has a 64-bit ID"); }
        }

        /// <summary>
        /// Getter for event id
        /// </summary>
        public long LongID
        {
            get { return _builder.LongID; }

        }

        /// <summary>
        /// Getter user ID
        /// </summary>
        public int UserId
        {
            get { return _builder.UserID; }
        }

        /// <summary>
        /// Getter for rule ID.
        /// </summary>
        public int EventExpressionEvaluatorID
        {
            get { return _builder.EventExpressionEvaluatorID; }
        }

        public int ApplicationID
        {
            get { return _builder.ApplicationID; }
        }

        /// <summary>
        /// Getter/setter for bounding box
        /// </summary>
        public BoundingBox BoundingBox
        {
            get { return _builder.BoundingBox; }
            set { _builder.BoundingBox = value; }
        }

        /// <summary>
        /// Getter/setter for IsScheduled
        /// </summary>
        public bool IsScheduled
        {
            get { return _builder.IsScheduled; }
            set { _builder.IsScheduled = value; }
        }

        /// <summary>
        /// Held on the writer, not in the builder; it reaches ToBag, but Update does not pass it to
        /// the DAO.
        /// </summary>
        DateTime _dtScheduleTime = DateTime.MinValue;
        public DateTime ScheduleTime
        {
            get { return _dtScheduleTime; }
            set { _dtScheduleTime = value; }
        }

        /// <summary>
        /// Gets/sets the storing of customstate
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> FunctionState
        {
            get { return _builder.FunctionState; }
            set { _builder.FunctionState = value; }
        }

        /// <summary>
        /// Because we don't know if a fuctionstate has changed .... we ask it to be refreshed
        /// </summary>
        bool _bFunctionStateDirty = false;
        /// <summary>
        /// The dictionary returned by FunctionState can be changed in place without this writer
        /// noticing, so callers mark it here and the next Update reserializes it.
        /// </summary>
        public void TouchFunctionState()
        {
            _bFunctionStateDirty = true;
        }

        /// <summary>
        /// Getter/setter for UI event id
        /// </summary>
        public long UIEventID
        {
            get { return _builder.UIEventID; }
            set { _builder.UIEventID = value; }
        }

        /// <summary>
        /// Getter/setter for EventData namespace
        /// </summary>
        public string Namespace
        {
            // A null or empty namespace reads as DefaultNamespace here, but Update passes the
            // builder's raw value to the DAO.
            get { return String.IsNullOrEmpty(_builder.Namespace) ? DefaultNamespace : _builder.Namespace; }
            set { _builder.Namespace = value; }
        }

        /// <summary>
        /// Getter/setter for custom string provided by notifiers
        /// </summary>
        public string NotifierGroup
        {
            get { return _builder.NotifierGroup; }
            set { _builder.NotifierGroup = value; }

        }

        /// <summary>
        /// Overrides the inherited method to work with GateEventWriters
        /// </summary>
        /// <param name="iID"></param>
        [Obsolete("Use LoadByLongID instead", true)]
        public sealed override void LoadByID(int iID)
        {
            throw new InvalidOperationException("Use LoadByLongID() instead");
        }

        /// <summary>
        /// Load the bo
        /// </summary>
        /// <param name="longID"></param>
        public virtual void LoadByLongID(long longID)
        {
            DAO.LoadByLongID(longID);
            OnDAOLoaded();
        }

        public void LoadCurrent(int iUserID, int iExpressionEvaluatorID)
        {
            DAO.LoadCurrent(iUserID, iExpressionEvaluatorID);
            OnDAOLoaded();
        }

        /// <summary>
        /// Overrides BOItem's LoadByDict as GateEvents work differently
        /// </summary>
        /// <param name="dicRow"></param>
        public override void LoadByDict(Dictionary<string, object> dicRow)
        {
            DAO.LoadByDict(dicRow);
            OnDAOLoaded();
        }

        /// <summary>
        /// Rebuilds the builder from the values the DAO just loaded, and the builder parses the
        /// stored function state string. The dirty flag is not set, so Update rewrites function
        /// state only after TouchFunctionState, a constructor or Recycle.
        /// </summary>
        private void OnDAOLoaded()
        {
            SetBuilder(new GateEventWriterBuilder(DAO.LongID, DAO.Stage, DAO.UserId, DAO.EventExpressionEvaluatorID, DAO.ApplicationID, DAO.BoundingBox, DAO.IsScheduled, DAO.FunctionState, DAO.Namespace, DAO.NotifierGroup, DAO.UIEventID));
        }

        /// <summary>
        /// Checks whether the event is in the given stage
        /// </summary>
        /// <param name="stage"></param>
        /// <returns></returns>
        public bool IsStage(EventStage stage)
        {
            // Pending matches only an exact stage value; every other stage is tested as a bit
            // flag, so a combined stage such as New plus Finished satisfies both IsStage(New) and
            // IsStage(Finished).
            if (stage == EventStage.Pending)
                return _builder.Stage == EventStage.Pending;
            return (_builder.Stage & stage) == stage;
        }

        
        /// <summary>
        /// Set's the stage of the event.
        /// </summary>
        /// <param name="stage">The stage of this event.</param>
        public void SetStage(EventStage stage)
        {
            // Setting the current stage again does nothing.
            if (stage != _builder.Stage)
            {
                // Finishing a New or Filtered event adds the Finished flag and keeps the earlier
                // bit: New becomes New plus Finished, so IsStage(New) still holds. Any other
                // change replaces the stage outright.
                if (stage == EventStage.Finished && (IsStage(EventStage.New) || IsStage(EventStage.Filtered)))
                {
                    _builder.Stage |= EventStage.Finished;
                }
                else
                    _builder.Stage = stage;
            }
        }

        /// <summary>
        /// Expands the bounding box of this event to include the provided message
        /// </summary>
        /// <param name="msg">The message to include</param>
        public void ExpandBoundingBox(GateMessage msg)
        {
            _builder.ExpandBoundingBox(msg);
        }

        bool _bMakeFalse = false;

        /// <summary>
        /// Marks this event as false
        /// </summary>
        public void MakeFalse()
        {
            // Only records the request; Update calls DAO.MakeFalse once and then clears the flag.
            _bMakeFalse = true;
        }

        public void ExpandBoundingBox(DateTime time)
        {
            // Expands the box by a point at the box's own current center, paired with the given
            // time.
            _builder.BoundingBox = _builder.BoundingBox.Expand(_builder.BoundingBox.Center, time);
        }

        public void SetUIEventID(long lUIEventID)
        {
            _builder.UIEventID = lUIEventID;
        }


        /// <summary>
        /// Creates an GateEventBag
        /// </summary>        
        public virtual GateEventBag ToBag()
        {
            // Stage is taken raw from the builder, so a combined value such as New plus Finished
            // is passed as is, unlike the collapsed value Update stores; Namespace goes through
            // the defaulting getter.
            return new GateEventBag(LongID, UserId, EventExpressionEvaluatorID, _builder.Stage, ApplicationID, BoundingBox, IsMarkedForRemoval, IsScheduled, ScheduleTime, FunctionState, UIEventID, Namespace, NotifierGroup);
        }


        /// <summary>
        /// Removes the BO
        /// </summary>
        public override void Remove()
        {
            // Only flags the event; nothing is deleted until Update.
            _builder.Removed = true;
        }

        public override bool IsMarkedForRemoval
        {
            get
            {
                return _builder.Removed;
            }
        }


        /// <summary>
        /// Updates the gate event in the DB
        /// </summary>
        public override void Update()
        {
            // A removed event is deleted through BOItem's Remove and Update only when it has a
            // stored ID; removing an event that was never saved writes nothing.
            if (_builder.Removed)
            {
                if (_builder.LongID > 0)
                {
                    base.Remove();
                    base.Update();
                }
            }
            else
            {
                // Application, user, rule and namespace are written only for new rows, so changing
                // them on a loaded event does not reach the database; the namespace written is the
                // builder's raw value, which may be null rather than DefaultNamespace.
                bool isNew = IsNew;

                // Write once, new events only

                if (isNew)
                    DAO.ApplicationID = _builder.ApplicationID;

                if (isNew)
                    DAO.UserId = _builder.UserID;

                if (isNew)
                    DAO.EventExpressionEvaluatorID = _builder.EventExpressionEvaluatorID;

                if (isNew)
                    DAO.Namespace = _builder.Namespace;

                // Notifier group and UI event ID are written on every update, whether the row is
                // new or not.
                DAO.NotifierGroup = _builder.NotifierGroup;
                DAO.UIEventID = _builder.UIEventID;



                // Write when changed
                if (_bFunctionStateDirty)
                    DAO.FunctionState = _builder.FunctionStateAsString;

                // The bounding box is written on every update.
                DAO.BoundingBox = _builder.BoundingBox;

                // Cleared right after the DAO call so a later Update does not repeat it.
                if (_bMakeFalse)
                {
                    DAO.MakeFalse();
                    _bMakeFalse = false;
                }

                // Any stage carrying the Finished flag is stored as plain Finished, dropping the
                // New or Filtered bit that SetStage kept in memory.
                if (IsStage(EventStage.Finished))
                    DAO.Stage = EventStage.Finished;
                else
                    DAO.Stage = _builder.Stage;
                DAO.IsScheduled = _builder.IsScheduled;
                DAO.NotifierGroup = _builder.NotifierGroup;
                DAO.UIEventID = _builder.UIEventID;

                DAO.Update();
                // Picks up the ID the DAO assigned to a new row, which Equals and GetHashCode then
                // use; the dirty flag is cleared because the function state is now stored.
                _builder.LongID = DAO.LongID;
                _bFunctionStateDirty = false;
            }
        }

        public override string ToString()
        {
            return _builder.ToString();
        }

        public override bool Equals(object obj)
        {
            GateEventWriter o = obj as GateEventWriter;
            bool retval = false;
            if (o != null)
            {
                // Two writers are equal when they share a nonzero stored ID or are the same
                // instance; an unsaved writer with ID 0 equals only itself.
                retval = (this.LongID != 0 && o.LongID == this.LongID || o == (object)this);
            }
            return retval;
        }

        public override int GetHashCode()
        {
            // Hashes by ID once stored and by identity before that, so an unsaved writer's hash
            // code changes when Update assigns its ID.
            if (LongID != 0)
                return LongID.GetHashCode();
            
            return base.GetHashCode();
        }


        /// <summary>
        /// Returns the DAO-layer
        /// </summary>
        protected virtual GateEventWriterDAOSQL DAO
        {
            get
            {
                // The DAO is created from the factory on first use and then reused by every load
                // and update of this instance.
                if (this.DaoBaseObject == null)
                    this.SetDaoObject(GateDAOFactory.GetDAOFactory().GetGateEventWriterDAO());
                return (GateEventWriterDAOSQL)this.DaoBaseObject;
            }
        }

        #region IPublisher Members

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="newState"></param>
        /// <param name="user"></param>
        [Obsolete("NOP")]
        public void ChangeState(EventState newState, User user)
        {
        }

        #endregion

        /// <summary>
        /// Gets the Stage
        /// </summary>
        [Obsolete("Refactoring: should use IsStage() instead")]
        public EventState CurrentState
        {
            get
            {
                // Maps the stage onto two legacy state names: Filtered reads as EVALUATING, and
                // everything else as NEW.
                if (IsStage(EventStage.Filtered))
                    return new EventState("EVALUATING");
                return new EventState("NEW");
            }
        }


        /// <summary>
        /// Gets the Stage
        /// </summary>
        [Obsolete("Refactoring: Use IsStage(stage)")]
        public EventStage Stage
        {
            get
            {
                // Checked in this order, so a combined New plus Finished stage reports Finished; a
                // stage with neither flag, Filtered alone included, reports Pending.
                if (IsStage(EventStage.Finished))
                    return EventStage.Finished;
                else if (IsStage(EventStage.New))
                    return EventStage.New;
                else
                    return EventStage.Pending;
            }
        }

        /// <summary>
        /// Gets the Cause
        /// </summary>
        [Obsolete("Not used")]
        public string Cause
        {
            get
            {
                return String.Empty;
            }
        }

        [Obsolete]
        public IEnumerable<EventArgument> GetArguments()
        {
            yield break;
        }

        /// <summary>
        /// Held on the writer only; Recycle resets it, and neither Update nor ToBag uses it.
        /// </summary>
        bool _bEndsOnPrevious = false;
        public bool EndsOnPrevious
        {
            get { return _bEndsOnPrevious; }
            set { _bEndsOnPrevious = value; }
        }

        /// <summary>
        /// Each static helper gets a fresh writer DAO from the factory and does not touch any
        /// instance's state.
        /// </summary>
        public static void RemoveEventsByUser(int iUserID)
        {
            GateDAOFactory.GetDAOFactory().GetGateEventWriterDAO().RemoveEventsByUser(iUserID);
        }

        public static void RemoveEventsByRule(int iEventRuleID)
        {
            GateDAOFactory.GetDAOFactory().GetGateEventWriterDAO().RemoveEventsByRule(iEventRuleID);
        }

        /// <summary>
        /// Deletes at most iCount gate events last touched before dtUTC; returns the number deleted.
        /// </summary>
        public static int RemoveOldGateEvents(DateTime dtUTC, int iCount)
        {
            // Passes the cutoff time and batch size straight to the DAO and returns its count.
            return GateDAOFactory.GetDAOFactory().GetGateEventWriterDAO().RemoveOldGateEvents(dtUTC, iCount);
        }
    }
}
