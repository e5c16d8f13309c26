using System;
using System.Collections;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Validation;
using Privitix.Message;
using Privitix.Templating;
using Privitix.ObjectEvent;
using Privitix.Collections;
using Privitix.Scheduling;

using WelmeRel.Online;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Notification;

namespace WelmeRel.Online.Event
{
	/// <summary>
	/// Persisted event rule for a tracker application. Every property reads and writes straight
	/// through to the DAO, so values exist only in the DAO until Update saves them.
	/// </summary>
	public class EventExpressionEvaluatorWriter : BOItem, IValidatable, ITemplate, IApplicationAwarePublisher
	{
		/// <summary>
		/// Publishing mode.
		/// </summary>
		private enum PublishMode
		{
			Unknown = 0,
			New,
			Updated,
			Removed
		}
		
		// Storage of guid bag variable for removing purposes.
		private Guid m_guid = Guid.Empty;

		public EventExpressionEvaluatorWriter()
			:
			base()
		{
			SetDaoObject(WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetEventExpressionEvaluatorWriterDAO());
			SupportUI = true;

			// New rules start with FinishOnPreCondition off and tag-based user matching. Imported
			// templates that lack these values get the same defaults in ImportObjectDataXML.
			FinishOnPreCondition = false; // Set proper default value for new configurations
			UserMatchMethod = UserMatchMethod.Tags; // Default to tagbased in new configurations
		}

		[PropertyValidation("INVALID_EXPRESSION_EVALUATOR_NAME", Severity.Error, NotNull = true, MinLength = 1, MaxLength = 64)]
		public string Name
		{
			get { return DAO.Name; }
			set { DAO.Name = value; }
		}

		[PropertyValidation("INVALID_EXPRESSION_EVALUATOR_DESCRIPTION", Severity.Error, NotNull = false, MinLength = 0, MaxLength = 255)]
		public string Description
		{
			get { return DAO.Description; }
			set { DAO.Description = value; }
		}

		public bool SupportUI
		{
			get
			{
				return DAO.SupportUI;
			}
			set
			{
				DAO.SupportUI = value;
			}
		}

		public bool Disabled
		{
			get { return DAO.Disabled; }
			set { DAO.Disabled = value; }
		}

		public bool AutoClose
		{
			get
			{
				return DAO.AutoClose;
			}
			set
			{
				DAO.AutoClose = value;
			}
		}

		public bool FinishOnPreCondition
		{
			get
			{
				return DAO.FinishOnPreCondition;
			}
			set
			{
				DAO.FinishOnPreCondition = value;
			}
		}

		public DateTime FinishOnPreConditionTime
		{
			get
			{
				return DAO.FinishOnPreConditionTime;
			}
			set
			{
				DAO.FinishOnPreConditionTime = value;
			}
		}

		public UserMatchMethod UserMatchMethod
		{
			get
			{
				return DAO.UserMatchMethod;
			}
			set
			{
				DAO.UserMatchMethod = value;
			}
		}

		public void SetFinishOnPreConditionTime(int iID, DateTime dtFinishOnPreConditionTime)
		{
			DAO.SetFinishOnPreConditionTime(iID, dtFinishOnPreConditionTime);
		}

		/// <summary>
		/// Gets or sets the application ID.
		/// </summary>
		/// <value>The application ID.</value>
		public int ApplicationID
		{
			get { return DAO.ApplicationID; }
			set { DAO.ApplicationID = value; }
		}

		public bool Deleted
		{
			get { return DAO.Deleted; }
			set { DAO.Deleted = value; }
		}

		public BooleanOperator EvaluationOperator
		{
			get { return this.DAO.EvaluationOperator; }
			set { this.DAO.EvaluationOperator = value; }
		}

		public BooleanOperator EndEvaluationOperator
		{
			get { return this.DAO.EndEvaluationOperator; }
			set { this.DAO.EndEvaluationOperator = value; }
		}

		public List<int> TagIDs
		{
			get
			{
				return this.DAO.TagIDs;
			}
		}

		public List<EventExpression> Expressions
		{
			get
			{
				return this.DAO.Expressions;
			}
		}

