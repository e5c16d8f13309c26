/*
 * Evaluates one event rule against incoming position messages for one user at a time and turns the
 * combined boolean result of its start and end expressions into GateEventWriter objects that move
 * through the New, Pending, Finished and Filtered stages. Evaluate chooses the history path or the
 * live/offline path. The main path drains intersession messages, checks preconditions, runs
 * _EvaluateEventExpressions (which calls _HandleExpressionResult once per namespace), applies
 * postconditions, records function values for template variables, calls notifiers and mirrors the
 * event into a UI EventWriter. Per-namespace current and finished events are cached and loaded
 * lazily, and Reset drops them when the user changes. A static, lock-guarded dictionary carries
 * Falsified, Reset and AddRecord messages from other sessions to the instance evaluating that
 * user, and Resolve supplies template variables to notifiers through a fixed precedence chain.
 */
using System;
using Privitix.Message;
using System.Collections.Generic;
using Privitix.ObjectEvent;
using Privitix.Text;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Notification.Script;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix;
using System.Threading;
using Privitix.DAO;
using System.Data;
using WelmeRel.Online.Notification;
using Privitix.Reflection;
using Privitix.Collections;
using System.Net.Mail;
using System.Globalization;
using WelmeRel.Online.Message;
using WelmeRel.Online.DAO;
using WelmeRel.Online.DriverID;
using NLog;
using Privitix.Functional.Linq;
using Privitix.Threading;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Net;

namespace WelmeRel.Online.Event
{
	/// <summary>
	/// There are two ways to build an instance. The internal constructor stores loadable type
	/// descriptors, which are loaded on first access. The public constructor receives expressions,
	/// notifiers and conditions that are already built. Each lazily built list property fills
	/// itself once and then returns the cached list.
	/// </summary>
	public class EventExpressionEvaluator : IFunctionTemplateResolver, ITemplateResolver, IDisposable, IApplicationAwarePublisher
	{
		#region Private member fields
		private static Logger _nlog = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Shared by every instance in the process and keyed as evaluator ID, then user ID, then
		/// message name, then parameter. _AddInterSessionMessage writes entries, and the instance
		/// evaluating that user consumes and removes them in _CheckIntersessionMessage.
		/// </summary>
		private static Dictionary<int, Dictionary<int, Dictionary<string, object>>> _diInterSessionMessages = new Dictionary<int, Dictionary<int, Dictionary<string, object>>>();
		/// <summary>
		/// Guards _diInterSessionMessages. Every acquisition goes through TimedReaderWriterLock
		/// with a 1000 ms timeout.
		/// </summary>
		private static ReaderWriterLock _rwLockInterSessionMessages = new ReaderWriterLock();

		/// <summary>
		/// Shared signature of _Evaluate and _EvaluateHistory, so Evaluate can pick one
		/// implementation and call it again when a re-evaluation is requested.
		/// </summary>
		delegate List<GateEventWriter> EvalMethod(ApplicationRuleContext ruleContext, GateMessage message, GateMessageHandle messageHandle);

		/// <summary>
		/// The nullable flags act as compute-once caches: null means HasEndExpression or
		/// SupportHistoryEvaluation has not been computed yet.
		/// </summary>
		private bool? _bHasEndExpression = null;
		private bool? _bSupportHistory = null;
		
		private int _iID;
		private UserMatchMethod _userMatchMethod = UserMatchMethod.Tags;
		private List<int> _listTagID;
		private string _strName;
		private string _strDescription;
		private bool _bSupportUI = true;
		private bool _bDisabled = false;
		private bool _bAutoClose = false;
		private int _iApplicationID;
        /// <summary>
        /// When set, _Evaluate ignores live messages whose track point is older than
        /// _dtFinishOnPreCondTime. The time is re-read from the database after a Falsified
        /// intersession message.
        /// </summary>
        private bool _bFinishOnPreCond = false;
        private DateTime _dtFinishOnPreCondTime = DateTime.MinValue;
        /// <summary>
        /// Copied onto every event produced by _Evaluate.
        /// </summary>
        private DateTime _dtScheduleTime = DateTime.MinValue;
		/// <summary>
		/// Start and end lists are derived from Expressions once, on first access. Later changes to
		/// the expression list are not reflected in them.
		/// </summary>
		private List<EventExpression> _lstEventExpressionSequence;
		private List<EventExpression> _lstStartExpressions;
		private List<EventExpression> _lstEndExpressions;
		private BooleanOperator _evaluationOperator;
		private BooleanOperator _endEvaluationOperator; 
		private IList<WelmeRel.Online.Notification.Notifier> _lstNotifiers;
		
		/// <summary>
		/// Descriptors are consulted only while the matching built list is still null. With the
		/// public constructor they stay null.
		/// </summary>
		private List<LoadableType> _lstLoadableExpression;
		private List<LoadableType> _lstLoadableNotifiers;
		private List<LoadableType> _lstLoadableEvaluatorConditions;
		private List<EvaluatorPreCondition> _lstEvaluatorPreConditions;
		private List<EvaluatorPostCondition> _lstEvaluatorPostConditions;

		/// <summary>
		/// The event most recently prepared for notification. Resolve reads the stored function
		/// state (START, END, MAX and so on) from it when a variable key carries a function suffix.
		/// </summary>
		private GateEventWriter _tmpCurrentEvent = null;
		private List<Privitix.Text.TemplateVariable> _lstSupportedVariables;
		/// <summary>
		/// Set once current events have been loaded from the database or OnLoadEvent. Reset clears
		/// it so the next evaluation reloads them.
		/// </summary>
		private bool _bIsCurrentEventLoaded = false;
		/// <summary>
		/// Set by ReEvaluate. Evaluate checks and clears it after the first pass.
		/// </summary>
		private bool _bReEvaluate = false;

		/// <summary>
		/// Evaluation time and event duration, stored during evaluation so Resolve can expose them
		/// as EVENT_TIME and EVENT_DURATION.
		/// </summary>
		private DateTime _dtEvaluatedDateTime;
		private GateMessage _msgCurrent;
		private TimeSpan _tsEventDuration;

		/// <summary>
		/// Created on the first POS_ADDRESS lookup for this application and reused afterwards.
		/// </summary>
		private Geocoder _geocoder = null;
		/// <summary>
		/// Exists only after an offline (non-live) evaluation. Resolve uses it for variables whose
		/// names start with an underscore.
		/// </summary>
		private AccumulatorBatchResolver _accumulatorResolver;

		/// <summary>
		/// The user whose events are cached. Zero means nothing is cached; Reset returns it to
		/// zero.
		/// </summary>
		private int _iUserID = 0;
		/// <summary>
		/// Built on the first Resolve that reaches the dynamic resolver step. It maps each resolver
		/// to the variables it declares for this application.
		/// </summary>
		private Dictionary<IDynamicTemplateResolver, List<TemplateVariable>> _diVariableResolvers = null;
		#endregion

		/// <summary>
		/// OnRestoreCustomState and OnSaveCustomState wrap every expression Evaluate call.
		/// OnLoadEvent supplies stored events for non-live evaluation, and OnDirty is raised
		/// through Dirty.
		/// </summary>
		public event EventCreatedHandler OnEventCreated;
		public event DirtyHandler OnDirty;
		public event CustomStateEventHandler OnRestoreCustomState;
		public event CustomStateEventHandler OnSaveCustomState;
		public event EventLoadHandler OnLoadEvent;

		/// <summary>
		/// Keeps descriptors only. Expressions, Notifiers, PreConditions and PostConditions load
		/// their objects through TypeManager.Load when first read. ScheduleTime keeps
		/// DateTime.MinValue until it is set.
		/// </summary>
		internal EventExpressionEvaluator(
			int ID,
			List<LoadableType> loadableExpSequence,
			UserMatchMethod userMatchMethod,
			List<int> lstTagID,
			string strName,
			string strDescription,
			bool bSupportUI,
			bool bAutoClose,
            bool bFinishOnPreCond,
            DateTime dtFinishOnPreCondTime,
			BooleanOperator evaluationOperator,
			BooleanOperator endEvaluationOperator,
			List<Privitix.Reflection.LoadableType> lstLoadableNotifiers,
			List<Privitix.Reflection.LoadableType> lstLoadableEvaluatorConditions,
			int iApplicationID,
			bool bDisabled)
		{
			_iID = ID;
			_lstLoadableExpression = loadableExpSequence;
			_userMatchMethod = userMatchMethod;
			_listTagID = lstTagID;
			_strName = strName;
			_bSupportUI = bSupportUI;
			_bAutoClose = bAutoClose;
			_strDescription = strDescription;
			_evaluationOperator = evaluationOperator;
			_endEvaluationOperator = endEvaluationOperator;
			_lstLoadableNotifiers = lstLoadableNotifiers;
			_lstLoadableEvaluatorConditions = lstLoadableEvaluatorConditions;
			_iApplicationID = iApplicationID;
            _bFinishOnPreCond = bFinishOnPreCond;
            _dtFinishOnPreCondTime = dtFinishOnPreCondTime;
			_bDisabled = bDisabled;
		}

		/// <summary>
		/// Takes ready-built objects, so the loadable descriptor lists stay null.
		/// lstEvaluatorConditions must not be null, because it is filtered immediately.
		/// </summary>
		public EventExpressionEvaluator(
			int ID,
			List<EventExpression> expressions,
			UserMatchMethod userMatchMethod,
			List<int> listTagID,
			string strName,
			string strDescription,
			bool bSupportUI,
			bool bAutoClose,
			BooleanOperator evaluatorOperator,
			IList<Notifier> notifiers,
			List<EvaluatorCondition> lstEvaluatorConditions,
			BooleanOperator endEvaluatorOperator,
			int iApplicationID,
            bool bFinishOnPreCond,
            DateTime dtFinishOnPreCondTime,
			bool bDisabled)
		{
			_iID = ID;
			_lstEventExpressionSequence = expressions;
			_userMatchMethod = userMatchMethod;
			_listTagID = listTagID;
			_strName = strName;
			_bSupportUI = bSupportUI;
			_bAutoClose = bAutoClose;
			_strDescription = strDescription;
			_evaluationOperator = evaluatorOperator;
			_endEvaluationOperator = endEvaluatorOperator;
			_lstNotifiers = notifiers;
			// Splits the mixed condition list by runtime type. FindAll selects pre-conditions and
			// ConvertAll casts them; conditions that are neither pre- nor post-conditions are
			// dropped.
			_lstEvaluatorPreConditions = lstEvaluatorConditions.FindAll(
				delegate(EvaluatorCondition con)
				{ return con is EvaluatorPreCondition; }).ConvertAll<EvaluatorPreCondition>(
					delegate(EvaluatorCondition cond)
					{ return cond as EvaluatorPreCondition; });
			_lstEvaluatorPostConditions = lstEvaluatorConditions.FindAll(
				delegate(EvaluatorCondition con)
				{ return con is EvaluatorPostCondition; }).ConvertAll<EvaluatorPostCondition>(
					delegate(EvaluatorCondition cond)
					{ return cond as EvaluatorPostCondition; });
			_iApplicationID = iApplicationID;
            _bFinishOnPreCond = bFinishOnPreCond;
            _dtFinishOnPreCondTime = dtFinishOnPreCondTime;
			_bDisabled = bDisabled;
		}
		#region private properties

		/// <summary>
		/// Keeps the non-end expressions in their original order. The order matters, because
		/// _EvaluateEventExpressions combines results left to right and can break early.
		/// </summary>
		private List<EventExpression> StartExpressions
		{
			get
			{
				if (_lstStartExpressions == null)
				{
					_lstStartExpressions = new List<EventExpression>();
					foreach (EventExpression expr in Expressions)
					{
						if (!expr.IsEndExpression)
						{
							_lstStartExpressions.Add(expr);
						}
					}
				}
				return _lstStartExpressions;
			}
		}

