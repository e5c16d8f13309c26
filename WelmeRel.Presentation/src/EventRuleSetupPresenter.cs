/*
 * Runs a setup screen for event rules. The constructor subscribes to the view's events, and `Init`
 * shows the application's rules. Choosing "new" or selecting a rule puts the view into an edit
 * mode; save, cancel and delete send it back to the list. Edits move from the view into an
 * `EventExpressionEvaluatorWriter` through `PopulateRuleFromView`, which both step validation and
 * saving use. After a save or delete, device disconnects and a scheduler refresh are sent to the
 * server on thread-pool threads, and the cached rule list is cleared so it is read again. Type
 * lists and tags are loaded lazily and kept for the presenter's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NLog;
using Privitix.MVP;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Reflection;
using Privitix.Scheduling;
using Privitix.Scheduling.Command;
using Privitix.Validation;
using WelmeRel.Client;
using WelmeRel.Online;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Event;
using WelmeRel.Online.Event.Command;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.Channel;

namespace WelmeRel.Presentation
{
    /// <summary>
    /// The <c>EventRuleSetupPresenter</c> class.
    /// </summary>
    public class EventRuleSetupPresenter : IPresenter
    {
		// --- private fields ---

        /// <summary>
        /// The NLog logger
        /// </summary>
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The view this presenter drives. Every handler reads the current edit state from it and
        /// writes lists and modes back to it.
        /// </summary>
        private IEventRuleSetupView m_View;
	    /// <summary>
	    /// One validator shared by every validation call. `Validate` selects which of its checks
	    /// run by passing rule keys.
	    /// </summary>
	    private Validator m_Validator = new Validator();
        /// <summary>
        /// Cache of the list screen. It maps each rule bag of the application to all of its
        /// validation errors from every step. Null means it is not loaded yet. A successful save or
        /// delete sets it back to null.
        /// </summary>
        private Dictionary<EventExpressionEvaluator, IEnumerable<ValidationError>> m_EvaluatorSource;
        /// <summary>
        /// Cached pairs of an already loaded expression instance and its loadable type. The view
        /// lists the types, and the add handlers find the matching instance by `LoadableType.ID`.
        /// </summary>
        private List<KeyValuePair<EventExpression, LoadableType>> m_ListExpressionLoadableSource;
        /// <summary>
        /// Cached pairs of a loaded notifier instance and its loadable type, used the same way as
        /// the expression pairs.
        /// </summary>
        private List<KeyValuePair<Notifier, LoadableType>> m_ListNotifierLoadableSource;
        /// <summary>
        /// Cached precondition pairs, built from every `EvaluatorCondition` type and filtered to
        /// the precondition subclass.
        /// </summary>
        private List<KeyValuePair<EvaluatorPreCondition, LoadableType>> m_ListEvaluatorPreConditionLoadableSource;
        /// <summary>
        /// Cached postcondition pairs, built from the same type scan and filtered to the
        /// postcondition subclass.
        /// </summary>
        private List<KeyValuePair<EvaluatorPostCondition, LoadableType>> m_ListEvaluatorPostConditionLoadableSource;
        /// <summary>
        /// The application's user tags, read once on first use.
        /// </summary>
        private IEnumerable<UserTag> m_TagSource;
        /// <summary>
        /// Scratch writer used only for step validation. In this class it is filled from the view
        /// and validated, and nothing stores it.
        /// </summary>
        private EventExpressionEvaluatorWriter m_CheckRule;
		/// <summary>
		/// The rule last loaded by `GetEventRule` with a positive ID. It is returned again when a
		/// non-positive ID is asked for.
		/// </summary>
		private EventExpressionEvaluatorWriter m_RuleInView;
	    
		// --- constructor ---
        public EventRuleSetupPresenter(IEventRuleSetupView view)
        {
			m_View = view;
            // Attach event handlers
            m_View.OnRuleSelected += View_OnRuleSelected;
            m_View.OnNewRule += View_OnNewRule;
            m_View.OnRemoveExpression += View_OnRemoveExpression;
            m_View.OnAddExpression += View_OnAddExpression;
            m_View.OnRemoveEndExpression += View_OnRemoveEndExpression;
            m_View.OnAddEndExpression += View_OnAddEndExpression;
            m_View.OnAddNotifier += View_OnAddNotifier;
            m_View.OnRemoveNotifier += View_OnRemoveNotifier;
            m_View.OnExpressionDirty += View_OnExpressionDirty;
            m_View.OnSaveRule += View_OnSaveRule;
            m_View.OnCancelRule += View_OnCancelRule;
            m_View.OnStepChange += View_OnStepChange;
            m_View.OnValidateStep += View_OnValidateStep;
            m_View.OnDeleteRule += View_OnDeleteRule;
		}
	    
		// --- public methods ---

        public void Init()
        {
            // The view is translated before anything is listed. The rule list then reads
            // `EventExpressionEvaluatorSource`, which on its first call loads and fully validates
            // every rule of the application.
            m_View.Translate();
            m_View.SetMode("ListRules");
            m_View.ListEventRules(this.EventExpressionEvaluatorSource);
        }

		// --- private methods ---

        private void View_OnNewRule(object sender, EventArgs e)
        {
            // Resets the editor for a blank rule: empty name and description, online use allowed,
            // finish-on-precondition set, every tag listed with none selected, no expressions, one
            // default notifier and one default pre- and postcondition. Any exception is logged and
            // shown by the view, and the mode already set stays.
            try
            {
                m_nlog.Info("Initiating Create New Rule View");

                m_View.SetMode("CreateNewRule");

				m_View.Name = string.Empty;
				m_View.Description = string.Empty;
                m_View.OfflineOnly = false;
                m_View.FinishOnPreCondition = true;

				// An empty list of selected tag IDs means no tag is checked.
				m_View.ListRuleTags(this.TagSource, new List<int>());

                m_View.ListExpressions(new List<EventExpression>());
                m_View.ListExpressionTypes(this.EventExpressionLoadablesSource);

                // No rule exists yet, so the notifier list gets null as its rule. The edit and
                // dirty handlers pass the current bag instead.
                m_View.ListNotifiers(new List<Notifier>(new Notifier[] { this.CreateDefaultNotifier() }), null);
                m_View.ListNotifierTypes(this.NotifierLoadablesSource);

                m_View.ListPreConditions(this.CreateDefaultPreConditions());
                m_View.ListPostConditions(this.CreateDefaultPostConditions());

                m_nlog.Info("Initiated Create New Rule View");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not initiate RuleSetupControl in Create new mode. Message = {0}", ex.Message);

                m_View.ShowException(ex);
            }
        }

        /// <summary>
        /// Creates the default notifier.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// Default notifier is a <see cref="ChannelNotifier"/> with the None channel.
        /// </remarks>
        private Notifier CreateDefaultNotifier()
        {
            // Returns null if the channel named "NONE" is not found or if reading it throws. Both
            // cases are only logged, and the caller gets no exception.
            ChannelNotifier returnValue = null;
            try
            {
                EventChannelReader channelReader = new EventChannelReader();
                EventChannel none = channelReader.GetChannel("NONE");
                if (none != null)
                {
                    returnValue = new ChannelNotifier();
                    returnValue.ChannelID = none.ID;
                }
                else
                {
                    m_nlog.Error("Could not create default ChannelNotifier. None Channel was NULL");
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not create default channel notifier. Message = {0}", ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns a list holding one new day-of-week period precondition. If creating it throws,
        /// the error is logged and the empty list is returned.
        /// </summary>
        private List<EvaluatorPreCondition> CreateDefaultPreConditions()
        {
            List<EvaluatorPreCondition> returnValue = new List<EvaluatorPreCondition>();
            try
            {
                EvaluatorPreCondition dayOfWeekPeriodPreCondition = new DayOfWeekPeriodEvaluatorPreCondition();
                returnValue.Add(dayOfWeekPeriodPreCondition);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not create default day of week period pre condition. Message = {0}", ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns a list holding one new event duration postcondition. If creating it throws, the
        /// error is logged and the empty list is returned.
        /// </summary>
        private List<EvaluatorPostCondition> CreateDefaultPostConditions()
        {
            List<EvaluatorPostCondition> returnValue = new List<EvaluatorPostCondition>();
            try
            {
                EvaluatorPostCondition eventDurationPostCondition = new EventDurationEvaluatorPostCondition();
                returnValue.Add(eventDurationPostCondition);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not create default event duration post condition. Message = {0}", ex.Message);
            }
            return returnValue;
        }

		private void View_OnRuleSelected(int iEventRuleID)
        {
            try
            {
                m_nlog.Info("Initiating Edit Rule View. RuleID = {0}", iEventRuleID);
                // `GetEventRule` loads the rule from storage for a positive ID and keeps it as the
                // rule in view. The bag made from it fills every field of the edit screen.
                EventExpressionEvaluatorWriter rule = this.GetEventRule(iEventRuleID);
                var rulebag = rule.ToBag();
                if (rulebag != null)
                {
                    m_View.SetMode("EditRule");

                    m_View.Name = rulebag.Name;
                    m_View.Description = rulebag.Description;
                    // The view's OfflineOnly is the inverse of `SupportUI`. `PopulateRuleFromView`
                    // inverts it back, so loading and saving unchanged keeps the stored value.
                    m_View.OfflineOnly = !rulebag.SupportUI;
                    m_View.FinishOnPreCondition = rulebag.FinishOnPreCondition;
                    // A match-all box is checked only for AND. Any other stored operator shows as
                    // unchecked, and saving an unchecked box writes OR.
                    m_View.ExpressionOperatorMatchAll = (rulebag.EvaluationOperator == BooleanOperator.AND);
                    m_View.EndExpressionOperatorMatchAll = (rulebag.EndEvaluationOperator == BooleanOperator.AND);

                    m_View.ListRuleTags(this.TagSource, rulebag.TagIDs);

                    m_View.ListExpressions(rulebag.Expressions);
                    m_View.ListExpressionTypes(this.EventExpressionLoadablesSource);

                    m_View.ListNotifiers(rulebag.Notifiers, rulebag);
                    m_View.ListNotifierTypes(this.NotifierLoadablesSource);

                    // A stored rule with no preconditions shows the default one. Because the view
                    // list is copied into the rule on save, saving unchanged adds that default to
                    // the rule.
                    if (rulebag.PreConditions.Count > 0)
                    {
                        m_View.ListPreConditions(rulebag.PreConditions);
                    }
                    else
                    {
                        m_View.ListPreConditions(this.CreateDefaultPreConditions());
                    }

                    // The same replacement applies to postconditions: an empty stored list shows
                    // the default duration postcondition.
                    if (rulebag.PostConditions.Count > 0)
                    {
                        m_View.ListPostConditions(rulebag.PostConditions);
                    }
                    else
                    {
                        m_View.ListPostConditions(this.CreateDefaultPostConditions());
                    }

                    // Check valid. This will be rechecked when save is pressed.
                    m_View.CheckValid();

                    m_nlog.Info("Initiated Edit Rule View. RuleID = {0}", iEventRuleID);
                }
                else
                {
                    m_nlog.Error("Selected was null!");
                }
            }
            catch (NotFoundException nfe)
            {
                m_nlog.Error("Selected rule ID = {0} not found", iEventRuleID);
                m_nlog.ErrorException(nfe.GetType().FullName, nfe);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                m_nlog.Error("Could not initiate EventRuleControl in EditRule mode");

                m_View.ShowException(ex);
            }
        }

        /// <summary>
        /// Runs the validator checks for one wizard step, where 0 is general, 1 users, 2
        /// preconditions, 3 expressions and 4 actions. A negative index runs all five groups,
        /// eleven rule keys in total, and any other index returns an empty list. For example, step
        /// 3 runs only the five expression keys. Results are added in step order.
        /// </summary>
        private IEnumerable<ValidationError> Validate(EventExpressionEvaluatorWriter rule, int iIndex)
        {
            List<ValidationError> returnValue = new List<ValidationError>();
            try
            {
                IEnumerable<ValidationError> issues;

                if (iIndex == 0 || iIndex < 0) // General information
                {
                    // The key array limits the validator to the named rule checks, so each step
                    // reports only its own problems.
                    issues = m_Validator.Validate(rule,
                        new string[]
                        {
                            "INVALID_EXPRESSION_EVALUATOR_NAME",
                            "INVALID_EXPRESSION_EVALUATOR_DESCRIPTION"
                        });
                    returnValue.AddRange(issues);
                }

                if (iIndex == 1 || iIndex < 0) // Users
                {
                    issues = m_Validator.Validate(rule,
                        new string[]
                        {
                            "EXPRESSION_EVALUATOR_NO_USERS"
                        });
                    returnValue.AddRange(issues);
                }

                if (iIndex == 2 || iIndex < 0) // Pre conditions
                {
                    issues = m_Validator.Validate(rule,
                        new string[]
                        {
                            "RULE_ACTIVITY_EVALUATOR_NO_PRECONDITIONS"
                        });
                    returnValue.AddRange(issues);
                }

                if (iIndex == 3 || iIndex < 0) // Expressions
                {
                    issues = m_Validator.Validate(rule,
                        new string[]
                        {
                            "EXPRESSION_EVALUATOR_NO_EXPRESSIONS",
                            "EXPRESSION_FIELD_NOT_MAPPED",
                            "OFFLINE_EXPRESSION_NOT_INSIDE_SCHEDULE",
                            "OFFLINE_WITH_DURATION_POST_CONDITION",
                            "EXPRESSION_EVALUATOR_DRIVER_ID_EXPRESSION"
                        });
                    returnValue.AddRange(issues);
                }
                if (iIndex == 4 || iIndex < 0) // Actions (notifiers)
                {
                    issues = m_Validator.Validate(rule,
                        new string[]
                        {
                            "EXPRESSION_EVALUATOR_VALIDATE_NOTIFIERS",
                            "EXPRESSION_EVALUATOR_DRIVER_ID_NOTIFIER"
                        });
                    returnValue.AddRange(issues);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error validating EventExpressionEvaluator = {0} in Step = {1}", rule, iIndex);
            }
            return returnValue;
        }

        /// <summary>
        /// Copies the current view state into the reused check writer and validates it for one
        /// step. Because the writer keeps its collections between calls, `PopulateRuleFromView`
        /// adds and removes items until the writer matches the view again.
        /// </summary>
        private IEnumerable<ValidationError> Validate(int iIndex)
        {
            // The check rule is created once and reused for every later step validation. The
            // current view state is copied into it on each call.
            if (m_CheckRule == null)
            {
                m_CheckRule = new EventExpressionEvaluatorWriter();
            }
            m_CheckRule = this.PopulateRuleFromView(m_CheckRule);
            return Validate(m_CheckRule, iIndex);
        }

        /// <summary>
        /// The view asks for one step's issues through this handler. Passing -1 validates the whole
        /// rule.
        /// </summary>
        private IEnumerable<ValidationError> View_OnValidateStep(int iIndex)
        {
            return Validate(iIndex);
        }

        private void View_OnStepChange(int iIndex, out bool bCancel)
        {
            bCancel = false;
            // During next/previous this will always be false but is prepared to 
            // change if view is changed to presenter controlling next/previous
        }

		/// <summary>
		/// Nothing is written. The view returns to the list, which comes from the cached rule list
		/// unless a save or delete cleared it.
		/// </summary>
		private void View_OnCancelRule(int iEventRuleID)
        {
            try
            {
                m_nlog.Info("Canceling Edit/Create new rule");

                m_View.SetMode("ListRules");
                m_View.ListEventRules(this.EventExpressionEvaluatorSource);

                m_nlog.Info("Canceled Edit/Create new rule");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error Initiating RuleSetupControl in List Rules mode");
                m_View.ShowException(ex);
            }
		}

		/// <summary>
		/// Saves the rule, or shows why it cannot be saved. An existing rule (ID above zero) is
		/// loaded inside the transaction, overwritten from the view, and checked through the view's
		/// `CheckValid`. `Update` runs only when there are no errors, and either no warnings or
		/// `bIgnoreWarnings` is true. Devices are disconnected and the list is shown only after a
		/// successful update.
		/// </summary>
		private void View_OnSaveRule(ref int iEventRuleID, bool bIgnoreWarnings)
		{
            m_nlog.Info("Saving EventExpressionEvaluator ID = {0}, IgnoreWarnings = {1}", iEventRuleID, bIgnoreWarnings);
			// Populate bag from the view if ID is less than one.
			// otherwise we will modify the existing rule with id
			bool saved = false;
            // The transaction is begun on this writer before any load, so `LoadByID` and `Update`
            // both run inside it.
            var rule = new EventExpressionEvaluatorWriter();
			var existingTagIDs = (List<int>) null;
			Transaction tr = rule.BeginTransaction();
			
            try
            {
				//--> Loadorinit

				if(iEventRuleID > 0)
				{
                    rule.LoadByID(iEventRuleID);
                    m_nlog.Info("Loaded Existing EventExpressionEvaluator for saving = {0}", rule);
					// The old tags are copied before `PopulateRuleFromView` clears and refills
					// `rule.TagIDs`. They are needed afterwards to find the devices the old tag
					// set covered.
					existingTagIDs = new List<int>(rule.TagIDs);
				}

                // For a new rule the writer starts empty. For an existing one the view's lists are
                // merged onto the loaded lists.
                rule = this.PopulateRuleFromView(rule);

                // These issues come from the view's own check, not from this class's `Validate`.
                // Any severity other than Warn counts as an error.
                var viewValidationErrors = m_View.CheckValid();
                var warnings = new List<ValidationError>();
                var errors = new List<ValidationError>();
                foreach (var issue in viewValidationErrors)
                {
                    if (issue.Severity == Severity.Warn)
                    {
                        warnings.Add(issue);
                    }
                    else
                    {
                        m_nlog.Info("EventExpressionEvaluator has Error = {0}.", issue);
                        errors.Add(issue);
                    }
                }

                // Errors always block the save. Warnings block it only while `bIgnoreWarnings` is
                // false.
                if (errors.Count > 0)
                {
					m_nlog.Info("Rule has Errors. Cancel saving and show error dialouge");
					m_View.ShowSaveWithErrorsDialogue(errors);
                }
				else if(warnings.Count > 0 && !bIgnoreWarnings)
				{
					m_nlog.Info("Rule has Warning. Cancel saving and show warning dialouge");
					m_View.ShowSaveWithWarningsDialogue(warnings);
				}
				else
				{
					rule.Update();
					saved = true;
                    // The rule's tasks were scheduled by Update (the writer tells its conditions).
                    // The schedulers are only told to reload afterwards.

					// Refresh schedulers later, do not wait for it here.
					RefreshSchedulers();
                    m_nlog.Info("Rule has {0} warnings. Saving{1}", (warnings.Count == 0 ? "no" : warnings.Count.ToString()), (warnings.Count > 0 ? " anyway" : string.Empty));
				}

				// Commit also runs when errors or warnings stopped the update, ending a
				// transaction that only loaded.
				tr.Commit();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not save rule with ID = {0}", iEventRuleID);

				// `saved` is reset so that the post-save block below sends no disconnects and
				// leaves the view in its edit mode.
				tr.Rollback();
				saved = false;
				m_View.ShowException(ex);
            }
		
			// Execute the UI part outside the transaction
			try
			{
			    // Chooses which devices to disconnect. `DisconnectDevices` treats an empty tag
			    // list as "every device of the application".
			    if (saved)
			    {
			        if (existingTagIDs != null)
			        {
			            // The old rule had no tags, so it covered the whole application. Passing
			            // the empty list disconnects every device of the application.
			            if (existingTagIDs.Count == 0)
			            {
			                DisconnectDevices(existingTagIDs, rule.ApplicationID);
			            }
			            else if (rule.TagIDs.Count == 0)
			            {
			                DisconnectDevices(rule.TagIDs, rule.ApplicationID);
			            }
			            else
			            {
			                // Since we save, the rule tags contain the new tags, and devices
			                // can be connected by this rule now. Remove those tags from the
			                // list we disconnect.
			                existingTagIDs.RemoveAll(n => rule.TagIDs.Contains(n));

			                // Disconnect both the added ones (ones we removed from list) and the ones we removed
			                existingTagIDs.AddRange(rule.TagIDs);
			                DisconnectDevices(existingTagIDs, rule.ApplicationID);
			            }
			        }
			        else
			        {
			            // A new rule has no old tag list. Its own tags are disconnected, or the
			            // whole application if it has none.
			            DisconnectDevices(rule.TagIDs, rule.ApplicationID);
			        }

			        // Clearing the cache makes the list reread and revalidate every rule, so the
			        // saved rule shows with its current issues.
			        m_EvaluatorSource = null;
			        m_View.SetMode("ListRules");
			        m_View.ListEventRules(this.EventExpressionEvaluatorSource);
			    }
			}
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not change to ListRules View. Message = {0}", ex.Message);
            
				m_View.ShowException(ex);
            }
        }

        /// <summary>
        /// Deletes a stored rule by sending a remove command to the server over a trusted client
        /// connection. It then disconnects the devices the rule covered and queues a scheduler
        /// refresh. A non-positive ID sends nothing but still shows the list again.
        /// </summary>
        private void View_OnDeleteRule(int iEventRuleID)
        {
            EventExpressionEvaluatorWriter deletedRule = new EventExpressionEvaluatorWriter();
            EventExpressionEvaluator deletedBag = null;
            bool deleted = false;
            try
            {
                if (iEventRuleID > 0)
                {
                    m_nlog.Info("Deleting EventExpressionEvaluator ID = {0}", iEventRuleID);

                    deletedRule.LoadByID(iEventRuleID);
                    // The bag is taken before the remove command is sent, because its tags and
                    // application ID are needed after the rule is gone.
                    deletedBag = deletedRule.ToBag();
                    RemoveEventRuleCmdBuilder cmdbuilder = new RemoveEventRuleCmdBuilder(iEventRuleID);
                    WelmeRelClientTrust client = new WelmeRelClientTrust();
                    client.ConnectTrusted();
                    // If sending throws, `Disconnect` and the flags below are skipped, and the
                    // catch returns before the list is shown.
                    client.CmdToServer(cmdbuilder);
                    client.Disconnect();

                    deleted = true;
                    // The cache is cleared only after the command was sent, so the reread list no
                    // longer holds the rule.
                    m_EvaluatorSource = null;

                    m_nlog.Info("Deleted EventExpressionEvaluator ID = {0}", iEventRuleID);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not delete rule with ID = {0}", iEventRuleID);
                m_View.ShowException(ex);
                return;
            }

            if (deleted && deletedBag != null)
            {
                // An empty tag list here disconnects every device of the rule's application.
                DisconnectDevices(deletedBag.TagIDs, deletedBag.ApplicationID);
                // The rule's tasks were removed with the rule (the writer tells its conditions).

                RefreshSchedulers();
            }
            
            // The list is shown again after the deletion. A failed deletion shows its error instead.
            m_View.SetMode("ListRules");
            m_View.ListEventRules(this.EventExpressionEvaluatorSource);
        }

        /// <summary>
        /// The view removes the expression, then the notifier list is rebuilt with a bag of the
        /// current view state. Every expression change in this class ends this way, so the
        /// notifiers are always listed against the rule as it now stands.
        /// </summary>
        private void View_OnRemoveExpression(int iEventRuleID, EventExpression expression, string strCustomID)
        {
            m_nlog.Info("Remove EventExpression {0} from EventExpressionEvaluator ID {1}", expression, iEventRuleID);

            m_View.RemoveExpression(expression, strCustomID);

            var rule = CollectRuleBagInView();
            m_View.ListNotifiers(rule.Notifiers, rule);
        }

        /// <summary>
        /// IDs of zero or less are ignored. The first loaded type whose ID matches is used, and its
        /// cached instance from the source list is what the view receives.
        /// </summary>
        private void View_OnAddExpression(int iEventRuleID, int iExpressionTypeID)
        {
            if (iExpressionTypeID > 0)
            {
                foreach (KeyValuePair<EventExpression, LoadableType> kvp in this.EventExpressionLoadablesSource)
                {
                    if (iExpressionTypeID == kvp.Value.ID)
                    {
                        m_nlog.Info("Add EventExpression TypeID {0} to EventExpressionEvaluator ID {1}", iExpressionTypeID, iEventRuleID);

                        m_View.AddExpression(kvp.Key);
                        List<EventExpression> expressions = new List<EventExpression>(m_View.Expressions);

                        var rule = CollectRuleBagInView();
                        m_View.ListNotifiers(rule.Notifiers, rule);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same as expression removal, but for the end-expression list. The notifiers are again
        /// relisted from a fresh bag of the view.
        /// </summary>
        private void View_OnRemoveEndExpression(int iEventRuleID, EventExpression expression, string strCustomID)
        {
            m_nlog.Info("Remove EventExpression {0} from EventExpressionEvaluator ID {1} (EndExpression)", expression, iEventRuleID);

            m_View.RemoveEndExpression(expression, strCustomID);

            var rule = CollectRuleBagInView();
            m_View.ListNotifiers(rule.Notifiers, rule);
        }

        /// <summary>
        /// Same lookup as adding an expression. The matched cached instance goes to the
        /// end-expression list instead.
        /// </summary>
        private void View_OnAddEndExpression(int iEventRuleID, int iExpressionTypeID)
        {
            if (iExpressionTypeID > 0)
            {
                foreach (KeyValuePair<EventExpression, LoadableType> kvp in this.EventExpressionLoadablesSource)
                {
                    if (iExpressionTypeID == kvp.Value.ID)
                    {
                        m_nlog.Info("Add EventExpression TypeID {0} to EventExpressionEvaluator ID {1} (EndExpression)", iExpressionTypeID, iEventRuleID);

                        m_View.AddEndExpression(kvp.Key);

                        var rule = CollectRuleBagInView();
                        m_View.ListNotifiers(rule.Notifiers, rule);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Raised when an expression is edited in the view. The notifier list is rebuilt from a bag
        /// of the view's current state.
        /// </summary>
        private void View_OnExpressionDirty(object sender, EventArgs e)
        {
            EventExpressionEvaluator check = CollectRuleBagInView();
            m_View.ListNotifiers(check.Notifiers, check);
        }

        /// <summary>
        /// Only the view's notifier list changes, so no bag is built and nothing is relisted.
        /// </summary>
        private void View_OnRemoveNotifier(int iEventRuleID, Notifier notifier, string strCustomID)
        {
            m_nlog.Info("Remove Notifier {0} from EventExpressionEvaluator ID {1}", notifier, iEventRuleID);
            m_View.RemoveNotifier(notifier, strCustomID);
        }

        /// <summary>
        /// A bag of the current view state is passed with the cached notifier instance, so the view
        /// can set the notifier up against the rule as it stands. IDs of zero or less are ignored.
        /// </summary>
        private void View_OnAddNotifier(int iEventRuleID, int iNotifierTypeID)
        {
            if (iNotifierTypeID > 0)
            {
                foreach (KeyValuePair<Notifier, LoadableType> kvp in this.NotifierLoadablesSource)
                {
                    if (iNotifierTypeID == kvp.Value.ID)
                    {
                        m_nlog.Info("Add Notifier TypeID {0} to EventExpressionEvaluator ID {1}", iNotifierTypeID, iEventRuleID);

                        var rule = CollectRuleBagInView();
                        m_View.AddNotifier(kvp.Key, rule);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Refresh schedulers. Queue a worker thread in the ThreadPool to do it.
        /// </summary>
        private void RefreshSchedulers()
        {
            // The handler that calls this returns at once, and the work runs later on a pool
            // thread. A failure is only logged there and never reaches the view. Nothing orders
            // this work against queued device disconnects.
            ThreadPool.QueueUserWorkItem(o =>
                {
                     try
                     {
                         m_nlog.Info("Start refresh schedulers thread");

                         // Each refresh opens its own connection, logs in with the system account,
                         // sends one scheduler command for the default scheduler and disconnects.
                         WelmeRelClientCmd client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                         client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                         client.CmdToServer(new SchedulerCmdBuilder(SchedulerManager.DEFAULT_SCHEDULER_NAME));
                         client.Disconnect();
                     }
                     catch (Exception ex)
                     {
                         m_nlog.ErrorException(ex.GetType().ToString(), ex);
                         m_nlog.Error("Could not refresh schedulers. Message = {0}", ex.Message);
                     }
                });
        }

        /// <summary>
        /// Disconnects the devices. Queue a worker thread in the ThreadPool to do it.
        /// </summary>
        /// <param name="TagIDs">The tag ids.</param>
        /// <param name="iApplicationID">The Application ID when disconnecting all devices but tagless event</param>
        private void DisconnectDevices(List<int> TagIDs, int iApplicationID)
        {
            // The list is read when the worker runs, not when it is queued. The caller's list
            // object is used as it stands at that moment.
            ThreadPool.QueueUserWorkItem( o =>
                                     {
                                         try
                                         {
                                             m_nlog.Info("Start disconnecting devices thread");
                                             DisconnectDeviceCmdBuilder disconnect = null;
                                             // A non-empty list disconnects by tag. An empty one
                                             // switches to disconnecting every device of
                                             // `iApplicationID`.
                                             if (TagIDs.Count > 0)
                                             {
                                                 disconnect = new DisconnectDeviceCmdBuilder(TagIDs.ToArray());
                                             }
                                             else
                                             {
                                                 // Tagless rule disconnects all devices in application.
                                                 disconnect = new DisconnectDeviceCmdBuilder(iApplicationID, DisconnectDeviceCmdBuilder.DisconnectType.ApplicationID);
                                             }
                                             // A new server connection with the system account is
                                             // opened for each call and closed after the one
                                             // command.
                                             WelmeRelClientCmd client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                                             client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                                             client.CmdToServer(disconnect);
                                             client.Disconnect();

                                             m_nlog.Info("End disconnecting device thread");
                                         }
                                         catch (Exception ex)
                                         {
                                             m_nlog.ErrorException(ex.GetType().ToString(), ex);
                                             m_nlog.Error("Could not disconnect devices when EventExpressionEvaluator was modified");
                                         }
                                     });
        }

        /// <summary>
        /// Virtual, and called in this class only from the rule selection handler, which calls
        /// `ToBag` on what it returns.
        /// </summary>
        protected virtual EventExpressionEvaluatorWriter GetEventRule(int iEventRuleID)
        {
            // A positive ID loads that rule and keeps it as the rule in view. A non-positive ID
            // returns the rule loaded last, or null if none was loaded.
            if (iEventRuleID > 0)
            {
                m_RuleInView = new EventExpressionEvaluatorWriter();
                m_RuleInView.LoadByID(iEventRuleID);
            }
            return m_RuleInView;
		}

		/// <summary>
		/// Builds a transient rule bag from the view with ID 0, user matching by tags, and both
		/// boolean operators left at their default. Further flag arguments are false and the date
		/// is `DateTime.MinValue`. In this class the bag only goes to the view's notifier methods
		/// and is never stored. The lists are copied, so later view edits do not change the bag.
		/// </summary>
		protected virtual EventExpressionEvaluator
			CollectRuleBagInView()
        {
			var returnValue = new EventExpressionEvaluator(
                    0,
                    new List<EventExpression>(m_View.Expressions),
                    UserMatchMethod.Tags,
                    new List<int>(m_View.Tags),
                    m_View.Name,
                    m_View.Description,
                    !m_View.OfflineOnly,
                    false,
                    default(BooleanOperator),
                    new List<Notifier>(m_View.Notifiers),
                    GetEvaluatorConditions(m_View),
                    default(BooleanOperator),
                    m_View.ApplicationContext.Application.ID,
                    m_View.FinishOnPreCondition,
                    DateTime.MinValue,
                    false
                    );

			return returnValue;
		}

        /// <summary>
        /// Collects the view's preconditions first and its postconditions after them into one
        /// condition list for the bag.
        /// </summary>
        private List<EvaluatorCondition> GetEvaluatorConditions(IEventRuleSetupView view)
        {
            List<EvaluatorCondition> conditions = new List<EvaluatorCondition>();

            foreach (EvaluatorPreCondition pre in view.PreConditions)
            {
                conditions.Add(pre);
            }
            foreach (EvaluatorPostCondition post in view.PostConditions)
            {
                conditions.Add(post);
            }
            return conditions;
        }

        /// <summary>
        /// Copies the view's fields onto the writer. Tags are replaced outright. Expressions,
        /// notifiers and pre- and postconditions are merged by `Contains`, so items the rule
        /// already holds stay as the same objects and only the differences are added or removed.
        /// Used by both step validation and saving.
        /// </summary>
        protected virtual EventExpressionEvaluatorWriter PopulateRuleFromView(EventExpressionEvaluatorWriter rule)
        {
            rule.Name = m_View.Name;
            rule.Description = m_View.Description;
            rule.SupportUI = !m_View.OfflineOnly;
            rule.FinishOnPreCondition = m_View.FinishOnPreCondition;
            rule.ApplicationID = m_View.ApplicationContext.Application.ID;
            // A checked match-all box gives AND and an unchecked one gives OR. No other operator
            // can be written from here.
            rule.EvaluationOperator = m_View.ExpressionOperatorMatchAll ? BooleanOperator.AND : BooleanOperator.OR;
            rule.EndEvaluationOperator = m_View.EndExpressionOperatorMatchAll ? BooleanOperator.AND : BooleanOperator.OR;

            // Tags are cleared and refilled in view order, so the writer ends with exactly the
            // view's tag IDs.
            rule.TagIDs.Clear();
            foreach (int tagID in m_View.Tags)
            {
                rule.TagIDs.Add(tagID);
            }

            // Since save will keep expressions that are not in GUI, we need to add new ones here
            // and remove the ones that is missing in the GUI list (that will be saved to DB).
            List<EventExpression> GuiExpressions = new List<EventExpression>(m_View.Expressions);
            foreach (EventExpression expr in GuiExpressions)
            {
                if (!(rule.Expressions.Contains(expr)))
                {
                    rule.Expressions.Add(expr);
                }
            }

            // After the missing ones are added, any expression the view no longer lists is
            // dropped. Example: rule {A,B}, view {B,C} adds C, then removes A, leaving {B,C}.
            rule.Expressions.RemoveAll(exp => !GuiExpressions.Contains(exp));

            // Since save will keep notifiers that are not in GUI, we need to add new ones here
            // and remove the ones that is missing in the GUI list (that will be saved to DB).
            List<Notifier> GuiNotifiers = new List<Notifier>(m_View.Notifiers);
            // Removals are gathered first and applied after the loop, so `rule.Notifiers` is not
            // changed while it is being enumerated.
            List<Notifier> notifiersToRemove = new List<Notifier>();
            foreach (Notifier exp in rule.Notifiers)
            {
                if (!(GuiNotifiers.Contains(exp)))
                {
                    notifiersToRemove.Add(exp);
                }
            }

            foreach (Notifier remove in notifiersToRemove)
            {
                rule.Notifiers.Remove(remove);
            }

            // New view notifiers are added after the removals, so the rule ends holding the view's
            // notifiers with matching ones kept as they were.
            foreach (Notifier notifier in GuiNotifiers)
            {
                if (!(rule.Notifiers.Contains(notifier)))
                {
                    rule.Notifiers.Add(notifier);
                }
            }

            List<EvaluatorPreCondition> GuiPreConditions = new List<EvaluatorPreCondition>(m_View.PreConditions);
            // Same gather-then-remove pattern as the notifiers, applied to preconditions.
            List<EvaluatorPreCondition> preConditionsToRemove = new List<EvaluatorPreCondition>();
            foreach (EvaluatorPreCondition existing in rule.PreConditions)
            {
                EvaluatorPreCondition exist = existing as EvaluatorPreCondition;
                if (!(GuiPreConditions.Contains(exist)))
                {
                    preConditionsToRemove.Add(exist);
                }
            }

            foreach (EvaluatorPreCondition remove in preConditionsToRemove)
            {
                rule.PreConditions.Remove(remove);
            }
 
            foreach (EvaluatorPreCondition guiExist in GuiPreConditions)
            {
                var ace = guiExist as EvaluatorPreCondition;
                if (!(rule.PreConditions.Contains(ace)))
                {
                    rule.PreConditions.Add(ace);
                }
            }
 
            List<EvaluatorPostCondition> GuiPostConditions = new List<EvaluatorPostCondition>(m_View.PostConditions);
            // Same gather-then-remove pattern again, applied to postconditions.
            List<EvaluatorPostCondition> postConditionsToRemove = new List<EvaluatorPostCondition>();
            foreach (EvaluatorPostCondition existing in rule.PostConditions)
            {
                EvaluatorPostCondition exist = existing as EvaluatorPostCondition;
                if (!(GuiPostConditions.Contains(exist)))
                {
                    postConditionsToRemove.Add(exist);
                }
            }
            foreach (EvaluatorPostCondition remove in postConditionsToRemove)
            {
                rule.PostConditions.Remove(remove);
            }
            foreach (EvaluatorPostCondition guiExist in GuiPostConditions)
            {
                var ace = guiExist as EvaluatorPostCondition;
                if (!(rule.PostConditions.Contains(ace)))
                {
                    rule.PostConditions.Add(ace);
                }
            }
            return rule;
        }

        /// <summary>
        /// Builds the list screen's data: every rule of the view's application, each loaded again
        /// as a writer and checked with step -1, so each value holds the rule's issues from all
        /// steps.
        /// </summary>
        protected virtual Dictionary<EventExpressionEvaluator, IEnumerable<ValidationError>> EventExpressionEvaluatorSource
        {
            get
            {
                // Built on first use. A save or delete clears it so the next call reads the rules
                // again.
                if (m_EvaluatorSource == null)
                {
                    m_EvaluatorSource = new Dictionary<EventExpressionEvaluator, IEnumerable<ValidationError>>();
                    EventExpressionEvaluatorReader reader = new EventExpressionEvaluatorReader();
                    List<EventExpressionEvaluator> localized = new List<EventExpressionEvaluator>(
                        reader.GetByApplication(m_View.ApplicationContext.Application.ID)
                        );
                    // Sorting compares lowercased names, so case is ignored. For example, "beta"
                    // and "Alpha" sort as "alpha" before "beta".
                    localized.Sort(delegate(EventExpressionEvaluator a, EventExpressionEvaluator b)
                    {
                        return a.Name.ToLower().CompareTo(b.Name.ToLower());
                    });

                    foreach (EventExpressionEvaluator holder in localized)
                    {
                        EventExpressionEvaluatorWriter bpolder = new EventExpressionEvaluatorWriter();
                        int ruleid = holder.ID;
                        // Each rule is loaded again as a writer so it can be fully validated. This
                        // costs one load per rule, and the result is cached until the next save or
                        // delete.
                        bpolder.LoadByID(ruleid);

                        // Keys are compared with the bag's own equality. The first of two equal
                        // rules keeps its entry, and the later one is only logged.
                        if (!m_EvaluatorSource.ContainsKey(holder))
                        {
                            m_EvaluatorSource.Add(holder, this.Validate(bpolder, -1));
                        }
                        else
                        {
                            m_nlog.Warn("Source of EventExpressionEvaluators have duplicate rules: {0}", (object)holder);
                        }
                    }
                }
                return m_EvaluatorSource;
            }
        }

        /// <summary>
        /// Loads every type deriving from `EventExpression` once, skipping the one named type. An
        /// instance is created for each type. A type that fails to load is logged and left out, so
        /// the other types still reach the view.
        /// </summary>
        protected List<KeyValuePair<EventExpression, LoadableType>> EventExpressionLoadablesSource
        {
            get
            {
                if (m_ListExpressionLoadableSource == null)
                {
                    TypeCollection cols = new TypeCollection();
                    cols.LoadByBaseType(typeof(EventExpression));

                    m_ListExpressionLoadableSource = new List<KeyValuePair<EventExpression, LoadableType>>();
                    for (int iCol = 0; iCol < cols.Count; iCol++)
                    {
                        LoadableType lt = (LoadableType)cols[iCol];

                        // Hack to remove MessageExpression from valid options in view. 
                        if (lt.TypeName == typeof(DerivateMessageExpression).FullName)
                            continue;

                        try
                        {
                            EventExpression exp = (EventExpression)TypeManager.Load(lt, true);
                            m_ListExpressionLoadableSource.Add(new KeyValuePair<EventExpression, LoadableType>(exp, lt));
                        }
                        catch (Exception)
                        {
                            m_nlog.Warn("Could not load EventExpression plugin of type: {0}", lt);
                        }
                    }
                }
                return m_ListExpressionLoadableSource;
            }
        }

        /// <summary>
        /// Loads every type deriving from `Notifier` once. A type that fails to load is logged and
        /// left out of the list.
        /// </summary>
        protected List<KeyValuePair<Notifier, LoadableType>> NotifierLoadablesSource
        {
            get
            {
                if (m_ListNotifierLoadableSource == null)
                {
                    TypeCollection cols = new TypeCollection();
                    cols.LoadByBaseType(typeof(Notifier));

                    m_ListNotifierLoadableSource = new List<KeyValuePair<Notifier, LoadableType>>();
                    for (int iCol = 0; iCol < cols.Count; iCol++)
                    {
                        LoadableType lt = (LoadableType)cols[iCol];
                        try
                        {
                            Notifier exp = (Notifier)TypeManager.Load(lt, false);
                            m_ListNotifierLoadableSource.Add(new KeyValuePair<Notifier, LoadableType>(exp, lt));
                        }
                        catch (Exception)
                        {
                            m_nlog.Warn("Could not load Notifier plugin of type: {0}", lt);
                        }
                    }
                }
                return m_ListNotifierLoadableSource;
            }
        }

        /// <summary>
        /// Scans every `EvaluatorCondition` type, creates an instance of each, and keeps only those
        /// that are preconditions, paired with their type.
        /// </summary>
        protected List<KeyValuePair<EvaluatorPreCondition, LoadableType>> PreConditionLoadablesSource
        {
            get
            {
                if (m_ListEvaluatorPreConditionLoadableSource == null)
                {
                    TypeCollection cols = new TypeCollection();
                    cols.LoadByBaseType(typeof(EvaluatorCondition));

                    m_ListEvaluatorPreConditionLoadableSource = new List<KeyValuePair<EvaluatorPreCondition, LoadableType>>();
                    for (int iCol = 0; iCol < cols.Count; iCol++)
                    {
                        LoadableType lt = (LoadableType)cols[iCol];

                        EvaluatorCondition exp = (EvaluatorCondition)TypeManager.Load(lt, false);
                        if (exp is EvaluatorPreCondition)
                        {
                            m_ListEvaluatorPreConditionLoadableSource.Add(new KeyValuePair<EvaluatorPreCondition, LoadableType>((exp as EvaluatorPreCondition), lt));
                        }
                    }
                }
                return m_ListEvaluatorPreConditionLoadableSource;
            }
        }

        /// <summary>
        /// Runs the same condition type scan as the precondition source, keeping only the
        /// postconditions.
        /// </summary>
        protected List<KeyValuePair<EvaluatorPostCondition, LoadableType>> PostConditionLoadablesSource
        {
            get
            {
                if (m_ListEvaluatorPostConditionLoadableSource == null)
                {
                    TypeCollection cols = new TypeCollection();
                    cols.LoadByBaseType(typeof(EvaluatorCondition));

                    m_ListEvaluatorPostConditionLoadableSource = new List<KeyValuePair<EvaluatorPostCondition, LoadableType>>();
                    for (int iCol = 0; iCol < cols.Count; iCol++)
                    {
                        LoadableType lt = (LoadableType)cols[iCol];

                        EvaluatorCondition exp = (EvaluatorCondition)TypeManager.Load(lt, false);
                        if (exp is EvaluatorPostCondition)
                        {
                            m_ListEvaluatorPostConditionLoadableSource.Add(new KeyValuePair<EvaluatorPostCondition, LoadableType>((exp as EvaluatorPostCondition), lt));
                        }
                    }
                }
                return m_ListEvaluatorPostConditionLoadableSource;
            }
        }

		/// <summary>
		/// Tags of the view's application, read on first use. Nothing in this class reloads them
		/// later.
		/// </summary>
		protected virtual IEnumerable<UserTag> TagSource
		{
			get
			{
                if (m_TagSource == null)
                {
                    UserTagReader reader = new UserTagReader();
                    m_TagSource = reader.GetByApplication(m_View.ApplicationContext.Application.ID);
                }
                return m_TagSource;

            }
		}
	}
}