		public IList<Notification.Notifier> Notifiers
		{
			get
			{
				return this.DAO.Notifiers;
			}
		}

		public IList<EvaluatorPreCondition> PreConditions
		{
			get
			{
				return this.DAO.PreConditions;
			}
		}

		public IList<EvaluatorPostCondition> PostConditions
		{
			get
			{
				return this.DAO.PostConditions;
			}
		}

		/// <summary>
		/// Update the event expression evaluator.
		/// </summary>
		public override void Update()
		{

			// Set default values
			if (DAO.IsBaseNew)
			{
				// A NONE operator is replaced by AND only for rules not yet saved. A saved rule
				// keeps whatever operator it has.
				if (this.EvaluationOperator == BooleanOperator.NONE)
				{
					this.EvaluationOperator = BooleanOperator.AND;
				}
				if (this.EndEvaluationOperator == BooleanOperator.NONE)
				{
					this.EndEvaluationOperator = BooleanOperator.AND;
				}
			}

			// Determine publish mode and save old values
			bool isNew = this.IsNew;
			// The mode is worked out before base.Update(), because saving changes the new and
			// deleted state that it is read from.
			PublishMode mode = PublishMode.Unknown;

			// New is tested before Removed, so a row that is both new and flagged Deleted is
			// published as New.
			if (DAO.IsBaseNew)
			{
				mode = PublishMode.New;
			}
			else if (DAO.IsBaseDataRowDeleted || DAO.Deleted)
			{
				mode = PublishMode.Removed;
			}
			else
			{
				// Scheduled tasks are cleared before saving for an update, and for a row that is
				// flagged Deleted but whose data row is not deleted yet. A plain new rule keeps
				// its tasks.
				mode = PublishMode.Updated;
			}

			// Check if the event expression evaluator should be reprocessed because of changes.
			bool reprocessReport = (mode == PublishMode.Updated) && m_reprocessReport();

			// clear scheduled task.
			if ((mode == PublishMode.Updated) || (!DAO.IsBaseDataRowDeleted && Deleted))
				m_ClearScheduledTasks();

			// Update base
			base.Update();

			// Publish modifications in the collections.
			PublishEventsToObservers(mode);

			// Only signal update if the report has not been removed (!IsRemoved)
			// or if it has only been marked for removal. (!Deleted).
			if (IsRemoved || !Deleted)
			{
				// Signal update of object.
				ObjectEventManager objEventMngr = new ObjectEventManager();
				// m_guid is the value set by Remove(). It is Guid.Empty for an ordinary save, and
				// it is reset after every signal, so one removal guid is sent at most once.
				objEventMngr.Signal(this, "Update", new object[] { m_guid, isNew });
				// Clear guid.
				m_guid = Guid.Empty;
			}

			if (reprocessReport && !Deleted)
			{
				ObjectEventManager objEventMngr = new ObjectEventManager();
				// Only report to ApplicationState when too create or update event expressions
				objEventMngr.Signal(this, "ReportDirty", new object[] { ApplicationID });
			}
		}

		/// <summary>
		/// Signal updates to object observers, used when updating.
		/// </summary>
		private void PublishEventsToObservers(PublishMode mode)
		{
			// Observers are told in this order: notifiers, expressions, post conditions, pre
			// conditions. Items that do not implement the observer interface are skipped.
			foreach (object obj in Enumerable.ForEachAll<object>(Notifiers, Expressions, PostConditions, PreConditions))
			{
				IEventExpressionEvaluatorObserver observer = obj as IEventExpressionEvaluatorObserver;
				if (observer != null)
				{
					switch (mode)
					{
						case PublishMode.New:
							// ToBag() builds a new snapshot for each observer. No snapshot is
							// shared between observers.
							observer.OnNew(ToBag());
							break;
						case PublishMode.Removed:
							observer.OnRemoved();
							break;
						case PublishMode.Updated:
							observer.OnUpdated(ToBag());
							break;
					}
				}
			}
		}