		/// <summary>
		/// Keeps only the expressions flagged IsEndExpression, in their original order.
		/// </summary>
		private List<EventExpression> EndExpressions
		{
			get
			{
				if (_lstEndExpressions == null)
				{
					_lstEndExpressions = new List<EventExpression>();
					foreach (EventExpression expr in Expressions)
					{
						if (expr.IsEndExpression)
						{
							_lstEndExpressions.Add(expr);
						}
					}
				}
				return _lstEndExpressions;
			}
		}
		
		#endregion

		
		#region public properties
		public int ID
		{
			get { return _iID; }
		}

		public UserMatchMethod UserMatchMethod
		{
			get
			{
				return _userMatchMethod;
			}
		}

		public List<int> TagIDs
		{
			get
			{
				return _listTagID;
			}
		}

		private ApplicationRuleContext _ruleContext = null;
		public ApplicationRuleContext RuleContext
		{
			get
			{
				return _ruleContext;
			}
			internal set
			{
				_ruleContext = value;
			}
		}
		
		/// <summary>
		/// True when any expression is an end expression. Once a rule has end expressions, only
		/// they can finish an event in _HandleExpressionResult; a false start result can no longer
		/// finish it.
		/// </summary>
		public bool HasEndExpression
		{
			get
			{
				if (_bHasEndExpression == null)
				{
					_bHasEndExpression = Expressions.Exists(delegate(EventExpression exp)
					{ return exp.IsEndExpression; });
				}
				return _bHasEndExpression.Value;
			}
		}

		/// <summary>
		/// True when any notifier is a VirtualTrackNotifier or any expression reports
		/// SupportHistory. Reading this property loads both the notifiers and the expressions.
		/// </summary>
		public bool SupportHistoryEvaluation
		{
			get
			{
				if (_bSupportHistory == null)
				{
					_bSupportHistory = false;
					foreach (WelmeRel.Online.Notification.Notifier notifier in Notifiers)
					{
						if (notifier is WelmeRel.Online.VirtualTrack.VirtualTrackNotifier)
						{
							_bSupportHistory = true;
							break;
						}
					}
					if (_bSupportHistory == false)
					{
						foreach (EventExpression expr in Expressions)
						{
							if (expr.SupportHistory == true)
							{
								_bSupportHistory = true;
								break;
							}
						}
					}
				}
				return _bSupportHistory.Value;
			}
		}

		/// <summary>
		/// Loads each descriptor and casts it to EventExpression. There is no catch here, so a load
		/// failure reaches the caller, whereas Notifiers logs failing entries and skips them.
		/// </summary>
		public List<EventExpression> Expressions
		{
			get
			{
				if (_lstEventExpressionSequence == null)
				{
					_lstEventExpressionSequence = new List<EventExpression>();
					foreach (LoadableType lt in _lstLoadableExpression)
					{
						EventExpression expr = (EventExpression)TypeManager.Load(lt);
						_lstEventExpressionSequence.Add(expr);
					}
				}
				return _lstEventExpressionSequence;
			}
		}

		/// <summary>
		/// A notifier that fails to load is logged, reported to the profiler and left out, so the
		/// list can be shorter than its descriptor list.
		/// </summary>
		public IList<WelmeRel.Online.Notification.Notifier> Notifiers
		{
			get
			{
				if (_lstNotifiers == null)
				{
					_lstNotifiers = new List<WelmeRel.Online.Notification.Notifier>();
					foreach (LoadableType lt in _lstLoadableNotifiers)
					{
                        try
                        {
                            WelmeRel.Online.Notification.Notifier notifier = (WelmeRel.Online.Notification.Notifier)TypeManager.Load(lt);
                            _lstNotifiers.Add(notifier);
                        }
                        catch (Exception ex) {
                            string strMsg=Name + ": error loading notifier";
                            _nlog.ErrorException(strMsg, ex);
                            Privitix.Profiling.ProfilerManager.ProfileError(strMsg);
                        }
					}
				}
				return _lstNotifiers;
			}
		}

		/// <summary>
		/// Either getter fills both condition lists in a single pass.
		/// </summary>
		public IList<EvaluatorPreCondition> PreConditions
		{
			get
			{
				if (_lstEvaluatorPreConditions == null)
				{
					_LoadEvaluatorConditions();
				}
				return _lstEvaluatorPreConditions;
			}
		}

		public IList<EvaluatorPostCondition> PostConditions
		{
			get
			{
				if (_lstEvaluatorPostConditions == null)
				{
					_LoadEvaluatorConditions();
				}
				return _lstEvaluatorPostConditions;
			}
		}

		/// <summary>
		/// Sorts each loaded condition into the pre list or the post list. The pre-condition test
		/// comes first, and a condition of neither type is ignored.
		/// </summary>
		private void _LoadEvaluatorConditions()
		{
			_lstEvaluatorPostConditions = new List<EvaluatorPostCondition>();
			_lstEvaluatorPreConditions = new List<EvaluatorPreCondition>();
			foreach (LoadableType lt in _lstLoadableEvaluatorConditions)
			{
				EvaluatorCondition cond = (EvaluatorCondition)TypeManager.Load(lt);
				EvaluatorPreCondition preCond;
				if ((preCond = cond as EvaluatorPreCondition) != null)
					_lstEvaluatorPreConditions.Add(preCond);
				else
				{
					EvaluatorPostCondition postCond;
					if ((postCond = cond as EvaluatorPostCondition) != null)
						_lstEvaluatorPostConditions.Add(postCond);
				}
			}
		}

		public string Name
		{
			get { return _strName; }
		}

		public string Description
		{
			get { return _strDescription; }
		}

		public BooleanOperator EvaluationOperator
		{
			get { return _evaluationOperator; }
		}

		public BooleanOperator EndEvaluationOperator
		{
			get { return _endEvaluationOperator; }
		}

		public int ApplicationID
		{
			get { return _iApplicationID; }
		}

		public bool SupportUI
		{
			get { return _bSupportUI; }
		}

		public bool Disabled
		{
			get { return _bDisabled; }
		}

		public bool AutoClose
		{
			get { return _bAutoClose; }
		}

        public bool FinishOnPreCondition
        {
            get { return _bFinishOnPreCond; }
        }

        public DateTime FinishOnPreConditionTime
        {
            get { return _dtFinishOnPreCondTime; }
        }

        public DateTime ScheduleTime
        {
            get { return _dtScheduleTime; }
            set { _dtScheduleTime = value; }
        }

        private bool? _bShouldRunLiveChecked = null;
		/// <summary>
		/// The result is computed once and cached regardless of later iUserID values; HandleUIEvent
		/// clears the cache. It is true when the rule is enabled and at least one of these holds:
		/// it saves UI events, the user has ongoing UI events, a notifier other than
		/// ArgumentNotifier is not limited to offline mode, or an expression type name contains
		/// HttpExpression. The _LoadUIEvents call also fills the UI event cache.
		/// </summary>
		public bool ShouldRunLive(int iUserID)
		{
			if (_bShouldRunLiveChecked == null)
			{
				_bShouldRunLiveChecked = 
					!this.Disabled
					&& (ShouldSaveAsUIEvent
						|| (iUserID > 0 && _LoadUIEvents(iUserID) > 0)
						|| Privitix.Collections.Enumerable.Exists<WelmeRel.Online.Notification.Notifier>(Notifiers, delegate(WelmeRel.Online.Notification.Notifier n) { return !(n is WelmeRel.Online.Notification.Argument.ArgumentNotifier) && n.ExecMode != WelmeRel.Online.Notification.Notifier.ExecutionMode.Offline; })
						|| Expressions.Exists(delegate(EventExpression e) { return e.GetType().FullName.Contains("HttpExpression"); }));
			}
			return _bShouldRunLiveChecked.Value;
		}


		private bool? _bShouldSaveAsUIEvent = null;
		/// <summary>
		/// True when SupportUI is set or any notifier is a ScriptNotifier. Otherwise the null flag
		/// is turned into false.
		/// </summary>
		protected bool ShouldSaveAsUIEvent
		{
			get
			{
				if (_bShouldSaveAsUIEvent == null)
				{
					if (_bSupportUI)
					{
						_bShouldSaveAsUIEvent = true;
					}

					foreach (WelmeRel.Online.Notification.Notifier notifier in Notifiers)
					{
						if (notifier is ScriptNotifier)
						{
							_bShouldSaveAsUIEvent = true;
							break;
						}
					}

					if (_bShouldSaveAsUIEvent == null)
						_bShouldSaveAsUIEvent = false;
				}
				return _bShouldSaveAsUIEvent.Value;
			}
		}
		#endregion


		#region public methods
		/// <summary>
		/// Used in log and profiler texts, for example "Speeding ID=7".
		/// </summary>
		public override string ToString()
		{
			return String.Format("{0} ID={1}", _strName, ID);
		}
		#endregion

		#region Core evaluation logic

		/// <summary>
		/// Both guards require a context whose GateUser has a non-zero ID. After the first pass, a
		/// re-evaluation requested through ReEvaluate runs the chosen method once more with the
		/// same message and handle. Results of both passes are concatenated; a null list from
		/// either pass adds nothing, so the return value is never null. The finally block closes
		/// the EventRule profile even when evaluation throws.
		/// </summary>
		public List<GateEventWriter> Evaluate(ApplicationRuleContext ruleContext, GateMessage message, GateMessageHandle messageHandle)
		{
            if (ruleContext == null) throw new ArgumentException("context object cannot be null", "ruleContext");
            if (ruleContext.GateUser == null || ruleContext.GateUser.ID == 0) throw new ArgumentException("User not found in context");

            List<GateEventWriter> lstEvents = new List<GateEventWriter>();
			try
			{
				// If live message
				if (ruleContext.LiveMessage == true)
				{
					Privitix.Profiling.ProfilerManager.Profile("Message", Name);
				}
				Privitix.Profiling.ProfilerManager.Profile("EventRule", String.Format("{0} : {1}", Name, ruleContext.Application.Name));

				// Cached events belong to a single user. If _iUserID is 12 and the message is for
				// user 15, Reset discards the cache, and _iUserID becomes 15 below.
				if (_iUserID > 0 && _iUserID != ruleContext.GateUser.ID)
					Reset();

				// When no handle is passed, one is built from the message, so later steps can
				// always call AddRecord, EnsureTrackPoint and TriggerConnectionInfo on it.
				GateMessageHandle tmpMsgHandle = messageHandle == null ? new GateMessageHandle(message) : messageHandle;
				_ruleContext = ruleContext;
				_msgCurrent = message;
				_dtEvaluatedDateTime = DateTime.UtcNow;

				_iUserID = ruleContext.GateUser.ID;

			    // Only offline evaluation sets up accumulators. Resolve requires both a non-live
			    // context and this resolver before it looks up accumulator fields.
			    if (!ruleContext.LiveMessage )
			    {
			        if (_accumulatorResolver == null)
			            _accumulatorResolver = new AccumulatorBatchResolver();
			        _accumulatorResolver.SetContext(ruleContext.Application.ID, ruleContext.GateUser.ID);
			    }


				EvalMethod meth = ruleContext.IsHistory ? new EvalMethod(_EvaluateHistory) : new EvalMethod(_Evaluate);
				List<GateEventWriter> lst =  meth(ruleContext, message, tmpMsgHandle);
				if(lst!=null)
					lstEvents.AddRange(lst);
				// The flag is cleared before the rerun, and only one rerun happens per call. A
				// flag set during the rerun stays set and triggers a rerun on the next call.
				if (_bReEvaluate)
				{
					_bReEvaluate = false;
					Dirty("ReEvaluated");
					List<GateEventWriter> lst2=meth(ruleContext, message, tmpMsgHandle);
					if(lst2!=null)
						lstEvents.AddRange(lst2);
				}
			}
			finally
			{
				Privitix.Profiling.ProfilerManager.EndProfile("EventRule");
			}
			return lstEvents;
		}

