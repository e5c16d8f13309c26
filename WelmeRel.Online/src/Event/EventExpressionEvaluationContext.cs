/*
 * Bundles what an event expression evaluation reads and writes: the evaluator, the last event
 * writers keyed by namespace, additional event state by key, the user and child user, and the day
 * and distance values. Terminal output and message records are not stored here; they are passed
 * straight to the message handle given at construction.
 */
using WelmeRel.Online.Message;
using System.Collections.Generic;

namespace WelmeRel.Online.Event
{
	public class EventExpressionEvaluationContext : IEventExpressionEvaluationContext, ITerminalWriter
	{
		private EventExpressionEvaluator _evaluator;
        private System.Collections.Generic.Dictionary<string, GateEventWriter> _diEvent;
        private System.Collections.Generic.Dictionary<string, AdditionalEventState> _lstAdditionalEvents = new Dictionary<string, AdditionalEventState>();
        private GateUser _user;
        private GateUser _childUser;
        private GateMessageHandle _messageHandle;

        public EventExpressionEvaluationContext(EventExpressionEvaluator evaluator, System.Collections.Generic.Dictionary<string, GateEventWriter> gateEvent, GateUser user, GateUser childUser, GateMessageHandle messageHandle)
        {
            _evaluator = evaluator;
            // A null map is replaced by an empty one, so LastEvent and LastEvents never meet a
            // null dictionary.
            _diEvent = gateEvent ?? new Dictionary<string, GateEventWriter>();
            _user = user;            
            _messageHandle = messageHandle;
            _childUser = childUser;
        }

		public EventExpressionEvaluator Evaluator
		{
			get { return _evaluator; }
		}

        public GateEventWriter LastEvent
		{
            get
            {
                GateEventWriter writer;
                // TryGetValue leaves writer null when nothing is stored under the default
                // namespace, so callers must handle a null result.
                this._diEvent.TryGetValue(GateEventWriter.DefaultNamespace, out writer);
                return writer;
            }
		}

        public Dictionary<string, GateEventWriter> LastEvents
        {
            get
            {
                // Returns the live dictionary, so changes made through it by callers show up in
                // LastEvent too.
                return this._diEvent;
            }
        }

        public Dictionary<string, AdditionalEventState> AdditionalEventsState 
        {
            get
            {
                return _lstAdditionalEvents;
            }
        }

        
        public GateUser User
        {
            get { return _user; }
        }

        public GateUser ChildUser
        {
            get { return _childUser; }
        }

        /// <summary>
        /// Only code in the same assembly can set this.
        /// </summary>
        public GateEventWriter NotifyingEvent { get; internal set; }

        public bool FirstInDay { get; set; }
		public bool LastInDay { get; set; }	    
	    public IExposedDistance Distance { get; set; }
        
	    public bool FirstValidInDay { get; set; }
        public bool LastValidInDay { get; set; }


        #region IEventExpressionEvaluationContext Members

        public void WriteToTerminal(object oSender, object oArgument)
        {
            // Throws NullReferenceException if the context was built with a null message handle.
            _messageHandle.TriggerConnectionInfo(oSender, oArgument);
        }

        #endregion

        #region IGateMessageRecordWriter Members

        public void AddRecord(GateMessageRecord record )
        {
            this._messageHandle.AddRecord(record);
        }

        #endregion
    }
}