		/// <summary>
		/// Check if the event expression evaluator should be reprocessed because
		/// of changed members.
		/// </summary>
		/// <returns>True if the event expression evaluator should be reprocessed
		/// due to changes in relevant members.</returns>
		private bool m_reprocessReport()
		{
			// Create a new event expression evaluator reader.
			EventExpressionEvaluatorReader r = new EventExpressionEvaluatorReader();
			// Get the event expression evaluator from the data base.
			EventExpressionEvaluator ee = r.GetById(ID);

			// Gives false when the stored rule cannot be found, so a rule with no saved row never
			// counts as changed.
			bool reprocess = false;
			if (ee != null)
			{
				// Compare old values to new values and update eval flag if needed.
				reprocess |= !(ee.EndEvaluationOperator == EndEvaluationOperator);
				// Every scalar that affects evaluation takes part in the check. One difference is
				// enough to ask for reprocessing.
				reprocess |= !(ee.EvaluationOperator == EvaluationOperator);
				reprocess |= !(ee.FinishOnPreCondition == FinishOnPreCondition);
				reprocess |= !(ee.FinishOnPreConditionTime.Equals(FinishOnPreConditionTime));
				reprocess |= !(ee.HasEndExpression == this.HasEndExpressions);

				// Check for changes in expressions.
				reprocess |= m_areListsDifferent<EventExpression>(ee.Expressions, Expressions);
				// Check for changes in post conditions.
				reprocess |= m_areListsDifferent<EvaluatorPostCondition>(ee.PostConditions, PostConditions);
				// Check for changes in pre conditions.
				reprocess |= m_areListsDifferent<EvaluatorPreCondition>(ee.PreConditions, PreConditions);
				// Check for changes in notifiers.
				reprocess |= m_areNotifiersDifferent(ee.Notifiers, new List<Notification.Notifier>(Notifiers));
			}

			return reprocess;
		}

		/// <summary>
		/// Checks is the lists are different.
		/// </summary>
		/// <typeparam name="T">The type of the list.</typeparam>
		/// <param name="left">The left list.</param>
		/// <param name="right">The right list.</param>
		/// <returns>True if the lists are different.</returns>
		private bool m_areListsDifferent<T>(IList<T> left, IList<T> right)
		{
			// The lists count as equal when the counts match and every item on the left is found
			// on the right, using the items' own Equals. Order is ignored. Repeated items are not
			// counted, so [a,a,b] and [a,b,b] compare as equal.
			bool isDifferent = false;
			// First check if the lists has the same count.
			if (left.Count != right.Count)
			{
				isDifferent = true;
			}
			else // Then check each item in the list.
			{
				foreach (T t in left)
				{
					if (!(right.Contains(t)))
					{
						isDifferent = true;
						break;
					}
				}
			}
			return isDifferent;
		}

		/// <summary>
		/// Checks if the lists are different. Only care about send by email report
		/// notifiers since the report arguments and results has to be generated
		/// again if a notifier is changed.
		/// </summary>
		/// <param name="left">The left notifier list.</param>
		/// <param name="right">The right notifier list.</param>
		/// <returns>True if the lists are different.</returns>
		private bool m_areNotifiersDifferent(IList<Notification.Notifier> left, IList<Notification.Notifier> right)
		{
			// Filter out send by mail report notifiers from the lists.
			IList<Notification.Notifier> leftFilteredList = (left as List<Notification.Notifier>).FindAll(
				delegate(Notification.Notifier aa) { return !aa.IsRemoved && !aa.IsMarkedForRemoval && aa.BOType == "WelmeRel.Reporting.v3.Notification.ReportArgumentNotifier"; }
			);
			// Both arguments must be List<Notifier>, because FindAll is reached through an 'as'
			// cast. Notifiers that are removed or marked for removal are dropped before comparing.
			IList<Notification.Notifier> rightFilteredList = (right as List<Notification.Notifier>).FindAll(
				delegate(Notification.Notifier aa) { return !aa.IsRemoved && !aa.IsMarkedForRemoval && aa.BOType == "WelmeRel.Reporting.v3.Notification.ReportArgumentNotifier"; }
			);
			// Only notifiers of the report-argument type are compared, so adding or changing any
			// other notifier never asks for reprocessing.
			return m_areListsDifferent<Notification.Notifier>(leftFilteredList, rightFilteredList);
		}