		/// <summary>
		/// Runs only the expressions that support history, between their begin and end hooks, with
		/// a context that holds no current events. Every notifier then gets NotifyHistory.
		/// Preconditions and postconditions are not checked, and no events are produced.
		/// </summary>
		private List<GateEventWriter> _EvaluateHistory(ApplicationRuleContext ruleContext, GateMessage message, GateMessageHandle messageHandle)
		{
			EventExpressionEvaluationContext evtContext;
			evtContext = new EventExpressionEvaluationContext(this, null, ruleContext.GateUser, ruleContext.ChildGateUser, messageHandle);

			List<EventExpression> supportHistoryExpressions = new List<EventExpression>(Expressions.FindAll(delegate(EventExpression exp) { return exp.SupportHistory; }));
			supportHistoryExpressions.ForEach(delegate(EventExpression expression) { expression.OnBeginEvaluateExpressions(evtContext, message); });
			foreach (EventExpression expr in supportHistoryExpressions)
			{
				expr.SetEvaluatingContext(evtContext);
				expr.Evaluate(message);
			}
			supportHistoryExpressions.ForEach(delegate(EventExpression expression) { expression.OnEndEvaluateExpressions(evtContext, message, null); });

			NotificationContext notificationContext = new NotificationContext(this,message.UserID,message.DeviceID,message,null);//null=Should not use lastEvent
			foreach (WelmeRel.Online.Notification.Notifier notifier in Notifiers)
			{
				notifier.NotifyHistory(notificationContext);
			}
			return new List<GateEventWriter>();
		}

