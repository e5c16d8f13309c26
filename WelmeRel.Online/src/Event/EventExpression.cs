using System;
using System.Collections;
using System.Collections.Generic;
using WelmeRel.Online.Event.DAO;
using WelmeRel.CustomFields;
using NLog;
using WelmeRel.Online.DriverID;
using System.Linq;
using Privitix.Configuration;

using Comparer = System.Collections.Generic.Comparer<WelmeRel.Online.Event.EventExpression>;
using WelmeRel.Online.Message;
using Privitix.Reflection;
using Privitix.Reflection.Web;
using Privitix.Text;
using Privitix.Templating;
using Privitix.Validation;

namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Base class for the expressions evaluated by event rules.
    /// </summary>
    [BaseType]
    public abstract class EventExpression : 
        TypeInstance,
        ILoadableASCX,
        ITemplateResolver,
        IEventExpressionEvaluatorObserver,
        IManagedTemplateType
    {
        public EventExpression()
        {
        }

        private WelmeRel.Online.Event.DAO.EventExpressionStateWriterDAO _stateWriter = null;
        
        /// <summary>
        /// Loaded lazily for this expression and the context user. It therefore needs Context to be
        /// set first and stays tied to that user.
        /// </summary>
        WelmeRel.Online.Event.DAO.EventExpressionStateWriterDAO StateWriter
        {
            get
            {
                if (_stateWriter == null)
                {
                    _stateWriter = WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetEventExpressionStateWriterDAO();
                    _stateWriter.Load(ID, Context.User.ID);
                }
                return _stateWriter;
            }
        }

        private IEventExpressionEvaluationContext _Context;

        /// <summary>
        /// Name of the expression
        /// </summary>
        public abstract string Name { get;}

        public int EventExpressionEvaluatorID 
        {
            get
            {
                return DAOBase.EventExpressionEvaluatorID;               
            }
            internal set
            {
                DAOBase.EventExpressionEvaluatorID = value;
            }
        }

        /// <summary>
        /// The cached value is read from the DAO once. The setter writes only to the DAO and leaves
        /// the cache as it is, so the getter can return the old value after a set.
        /// </summary>
        private System.Nullable<bool> m_bIsEndExpression;
        /// <summary>
        /// end expression?
        /// </summary>
        public bool IsEndExpression
        {
            get
            {
                if (!m_bIsEndExpression.HasValue)
                {
                    m_bIsEndExpression = DAOBase.IsEndExpression;
                }

                return m_bIsEndExpression.Value;
            }
            set
            {
                DAOBase.IsEndExpression = value;
            }
        }

        private System.Nullable<bool> m_bIsOneShot = null;
        /// <summary>
        /// One shot expression?
        /// </summary>
        public bool IsOneShot
        {
            get
            {
                if (!m_bIsOneShot.HasValue)
                {
                    m_bIsOneShot = DAOBase.IsOneShot;
                }

                return m_bIsOneShot.Value;
            }
            set
            {
                DAOBase.IsOneShot = value;
            }
        }

        /// <summary>
        /// Obsolete. This class store state variables in the DB. We should not need these functions anymore.
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public virtual List<EventArgumentWriter> CollectArguments()
        {
            return null;
        }

        /// <summary>
        /// Reset state
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Event. Invoked when begins evaluating a new message.
        /// </summary>
        /// <param name="context">
        /// The new context in which to evaluate message.
        /// </param>
        /// <param name="message">
        /// The message being evaluated
        /// </param>
        public virtual void OnBeginEvaluateExpressions(IEventExpressionEvaluationContext context,
            GateMessage message)
        {
            this.SetEvaluatingContext(context);    
        }

        /// <summary>
        /// Event. Invoked whne the evaluator ends evaluation currently
        /// evaluated message.
        /// </summary>
        /// <param name="evaluator">
        /// The evaluator that fired the event.
        /// </param>
        /// <param name="message">
        /// The message that was evaluated.
        /// </param>
        /// <param name="outEvent">
        /// The event resulting from the evaluation.
        /// </param>
        public virtual void OnEndEvaluateExpressions(IEventExpressionEvaluationContext evaluator,
            GateMessage message,
            GateEventWriter outEvent)
        {
            // Do nothing.
        }

        /// <summary>
        /// Is the expression supporting UI?
        /// </summary>
        public virtual bool SupportUI
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The UI is read-only?
        /// </summary>
        public virtual bool ReadOnlyUI
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Can only be used once per rule.
        /// </summary>
        public virtual bool OnePerRule
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Does the expression supports evaluation on
        /// history messages?
        /// </summary>
        public virtual bool SupportHistory
        {
            get
            {
                return false;
            }
        }

        [Obsolete]
        public virtual string MessageFieldLocaleKey 
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Updates the custom state of the event expression
        /// 
        /// The custom state in the cookie will be updated at next response
        /// </summary>
        /// <param name="strNewState"></param>
        public void UpdateCustomState(string strNewState)
        {
            UpdateCustomState(strNewState, EventExpressionStateBag.DEFAULT_NAMESPACE);
        }

        /// <summary>
        /// Updates the custom state of the event expression
        /// 
        /// The custom state in the cookie will be updated at next response
        /// </summary>
        /// <param name="strNewState"></param>
        public void UpdateCustomState(string strNewState,string strNamespace)
        {
			bool changed = false;
            EventExpressionStateBag? bag = this._GetCustomStateItem();
            if (!bag.HasValue)
            {
                // No bag exists yet, so one is created with ID 0 and stored for the first time on
                // the live update below.
                _stateBag = new EventExpressionStateBag(0, Context.User.ID, ID, strNewState, strNamespace);
				changed = true;
            }
            else
            {
                // The default namespace reads CustomState, while any other namespace is read by
                // name.
                var currentState = strNamespace == EventExpressionStateBag.DEFAULT_NAMESPACE ? bag.Value.CustomState : bag.Value.GetCustomState(strNamespace);
	            if (currentState != strNewState)
	            {
		            _stateBag = bag.Value.SetCustomState(strNewState, strNamespace);
					changed = true;
	            }
            }

		    if (changed && Context.Evaluator.RuleContext.LiveMessage) // The state is only stored for live messages.
				_stateBag = StateWriter.Update(_stateBag.Value);
        }
        
        internal void ClearStates()
        {
             WelmeRel.Online.Event.DAO.EventExpressionStateWriterDAO.Clear(this.ID);
        }

        private EventExpressionStateBag? _stateBag = null;

        public string CustomState
        {
            get
            {
                var bag = _GetCustomStateItem();
                return bag.HasValue ? bag.Value.CustomState : null;
            }
        }

        public string GetCustomState(string strNamespace)
        {
            var bag = _GetCustomStateItem();
            return bag.HasValue ? bag.Value.GetCustomState(strNamespace) : null;
        }

        /// <summary>
        /// Stored state is loaded only for live messages, so history evaluation starts with no
        /// state.
        /// </summary>
        private EventExpressionStateBag? _GetCustomStateItem()
        {
            if (!_stateBag.HasValue && Context.Evaluator.RuleContext.LiveMessage)
            {
                _stateBag = StateWriter.GetState();
            }

            return _stateBag;
        }


        protected GateEventWriter LastEvent
        {
            get { return _Context != null ? _Context.LastEvent : null; }
        }

        internal void SetEvaluatingContext(IEventExpressionEvaluationContext context)
        {
            _Context = context;
        }

        public IEventExpressionEvaluationContext Context { get {return _Context;}}

        #region ILoadableASCX Members

        /// <summary>
        /// Gets the panel control.
        /// </summary>
        public abstract string VirtualASCXFilePath {get;}

        #endregion

        /// <summary>
        /// Is this eventexp the same as the other? What's obly takeninto consideration is en type and one shot. 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            bool bRetVal = false;
            EventExpression evt = obj as EventExpression;
            if (evt != null)
            {
                // Subclasses must override GetHashCode. With the base object hash, two separate
                // instances are almost never equal.
                bRetVal = evt.GetHashCode().Equals(this.GetHashCode()) && evt.IsEndExpression == IsEndExpression &&
                    evt.IsOneShot == IsOneShot; 
            }

            return bRetVal;

        }

        /// <summary>
        /// Every event expression needs to have a hashcode. Default implementation returns base.GetHashCode()
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Return true if the expression was evaluated to true.
        /// </summary>
        /// <returns></returns>
        public abstract bool Evaluate(GateMessage gmToProcess);

        /// <summary>
        /// The ID of the application that owns the event rule.
        /// </summary>
        protected override int ParentObjectID
        {
            // Reads the evaluator from the database on every access.
            get 
            {
                EventExpressionEvaluatorWriter evtEval = new EventExpressionEvaluatorWriter();
                evtEval.LoadByID(EventExpressionEvaluatorID);
                return evtEval.ApplicationID;
            }
        }

        /// <summary>
        /// The parent object must always be an application.
        /// </summary>
        protected override string ParentObjectType
        {
            get { return "WelmeRel.VehicleTracker.VehicleTrackerApplication"; }
        }


        /// <summary>
        /// What variables are supported? The implementer should 
        /// return all the variables he is supporting. This is used when
        /// using the variable architecture for templating text. 
        /// </summary>
        public abstract List<TemplateVariable>  SupportedVariables {get;}

        /// <summary>
        /// Resolve template variables
        /// </summary>
        /// <param name="p"></param>
        /// <param name="strVariable"></param>
        /// <returns></returns>
        public abstract TemplateVariable Resolve(TemplateParser p, string strVariable);

        /// <summary>
        /// Gets the corresponding data access object
        /// </summary>
        protected virtual EventExpressionDAOSQL DAOBase
        {
            get
            {
                return (EventExpressionDAOSQL)DaoBaseObject;
            }
        }

        public virtual void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("IsEndExpression", IsEndExpression);
            writer.WriteValue("IsOneShot", IsOneShot);
        }

        public virtual void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            IsEndExpression = node.ReadValue<bool>("IsEndExpression");
            IsOneShot = node.ReadValue<bool>("IsOneShot");
        }

        public virtual IEnumerable<ValidationError> Validate()
        {
            return Enumerable.Empty<ValidationError>();
        }

        /// <summary>
        /// Called when the template has been imported and
        /// it has been storted in database but all referenced
        /// objects may not been updated yet.
        /// </summary>
        /// <param name="evaluator"></param>
        public virtual void OnNew(EventExpressionEvaluator evaluator)
        {

        }

        /// <summary>
        /// Called after the template has been updated in the database.
        /// </summary>
        public virtual void OnUpdated(EventExpressionEvaluator evaluator)
        {

        }

        /// <summary>
        /// Called just before the template object is removed from the database.
        /// This function is called only if you use the base implementation of
        /// this interface in your template class.
        /// </summary>
        public virtual void OnRemoved()
        {

        }

        public override void Dispose()
        {
            if (_stateWriter != null)
                _stateWriter.Dispose();
            base.Dispose();
        }
    }
}