		private void m_ClearScheduledTasks()
		{
			// create the Scheduler
			IScheduler s = null;
			// Inside the service, the scheduler owned by the running service application is used.
			// Elsewhere a new SchedulerManager supplies the default scheduler.
			if (GateApplication.IsService)
				s = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetSchedulerManager().GetDefaultScheduler();
			else
				s = new SchedulerManager().GetDefaultScheduler();

			// loop through the tasks
			foreach (ITaskDescription t in s.GetTasks("EventRule_" + ID.ToString()))
			{	
				// Tasks are grouped by rule ID. For ID 42 the group is "EventRule_42", so only
				// this rule's tasks are removed. Null entries in the task list are skipped.
				if (t != null)
					s.RemoveTask(t);
			}
		}

		/// <summary>
		/// Removes the event expression evaluator.
		/// </summary>
		public override void Remove()
		{
			// clear scheduled task.
			m_ClearScheduledTasks();

			// Obtain the guid bag and store.
			m_guid = Guid.NewGuid();
			// Signal intent to remove event expression evaluator.
			ObjectEventManager objEventMngr = new ObjectEventManager();
			// Removal runs in this order: clear tasks, make a new guid, signal "Removing" with it,
			// cascade the removal domain event, signal "Remove" with the ID, drop subscriptions,
			// and only then delete the row. The guid is kept so that a later Update can pass it on
			// with its "Update" signal.
			objEventMngr.Signal(this, "Removing", m_guid);
			// Signal intent to clean up followers using domain event.
			Privitix.DomainEvent.DomainEventManager.Instance.Signal(this, new Privitix.DAO.BOItem.BOItemCascadeRemovingDomainEvent());
			// Signal the removal to the application pool.
			objEventMngr.Signal(this, "Remove", ID);
			// Remove publishers.
			objEventMngr.UnsubscribeAll(this);
			// ToBag() gives a fresh snapshot object here, so this only reaches subscriptions that
			// were keyed on an equal bag.
			objEventMngr.UnsubscribeAll(ToBag());

			// base.Remove() runs last, so every signal above still sees the rule's ID and data.
			base.Remove();
		}

		protected virtual EventExpressionEvaluatorWriterDAOSQL DAO
		{
			get { return (EventExpressionEvaluatorWriterDAOSQL)this.DaoBaseObject; }
		}

		public EventExpressionEvaluator ToBag()
		{
			return new EventExpressionEvaluator(ID,
				this.Expressions, this.UserMatchMethod, TagIDs, Name, Description, SupportUI,
				AutoClose, this.EvaluationOperator, this.Notifiers, GetEvaluatorConditions(), EndEvaluationOperator, this.ApplicationID, FinishOnPreCondition, FinishOnPreConditionTime, Disabled);
		}

		/// <summary>
		/// Perform custom validation test on Event Expression Evaluator writer.
		/// </summary>
		[CustomValidation("EXPRESSION_EVALUATOR_NO_EXPRESSIONS")]
		public IEnumerable<ValidationError> HasExpressions()
		{
			// A rule with no expressions fails severely and cannot be saved as valid.
			if (Expressions.Count <= 0)
			{
				yield return new ValidationError("EXPRESSION_EVALUATOR_NO_EXPRESSIONS", Severity.Error);
			}
		}

		/// <summary>
		/// Perform custom validation test on Event Expression Evaluator writer.
		/// </summary>
		[CustomValidation("EXPRESSION_EVALUATOR_NO_USERS")]
		public IEnumerable<ValidationError> HasUsersInTags()
		{
            bool hasUsers = false;
            // An empty tag list means all users, so this check never warns in that case.
            if (TagIDs.Count == 0)
            {
                hasUsers = true; // if no tag selected, all users are selected
            }
            else
            {
                GateUserReader rd = new GateUserReader();
                // The first user found is enough. The loop stops at once rather than listing every
                // user in the tags.
                foreach (GateUserBag user in rd.GetUsersInTags(TagIDs, 0, -1))
                {
                    hasUsers = true;
                    break;
                }
            }
            if (!hasUsers)
			{
				yield return new ValidationError("EXPRESSION_EVALUATOR_NO_USERS", Severity.Warn);
			}
		}