		/// <summary>
		/// The main path. It consumes pending intersession messages, applies the
		/// finish-on-precondition cutoff and the preconditions, and then processes each event
		/// returned by _EvaluateEventExpressions. For each event it chooses a notify mode, records
		/// variable functions, notifies, updates UI events and files the event in the current or
		/// false dictionary. A null return means nothing was evaluated.
		/// </summary>
		private List<GateEventWriter> _Evaluate(ApplicationRuleContext ruleContext, GateMessage message, GateMessageHandle messageHandle)
		{
			object oParam = null;
            // Posted by FinishEvent after the event was closed outside this instance. The cached
            // events are then stale, so they are dropped and reloaded from the database on the
            // next _GetCurrentEvent.
            if (_CheckIntersessionMessage(ruleContext.GateUser.ID, "Falsified", out oParam))
            {
                // Every expression gets a fresh context first. Reset's own fallback, which only
                // applies to expressions without a context, is then skipped, and each expression
                // resets against this message handle.
                Expressions.ForEach(delegate(EventExpression exp)
                {
                    exp.SetEvaluatingContext(new EventExpressionEvaluationContext(this, null, ruleContext.GateUser, ruleContext.ChildGateUser, messageHandle));
                });
                // Reset sets _iUserID back to zero, so it is restored immediately; otherwise the
                // next message would not see this user as the cached one.
                Reset();
                _iUserID = ruleContext.GateUser.ID;

                if (_bFinishOnPreCond)
                {
                    // Re-reads finish_on_precond_time. A NULL column maps to DateTime.MinValue,
                    // and then every later message passes the cutoff check below.
                    object o = ((DAOBase)GateDAOFactory.GetDAOFactory().GetEventExpressionEvaluatorWriterDAO()).ExecuteScalar("SELECT finish_on_precond_time FROM gate_event_expression_evaluator WHERE gate_event_expression_evaluator_id = " + ID);
                    if (!(o is DBNull))
                        _dtFinishOnPreCondTime = DateTime.SpecifyKind(Convert.ToDateTime(o), DateTimeKind.Utc);
                    else
                        _dtFinishOnPreCondTime = DateTime.MinValue;
                }

                Dirty("Falsified");
            }
            // RuleContext was assigned from ruleContext in Evaluate, so both refer to the same
            // user here.
            if (_CheckIntersessionMessage(RuleContext.GateUser.ID, "Reset", out oParam))
            {
                Reset();
                _iUserID = ruleContext.GateUser.ID;
            }

            // A record queued through IntersessionAddRecord is added to the handle before any
            // expression runs, so the expressions see it. The parameter is cast with as, so a
            // non-record value arrives as null.
            if (_CheckIntersessionMessage(RuleContext.GateUser.ID, "AddRecord", out oParam))
			{
				messageHandle.AddRecord(oParam as GateMessageRecord);
			}

            // Applies to live messages only. With a finish time of 10:00, a live message stamped
            // 09:59 returns null and produces no events, while offline messages are evaluated as
            // usual.
            if (this.FinishOnPreCondition && ruleContext.LiveMessage && message.TrackPoint.UTC < this.FinishOnPreConditionTime)
            {
                return null;
            }

			// The context gets the current-event dictionary, which is loaded on first use, plus
			// the day-boundary flags and distance from the rule context.
			EventExpressionEvaluationContext tmpContext = new EventExpressionEvaluationContext(this,
				_GetCurrentEvent(_iUserID),
				ruleContext.GateUser,
				ruleContext.ChildGateUser,
				messageHandle);
			tmpContext.FirstInDay = ruleContext.FirstInDay;
			tmpContext.LastInDay = ruleContext.LastInDay;
            tmpContext.FirstValidInDay = ruleContext.FirstValidInDay;
            tmpContext.LastValidInDay = ruleContext.LastValidInDay;
            tmpContext.Distance = ruleContext.Distance;

			// Failing preconditions stop evaluation only when the context has no last event. An
			// open event keeps being evaluated, so it can still pass through Pending or Finished.
			if (!EvaluatePreConditions(ruleContext, message, messageHandle) && tmpContext.LastEvent == null)
			{
				return null;
			}
			List<GateEventWriter> lstEvents = new List<GateEventWriter>();
			foreach (GateEventWriter outEvent in _EvaluateEventExpressions(tmpContext, message, messageHandle))
			{
                outEvent.ScheduleTime = this.ScheduleTime;

				#region Different logic dep on Notifier
				NotifyMode mode = NotifyMode.None;
				tmpContext.NotifyingEvent = outEvent;

                // Postconditions are evaluated for every event, including those the first branch
                // leaves untouched.
                bool bPostCondResult = EvaluatePostConditions(outEvent);

                // Postconditions that fail move the event to Filtered, or, for the
                // New-and-Finished case, only log an invalid OneShot+Delayed event. Postconditions
                // that pass lift a Filtered event back to New and then map New, Pending and
                // Finished to Notify, Pending and NotifyEnd.
                if (outEvent.IsStage(EventStage.Finished | EventStage.Filtered))
                {
                    // Nothing has changed last or this round
                }
                else if (!bPostCondResult)
                {
                    if (outEvent.IsStage(EventStage.Finished | EventStage.New))
                    {
                        // An invalid OneShot+Delayed event
                        messageHandle.TriggerConnectionInfo(null, string.Format("Invalid (OneShot+Delayed) Event : {0}", this.Name));
                    }
                    else
                    {
                        // A filtered event gets no notification and no UI event, but it is still
                        // stored and returned.
                        outEvent.SetStage(EventStage.Filtered);
                    }
                }
                else if (bPostCondResult)
				{
                    if (outEvent.IsStage(EventStage.Filtered))
                    {
                        // An event that was filtered and now passes is treated as just started, so
                        // notifiers receive a start notification rather than a pending one.
                        outEvent.SetStage(EventStage.New);
                    }
					if (outEvent.IsStage(EventStage.New))
					{
						mode = NotifyMode.Notify;
					}
					else if (outEvent.IsStage(EventStage.Pending))
					{
						mode = NotifyMode.Pending;
					}
					else if (outEvent.IsStage(EventStage.Finished))
					{
						mode = NotifyMode.NotifyEnd;
					}
					// The duration is the span of the bounding box. A box from 10:00 to 10:05
					// gives 300 seconds for EVENT_DURATION.
					_tsEventDuration = TimeSpan.FromTicks(outEvent.BoundingBox.MaxTime.Ticks - outEvent.BoundingBox.MinTime.Ticks);
					// Resolve reads function values for keys such as SPEED.MAX from this event, so
					// it must be set before the variable loop and before _Notify.
					_tmpCurrentEvent = outEvent;

					string varName = string.Empty;
					try
					{
						// For a new or pending event, each notifier dependency key with a function
						// suffix, such as SPEED.MAX, is split. The plain variable is resolved and
						// its value recorded under that function. START is only stored when the
						// event is new.
						if (outEvent.IsStage(EventStage.New) || outEvent.IsStage(EventStage.Pending))
						{
							TemplateParser p = new TemplateParser();
							foreach (Notifier notifier in Notifiers)
							{
								foreach (TemplateVariable notifierTv in notifier.VariableDependencies)
								{
									string funcName;
									_SplitVariableKey(notifierTv.Key, out varName, out funcName);
									if (null != funcName)
									{
                                        _EvalFunctionOnVariable(funcName, Resolve(p, varName), outEvent.IsStage(EventStage.New), outEvent);
									}
								}
							}
						}
						// When the event is finished, only FINAL values are captured, because
						// _EvalFunctionOnVariable stores FINAL only for finished events.
						if (outEvent.IsStage(EventStage.Finished))
						{
                            TemplateParser p = new TemplateParser();
							foreach (Notifier notifier in Notifiers)
							{
								foreach (TemplateVariable notifierTv in notifier.VariableDependencies)
								{
									string funcName;
									_SplitVariableKey(notifierTv.Key, out varName, out funcName);
									if ("FINAL" == funcName)
									{
										_EvalFunctionOnVariable(funcName, Resolve(p, varName), outEvent.IsStage(EventStage.New), outEvent);
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						_nlog.ErrorException(
							string.Format("Variable resolving failed. Application ID: {0}, Event Rule: {1}, Variable: {2}",
								ApplicationID,
								Name,
								varName)
							, ex);
					}
					// Returns the argument values collected from ArgumentNotifiers; HandleUIEvent
					// attaches them to the UI event.
					List<WelmeRel.Online.Notification.Argument.ArgumentNotifierValueBag> lstArguments = _Notify(message,
						mode,
						messageHandle,
						outEvent);
					if (ruleContext.LiveMessage == true)
					{
						HandleUIEvent(outEvent, message, lstArguments);
					}
				}
				
				// After notification, a finished live event is made false, so that the stored
				// event no longer reads as active.
				if (ruleContext.LiveMessage == true && outEvent.IsStage(EventStage.Finished))
				{
					outEvent.MakeFalse();
				}
				#endregion
					
                // Every event is first recorded as current for its namespace. A finished event is
                // then moved to the false events, where _HandleExpressionResult can recycle it
                // when the rule becomes true again.
                _diCurrentEvents[outEvent.Namespace] = outEvent;
				if (outEvent.IsStage(EventStage.Finished))
				{
					_diCurrentEvents.Remove(outEvent.Namespace);
					_diFalseEvents[outEvent.Namespace] = outEvent;
				}
					

				lstEvents.Add(outEvent);
			}
			return lstEvents;
		}

		/// <summary>
		/// Start expressions are combined left to right with EvaluationOperator, and end
		/// expressions with EndEvaluationOperator. The default namespace event goes through
		/// _HandleExpressionResult, then each namespace that expressions reported in
		/// AdditionalEventsState, then each namespace that only has a last event. All begin and end
		/// hooks run even when the loops break early.
		/// </summary>
		private List<GateEventWriter> _EvaluateEventExpressions(EventExpressionEvaluationContext context, GateMessage message, GateMessageHandle messageHandle)
		{
			bool bEvalResult = false;
			bool bEndEvalResult = false;
			Expressions.ForEach(delegate(EventExpression expression) { expression.OnBeginEvaluateExpressions(context, message); });

			// With end expressions and an open event, the start expressions are skipped, except
			// DriverIDExpression instances, which always run. bEvalResult then stays false, and
			// the end expressions decide.
			bool bEvalStartExpressions = !HasEndExpression || context.LastEvent == null;
			int i = 0;
			foreach (EventExpression expr in StartExpressions)
			{
				if (bEvalStartExpressions || expr is WelmeRel.Online.DriverID.DriverIDExpression)
				{
					// Short-circuits only before an expression whose type is in the
					// WelmeRel.HttpExpression namespace. With AND, if the first expression gave
					// false, the loop stops at the HTTP expression, and expressions after it are
					// not evaluated either.
					if (i > 0 && bEvalResult == false && EvaluationOperator == BooleanOperator.AND && expr.GetType().FullName.StartsWith("WelmeRel.HttpExpression."))
					{
						break;
					}
					if (i > 0 && bEvalResult == true && EvaluationOperator == BooleanOperator.OR && expr.GetType().FullName.StartsWith("WelmeRel.HttpExpression."))
					{
						break;
					}
					if (OnRestoreCustomState != null)
						OnRestoreCustomState(expr);
					bool bTemp = expr.Evaluate(message);
					if (OnSaveCustomState != null)
						OnSaveCustomState(expr);
					// i counts evaluated expressions only, so the first one seeds the result. With
					// AND, results true then false give false; with OR, false then true give true.
					bEvalResult = (i++ == 0) ? bTemp : _Evaluate(bEvalResult, bTemp, EvaluationOperator);
				}
			}

			// End expressions run only when the rule has them and either the start result is true
			// or an event is already open.
			bool bEvalEndExpressions = HasEndExpression && (bEvalResult || context.LastEvent != null);
			if (bEvalEndExpressions)
			{
				int j = 0;
				foreach (EventExpression expr in EndExpressions)
				{
					if (j > 0 && bEndEvalResult == false && EndEvaluationOperator == BooleanOperator.AND && expr.GetType().FullName.StartsWith("WelmeRel.HttpExpression."))
					{
						break;
					}
					if (j > 0 && bEndEvalResult == true && EndEvaluationOperator == BooleanOperator.OR && expr.GetType().FullName.StartsWith("WelmeRel.HttpExpression."))
					{
						break;
					}
                    if (OnRestoreCustomState != null)
                        OnRestoreCustomState(expr);
					bool bTemp = expr.Evaluate(message);
                    if (OnSaveCustomState != null)
                        OnSaveCustomState(expr);
					bEndEvalResult = (j++ == 0) ? bTemp : _Evaluate(bEndEvalResult, bTemp, EndEvaluationOperator);
				}
			}

			GateEventWriter outEvent = context.LastEvent;
			outEvent = _HandleExpressionResult(context, message, bEvalResult, bEndEvalResult, outEvent, messageHandle,null);

			Expressions.ForEach(delegate(EventExpression expression) { expression.OnEndEvaluateExpressions(context, message, outEvent); });

			// handle events keys
			List<GateEventWriter> lstEvents = new List<GateEventWriter>();
			if (outEvent != null)
				lstEvents.Add(outEvent);
			// Expressions can report extra namespaces through AdditionalEventsState. A namespace
			// with no event and a false result is skipped, so no empty event is created for it.
			foreach (KeyValuePair<string, AdditionalEventState> kvp in context.AdditionalEventsState)
			{
				GateEventWriter evEvent;
				context.LastEvents.TryGetValue(kvp.Key, out evEvent);

                AdditionalEventState eventState = kvp.Value;

				if (evEvent == null && eventState.Result == false) continue;

				GateEventWriter geEvent = _HandleExpressionResult(context, message, eventState.Result, false, evEvent, messageHandle, kvp.Key);
				if (geEvent != null)
                {
                    // The notifier group from the expression is applied only when the event has
                    // none, so a group already stored on the event wins.
                    if (string.IsNullOrEmpty(geEvent.NotifierGroup) && !String.IsNullOrEmpty(eventState.NotifierGroup))
                        geEvent.NotifierGroup = eventState.NotifierGroup;
					lstEvents.Add(geEvent);
                }
			}

			// handle those that are in LastEvents only (remove from this evaluation)
			foreach (KeyValuePair<string, GateEventWriter> kvp in context.LastEvents)
			{
				if (kvp.Key == GateEventWriter.DefaultNamespace) continue;
				if (context.AdditionalEventsState.ContainsKey(kvp.Key)) continue;
				GateEventWriter gevent = _HandleExpressionResult(context, message, true, false, kvp.Value, messageHandle, kvp.Key);
				if (gevent != null) lstEvents.Add(gevent);
			}

			return lstEvents;
		}

		/// <summary>
		/// With a true result and no event, a false event from the same namespace is recycled (live
		/// only), or else a new one is created. An existing unfiltered event becomes Pending, and a
		/// filtered one only has its bounding box stretched on scheduled messages. The finish test
		/// then runs, and every surviving event's bounding box is expanded with the message.
		/// </summary>
		private GateEventWriter _HandleExpressionResult(IEventExpressionEvaluationContext context, GateMessage message, bool bEvalResult, bool bEndEvalResult, GateEventWriter outEvent, GateMessageHandle messageHandle, string strNamespace)
		{
			// CREATE an EventWriter If no current and eval result is true
			if (bEvalResult && outEvent == null)
			{
                // A null namespace is looked up as GateEventWriter.DefaultNamespace, the key under
                // which the default event is filed.
                if (RuleContext.LiveMessage && _diFalseEvents.TryGetValue(strNamespace == null? GateEventWriter.DefaultNamespace : strNamespace, out outEvent))
                {
                    outEvent.Recycle(message, context.User,ID,context.Evaluator.ApplicationID, null, message.IsScheduled, null, strNamespace, null, 0);
                }
                else
                {
                    outEvent = new GateEventWriter(message, context.User, this.ID
                        , context.Evaluator.ApplicationID
                        , null
                        , message.IsScheduled
                        , null
                        , strNamespace, null, 0);
                }

				_EnsureTrackPoint(messageHandle, message, outEvent);

				// For scheduled messages, the box also stretches to the current UTC time.
				if (message.IsScheduled)
					outEvent.ExpandBoundingBox(DateTime.UtcNow);

				if (OnEventCreated != null)
					OnEventCreated(this, outEvent);
			}
			else if (outEvent != null && !outEvent.IsStage(EventStage.Filtered))
			{
			    outEvent.SetStage(EventStage.Pending);
			}
			else if (outEvent != null && message.IsScheduled && outEvent.IsStage(EventStage.Filtered))
			{
				outEvent.ExpandBoundingBox(DateTime.UtcNow);
			}

			if (outEvent != null)
			{
                // The event finishes when any of these holds: the message is marked Falsify; a
                // scheduled event sees a false result from a non-scheduled message in a rule
                // without end expressions; the end expressions are true; a non-scheduled event
                // without end expressions sees a false result; or any expression is OneShot.
                // Because of the last case, OneShot rules finish in the same round that creates
                // the event.
                if ((message.Falsify == true)
						|| ((bEvalResult == false)
							&& outEvent.IsScheduled 
							&& !message.IsScheduled
                            && !HasEndExpression)
					|| (HasEndExpression && bEndEvalResult)
					|| (!HasEndExpression && !bEvalResult && !outEvent.IsScheduled)
                    || (Expressions.Exists(delegate(EventExpression expr) { return expr.IsOneShot; })))
				{
					
					outEvent.SetStage(EventStage.Finished);
					_EnsureTrackPoint(messageHandle, message, outEvent);
				}
			}
			
			if (outEvent != null)
			{
				// Attach boundingbox if needed
				outEvent.ExpandBoundingBox(message);
			}
			return outEvent;
		}
		#endregion

		
		
		/// <summary>
		/// Combines two results. Operators other than AND and OR give false.
		/// </summary>
		private bool _Evaluate(bool bA, bool bB, BooleanOperator op)
		{
			bool bRes = false;
			switch (op)
			{
				case BooleanOperator.AND:
					bRes = bA && bB;
					break;
				case BooleanOperator.OR:
					bRes = bA || bB;
					break;
			}
			return bRes;
		}

		/// <summary>
		/// All preconditions must pass, and evaluation stops at the first failure. An empty list
		/// gives true.
		/// </summary>
		protected virtual bool EvaluatePreConditions(ApplicationRuleContext ruleContext, GateMessage message, GateMessageHandle messageHandle)
		{
			bool bRes = true;
			foreach (IPreCondition cond in PreConditions)
			{
				if (!cond.Evaluate(ruleContext, message, messageHandle))
				{
					bRes = false;
					break;
				}
			}
			return bRes;
		}

		/// <summary>
		/// All postconditions must pass, and evaluation stops at the first failure. Each condition
		/// receives the rule context stored by Evaluate.
		/// </summary>
		protected virtual bool EvaluatePostConditions(GateEventWriter evt)
		{
			bool bRes = true;
			foreach (IPostCondition cond in PostConditions)
				if (!cond.Evaluate(evt, this._ruleContext))
				{
					bRes = false;
					break;
				}
			return bRes;
		}

		/// <summary>
		/// Start and end are reported on the handle's connection info. Each notifier is then called
		/// according to the mode. A DAOException from a notifier is rethrown; any other exception
		/// is logged, so one failing notifier does not stop the rest.
		/// </summary>
		private List<WelmeRel.Online.Notification.Argument.ArgumentNotifierValueBag> _Notify(GateMessage message, NotifyMode notifyMode, GateMessageHandle messageHandle, GateEventWriter gateEvent)
		{
			List<WelmeRel.Online.Notification.Argument.ArgumentNotifierValueBag> lstArguments = new List<WelmeRel.Online.Notification.Argument.ArgumentNotifierValueBag>();
			NotificationContext notifyContext = new NotificationContext(this, message.UserID, message.DeviceID, message, gateEvent);

		    switch (notifyMode)
			{
				case NotifyMode.Notify:
					messageHandle.TriggerConnectionInfo(null, string.Format("Event start: {0}", Name));
					break;
				case NotifyMode.NotifyEnd:
					messageHandle.TriggerConnectionInfo(null, string.Format("Event end: {0}", Name));
					break;
			}
			foreach (WelmeRel.Online.Notification.Notifier notifier in Notifiers)
			{
				try
				{
                    // A notifier is used only if its group matches and its mode fits. An event
                    // without a group goes to notifiers in DEFAULT_GROUP; an event in group A goes
                    // only to group A. ExecutionMode.All always runs, Live only for live messages
                    // and Offline only for offline ones.
                    if ((((string.IsNullOrEmpty(gateEvent.NotifierGroup) && notifier.NotifierGroup.Equals(Notifier.DEFAULT_GROUP)) || notifier.NotifierGroup.Equals(gateEvent.NotifierGroup))
                            && (notifier.ExecMode == Notifier.ExecutionMode.All || (this._ruleContext.LiveMessage && notifier.ExecMode == Notifier.ExecutionMode.Live) || (!this._ruleContext.LiveMessage && notifier.ExecMode == Notifier.ExecutionMode.Offline))))
					{
						switch (notifyMode)
						{
							case NotifyMode.Notify:
								notifier.Notify(notifyContext);
								_nlog.Info("Notify. Notifier: {0}, EventRule:{1}" 
									, notifier, 
									this);

                                string filterDesc = String.Format("App: {0}, EvRule: {1}, Notifier: {2}"
									 , RuleContext.Application
									 , this.ToString()
									 , notifier.ToString()
									);

								// Each profile is opened and closed at once, so it records one
								// notify per rule and application and per vehicle rather than a
								// duration.
								Privitix.Profiling.ProfilerManager.Profile("Notify", filterDesc);
								Privitix.Profiling.ProfilerManager.EndProfile("Notify");
								Privitix.Profiling.ProfilerManager.Profile("NotifyVehicle", String.Format("{0}, Vehicle: {1}", filterDesc, RuleContext.GateUser));
								Privitix.Profiling.ProfilerManager.EndProfile("NotifyVehicle");
								break;
							case NotifyMode.Pending:
								notifier.NotifyPending(notifyContext);
								break;
							case NotifyMode.NotifyEnd:
								notifier.NotifyEnd(notifyContext);
								_nlog.Info("NotifyEnd. Notifier: {0}, EventRule: {1}"
									, notifier
									, this);
								break;
						}
						// Arguments are collected for every mode that passed the filter, Pending
						// included. Empty values are dropped.
						WelmeRel.Online.Notification.Argument.ArgumentNotifier argNoti;
						if ((argNoti = notifier as WelmeRel.Online.Notification.Argument.ArgumentNotifier) != null)
						{
							WelmeRel.Online.Notification.Argument.ArgumentNotifierValueBag argDataBag = argNoti.CollectArgument();
							if (!string.IsNullOrEmpty(argDataBag.Value))
							{
								lstArguments.Add(argDataBag);
							}
						}
					}
				}
                catch (Privitix.DAO.DAOException) {
                    throw;
                }
				catch (Exception ex)
				{
                    _nlog.ErrorException(string.Format("Notifier {0} failed. Vehicle: {1}", notifier, RuleContext.GateUser)  , ex);
				}
			}
			return lstArguments;
		}

		/// <summary>
		/// Runs only when the rule saves UI events or a UI event already exists for the namespace.
		/// A new gate event closes the previous UI event and creates a fresh one; other stages only
		/// move its position. Finished clears Ongoing and closes it when AutoClose is set, or when
		/// the rule saves UI events without SupportUI. The UI event is then saved, and its ID is
		/// written back to the gate event.
		/// </summary>
		protected virtual void HandleUIEvent(GateEventWriter gateEvent, GateMessage message, List<WelmeRel.Online.Notification.Argument.ArgumentNotifierValueBag> lstArguments)
		{
            try 
            {
			EventWriter eventWriter = _GetCurrentUIEvent(gateEvent.UserId, gateEvent.Namespace);
			if (ShouldSaveAsUIEvent || eventWriter != null)
			{
				// criteria for creating event
				if (gateEvent.IsStage(EventStage.New))
				{
					// always create new event for new gate event
					if (eventWriter != null)
					{
						// The old UI event stays closed if it already was; AutoClose can only
						// close it, never reopen it.
						eventWriter.Ongoing = false;
						eventWriter.Closed = AutoClose || eventWriter.Closed;
						eventWriter.Update();
					}
					eventWriter = new EventWriter(gateEvent, message);

					_diCurrentUIEvents[gateEvent.Namespace] = eventWriter;
				}
				else
				{
					// just update location
					if (eventWriter != null)
					{
						eventWriter.UpdatePosition(message.TrackPoint.Position, message.TrackPoint.UTC);
					}
				}

				// update the args
				if (eventWriter != null)
				{
					if (gateEvent.IsStage(EventStage.Finished))
					{
						eventWriter.Ongoing = false;
						if (AutoClose || (!SupportUI && ShouldSaveAsUIEvent))
						{
							eventWriter.Closed = true;
						}
					}

					foreach (WelmeRel.Online.Notification.Argument.ArgumentNotifierValueBag arg in lstArguments)
					{
						// The ArgumentName is looked up from the notifier whose ID matches the
						// argument.
						WelmeRel.Online.Notification.Argument.ArgumentNotifier argNotifier = _lstNotifiers.First(q => q.ID == arg.ArgumentNotifierID) as WelmeRel.Online.Notification.Argument.ArgumentNotifier;

						if (null != argNotifier)
						{
							eventWriter.AddArgumentValue(arg.ArgumentNotifierID,
								arg.Value,
								arg.SIValue,
								argNotifier.ArgumentName);
						}
						else
						{
							_nlog.Error(string.Format("Count not determine notifer ArgumentName for ArgumentNotifierID {0}. Argument will not be present in Live view",
								arg.ArgumentNotifierID));
							eventWriter.AddArgumentValue(arg.ArgumentNotifierID,
								arg.Value,
								arg.SIValue,
								"");// Should never happen since a notifier should always be loadable
						}
					}

					eventWriter.SetAsUiEvent(Name, SupportUI);
                    eventWriter.Update();
					// Links the gate event to the saved UI event through its LongID.
					gateEvent.UIEventID = eventWriter.LongID;
				}

				// A UI event that is no longer ongoing leaves the cache, so the next New stage
				// creates a new one instead of updating it.
				if (eventWriter != null && !eventWriter.Ongoing)
				{
					_diCurrentUIEvents.Remove(gateEvent.Namespace);
					if (!ShouldSaveAsUIEvent)
					{
						// ShouldRunLive may have been true only because this user had an ongoing
						// UI event, so its cached answer is cleared and recomputed.
						_bShouldRunLiveChecked = null;
					}
				}
			}
            }
            catch (Exception ex) {
                _nlog.ErrorException("Failed handling UI Event", ex);
                throw ex;
            }
		}

		/// <summary>
		/// Delegates to the handle, which receives the message. The gate event argument is not
		/// passed on.
		/// </summary>
		private void _EnsureTrackPoint(GateMessageHandle messageHandle, GateMessage message, GateEventWriter gateEvent)
		{
			messageHandle.EnsureTrackPoint(message);
		}

		#region UI Event
		/// <summary>
		/// Ongoing UI events keyed by namespace. The default namespace stands in for an empty one.
		/// </summary>
		private Dictionary<string, EventWriter> _diCurrentUIEvents = new Dictionary<string, EventWriter>();
		private bool _bIsCurrentUIEventLoaded = false;

		/// <summary>
		/// A null or empty namespace is looked up as the default namespace, matching how
		/// _LoadUIEvents files rows.
		/// </summary>
		private EventWriter _GetCurrentUIEvent(int iUserID, string strNamespace)
		{
			strNamespace = string.IsNullOrEmpty(strNamespace) ? GateEventWriter.DefaultNamespace : strNamespace;

			_LoadUIEvents(iUserID);
			EventWriter evt;
			_diCurrentUIEvents.TryGetValue(strNamespace, out evt);
			return evt;
		}

		/// <summary>
		/// Loads the ongoing UI events once per Reset and returns how many are cached, which
		/// ShouldRunLive uses as a yes/no test. Later calls return the cached count without
		/// querying.
		/// </summary>
		private int _LoadUIEvents(int iUserID)
		{
			if (!_bIsCurrentUIEventLoaded)
			{
				foreach (KeyValuePair<string, long> kvp in new EventIDReader().GetCurrentUIEventID(iUserID, this.ID).ToList())
				{
					EventWriter writer = new EventWriter();
					writer.LoadByLongID(kvp.Value);
					string strNamespace = string.IsNullOrEmpty(kvp.Key) ? GateEventWriter.DefaultNamespace : kvp.Key;
					_diCurrentUIEvents[strNamespace] = writer;
				}
				_bIsCurrentUIEventLoaded = true;
			}
			return _diCurrentUIEvents.Count;
		}
		#endregion

		#region Current Event
		/// <summary>
		/// Loaded once until Reset. Live evaluation reads the gate_event rows for this user and
		/// rule; non-live evaluation asks OnLoadEvent and loads nothing if no handler is attached.
		/// Only the current events are returned; false events stay internal for recycling.
		/// </summary>
		private Dictionary<string, GateEventWriter> _GetCurrentEvent(int iUserID)
		{
			if (!_bIsCurrentEventLoaded && RuleContext.LiveMessage)
			{
				foreach (Dictionary<string, object> diEvtExp in
					new EventIDReader().GetCurrentEventID(iUserID, this.ID).ToList())
				{
					GateEventWriter writer = new GateEventWriter();
					writer.LoadByDict(diEvtExp);
					string strNamespace = string.IsNullOrEmpty(writer.Namespace) ? GateEventWriter.DefaultNamespace : writer.Namespace;
					GateEventWriter tmp = null;
					// When the cache already holds a writer for the namespace, that writer gets
					// Remove and Update before the loaded row takes its place.
					if (_diCurrentEvents.TryGetValue(strNamespace, out tmp)
						|| _diFalseEvents.TryGetValue(strNamespace, out tmp))
					{
						tmp.Remove();
						tmp.Update();
					}

					// A row whose bounding box has no start time (DateTime.MinValue) is filed as a
					// false event and can be recycled. Any other row is an open current event.
					if (writer.BoundingBox.MinTime == DateTime.MinValue)
						_diFalseEvents[strNamespace] = writer;
					else
						_diCurrentEvents[strNamespace] = writer;
				}
				_bIsCurrentEventLoaded = true;
			}
            else if (!this._bIsCurrentEventLoaded && !RuleContext.LiveMessage)
            {
                if (this.OnLoadEvent != null)
                {
                    foreach (var evtItem in this.OnLoadEvent(this, iUserID))
                    {
                        if (evtItem.Value.BoundingBox.MinTime == DateTime.MinValue)
                            _diFalseEvents[evtItem.Key] = evtItem.Value;
                        else
                            _diCurrentEvents[evtItem.Key] = evtItem.Value;
                    }
                }
                this._bIsCurrentEventLoaded = true;
            }
			return _diCurrentEvents;
		}
		#endregion

		#region Variable resolving
		/// <summary>
		/// Built once. It holds mapped message fields, accumulator fields, expression variables
		/// (skipping duplicates), fixed rule, user, device and position variables, and variables
		/// from dynamic user resolvers. Only expression variables are checked for duplicates.
		/// </summary>
		public List<Privitix.Text.TemplateVariable> SupportedVariables
		{
			get
			{
				if (_lstSupportedVariables == null)
				{
					_lstSupportedVariables = new List<Privitix.Text.TemplateVariable>();
					// Add all requested properties as accessible
					foreach (MessageField msgField in new MessageFieldReader().GetMapped(ApplicationID,null))
					{
						_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable(msgField.NameLocaleKey
							, string.Empty
							, msgField.FieldType
							, msgField.Description,
                            msgField.LocaleKey));
					}

					// Add all requested accumulator fields as accessible
					foreach (MessageField msgField in AccumulatorTypeReader.FilterAccumulatorFieldsByApp(
						MessageFieldReader.GetReader().FindMessageField(MessageNamespace.GetDefaultNamespace())
						, ApplicationID))
					{
						_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable(msgField.NameLocaleKey
							, string.Empty
							, msgField.FieldType
							, msgField.Description,
                            msgField.LocaleKey));
					}

					foreach (ITemplateResolver evtExp in Expressions)
					{
						if (evtExp.SupportedVariables.Count > 0)
						{
							foreach (TemplateVariable evtExpTv in evtExp.SupportedVariables)
							{
								if (!_lstSupportedVariables.Contains(evtExpTv))
								{
									_lstSupportedVariables.Add(evtExpTv);
								}
							}
						}
					}
					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("RULE_NAME",
						"",
						typeof(string),
						"The name of the event rule"));

					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("EVENT_TIME",
						"",
						typeof(DateTime),
						"The time when the event rule became true"));
					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("EVENT_DURATION",
						"",
						typeof(TimeSpan),
						"The duration in sekonds for how long the event have been ongoing."));

					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("USER_USERNAME",
						"",
						typeof(string),
						"The username of the user caused the alarm"));
					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("USER_NAME",
						"",
						typeof(string),
						"The name of the user caused the alarm"));
					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("USER_DESCRIPTION",
						"",
						typeof(string),
						"The description of the user"));
					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("APPLICATION_NAME",
						"",
						typeof(string),
						"Name of application"));
					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("DEVICE_PHONE",
						"",
						typeof(string),
						"Phone number of the device"));
					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("DEVICE_IMEI",
						"",
						typeof(string),
						"IMEI of the device"));
					// The default DRIVER_ variables are added only when no expression already
					// supplied a variable with that prefix. The ASSIGNED_VEHICLE_ block below
					// follows the same rule.
					if (!_lstSupportedVariables.Exists((tv) =>
						tv.Key.StartsWith("DRIVER_", StringComparison.InvariantCultureIgnoreCase)
						)
						)
					{
						_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("DRIVER_USER_ID",
							string.Empty,
							typeof(string)));
						_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("DRIVER_ID",
							string.Empty,
							typeof(string)));
						_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("DRIVER_NAME",
							string.Empty,
							typeof(string)));
						_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("DRIVER_USERNAME",
							string.Empty,
							typeof(string)));
						_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("DRIVER_DESCRIPTION",
							string.Empty,
							typeof(string)));
					}
					if (!_lstSupportedVariables.Exists((tv) =>
						tv.Key.StartsWith("ASSIGNED_VEHICLE_", StringComparison.InvariantCultureIgnoreCase)
						)
						)
					{
						_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("ASSIGNED_VEHICLE_NAME",
							string.Empty,
							typeof(string)));
						_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("ASSIGNED_VEHICLE_USERNAME",
							string.Empty,
							typeof(string)));
						_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("ASSIGNED_VEHICLE_ID",
							string.Empty,
							typeof(string)));
						_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("ASSIGNED_VEHICLE_DESC",
							string.Empty,
							typeof(string)));
					}
					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("POS_TIME",
						"",
						typeof(DateTime),
						"The time when the event rule became true"));
					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("POS_TIME_LAST_VALID",
						"",
						typeof(DateTime),
						"Last valid position time"));
					
					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("POS_LATITUDE",
						"",
						typeof(double),
						"Latitude"));
					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("POS_LONGITUDE",
						"",
						typeof(double),
						"Longitude"));
					_lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("POS_HEADING",
						"",
						typeof(double),
						"Heading"));
                    _lstSupportedVariables.Add(new Privitix.Text.TemplateVariable("POS_ADDRESS",
						"",
						typeof(string),
						"Address"));

					foreach (IDynamicTemplateResolver tr in TemplateResolverRepository.GetTemplateResolver(typeof(Privitix.Directory.User)))
					{
						tr.GetSupportedVariables(this.ApplicationID).ForEach(delegate(TemplateVariable var) 
						{ 
							_lstSupportedVariables.Add(var);
						});
					}
				}
				return _lstSupportedVariables;
			}
		}

		/// <summary>
		/// START, END and FINAL apply to any variable; MAX and MIN are offered only for
		/// double-valued variables.
		/// </summary>
		public List<string> GetSupportedFunctionsOnVariable(Privitix.Text.TemplateVariable var)
		{
			List<string> lst = new List<string>();
			lst.Add("START");
			lst.Add("END");
			lst.Add("FINAL");
			if (var.ValueType == typeof(double))
			{
				lst.Add("MAX");
				lst.Add("MIN");
			}
			return lst;
		}
		/// <summary>
		/// Returns null when no value has been stored for the function or the variable, which
		/// callers treat as no previous value.
		/// </summary>
		private string _GetFunctionState(GateEventWriter geWriter, string strFunction, string strVariable)
		{
			Dictionary<string, string> diVars = null;
			string str = null;
			if (geWriter.FunctionState.TryGetValue(strFunction, out diVars))
			{
				diVars.TryGetValue(strVariable, out str);
			}
			return str;
		}
		/// <summary>
		/// Creates the inner dictionary for the function on first use. TouchFunctionState runs
		/// after every write.
		/// </summary>
		private void _SetFunctionState(GateEventWriter geWriter, string strFunction, string strVariable, string value)
		{
			Dictionary<string,string> diVars = null;
			if (!geWriter.FunctionState.TryGetValue(strFunction, out diVars))
			{
				diVars = new Dictionary<string, string>();
				geWriter.FunctionState[strFunction] = diVars;
			}
			diVars[strVariable] = value;
			geWriter.TouchFunctionState();
		}
		/// <summary>
		/// Splits at the first dot only: "SPEED.MAX" gives SPEED and MAX, "A.B.C" gives A and
		/// "B.C", and "SPEED" gives SPEED and a null function.
		/// </summary>
		private void _SplitVariableKey(string strKey, out string strVariable, out string strFunction)
		{
			string[] strs = strKey.Split(new char[] { '.' }, 2);
			strVariable = strs[0];
			strFunction = strs.Length > 1 ? strs[1] : null;
		}
        /// <summary>
        /// START is stored only for a new event, END on every call, and FINAL only once the event
        /// is finished. MAX and MIN compare the invariant-parsed double with the stored value; for
        /// a new event the stored value is ignored. If the stored MAX is "80" and the new value is
        /// "95", "95" is stored; "70" leaves "80".
        /// </summary>
        private void _EvalFunctionOnVariable(string strFunction, TemplateVariable var, bool bNewEvent, GateEventWriter geWriter)
		{
			if (string.IsNullOrEmpty(strFunction) || var == null) return;
			if (strFunction == "START")
			{
				if (bNewEvent)
				{
					_SetFunctionState(geWriter, "START", var.Key, var.Value);
				}
			}
			else if (strFunction == "END")
			{
				_SetFunctionState(geWriter, "END", var.Key, var.Value);
			}
			else if (strFunction == "FINAL" && geWriter.IsStage(EventStage.Finished))
			{
				_SetFunctionState(geWriter, "FINAL", var.Key, var.Value);
			}
			else if (strFunction == "MAX")
			{
				if (var.ValueType == typeof(double))
				{
					double dValue = Convert.ToDouble(var.Value,NumberFormatInfo.InvariantInfo);
					double? dPrevious = null;
					if (!bNewEvent)
					{
						string strPrev = _GetFunctionState(geWriter, "MAX", var.Key);
						if (null != strPrev)
						{
							dPrevious = Convert.ToDouble(strPrev, CultureInfo.InvariantCulture);
						}
					}
					if (dPrevious == null || dValue > dPrevious)
					{
						_SetFunctionState(geWriter, "MAX", var.Key, dValue.ToString(CultureInfo.InvariantCulture));
					}
				}
			}
			else if (strFunction == "MIN")
			{
				if (var.ValueType == typeof(double))
				{
					double dValue = Convert.ToDouble(var.Value, NumberFormatInfo.InvariantInfo);
					double? dPrevious = null;
					if (!bNewEvent)
					{
						string strPrev = _GetFunctionState(geWriter, "MIN", var.Key);
						if (null != strPrev)
						{
							dPrevious = Convert.ToDouble(strPrev, CultureInfo.InvariantCulture);
						}
					}
					if (dPrevious == null || dValue < dPrevious)
					{
						_SetFunctionState(geWriter, "MIN", var.Key, dValue.ToString(CultureInfo.InvariantCulture));
					}
				}
			}
		}
        /// <summary>
        /// For a known variable, the result keeps the declared key casing, value type and measure
        /// key. An unknown variable is returned as a string. Null means no value has been stored
        /// for that function.
        /// </summary>
        private TemplateVariable _ResolveFunctionValue(GateEventWriter geWriter, string strFunction, string strVariable)
		{
			TemplateVariable var;
            var = SupportedVariables.Find(tv => tv.Key.Equals(strVariable, StringComparison.InvariantCultureIgnoreCase));
			if (var != null)
			{
				string strFunc = _GetFunctionState(geWriter,strFunction,strVariable);
				if (null != strFunc)
				{
					return new TemplateVariable(var.Key + "." + strFunction, strFunc,var.ValueType,"",var.MeasureKey);
				}
			}
			else{
				string strFunc = _GetFunctionState(geWriter,strFunction,strVariable);
				if (null != strFunc)
				{
					return new TemplateVariable(strVariable + "." + strFunction, strFunc,typeof(string),"","");
				}
			}
			return null;
		}
		/// <summary>
		/// Function keys such as SPEED.MAX come only from the state stored on _tmpCurrentEvent.
		/// Plain keys are tried in this order: fixed rule, user, device and position names;
		/// expressions; message records; accumulators; the application; driver and assigned-vehicle
		/// fields; dynamic user resolvers. Matching ignores case except in the driver and vehicle
		/// switches. An exception is logged, and whatever value was found before it is returned.
		/// </summary>
		public TemplateVariable Resolve(TemplateParser p, string strVariable)
		{
			TemplateVariable var = null;
			Privitix.Directory.Application app = _ruleContext.Application;
			GateUser user = _ruleContext.GateUser;
			Device device = _ruleContext.Device;

			string strFunction;
			// From here on, strVariable holds only the part before the first dot.
			_SplitVariableKey(strVariable, out strVariable,out strFunction);

			try
			{
				if(null!=strFunction)
				{
                    var = _ResolveFunctionValue(_tmpCurrentEvent, strFunction, strVariable);
                    return var;
				}
				else if (null == var
					&& strVariable.Equals("RULE_NAME", StringComparison.InvariantCultureIgnoreCase))
				{
					var = new TemplateVariable(strVariable,
						Name,
						typeof(string));
				}
				else if (null == var
					&& strVariable.Equals("EVENT_TIME", StringComparison.InvariantCultureIgnoreCase))
				{
					// Formatted with the sortable "s" pattern, which has no time zone suffix.
					var = new TemplateVariable(strVariable,
						_dtEvaluatedDateTime.ToString("s"),
						typeof(DateTime));
				}
				else if (null == var
					&& strVariable.Equals("EVENT_DURATION", StringComparison.InvariantCultureIgnoreCase))
				{
					// The value is written as invariant seconds even though the declared type is
					// TimeSpan: a five-minute event gives "300".
					var = new TemplateVariable(strVariable,
						_tsEventDuration.TotalSeconds.ToString(CultureInfo.InvariantCulture),
						typeof(TimeSpan));
				}
                else if (null == var && strVariable.Equals("APPLICATION_NAME", StringComparison.InvariantCultureIgnoreCase))
                {
                    var = new TemplateVariable(strVariable,
                        this.RuleContext.Application.Name,
                        typeof(string));
                }
				else if (null != user && strVariable.Equals("USER_USERNAME", StringComparison.InvariantCultureIgnoreCase))
				{
					var = new TemplateVariable(strVariable,
						user.Username,
						typeof(string), "");
				}
				else if (null != user && strVariable.Equals("USER_NAME", StringComparison.InvariantCultureIgnoreCase))
				{
					var = new TemplateVariable(strVariable,
						user.Name,
						typeof(string));
				}
				else if (null != user && strVariable.Equals("USER_DESCRIPTION", StringComparison.InvariantCultureIgnoreCase))
				{
					var = new TemplateVariable(strVariable,
						user.Description,
						typeof(string));
				}
				else if (null != device && strVariable.Equals("DEVICE_PHONE", StringComparison.InvariantCultureIgnoreCase))
				{
					var = new TemplateVariable(strVariable,
						device.MSISDN.Raw,
						typeof(string));
				}
				else if (null != device && strVariable.Equals("DEVICE_IMEI", StringComparison.InvariantCultureIgnoreCase))
				{
					var = new TemplateVariable(strVariable,
						device.IMEI,
						typeof(string));
				}
				else if (_msgCurrent != null && _msgCurrent.TrackPoint != null && strVariable.Equals("POS_TIME", StringComparison.InvariantCultureIgnoreCase))
				{
					var = new TemplateVariable(strVariable,
						_msgCurrent.TrackPoint.UTC.ToString("s"),
						typeof(DateTime));
				}
				else if (_msgCurrent != null && _msgCurrent.TrackPoint != null && strVariable.Equals("POS_TIME_LAST_VALID", StringComparison.InvariantCultureIgnoreCase))
				{
					// Uses the user's stored track point, not the message's, and falls back to
					// DateTime.MinValue.
					DateTime dtLastValid = (user.TrackPoint != null ? user.TrackPoint.UTC : DateTime.MinValue);
					var = new TemplateVariable(strVariable,
						dtLastValid.ToString("s"),
						typeof(DateTime));
				}
				else if (_msgCurrent != null && _msgCurrent.TrackPoint != null && strVariable.Equals("POS_LATITUDE", StringComparison.InvariantCultureIgnoreCase))
				{
					// Latitude and longitude are rounded to five decimals and written with
					// invariant culture; the heading below is rounded to two.
					var = new TemplateVariable(strVariable,
						Math.Round(_msgCurrent.TrackPoint.Position.Latitude, 5).ToString(CultureInfo.InvariantCulture),
						typeof(double),
                        string.Empty,
                        "NOP");
				}
				else if (_msgCurrent != null && _msgCurrent.TrackPoint != null && strVariable.Equals("POS_LONGITUDE", StringComparison.InvariantCultureIgnoreCase))
				{
					var = new TemplateVariable(strVariable,
						Math.Round(_msgCurrent.TrackPoint.Position.Longitude, 5).ToString(CultureInfo.InvariantCulture),
						typeof(double),
                        string.Empty,
                        "NOP");
				}
				else if (_msgCurrent != null && _msgCurrent.TrackPoint != null && strVariable.Equals("POS_HEADING", StringComparison.InvariantCultureIgnoreCase))
				{
					var = new TemplateVariable(strVariable,
						Math.Round(_msgCurrent.TrackPoint.Velocity.Heading, 2).ToString(CultureInfo.InvariantCulture),
						typeof(double));
				}
                else if (_msgCurrent != null && _msgCurrent.TrackPoint != null && app != null && strVariable.Equals("POS_ADDRESS", StringComparison.InvariantCultureIgnoreCase))
                {
                    // If the factory returns no geocoder for the application, or the reverse
                    // lookup finds no location, no address is produced and the later steps are
                    // tried.
                    if (this._geocoder == null)
                    {
                        GeocoderFactory geocoderFactory = new GeocoderFactory();
                        this._geocoder = geocoderFactory.GetGeocoderByApplicationId(this._iApplicationID);
                    }

                    if (this._geocoder != null)
                    {
                        List<Position> lstPos = new List<Position>(new Position[] {
                _msgCurrent.TrackPoint.Position
                });
                        List<Privitix.Geo.Location> lstLocations = this._geocoder.ReverseGeocode(lstPos).Locations;

                        if (lstLocations.Count > 0)
                        {
                            var = new TemplateVariable(strVariable, lstLocations[0].FormattedResult, typeof(string));
                        }
                    }
                }
				if (null == var)
				{
					// End expressions are searched before start expressions. The first expression
					// that declares the key and returns a value wins.
					foreach (EventExpression expr in Privitix.Collections.Enumerable.ForEachAll<EventExpression>(EndExpressions, StartExpressions))
					{
						TemplateVariable tvExpr = expr.SupportedVariables.Find(delegate(TemplateVariable tvTemplate) 
                        {
                            return tvTemplate.Key.Equals(strVariable, StringComparison.InvariantCultureIgnoreCase);                            
                        }
                        );
						if (null != tvExpr)
						{
								var = expr.Resolve(p, strVariable);
						}
						if (null != var)
						{
							break;
						}
					}
				}

				if (null == var && null != _msgCurrent)
				{
					// The SIGNAL_ prefix is removed and the record is looked up by name, then
					// again with underscores as spaces: SIGNAL_FUEL_LEVEL tries FUEL_LEVEL, then
					// FUEL LEVEL.
					string strSignalKey = strVariable.StartsWith("SIGNAL_") ? strVariable.Substring("SIGNAL_".Length, strVariable.Length - "SIGNAL_".Length) : strVariable;
					GateMessageRecord record = _msgCurrent.GetRecord(strSignalKey);
					if (null != record && null != record.RecordData)
					{
						var =
							new TemplateVariable(strVariable,
								Convert.ToString(record.RecordData.Data, CultureInfo.InvariantCulture),
								record.RecordData.DataType,
								(string)null,
								record.Field.LocaleKey);
					}
					if (null == var)
					{
						strSignalKey = strSignalKey.Replace('_', ' ');
						record = _msgCurrent.GetRecord(strSignalKey);
						if (null != record && null != record.RecordData)
						{
							var =
								new TemplateVariable(strVariable,
									Convert.ToString(record.RecordData.Data, CultureInfo.InvariantCulture),
									record.RecordData.DataType,
									(string)null,
                                    record.Field.LocaleKey);
						}
					}
				}

			    // Accumulator values are available only offline, for keys starting with an
			    // underscore that name an accumulator field. The value is taken at the message's
			    // track point time, and empty accumulator data produces no variable.
			    if (null == var && null != _msgCurrent && strVariable.StartsWith("_") && RuleContext != null && !RuleContext.LiveMessage && _accumulatorResolver != null)
			    {
			        MessageField? field = MessageFieldReader.GetReader().FindMessageField(strVariable, MessageNamespace.GetDefaultNamespace());

			        if (field.HasValue && field.Value.Kind == "accumulator")
			        {
			            AccumulatorData accData = _accumulatorResolver.ResolveValue(field.Value.ID, _msgCurrent.TrackPoint.UTC);
                        

                        if(!accData.Equals(AccumulatorData.Empty()))
			                var = new TemplateVariable(strVariable, 
                                Convert.ToString(accData.Value, CultureInfo.InvariantCulture), 
                                typeof(double),
                                (string)null,
                                field.Value.LocaleKey);
			        }
			    }

				if (null == var && null != app)
				{
					var = app.Resolve(p, strVariable);
				}

				// The driver is the GateUser itself when it is a driver, otherwise the child user,
				// and it needs a positive ID. A DRIVER_ key not listed in the switch yields an
				// empty string.
				if (null == var && null != user && strVariable.StartsWith("DRIVER_", StringComparison.InvariantCultureIgnoreCase) && (null != _ruleContext.ChildGateUser || _ruleContext.GateUser.IsDriver))
				{
					GateUser driver = _ruleContext.GateUser.IsDriver ? _ruleContext.GateUser : _ruleContext.ChildGateUser;
					if (driver.ID > 0)
					{
						string strDriver = string.Empty;
						switch (strVariable)
						{
							case "DRIVER_USER_ID":
								strDriver = driver.ID.ToString();
								break;
							case "DRIVER_ID":
								strDriver = driver.DriverID;
								break;
							case "DRIVER_NAME":
								strDriver = driver.Name;
								break;
							case "DRIVER_USERNAME":
								strDriver = driver.Username;
								break;
							case "DRIVER_DESCRIPTION":
								strDriver = driver.Description;
								break;
						}
						var = new TemplateVariable(strVariable,
							strDriver,
							typeof(string));
					}
				}
				
				// Mirrors the driver block. The vehicle is the GateUser when it is not a driver,
				// otherwise the child user.
				if (null == var && null != user && strVariable.StartsWith("ASSIGNED_VEHICLE_", StringComparison.InvariantCultureIgnoreCase) && (null != _ruleContext.ChildGateUser || !_ruleContext.GateUser.IsDriver))
				{
					GateUser assignedVehicle = !_ruleContext.GateUser.IsDriver ? _ruleContext.GateUser : _ruleContext.ChildGateUser;
					if (assignedVehicle.ID > 0)
					{
						string strAssignedVehicle = string.Empty;
						switch (strVariable)
						{
							case "ASSIGNED_VEHICLE_ID":
								strAssignedVehicle = assignedVehicle.ID.ToString();
								break;
							case "ASSIGNED_VEHICLE_NAME":
								strAssignedVehicle = assignedVehicle.Name;
								break;
							case "ASSIGNED_VEHICLE_USERNAME":
								strAssignedVehicle = assignedVehicle.Username;
								break;
							case "ASSIGNED_VEHICLE_DESC":
								strAssignedVehicle = assignedVehicle.Description;
								break;
						}
						var = new TemplateVariable(strVariable,
							strAssignedVehicle,
							typeof(string));
					}
				}

				// The resolver map is built once per instance. The first resolver that declares
				// the key (ignoring case) and returns a value wins.
				if (null == var && null != user)
				{
					if (_diVariableResolvers == null)
					{
						_diVariableResolvers = new Dictionary<IDynamicTemplateResolver, List<TemplateVariable>>();
						foreach (IDynamicTemplateResolver tr in TemplateResolverRepository.GetTemplateResolver(typeof(Privitix.Directory.User)))
						{
							_diVariableResolvers[tr] = tr.GetSupportedVariables(this.ApplicationID);
						}
					}
					foreach (KeyValuePair<IDynamicTemplateResolver, List<TemplateVariable>> kvp in _diVariableResolvers)
					{
						if (kvp.Value.Exists(delegate(TemplateVariable v) { return string.Compare(v.Key, strVariable, StringComparison.InvariantCultureIgnoreCase) == 0; }))
						{
							var = kvp.Key.Resolve(p, strVariable, user, app.ID);
							if (null != var)
							{
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				_nlog.ErrorException(string.Format("Exception while parsing template variable = {0} EventRule: {1} Application: {2}"
					, strVariable
					, this.ToString()
					, app.ID)
					, ex);
			}

			return var;
		}
		#endregion

		#region IDisposable Members

        /// <summary>
        /// Events keyed by namespace: open events in _diCurrentEvents, finished ones in
        /// _diFalseEvents. Reset replaces both dictionaries with empty ones.
        /// </summary>
        private Dictionary<string, GateEventWriter> _diCurrentEvents = new Dictionary<string, GateEventWriter>();
        private Dictionary<string, GateEventWriter> _diFalseEvents = new Dictionary<string, GateEventWriter>();

		/// <summary>
		/// Disposes cached events, UI events, notifiers and expressions, logging each failure and
		/// moving on. Notifiers and expressions are disposed only if their lists were already
		/// built.
		/// </summary>
		public virtual void Dispose()
		{
            if (this._diCurrentEvents != null)
            {
                foreach (GateEventWriter evtw in this._diCurrentEvents.Values)
                {
                    try
                    {
                        evtw.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _nlog.ErrorException("Error disposing current GateEvent", ex);
                    }
                }
            }

            if (this._diFalseEvents != null)
            {
                foreach (GateEventWriter evtw in this._diFalseEvents.Values)
                {
                    try
                    {
                        evtw.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _nlog.ErrorException("Error disposing false GateEvent", ex);
                    }
                }
            }
            if (this._diCurrentUIEvents != null)
            {
                foreach (EventWriter evtw in this._diCurrentUIEvents.Values)
                {
                    try
                    {
                        evtw.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _nlog.ErrorException("Error disposing Event", ex);
                    }
                }
            }

			if (this._lstNotifiers != null)
			{
				foreach (WelmeRel.Online.Notification.Notifier n in this._lstNotifiers)
				{
					try
					{
						n.Dispose();
					}
					catch (Exception ex)
					{
						_nlog.ErrorException("Error disposing Notifier", ex);
					}
				}
			}

			if (this._lstEventExpressionSequence != null)
			{
				foreach (EventExpression expr in this._lstEventExpressionSequence)
				{
					try
					{
						expr.Dispose();
					}
					catch (Exception ex)
					{
						_nlog.ErrorException("Error disposing current EventExpression", ex);
					}
				}
			}


		}

		#endregion

		
		/// <summary>
		/// Evaluates only the end expressions, without the HTTP short-circuit. It returns false
		/// when there is no rule context or no end expression, and it passes a null message handle
		/// to the context.
		/// </summary>
		[Obsolete("DO NOT USE THIS")]
		internal bool EvaluateEndExpressions(GateMessage message)
		{
			bool bRes = false;
			int i = 0;
			if (_ruleContext != null)
			{
				EventExpressionEvaluationContext context = new EventExpressionEvaluationContext(this,
					_GetCurrentEvent(message.UserID),
					 _ruleContext.GateUser,
					 _ruleContext.ChildGateUser,
					 null);

				foreach (EventExpression expr in EndExpressions)
				{
					expr.SetEvaluatingContext(context);
					if (OnRestoreCustomState != null)
						OnRestoreCustomState(expr);
					bool bTemp = expr.Evaluate(message);
					if (OnSaveCustomState != null)
						OnSaveCustomState(expr);
					bRes = (i++ == 0) ? bTemp : _Evaluate(bRes, bTemp, EndEvaluationOperator);
				}
			}
			
			return bRes;
		}

		/// <summary>
		/// OnDirty receives a short reason, such as "ReEvaluated" or "Falsified".
		/// </summary>
		public void Dirty(string strMessage)
		{
			if (OnDirty != null)
			{
				OnDirty(strMessage);
			}
		}

        /// <summary>
        /// Consumes a message at most once. Presence and parameter are read under a read lock, and
        /// the entry is removed under a separate write lock. For example, after
        /// _AddInterSessionMessage(15, "Reset", true), the first check for user 15 returns true and
        /// the next returns false.
        /// </summary>
        private bool _CheckIntersessionMessage(int iUserID, string strMessage, out object oParam)
        {
            bool bFlag = false;
            object oretParam = null;
            using (TimedReaderWriterLock.ReaderLock(_rwLockInterSessionMessages, 1000, "EventRule.CheckIntersessionMessage([Read])"))
            {
                if (_diInterSessionMessages.ContainsKey(ID))
                {
                    Dictionary<string, object> diCheck;
                    if (_diInterSessionMessages[ID].TryGetValue(iUserID, out diCheck))
                    {
                        bFlag = diCheck.ContainsKey(strMessage);
                        if (bFlag)
                        {
                            oretParam = diCheck[strMessage];
                        }
                    }
                }
            }
            if (bFlag)
            {
                using (TimedReaderWriterLock.WriterLock(_rwLockInterSessionMessages,1000, "EventRule.CheckIntersessionMessage([Write])"))
                {
                    if (_diInterSessionMessages.ContainsKey(ID))
                    {
                        if (_diInterSessionMessages[ID].ContainsKey(iUserID))
                        {
                            _diInterSessionMessages[ID][iUserID].Remove(strMessage);
                        }
                    }
                }
            }
            oParam = oretParam;
            return bFlag;
        }

        /// <summary>
        /// Creates the per-evaluator and per-user dictionaries on demand. Posting the same message
        /// name again replaces its parameter.
        /// </summary>
        private void _AddInterSessionMessage(int iUserID, string strMessage, object oParam)
        {
            using (TimedReaderWriterLock.WriterLock(_rwLockInterSessionMessages,1000, "EventRule.SetIntersessionMessage([Write])"))
            {
                if (!_diInterSessionMessages.ContainsKey(ID))
                {
					_diInterSessionMessages[ID] = new Dictionary<int, Dictionary<string,object>>();
                }
                if (!_diInterSessionMessages[ID].ContainsKey(iUserID))
                {
					_diInterSessionMessages[ID][iUserID] = new Dictionary<string, object>();
                }
                _diInterSessionMessages[ID][iUserID][strMessage] = oParam;
            }
        }

		/// <summary>
		/// Acts only on an active current event, one with a positive LongID and a set start time,
		/// that is not already finished. It marks the event Finished, expands it to timeStamp,
		/// calls NotifyEnd on every notifier without a message and ends any ongoing UI event. It
		/// then makes the event false, saves it and posts Falsified, so the instance evaluating
		/// this user reloads its events.
		/// </summary>
		private void FinishEvent(GateUser user, DateTime timeStamp)
		{
            GateEventWriter geWriter = new GateEventWriter();
            geWriter.LoadCurrent(user.ID, ID);
			
            if (geWriter.LongID > 0 && geWriter.BoundingBox.MinTime != DateTime.MinValue)
			{
                using (Privitix.Directory.AuthenticationManager.SwitchUser(user, geWriter.ApplicationID))
                {
                    if (geWriter != null && !geWriter.IsStage(EventStage.Finished))
                    {
                        geWriter.SetStage(EventStage.Finished);
                        geWriter.ExpandBoundingBox(timeStamp);
                        NotificationContext notificationContext = new NotificationContext(this, geWriter.UserId, 0, null, geWriter);
                        // The rule context is rebuilt from the session's application and this
                        // user, because notifiers and postconditions read _ruleContext, and this
                        // instance was loaded only to finish the event.
                        _ruleContext = new ApplicationRuleContext(
                            Privitix.Directory.Session.CurrentSession.Application,
                            user);
                        foreach (WelmeRel.Online.Notification.Notifier notifier in Notifiers)
                        {
                            try
                            {
                                notifier.NotifyEnd(notificationContext);
                            }
                            catch (Exception ex)
                            {
                                _nlog.ErrorException(string.Format("Notifier {0} failed.", notifier), ex);
                            }
                        }
                        EventWriter evtWriter;
                        evtWriter = EventWriter.GetCurrent(geWriter.EventExpressionEvaluatorID, geWriter.UserId);
                        if (evtWriter != null && evtWriter.Ongoing)
                        {
                            if (AutoClose)
                                evtWriter.Closed = true;
                            evtWriter.UpdatePosition(null, timeStamp);
                            evtWriter.Ongoing = false;
                            evtWriter.Update();
                        }

                        geWriter.MakeFalse();
                        geWriter.Update();
                        _AddInterSessionMessage(geWriter.UserId, "Falsified", true);
                    }
                }
            }
		}
        /// <summary>
        /// Loads the rule by ID and finishes its current event for the user. While that runs,
        /// NmeaConnection.UserDynamicData is replaced with a bag holding the user's stored track
        /// point and device activity. The finally block restores the previous value and, if a
        /// publisher is registered, queues whatever bag was in place at the end.
        /// </summary>
        public static void Finish(int EventRuleID, GateUser user, DateTime timeStamp, bool bIncludeHidden)
        {
            WelmeRel.Online.Directory.Net.UserDynamicDataPushBag originUserPush = WelmeRel.Online.Net.NmeaConnection.UserDynamicData;

            try
            {
                WelmeRel.Online.Directory.Net.UserDataBag userData = WelmeRel.Online.Directory.Net.UserDataStore.GetInstance().GetByID(user.ID);

                WelmeRel.Online.Directory.Net.UserDynamicDataPushBag userDynamicData = new WelmeRel.Online.Directory.Net.UserDynamicDataPushBag(user.ID);
                userDynamicData.TrackPoint = userData.TrackPoint;
                userDynamicData.DeviceActivity = userData.DeviceActivity;

                WelmeRel.Online.Net.NmeaConnection.UserDynamicData = userDynamicData;

                EventExpressionEvaluator rule = new EventExpressionEvaluatorReader().GetById(EventRuleID, bIncludeHidden);
                rule.FinishEvent(user, timeStamp);
            }
            finally
            {
                WelmeRel.Online.Directory.Net.UserDynamicDataPushBag tmpData = WelmeRel.Online.Net.NmeaConnection.UserDynamicData;
                WelmeRel.Online.Net.NmeaConnection.UserDynamicData = originUserPush;

                WelmeRel.Online.Directory.Net.UserDynamicDataPushPublisher pub = WelmeRel.Online.Net.Http.Push.MessagePublisherRepository.GetPublisher<WelmeRel.Online.Directory.Net.UserDynamicDataPushPublisher>();

                if (pub != null)
                    pub.EnqueueMessage(tmpData);
                
            }
        }
		/// <summary>
		/// Excludes hidden rules when loading.
		/// </summary>
		public static void Finish(int EventRuleID, GateUser user, DateTime timeStamp)
		{
            Finish(EventRuleID, user,timeStamp,false);
		}

		/// <summary>
		/// Finishes at the current UTC time.
		/// </summary>
		public static void Finish(int EventRuleID, GateUser user)
		{
			Finish(EventRuleID, user, DateTime.UtcNow);
		}

		[Obsolete("Removed. Method is not implemented")]
		public void Falsify(GateEventWriter evt)
		{
		}

		/// <summary>
		/// Queues a reset for the user; _Evaluate performs it on that user's next message.
		/// </summary>
		public void IntersessionReset(int iUserID)
		{
			_AddInterSessionMessage(iUserID, "Reset", true);
		}

		/// <summary>
		/// Does nothing when no user is cached. Otherwise it drops all cached events and UI events,
		/// clears the load flags so the next evaluation reloads from storage, and resets every
		/// expression. Loaded notifiers are disposed and released when descriptors exist, and
		/// _iUserID returns to zero.
		/// </summary>
		public void Reset()
		{
            if (this._iUserID > 0)
            {
                _diCurrentEvents = new Dictionary<string, GateEventWriter>();
                _diFalseEvents = new Dictionary<string, GateEventWriter>();
                _diCurrentUIEvents = new Dictionary<string, EventWriter>();
                _tmpCurrentEvent = null;
                _bIsCurrentEventLoaded = false;
                _bIsCurrentUIEventLoaded = false;
                Expressions.ForEach(delegate(EventExpression exp)
                {
                    if (exp.Context == null && this.RuleContext != null)
						exp.SetEvaluatingContext(new EventExpressionEvaluationContext(this, null, RuleContext.GateUser, RuleContext.ChildGateUser, null));
                    exp.Reset();
                });
                // Notifiers are dropped only when they can be loaded again from their types.
                if (_lstLoadableNotifiers != null && _lstNotifiers != null)
                {
                    foreach (WelmeRel.Online.Notification.Notifier n in _lstNotifiers)
                    {
                        try
                        {
                            n.Dispose();
                        }
                        catch (Exception ex)
                        {
                            _nlog.ErrorException("Error disposing Notifier", ex);
                        }
                    }
                    _lstNotifiers = null;
                }
                _iUserID = 0;
            }
		}

        /// <summary>
        /// Queues a record for the user; _Evaluate adds it to the message handle on that user's
        /// next message.
        /// </summary>
        public void IntersessionAddRecord(int iUserID, GateMessageRecord record)
		{
			_AddInterSessionMessage(iUserID, "AddRecord", record);
		}

		/// <summary>
		/// Loads the rule by ID and queues the record through the static intersession store that
		/// the evaluating instance reads.
		/// </summary>
		public static void AddRecord(int EventRuleID, GateUser user, GateMessageRecord record)
		{
			EventExpressionEvaluator ee = new EventExpressionEvaluatorReader().GetById(EventRuleID);
			ee.IntersessionAddRecord(user.ID, record);
		}

		/// <summary>
		/// Requests one extra pass with the same message at the end of the current or next Evaluate
		/// call.
		/// </summary>
		public void ReEvaluate()
		{
			_bReEvaluate = true;
		}

		#region Inner Classes
		/// <summary>
		/// Each query method stores its SQL in _strSQL before Execute, which reads it back through
		/// GetSqlCommand. Rows are yielded lazily, so the callers materialise them with ToList
		/// before looping.
		/// </summary>
		class EventIDReader : DAOReaderBase
		{
			string _strSQL = null;

			protected override string GetSqlCommand()
			{
				return _strSQL;
			}

			/// <summary>
			/// Returns every column of each gate_event row as a name-to-value dictionary, which
			/// GateEventWriter.LoadByDict consumes.
			/// </summary>
			public IEnumerable<Dictionary<string, object>> GetCurrentEventID(int iUserID, int iExpressionEvaluatorID)
			{
				_strSQL = String.Concat("SELECT * FROM gate_event WHERE user_id = ",
					iUserID,
					" AND gate_event_expression_evaluator_id = ",
					iExpressionEvaluatorID);

				foreach (IDataReader rdrEvtIDs in Execute())
				{
					Dictionary<string, object> diRow = new Dictionary<string, object>();
					for (int i = 0; i < rdrEvtIDs.FieldCount; i++)
					{
						diRow[rdrEvtIDs.GetName(i)] = rdrEvtIDs.GetValue(i);
					}
					yield return diRow;
				}
			}

			/// <summary>
			/// Returns the ongoing UI events of this rule and user with their gate event namespace.
			/// Because of the LEFT JOIN, an event without a gate_event row has no namespace, and
			/// _LoadUIEvents maps a missing or empty namespace to the default one.
			/// </summary>
			public IEnumerable<KeyValuePair<string, long>> GetCurrentUIEventID(int iUserID, int iExpressionEvaluatorID)
			{
				_strSQL = String.Concat(
					"SELECT event.event_id, gate_event.namespace FROM event LEFT JOIN gate_event ON gate_event.ui_event_id = event.event_id"
					, " WHERE event.expression_evaluator_id = ", iExpressionEvaluatorID
					, " AND event.user_id = ", iUserID
					,
					" AND event.ongoing = 1 ");

				foreach (IDataReader rdrEvtIDs in Execute())
				{
					yield return new KeyValuePair<string,long>(GetString(rdrEvtIDs, "namespace"), GetLong(rdrEvtIDs, "event_id"));
				}
			}
		}

		#endregion
	}
}