        /// <summary>
        /// Perform custom validation test on Event Expression Evaluator writer.
        /// </summary>
        [CustomValidation("EXPRESSION_FIELD_NOT_MAPPED")]
        public IEnumerable<ValidationError> CheckExpressionsMappedFileds()
        {
            MessageFieldReader rd = new MessageFieldReader();
            List<MessageField> mappedFields = new List<MessageField>(rd.GetMapped(this.ApplicationID, TagIDs));
            foreach (EventExpression ee in Expressions)
            {
                MessageEventExpression mExp = ee as MessageEventExpression;
                if (mExp != null)
                {
                    // Check if is Private field
                    MessageField? mf = rd.FindMessageField(mExp.MessageFieldID);
                    // Fields whose names start with "_" are private and need no mapping, so they
                    // are not checked. Unknown field IDs are skipped as well.
                    if ((mf.HasValue) && (!mf.Value.Name.StartsWith("_")))
                    {
                        MessageField found = mappedFields.Find(delegate(MessageField mf1) {
                            return mExp.MessageFieldID == mf1.ID;
                        });
                        // MessageField is a struct, so Find returns default(MessageField) when
                        // nothing matches. An ID of 0 therefore means the field is not mapped for
                        // this application's tags.
                        if (found.ID == 0)
                        {
                            ValidationError e = new ValidationError();
                            MessageField? f = rd.FindMessageField(mExp.MessageFieldID);
                            if (f.HasValue)
                            {
                                e = new ValidationError("EXPRESSION_FIELD_NOT_MAPPED", Severity.Warn, new Privitix.Text.ITemplateResolver[] { f.Value });
                                yield return e;
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		///	Validate the event expression evaluator.
		/// </summary>
		/// <returns>The enumeration of validation errors.</returns>
		[CustomValidation("EXPRESSION_EVALUATOR_VALIDATE_NOTIFIERS")]
		public IEnumerable<ValidationError> CheckNotifiers()
		{
			foreach (Notification.Notifier n in Notifiers)
			{
				Validator v = new Validator();
				foreach (ValidationError veNotifier in v.Validate(n))
				{
					ValidationError ve = veNotifier;
					yield return ve;
				}
			}
			yield break;
		}

		[CustomValidation("OFFLINE_EXPRESSION_NOT_INSIDE_SCHEDULE")]
		public IEnumerable<ValidationError> CheckOfflineExpressionSchedule()
		{
			foreach (EventExpression abstractExpr in Expressions)
			{
				// Test integrity expressions only
				IntegrityEventExpression expr = abstractExpr as IntegrityEventExpression;
				if (expr != null)
				{
					// Find preconditions which are day of week conditions
					foreach (EvaluatorPreCondition condition in PreConditions)
					{
						DayOfWeekPeriodEvaluatorPreCondition cond = condition as DayOfWeekPeriodEvaluatorPreCondition;
						if (null != cond)
						{
							// If precondition doesn't allow 24*7
							if (!(cond.Periods != null &&
								cond.Periods.Count == 1 &&
								cond.Periods[0].DayOfWeek == Privitix.Time.PeriodDayOfWeek.All))
							{
								// Find if the schedule accepts the event expression
								List<DateTime> startTimeList = cond.GetStartTimeList(expr.MaxDelta, ApplicationID);
								// One severe error is raised for each pair of integrity expression
								// and limiting precondition that gives no start time within the
								// expression's MaxDelta. A single rule can therefore return
								// several errors.
								if (startTimeList.Count == 0)
									yield return new ValidationError("OFFLINE_EXPRESSION_NOT_INSIDE_SCHEDULE", Severity.Error);
							}                
						}
					}
				}
			}
		}

		[CustomValidation("OFFLINE_WITH_DURATION_POST_CONDITION")]
		public IEnumerable<ValidationError> CheckOfflineWithDurationPostCondition()
		{
			foreach (EventExpression abstractExpr in Expressions)
			{
				IntegrityEventExpression expr = abstractExpr as IntegrityEventExpression;
				// Only integrity expressions that are not end expressions are checked. A duration
				// post condition with a value of 0 counts as no duration.
				if (expr != null && !expr.IsEndExpression)
				{
					foreach (EvaluatorPostCondition condition in PostConditions)
					{
						EventDurationEvaluatorPostCondition cond = condition as EventDurationEvaluatorPostCondition;
						if (cond != null && cond.EventDuration != 0)
							yield return new ValidationError("OFFLINE_WITH_DURATION_POST_CONDITION", Severity.Error);
					}
				}
			}
		}

        [CustomValidation("EXPRESSION_EVALUATOR_DRIVER_ID_NOTIFIER")]
		public IEnumerable<ValidationError> HasDriverIDNotifierAndExpression()
		{
			// A driver ID expression needs at least one driver ID notifier in the same rule.
			if (Expressions.Exists(
				delegate(EventExpression ee) { return ee is WelmeRel.Online.DriverID.DriverIDExpression; }
			) && !new List<Notification.Notifier>(Notifiers).Exists(
				delegate(Notification.Notifier n) { return n is WelmeRel.Online.DriverID.DriverIDNotifier; }
			))
                {
                    yield return new ValidationError("EXPRESSION_EVALUATOR_DRIVER_ID_NOTIFIER", Severity.Error);
                }
		}

        [CustomValidation("EXPRESSION_EVALUATOR_ONE_SHOT_EXPRESSION_CONFIGURATION_HAS_END_EXPRESSION")]
        public IEnumerable<ValidationError> HasOneShotExpressionWhithNoEndExpressions()
        {
            // A one-shot expression and end expressions cannot both be present in one rule.
            if (this.HasOneShotExpression && this.HasEndExpressions)
            {
                yield return new ValidationError("EXPRESSION_EVALUATOR_ONE_SHOT_EXPRESSION_CONFIGURATION_HAS_END_EXPRESSION", Severity.Error);
            }
        }

        [CustomValidation("EXPRESSION_EVALUATOR_ONE_SHOT_EXPRESSION_CONFIGURATION_ONE_SHOT_IS_END_EXPRESSION")]
        public IEnumerable<ValidationError> OneShotExpressionIsNotEndExpression()
        {
            if (this.HasOneShotEndExpression)
            {
                yield return new ValidationError("EXPRESSION_EVALUATOR_ONE_SHOT_EXPRESSION_CONFIGURATION_ONE_SHOT_IS_END_EXPRESSION", Severity.Error);
            }
        }

        [CustomValidation("EXPRESSION_EVALUATOR_DRIVER_ID_END_EXPRESSION")]
        public IEnumerable<ValidationError> HasDriverIDEndExpression()
        {
            if (Expressions.Exists(
                delegate(EventExpression ee) { return ee is WelmeRel.Online.DriverID.DriverIDExpression && ee.IsEndExpression; }
            ))
            {
                yield return new ValidationError("EXPRESSION_EVALUATOR_DRIVER_ID_END_EXPRESSION", Severity.Error);
            }
        }
        

		/// <summary>
		///	Validate the event expressions.
		/// </summary>
		/// <returns>The enumeration of validation errors.</returns>
		[CustomValidation("EXPRESSION_EVALUATOR_VALIDTE_EXPRESSION")]
		public IEnumerable<ValidationError> ValidateEventExpressions()
		{
			foreach (EventExpression ee in Expressions)
			{
				foreach (ValidationError iter in ee.Validate())
				{
					yield return iter;
				}
			}
			yield break;
		}

		private List<EvaluatorCondition> GetEvaluatorConditions()
		{
			List<EvaluatorCondition> evaluatorConditions = new List<EvaluatorCondition>();
			foreach (EvaluatorPreCondition preCondition in this.PreConditions)
			{
				evaluatorConditions.Add(preCondition);
			}
			foreach (EvaluatorPostCondition postCondition in this.PostConditions)
			{
				evaluatorConditions.Add(postCondition);
			}
			return evaluatorConditions;
		}

		public override string ToString()
		{
			return this.Name;
		}

		#region ITemplate Members
		protected override int ParentObjectID
		{
			get { return ApplicationID; }
		}

		protected override string ParentObjectType
		{
			// Templates put this rule under the vehicle tracker application that is identified by
			// ApplicationID.
			get { return "WelmeRel.VehicleTracker.VehicleTrackerApplication"; }
		}

		public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
		{
			writer.WriteValue("Name", Name);
			writer.WriteValue("Description", Description);
			writer.WriteValue("EvaluationOperator", EvaluationOperator);
			writer.WriteValue("EndEvaluationOperator", EndEvaluationOperator);
			writer.WriteValue("SupportUI", SupportUI);
			writer.WriteValue("AutoClose", AutoClose);
			writer.WriteValue("Disabled", Disabled);
			writer.WriteValue("FinishOnPreCondition", FinishOnPreCondition);
			writer.WriteValue("UserMatchMethod", UserMatchMethod);
			writer.WriteStartElement("Expressions");
			foreach (EventExpression e in Expressions)
			{
				// Children are written as guids taken from the export context, keyed on ID and
				// full type name. This lets the import resolve the same object through
				// context.GetRef.
				Guid g = context.GetGuid(e.ID, e.GetType().FullName);
				writer.WriteValue("ExpressionRef", g);
			}
			writer.WriteEndElement();
			writer.WriteStartElement("Notifiers");
			foreach (Notification.Notifier n in Notifiers)
			{
				Guid g = context.GetGuid(n.ID, n.GetType().FullName);
				writer.WriteValue("NotifierRef", g);
			}
			writer.WriteEndElement();

			writer.WriteStartElement("PostConditions");
			foreach (EvaluatorPostCondition nf in PostConditions)
			{
				Guid g = context.GetGuid(nf.ID, nf.GetType().FullName);
				writer.WriteValue("PostConditionRef", g);
			}
			writer.WriteEndElement();
			writer.WriteStartElement("PreConditions");
			foreach (EvaluatorPreCondition nf in PreConditions)
			{
				Guid g = context.GetGuid(nf.ID, nf.GetType().FullName);
				writer.WriteValue("PreConditionRef", g);
			}
			writer.WriteEndElement();

			writer.WriteStartElement("TagIDs");
			foreach (int ti in TagIDs)
			{
				// Tag guids are keyed on the user tag writer type, so TagIDs must hold user tag
				// IDs.
				Guid g = context.GetGuid(ti, typeof(Privitix.Directory.UserTagWriter).FullName);
				writer.WriteValue("TagIDRef", g);
			}
			writer.WriteEndElement();

			// Export linked presenters

			if (SupportUI)
			{
				writer.WriteStartElement("Presenter");

				EventPresenterReader rd = new EventPresenterReader();
				foreach (EventPresenterBag p in rd.GetByExpressionEvaluator(ID))
				{

					Guid g = context.GetGuid(p.ID, typeof(EventPresenterWriter).FullName);
					writer.WriteValue("PresenterRef", g);
				}

				writer.WriteEndElement(); // Presenters
			}
		}


		public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
		{
			// The rule always joins the application being imported into. Any application ID in the
			// template is ignored.
			this.ApplicationID = context.ParentObjectID;
			Name = node.ReadValue<string>("Name");
			Description = node.ReadValue<string>("Description");
			EvaluationOperator = node.ReadValue<BooleanOperator>("EvaluationOperator");
			EndEvaluationOperator = node.ReadValue<BooleanOperator>("EndEvaluationOperator");

			bool offlineOnly = node.ReadValue<bool>("OfflineOnly", false); // For imports of old config which had this property

			// Older templates store OfflineOnly instead of SupportUI. For example,
			// OfflineOnly=true with no SupportUI value gives SupportUI=false.
			SupportUI = node.ReadValue<bool>("SupportUI", !offlineOnly); // Get setting from template xml or provide default value
			AutoClose = node.ReadValue<bool>("AutoClose", false);
			Disabled = node.ReadValue<bool>("Disabled", false);
			FinishOnPreCondition = node.ReadValue<bool>("FinishOnPreCondition", false);
			UserMatchMethod = node.ReadValue<UserMatchMethod>("UserMatchMethod", UserMatchMethod.Tags);

			foreach (TemplateXmlNode e in node.SelectNodes("ggs:Expressions/ggs:ExpressionRef"))
			{
				EventExpression ee = (EventExpression)context.GetRef(new Guid(e.ReadValue<string>()));

				if (ee != null)
				{
					// If already added, remove it first
					Expressions.RemoveAll(delegate(EventExpression val) { return val.ID > 0 && val.ID == ee.ID; });

					Expressions.Add(ee);
				}

			}
			foreach (TemplateXmlNode nf in node.SelectNodes("ggs:Notifiers/ggs:NotifierRef"))
			{
				WelmeRel.Online.Notification.Notifier n = (WelmeRel.Online.Notification.Notifier)context.GetRef(new Guid(nf.ReadValue<string>()));

				// Channel notifiers in a template are never imported. Other notifiers replace an
				// existing notifier with the same non-zero ID, or else are added.
				if (n is Notification.Channel.ChannelNotifier)
				{
					// Do nothing
				}
				else if (n != null)
				{
					// Remove original notifier
					Notification.Notifier oldNotifier = null;
					foreach (Notification.Notifier nn in Notifiers)
					{
						if (nn.ID != 0 && nn.ID == n.ID)
						{
							oldNotifier = nn;
							break;
						}
					}
					if (null != oldNotifier)
						Notifiers.Remove(oldNotifier);
					// Add new notifier
					Notifiers.Add(n);
				}
			}

			// Clear post conditions
			PostConditions.Clear();
			// Post and pre conditions are replaced as a whole. Expressions and notifiers are
			// merged with the existing ones, and tags are appended.
			foreach (TemplateXmlNode nf in node.SelectNodes("ggs:PostConditions/ggs:PostConditionRef"))
			{
				EvaluatorPostCondition ep = (EvaluatorPostCondition)context.GetRef(new Guid(nf.ReadValue<string>()));

				if (ep != null)
				{
					PostConditions.Add(ep);
				}
			}
			// Clear pre conditions
			PreConditions.Clear();
			foreach (TemplateXmlNode nf in node.SelectNodes("ggs:PreConditions/ggs:PreConditionRef"))
			{
				EvaluatorPreCondition ep = (EvaluatorPreCondition)context.GetRef(new Guid(nf.ReadValue<string>()));

				if (ep != null)
				{
					PreConditions.Add(ep);
				}
			}

			foreach (TemplateXmlNode n in node.SelectNodes("ggs:TagIDs/ggs:TagIDRef"))
			{
				// Passing true to GetRef keeps a null result possible. Unresolved tags are
				// skipped, and tag IDs are added without removing duplicates.
				Privitix.DAO.BOItem b = context.GetRef(new Guid(n.ReadValue<string>()), true);
				if (b != null)
				{
					TagIDs.Add(b.ID);
				}
			}
		}
		#endregion

    #region Helper properties
    /// <summary>
    /// The helpers below scan Expressions each time they are read and stop at the first match. They
    /// always return false for an empty list.
    /// </summary>
    private bool HasOneShotExpression
    {
      get
      {
        bool hasOneShotExpression = false;
        foreach(EventExpression expression in Expressions)
        {
          if (expression.IsOneShot)
          {
            hasOneShotExpression = true;
            break;
          }
        }
        return hasOneShotExpression;
      }
    }

    private bool HasOneShotEndExpression
    {
      get
      {
        bool hasOneShotEndExpression = false;
        foreach (EventExpression expression in Expressions)
        {
          if (expression.IsEndExpression && expression.IsOneShot)
          {
            hasOneShotEndExpression = true;
            break;
          }
        }
        return hasOneShotEndExpression;
      }
    }

    private bool HasEndExpressions
    {
      get
      {
        bool hasEndExpression = false;
        foreach(EventExpression expression in Expressions)
        {
          if (expression.IsEndExpression)
          {
            hasEndExpression = true;
            break;
          }
        }
        return hasEndExpression;
      }
    }
    #endregion

		#region ITemplate Members


		public string FriendlyTypeName
		{
			get { return "Event Rule"; }
		}

		#endregion
	}
}
