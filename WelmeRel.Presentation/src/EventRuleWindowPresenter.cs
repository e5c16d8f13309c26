/*
 * Drives a multi-step rule editor window. It listens to the view's events, fills the view from a
 * stored rule or from defaults, and copies the view's state back into a rule writer for validation
 * or saving. Validation builds a fresh writer from the view and runs groups of named checks, one
 * group per wizard step. Saving runs inside a transaction and writes the rule, its role access and
 * its presenter values. After the transaction it asks the server to refresh schedulers and, on a
 * pool thread, to disconnect affected devices. Plugin type lists, tags and roles are loaded lazily
 * and kept in fields; a refresh clears the tag and role caches.
 */
using System;
using System.Collections.Generic;
using NLog;
using WelmeRel.Client;
using WelmeRel.Online.Event;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Net.Tcp;
using Privitix.MVP;
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Scheduling;
using Privitix.Scheduling.Command;
using Privitix.Validation;
using Privitix.Reflection;
using Privitix.Templating;
using Privitix.DAO;
using Privitix.Directory.Security;
using System.Threading;
using Jayrock.Json.Conversion;
using Jayrock.Json;

namespace WelmeRel.Presentation
{
    public class EventRuleWindowPresenter : IPresenter
    {
        #region Members
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set once in the constructor; every event this presenter reacts to comes from this view,
        /// and every result goes back to it.
        /// </summary>
        private IEventRuleWindowView m_View;

        private Validator m_Validator = new Validator();
        private Dictionary<EventExpressionEvaluator, IEnumerable<ValidationError>> m_EvaluatorSource;

        /// <summary>
        /// Caches of plugin instances, each paired with its loadable type. Null means not yet
        /// loaded, and each getter fills its own list once per presenter.
        /// </summary>
        private List<KeyValuePair<EventExpression, Privitix.Reflection.LoadableType>> m_ListExpressionLoadableSource;
        private List<KeyValuePair<Notifier, Privitix.Reflection.LoadableType>> m_ListNotifierLoadableSource;
        private List<KeyValuePair<EvaluatorPreCondition, LoadableType>> m_ListEvaluatorPreConditionLoadableSource;
        private List<KeyValuePair<EvaluatorPostCondition, LoadableType>> m_ListEvaluatorPostConditionLoadableSource;

        /// <summary>
        /// Tag and role caches. View_OnRefreshRule sets them to null so that the next read of
        /// TagSource or RoleSource reloads them.
        /// </summary>
        private IEnumerable<UserTag> m_TagSource = null;
        private RoleManager m_RoleManager = null;
        private IEnumerable<RoleTag> m_RoleSource = null;

        /// <summary>
        /// Scratch rule rebuilt from the view on each validation request; this class never calls
        /// Update on it.
        /// </summary>
        private EventExpressionEvaluatorWriter m_CheckRule;
        /// <summary>
        /// Holds the first rule loaded by GetEventRule. Once set, it is returned for every later
        /// ID.
        /// </summary>
        private EventExpressionEvaluatorWriter m_RuleInView;

        /// <summary>
        /// Handler that RefreshSchedulers registers on the thread transaction, kept so that
        /// DoRefreshSchedulers can unsubscribe the same delegate.
        /// </summary>
        private Privitix.DAO.Transaction.TransactionDoneHandler m_transactionHandler;
        #endregion // Members

        #region Public Methods
        public EventRuleWindowPresenter(IEventRuleWindowView view)
        {
            // Every view event the presenter reacts to is subscribed here, before any of them can
            // be raised through this presenter.
            m_View = view;
            m_View.OnRuleSelected += new EventRuleEventHandler(View_OnRuleSelected);
            m_View.OnNewRule += new EventHandler(View_OnNewRule);

            m_View.OnRemoveExpression += new RemoveExpressionHandler(View_OnRemoveExpression);
            m_View.OnAddExpression += new AddExpressionHandler(View_OnAddExpression);
            m_View.OnRemoveEndExpression += new RemoveExpressionHandler(View_OnRemoveEndExpression);
            m_View.OnAddEndExpression += new AddExpressionHandler(View_OnAddEndExpression);
            m_View.OnAddNotifier += new AddNotifierHandler(View_OnAddNotifier);
            m_View.OnRemoveNotifier += new RemoveNotifierHandler(View_OnRemoveNotifier);
            m_View.OnExpressionDirty += new EventHandler(View_OnExpressionDirty);

            m_View.OnSaveRule += new EventRuleSaveEventHandler(View_OnSaveRule);
            m_View.OnCancelRule += new EventRuleEventHandler(View_OnCancelRule);
            m_View.OnStepChange += new StepChangedEventHandler(View_OnStepChange);
            m_View.OnValidateStep += new ValidationEventHandler(View_OnValidateStep);

            m_View.OnDeleteRule += new EventRuleEventHandler(View_OnDeleteRule);
            m_View.OnRefreshRule += new EventHandler(View_OnRefreshRule);

            // Role lookups in RoleSource, m_getRuleRoles and m_updateRoles all go through this
            // manager, built for the view's application ID and the given application type name.
            m_RoleManager = new RoleManager(m_View.ApplicationContext.Application.ID, "WelmeRel.VehicleTracker.VehicleTrackerApplication");

        }

        public void Init()
        {
            // Only translation happens here; rule data reaches the view later through the new-rule
            // or rule-selected events.
            m_View.Translate();
        }
        #endregion // Public Methods

        #region Private Methods

        #region View Event Methods
        private void View_OnNewRule(object sender, EventArgs e)
        {
            try
            {
                m_nlog.Info("Initiating Create New Rule View");

                // Clears the view for a new rule: empty name and description, UI support, auto
                // close and finish-on-precondition switched on, enabled, and matching users by
                // tags.
                m_View.SetMode("CreateNewRule");

                m_View.Name = string.Empty;
                m_View.Description = string.Empty;
                m_View.SupportUI = true;
                m_View.Disabled = false;
                m_View.AutoClose = true;
                m_View.FinishOnPreCondition = true;
                m_View.UserMatchMethod = UserMatchMethod.Tags;
                // Empty ID lists mean no tag or role is preselected, while the sources still
                // supply every choice.
                m_View.ListRuleTags(TagSource, new List<int>());
                m_View.ListRuleRoles(RoleSource, new List<int>());

                m_View.ListExpressions(new List<EventExpression>());
                m_View.ListExpressionTypes(EventExpressionLoadablesSource);

                // No bag is passed because nothing has been built yet; later expression edits
                // relist notifiers with a bag collected from the view.
                m_View.ListNotifiers(new List<Notifier>(), null);
                m_View.ListNotifierTypes(NotifierLoadablesSource);


                // A new rule starts with one day-of-week pre-condition and one event-duration
                // post-condition.
                m_View.ListPreConditions(CreateDefaultPreConditions());
                m_View.ListPostConditions(CreateDefaultPostConditions());

                m_nlog.Info("Initiated Create New Rule View");
            }
            catch (Exception exc)
            {
                // Failures are logged and shown but not rethrown, so the view keeps whatever
                // partial state it had reached.
                m_nlog.ErrorException(exc.GetType().ToString(), exc);
                m_nlog.Error("Could not initiate RuleSetupControl in Create new mode. Message = {0}", exc.Message);
                m_View.ShowException(exc);
            }
        }

        private List<EvaluatorPreCondition> CreateDefaultPreConditions()
        {
            List<EvaluatorPreCondition> lstPre = new List<EvaluatorPreCondition>();
            // If constructing the default throws, the error is logged and an empty list is
            // returned, so the caller still gets a list to hand to the view.
            try
            {
                EvaluatorPreCondition WeekDayPreCond = new DayOfWeekPeriodEvaluatorPreCondition();
                lstPre.Add(WeekDayPreCond);
            }
            catch (Exception exc)
            { 
                m_nlog.ErrorException(exc.GetType().ToString(), exc);
                m_nlog.Error("Could not create default day of week period pre condition. Message = {0}", exc.Message); 
            }
            
            return lstPre;
        }

        private List<EvaluatorPostCondition> CreateDefaultPostConditions()
        {
            List<EvaluatorPostCondition> lstPost = new List<EvaluatorPostCondition>();
            // Same pattern as the pre-condition default: a throwing constructor leaves the list
            // empty instead of failing the caller.
            try
            {
                EvaluatorPostCondition EvDurPostCond = new EventDurationEvaluatorPostCondition();
                lstPost.Add(EvDurPostCond);
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException(exc.GetType().ToString(), exc);
                m_nlog.Error("Could not create default event duration post condition. Message = {0}", exc.Message); 
            }

            return lstPost;
        }

        private void View_OnRuleSelected(int iEventRuleID)
        {
            try
            {
                m_nlog.Info("Initiating Edit Rule View. RuleID = {0}", iEventRuleID);
                // GetEventRule keeps its first load in m_RuleInView, so a later selection on the
                // same presenter gets that first rule back.
                EventExpressionEvaluatorWriter rule = GetEventRule(iEventRuleID);
                EventExpressionEvaluator bag = rule.ToBag();

                if (bag != null)
                {
                    m_View.SetMode("EditRule");

                    m_View.Name = bag.Name;
                    m_View.Description = bag.Description;
                    m_View.SupportUI = bag.SupportUI;
                    m_View.AutoClose = bag.AutoClose;
                    m_View.Disabled = bag.Disabled;
                    m_View.FinishOnPreCondition = bag.FinishOnPreCondition;
                    m_View.UserMatchMethod = bag.UserMatchMethod;
                    // The match-all checkboxes map to the stored operators: AND shows as checked,
                    // and any other operator shows as unchecked.
                    m_View.ExpressionOperatorMatchAll = bag.EvaluationOperator == BooleanOperator.AND;
                    m_View.EndExpressionOperatorMatchAll = bag.EndEvaluationOperator == BooleanOperator.AND;

                    m_View.ListRuleTags(TagSource, bag.TagIDs);
                    // Roles are not read from the bag. The role manager supplies the roles holding
                    // the role-based event rule privilege restricted to this rule ID.
                    m_View.ListRuleRoles(RoleSource, new List<int>(m_getRuleRoles(iEventRuleID)));

                    m_View.ListExpressions(bag.Expressions);
                    m_View.ListExpressionTypes(EventExpressionLoadablesSource);

                    m_View.ListNotifiers(bag.Notifiers, bag);
                    m_View.ListNotifierTypes(NotifierLoadablesSource);
                    // A stored rule with no pre- or post-conditions gets the same defaults as a
                    // new rule, so those steps are not empty unless creating a default fails.
                    if (bag.PreConditions.Count > 0)
                    {
                        m_View.ListPreConditions(bag.PreConditions);
                    }
                    else
                    {
                        m_View.ListPreConditions(CreateDefaultPreConditions());
                    }

                    if (bag.PostConditions.Count > 0)
                    {
                        m_View.ListPostConditions(bag.PostConditions);
                    }
                    else
                    {
                        m_View.ListPostConditions(CreateDefaultPostConditions());
                    }

                    // Delete is allowed only when the rule's template was not created from a
                    // partial parent. If no template is found for the rule, CanDelete keeps its
                    // current value.
                    TemplateManager templateManager = new TemplateManager();
                    TemplateBag templateBag = templateManager.GetTemplateByObject(bag.ID, typeof(EventExpressionEvaluatorWriter).FullName);
                    if (templateBag != null)
                    {
                        bool bCanDelete = !templateManager.IsObjectCreatedFromPartialParent(templateBag.TemplateGuid);
                        m_View.CanDelete = bCanDelete;
                    }
                    
                    // Runs validation right after filling so that the view shows the rule's state
                    // at once; the returned list is not used here.
                    m_View.CheckValid();

                    m_nlog.Info("Initiated Edit Rule View. RuleID = {0}", iEventRuleID);
                }
                else
                {
                    m_nlog.Error("Selected was null!");
                }
            }
            catch (NotFoundException exc)
            {
                // A missing rule is only logged; unlike other failures it is not shown to the
                // user.
                m_nlog.Error("Selected rule ID = {0} not found", iEventRuleID);
                m_nlog.ErrorException(exc.GetType().FullName, exc);
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException(exc.GetType().FullName, exc);
                m_nlog.Error("Could not initiate EventRuleControl in EditRule mode");
                m_View.ShowException(exc);
            }
        }

        private IEnumerable<ValidationError> Validate(EventExpressionEvaluatorWriter rule, int iIndex)
        {
            // Step indexes map to groups of named checks: 0 name and description, 1 users, 2
            // pre-conditions, 3 expressions, 4 notifiers. A negative index runs all five groups in
            // that order, and an index above 4 returns an empty list.
            List<ValidationError> lErrors = new List<ValidationError>();

            try
            {
                if (iIndex == 0 || iIndex < 0)
                {
                    IEnumerable<ValidationError> iErrors = m_Validator.Validate(rule, new string[] 
                    {   
                        "INVALID_EXPRESSION_EVALUATOR_NAME", 
                        "INVALID_EXPRESSION_EVALUATOR_DESCRIPTION", 
                    });

                    lErrors.AddRange(iErrors);
                }

                if (iIndex == 1 || iIndex < 0)
                {
                    IEnumerable<ValidationError> iErrors = m_Validator.Validate(rule, new string[] 
                    {    
                        "EXPRESSION_EVALUATOR_NO_USERS"           
                    });

                    lErrors.AddRange(iErrors);
                }

                if (iIndex == 2 || iIndex < 0)
                {
                    IEnumerable<ValidationError> iErrors = m_Validator.Validate(rule, new string[] 
                    {    
                        "RULE_ACTIVITY_EVALUATOR_NO_PRECONDITIONS"           
                    });

                    lErrors.AddRange(iErrors);
                }

                if (iIndex == 3 || iIndex < 0)
                {
                    // The expression step also covers field mapping, offline expressions against
                    // the schedule, and offline combined with a duration post-condition. The check
                    // names are passed exactly as the validator knows them.
                    IEnumerable<ValidationError> iErrors = m_Validator.Validate(rule, new string[] 
                    {   
                        "EXPRESSION_EVALUATOR_NO_EXPRESSIONS", 
                        "EXPRESSION_FIELD_NOT_MAPPED",
                        "OFFLINE_EXPRESSION_NOT_INSIDE_SCHEDULE",
                        "OFFLINE_WITH_DURATION_POST_CONDITION",
                        "EXPRESSION_EVALUATOR_VALIDTE_EXPRESSION"
                    });

                    lErrors.AddRange(iErrors);
                }

                if (iIndex == 4 || iIndex < 0)
                {
                    IEnumerable<ValidationError> iErrors = m_Validator.Validate(rule, new string[] 
                    {   
                        "EXPRESSION_EVALUATOR_VALIDATE_NOTIFIERS",
                        "EXPRESSION_EVALUATOR_DRIVER_ID_NOTIFIER"
                    });

                    lErrors.AddRange(iErrors);
                }
            }
            catch (Exception exc)
            {
                // A throwing validator is logged, and the errors gathered by earlier groups are
                // still returned. For example, index -1 failing in group 3 returns only the errors
                // from groups 0 to 2.
                m_nlog.ErrorException(exc.GetType().ToString(), exc);
                m_nlog.Error("Error validating EventExpressionEvaluator = {0} in Step = {1}", rule, iIndex);
            }

            return lErrors;
        }

        /// <summary>
        /// The rule built for validation is rebuilt from the view into m_CheckRule on every call,
        /// so later view edits are seen. If building it throws, a single error carrying the
        /// exception message is returned.
        /// </summary>
        private IEnumerable<ValidationError> Validate(int iIndex)
        {
            m_CheckRule = null;
            if (m_CheckRule == null)
            {
                string message = null;
                // Build something we can validate
                try
                {
                    m_CheckRule = new EventExpressionEvaluatorWriter();
                    // Built with bIsSaving false, so the script expression checks in
                    // PopulateRuleFromView are skipped during step validation.
                    m_CheckRule = PopulateRuleFromView(m_CheckRule, false);
                }
                catch (Exception exception)
                {
                    message = exception.Message;
                }

                if (!string.IsNullOrEmpty(message))
                {
                    List<ValidationError> errors = new List<ValidationError>();
                    errors.Add(new ValidationError(message, Severity.Error));
                    return errors;
                }
            }

            // Validate what we just created
            return Validate(m_CheckRule, iIndex);
        }

        private IEnumerable<ValidationError> View_OnValidateStep(int iIndex)
        {
            // The view supplies the step index; the result goes straight back to the view.
            return Validate(iIndex);
        }

        private void View_OnStepChange(int iIndex, out bool bCancel)
        {
            // Step changes are never blocked here; checks are run through OnValidateStep instead.
            bCancel = false;
        }

        private void View_OnCancelRule(int iEventRuleID)
        {
            try
            {
                m_nlog.Info("Canceled Edit/Create new rule");
                // Closes with false, while save and delete close with true after they have acted.
                m_View.CloseWindow(false);
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException(exc.GetType().ToString(), exc);
                m_nlog.Error("Error Initiating RuleSetupControl in List Rules mode");
                m_View.ShowException(exc);
            }
        }

        private void View_OnSaveRule(ref int iEventRuleID, bool bIgnoreWarnings)
        {
            m_nlog.Info("Saving EventExpressionEvaluator ID = {0}, IgnoreWarnings = {1}", iEventRuleID, bIgnoreWarnings);

            // Set only after the rule and its related data were written. It gates the device
            // disconnect and the window close after the transaction block.
            bool bDoSave = false;
            // Tag IDs the stored rule had before editing. It stays null for a new rule (ID 0 or
            // less), which the disconnect logic below reads as having no previous tags.
            List<int> tagIDs = null;

            EventExpressionEvaluatorWriter eeew = new EventExpressionEvaluatorWriter();
            try
            {
                // All writes below share this transaction. An exception skips Commit, and the
                // catch below shows the error.
                using (AutoTransaction autotrans = new AutoTransaction())
                {
                    if (iEventRuleID > 0)
                    {
                        eeew.LoadByID(iEventRuleID);
                        m_nlog.Info("Loaded Existing EventExpressionEvaluator for saving = {0}", eeew);
                        tagIDs = new List<int>(eeew.TagIDs);
                    }
                    // Built in saving mode, so a second script expression or a failing script
                    // throws here before anything is written.
                    eeew = PopulateRuleFromView(eeew, true);

                    // Validate Rule before save
                    List<ValidationError> iErrors = m_View.CheckValid();

                    List<ValidationError> iWarnings = new List<ValidationError>();
                    List<ValidationError> iRealErrors = new List<ValidationError>();

                    // Errors are split by severity: Warn goes to the warnings list, and every
                    // other severity blocks the save.
                    foreach (ValidationError err in iErrors)
                    {
                        if (err.Severity == Severity.Warn)
                        {
                            iWarnings.Add(err);
                        }
                        else
                        {
                            m_nlog.Info("EventExpressionEvaluator has Error = {0}.", err);
                            iRealErrors.Add(err);
                        }
                    }

                    // Errors always stop the save; warnings stop it only until the user confirms
                    // with bIgnoreWarnings true. For example, one warning, no errors and
                    // bIgnoreWarnings false shows the warning dialog and writes nothing.
                    if (iRealErrors.Count > 0)
                    {
                        m_nlog.Info("Rule has Errors. Cancel saving and show error dialouge");
                        m_View.ShowSaveWithErrorsDialogue(iRealErrors);
                    }
                    else if (iWarnings.Count > 0 && !bIgnoreWarnings)
                    {
                        m_nlog.Info("Rule has Warning. Cancel saving and show warning dialouge");
                        m_View.ShowSaveWithWarningsDialogue(iWarnings);
                    }
                    else
                    {
                        eeew.Update();
                        // The ref parameter receives the ID after Update, so for a new rule the
                        // caller learns the ID it was stored under.
                        iEventRuleID = eeew.ID;
                        EventExpressionEvaluatorReader reader = new EventExpressionEvaluatorReader();
                        // Role access is synced from the rule read back after the update, so the
                        // representation carries the stored ID.
                        m_updateRoles(new EventExpressionEvaluatorRepresentation(reader.GetById(eeew.ID)));

                        bDoSave = true;
                        // Inside this transaction the call only registers a callback; the
                        // scheduler command is sent when the transaction finishes successfully.
                        RefreshSchedulers();
                        if (eeew.SupportUI)
                        {
                            // PresenterValues must hold a JSON object. Each member becomes one
                            // presenter entry for this rule, named by the member key, with the
                            // value converted to a string.
                            JsonObject jo = (JsonObject)JsonConvert.Import(m_View.PresenterValues);
                            foreach (string key in jo.Names)
                            {
                                EventPresenterWriter epw = new EventPresenterWriter();
                                // The writer is first loaded by rule ID and key, and only then are
                                // its fields set and updated.
                                epw.LoadByName(eeew.ID, key);
                                epw.ExpressionEvaluatorID = eeew.ID;
                                epw.Name = key;
                                epw.Value = Convert.ToString(jo[key]);
                                epw.Update();
                            }
                        }
                        else
                        {
                            // When UI support is off, every presenter entry stored for the rule is
                            // loaded and removed.
                            List<EventPresenterBag> presenterBags = new List<EventPresenterBag>(new EventPresenterReader().GetByExpressionEvaluator(eeew.ID));
                            foreach (EventPresenterBag bag in presenterBags)
                            {
                                EventPresenterWriter epw = new EventPresenterWriter();
                                epw.LoadByID(bag.ID);
                                epw.Remove();
                                epw.Update();
                            }
                        }
                        m_nlog.Info("Rule has {0} warnings. Saving{1}", iWarnings.Count == 0 ? "no" : iWarnings.Count.ToString(), iWarnings.Count > 0 ? " anyway" : String.Empty);
                    }

                    // Commit also runs when errors or warnings stopped the save; in that case no
                    // update was issued inside this block.
                    autotrans.Commit();
                }
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException(string.Format("Could not save rule with ID = {0}", iEventRuleID), exc);
                m_View.ShowException(exc);
            }

            // Device disconnect and window close run outside the transaction, and only when a save
            // happened.
            try
            {
                if(bDoSave)
                {
                    // Picks the devices to disconnect. If the old or the new tag list is empty,
                    // that empty list is passed, and DisconnectDevices turns it into a disconnect
                    // by application ID. If both lists have tags, the result is the old tags
                    // missing from the new list plus all new tags. For example, old {1,2,3} and
                    // new {3,4} give {1,2}, then {1,2,3,4}.
                    if(tagIDs != null)
                    {
                        if(tagIDs.Count == 0)
                        {
                            DisconnectDevices(tagIDs, eeew.ApplicationID);
                        }
                        else if (eeew.TagIDs.Count == 0)
                        {
                            DisconnectDevices(eeew.TagIDs, eeew.ApplicationID);
                        }
                        else
                        {
                            tagIDs.RemoveAll(iTagID =>
                            {
                                return eeew.TagIDs.Contains(iTagID);
                            });

                            tagIDs.AddRange(eeew.TagIDs);
                            DisconnectDevices(tagIDs, eeew.ApplicationID);
                        }
                    }
                    else
                    {
                        // For a new rule, its own tags are disconnected, or the whole application
                        // when it has none.
                        DisconnectDevices(eeew.TagIDs, eeew.ApplicationID);
                    }
                    // Disables the buttons and then closes with true, in the same order as after a
                    // delete.
                    m_View.DisableButtons();
                    m_View.CloseWindow(true);
                }
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException(exc.GetType().ToString(), exc);
                m_nlog.Error("Could not change to ListRules View. Message = {0}", exc.Message);
                m_View.ShowException(exc);
            }
        }

        /// <summary>
        /// The server is asked to remove the rule. Devices are disconnected and schedulers
        /// refreshed only if that command did not throw. If it throws, the error is shown and the
        /// window stays open.
        /// </summary>
        private void View_OnDeleteRule(int iEventRuleID)
        {
            EventExpressionEvaluatorWriter eeew = new EventExpressionEvaluatorWriter();

            EventExpressionEvaluator eee = null;
            bool bRemoved = false;
            try
            {
                // An ID of 0 or less sends nothing, yet still reaches the close below.
                if (iEventRuleID > 0)
                {
                    m_nlog.Info("Deleting EventExpressionEvaluator ID = {0}", iEventRuleID);
                    eeew.LoadByID(iEventRuleID);
                    // The bag is taken before removal so that its tags and application ID are
                    // still known for the disconnect afterwards.
                    eee = eeew.ToBag();

                    WelmeRel.Online.Event.Command.RemoveEventRuleCmdBuilder cmd = new WelmeRel.Online.Event.Command.RemoveEventRuleCmdBuilder(iEventRuleID);
                    // Removal is sent to the server as a command over a trusted connection rather
                    // than done through the local writer.
                    WelmeRelClientTrust cl = new WelmeRelClientTrust();
                    cl.ConnectTrusted();
                    cl.CmdToServer(cmd);
                    cl.Disconnect();
                    bRemoved = true;
                    m_nlog.Info("Deleted EventExpressionEvaluator ID = {0}", iEventRuleID);
                }
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException(exc.GetType().ToString(), exc);
                m_nlog.Error("Could not delete rule with ID = {0}", iEventRuleID);
                m_View.ShowException(exc);
                return;
            }

            // eee stays null when no positive ID was given, so nothing is disconnected or
            // refreshed in that case.
            if (bRemoved && eee != null)
            {
                DisconnectDevices(eee.TagIDs, eee.ApplicationID);
                RefreshSchedulers();
            }

            m_View.DisableButtons();
            m_View.CloseWindow(true);

        }

        private void View_OnRefreshRule(object sender, EventArgs e)
        {
            // The current selections are copied before the caches are cleared, so relisting
            // reloads the choices and keeps what the user had ticked.
            List<int> tags = new List<int>(m_View.Tags);
            m_TagSource = null;
            m_View.ListRuleTags(TagSource, tags);

            List<int> roles = new List<int>(m_View.Roles);
            m_RoleSource = null;
            m_View.ListRuleRoles(RoleSource, roles);

            // Controls that the view reports as refreshable reload themselves after the tags and
            // roles.
            List<IRefreshableControl> iRefreshableControls = m_View.GetRefreshableControls();

            foreach (IRefreshableControl iRefreshableControl in iRefreshableControls)
            {
                iRefreshableControl.RefreshControl();
            }
        }

        private void View_OnRemoveExpression(int iEventRuleID, EventExpression expression, string strCustomID)
        {
            m_nlog.Info("Remove EventExpression {0} from EventExpressionEvaluator ID {1}", expression, iEventRuleID);
            // After an expression change, the notifier lists are rebuilt from a bag collected from
            // the view, so the notifier step reflects the edited expression list.
            m_View.RemoveExpression(expression, strCustomID);
            
            EventExpressionEvaluator tempCollectedBag = CollectRuleBagInView();
            m_View.ListNotifiers(tempCollectedBag.Notifiers, tempCollectedBag);
        }

        private void View_OnAddExpression(int iEventRuleID, int iExpressionTypeID)
        {
            if (iExpressionTypeID > 0)
            {
                // The type ID is matched against the cached plugin list. The first match's cached
                // instance is handed to the view and the loop stops. An ID of 0 or less, or an ID
                // with no match, changes nothing.
                foreach (KeyValuePair<EventExpression, LoadableType> ee in EventExpressionLoadablesSource)
                {
                    if (iExpressionTypeID == ee.Value.ID)
                    {
                        m_nlog.Info("Add EventExpression TypeID {0} to EventExpressionEvaluator ID {1}", iExpressionTypeID, iEventRuleID);
                        m_View.AddExpression(ee.Key);
                        List<EventExpression> lExpressions = new List<EventExpression>(m_View.Expressions);
                        
                        EventExpressionEvaluator tempCollectedBag = CollectRuleBagInView();
                        m_View.ListNotifiers(tempCollectedBag.Notifiers, tempCollectedBag);

                        break;
                    }
                }
            }
        }

        private void View_OnRemoveEndExpression(int iEventRuleID, EventExpression expression, string strCustomID)
        {
            m_nlog.Info("Remove EventExpression {0} from EventExpressionEvaluator ID {1} (EndExpression)", expression, iEventRuleID);
            m_View.RemoveEndExpression(expression, strCustomID);

            EventExpressionEvaluator tempCollectedBag = CollectRuleBagInView();
            m_View.ListNotifiers(tempCollectedBag.Notifiers, tempCollectedBag);
        }

        private void View_OnAddEndExpression(int iEventRuleID, int iExpressionTypeID)
        {
            if (iExpressionTypeID > 0)
            {
                // Same lookup as View_OnAddExpression, but the match goes into the end-expression
                // list.
                foreach (KeyValuePair<EventExpression, LoadableType> ee in EventExpressionLoadablesSource)
                {
                    if (iExpressionTypeID == ee.Value.ID)
                    {
                        m_nlog.Info("Add EventExpression TypeID {0} to EventExpressionEvaluator ID {1} (EndExpression)", iExpressionTypeID, iEventRuleID);
                        m_View.AddEndExpression(ee.Key);

                        EventExpressionEvaluator tempCollectedBag = CollectRuleBagInView();
                        m_View.ListNotifiers(tempCollectedBag.Notifiers, tempCollectedBag);

                        break;
                    }
                }
            }
        }

        private void View_OnExpressionDirty(object sender, EventArgs e)
        {
            // A dirty expression triggers the same notifier relisting as adds and removes do.
            EventExpressionEvaluator tempCollectedBag = CollectRuleBagInView();
            m_View.ListNotifiers(tempCollectedBag.Notifiers, tempCollectedBag);
        }

        private void View_OnRemoveNotifier(int iEventRuleID, Notifier notifier, string strCustomID)
        {
            m_nlog.Info("Remove Notifier {0} from EventExpressionEvaluator ID {1}", notifier, iEventRuleID);
            // Unlike expression changes, removing a notifier does not relist the notifiers.
            m_View.RemoveNotifier(notifier, strCustomID);
        }

        private void View_OnAddNotifier(int iEventRuleID, int iNotifierTypeID)
        {
            if (iNotifierTypeID > 0)
            {
                foreach (KeyValuePair<Notifier, LoadableType> ee in NotifierLoadablesSource)
                {
                    if (iNotifierTypeID == ee.Value.ID)
                    {
                        m_nlog.Info("Add Notifier TypeID {0} to EventExpressionEvaluator ID {1}", iNotifierTypeID, iEventRuleID);
                        
                        // The new notifier is added together with a bag of the view's current
                        // state, including the expressions chosen so far.
                        EventExpressionEvaluator tempCollectedBag = CollectRuleBagInView();
                        m_View.AddNotifier(ee.Key, tempCollectedBag);

                        break;
                    }
                }
            }
        }

        

        private void RefreshSchedulers()
        {
            // With a transaction on this thread, the refresh waits until that transaction
            // finishes. Without one, it runs at once as a success.
            Privitix.DAO.Transaction trans = Privitix.DAO.Transaction.GetThreadTransaction();
            if (trans != null)
            {
                // The handler is kept in a field so that it can be unsubscribed later; a second
                // registration before completion overwrites the field.
                m_transactionHandler = new Privitix.DAO.Transaction.TransactionDoneHandler(DoRefreshSchedulers);
                trans.TransactionDone += m_transactionHandler;
            }
            else
            {
                DoRefreshSchedulers(null, true);
            }
        }

        private void DoRefreshSchedulers(Transaction transaction, bool bSuccess)
        {
            try
            {
                // A failed transaction sends nothing, but the handler is still removed in finally.
                if (bSuccess)
                {
                    // Connects as the system user to the configured server address and port, and
                    // sends one command for the default scheduler.
                    WelmeRelClientCmd cl = new WelmeRelClientCmd(WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(), WelmeRel.Online.Configuration.ServerCapabilities.TcpNmeaPort());
                    cl.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                    cl.CmdToServer(new SchedulerCmdBuilder(SchedulerManager.DEFAULT_SCHEDULER_NAME));
                    cl.Disconnect();
                }
            }
            catch (Exception exc)
            {
                // Errors are only logged, because the save that triggered the refresh has already
                // finished.
                m_nlog.ErrorException(exc.GetType().ToString(), exc);
                m_nlog.Error("Could not refresh schedulers. Message = {0}", exc.Message);
            }
            finally
            {
                // Unsubscribing the stored delegate removes this callback, and clearing the field
                // lets the next RefreshSchedulers register anew.
                if (transaction != null && m_transactionHandler != null)
                    transaction.TransactionDone -= m_transactionHandler;
                m_transactionHandler = null;
            }
        }

        private void DisconnectDevices(List<int> TagIDs, int iApplicationID)
        {
            // Runs on a pool thread, so the caller goes on and closes the window without waiting;
            // failures are only logged. The list is read when the work item runs, not when it is
            // queued.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    m_nlog.Info("Start disconnecting devices thread");
                    DisconnectDeviceCmdBuilder cmd = null;

                    // An empty tag list switches to disconnecting by application ID, as happens
                    // for a rule saved with no tags.
                    if(TagIDs.Count > 0)
                    {
                        cmd = new DisconnectDeviceCmdBuilder(TagIDs.ToArray());
                    }
                    else
                    {
                        cmd = new DisconnectDeviceCmdBuilder(iApplicationID, DisconnectDeviceCmdBuilder.DisconnectType.ApplicationID);
                    }

                    WelmeRelClientCmd cl = new WelmeRelClientCmd(WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(), WelmeRel.Online.Configuration.ServerCapabilities.TcpNmeaPort());
                    cl.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                    cl.CmdToServer(cmd);
                    cl.Disconnect();
                    m_nlog.Info("End disconnecting device thread");
                }
                catch (Exception exc)
                {
                    m_nlog.ErrorException(exc.GetType().ToString(), exc);
                    m_nlog.Error("Could not disconnect devices when EventExpressionEvaluator was modified");
                }
            });
        }

        #endregion // View Event Methods

        #region Model Methods

        protected virtual EventExpressionEvaluatorWriter GetEventRule(int iEventRuleID)
        {
            // Loads only on first use with a positive ID. After that, the cached rule is returned
            // whatever ID is passed. With no cache and an ID of 0 or less, the result is null.
            if (m_RuleInView == null && iEventRuleID > 0)
            {
                m_RuleInView = new EventExpressionEvaluatorWriter();
                m_RuleInView.LoadByID(iEventRuleID);
            }
            return m_RuleInView;
        }

        protected virtual EventExpressionEvaluator CollectRuleBagInView()
        {
            // Builds a throwaway bag with ID 0 and DateTime.MinValue from the view's current
            // state; in this class it only feeds notifier listing and adding. The lists are
            // copied, so later view edits do not change the bag's lists.
            return new EventExpressionEvaluator(0, 
                new List<EventExpression>(m_View.Expressions), 
                m_View.UserMatchMethod,
                new List<int>(m_View.Tags),
                m_View.Name,
                m_View.Description,
                m_View.SupportUI,
                m_View.AutoClose,
                m_View.ExpressionOperatorMatchAll ? BooleanOperator.AND : BooleanOperator.OR,
                new List<Notifier>(m_View.Notifiers),
                GetEvaluatorConditions(m_View),
                m_View.EndExpressionOperatorMatchAll ? BooleanOperator.AND : BooleanOperator.OR,
                m_View.ApplicationContext.Application.ID,
                m_View.FinishOnPreCondition,
                DateTime.MinValue,
                m_View.Disabled);
        }

        private List<EvaluatorCondition> GetEvaluatorConditions(IEventRuleWindowView view)
        {
            // Pre-conditions come first, then post-conditions, in the single combined list that
            // the bag constructor takes.
            List<EvaluatorCondition> allConditions = new List<EvaluatorCondition>();
            foreach (EvaluatorPreCondition pre in view.PreConditions)
            {
                allConditions.Add(pre);
            }
            foreach (EvaluatorPostCondition post in view.PostConditions)
            {
                allConditions.Add(post);
            }

            return allConditions;
        }

        private void m_updateRoles(EventExpressionEvaluatorRepresentation eeer)
        {
            // The privilege named here grants role access to event rules, and an access
            // restriction ties it to one rule's ID.
            Privilege rolePrivilege = m_RoleManager.GetPrivilegeByName("_UseRoleBasedEventRule");
            List<int> RolesInView = new List<int>(m_View.Roles);

            // Only Normal roles of the rule's application are touched, the same kind that
            // RoleSource offers.
            foreach (RoleTag role in RoleTagStore.GetInstance().Get(eeer.Evaluator.ApplicationID))
            {
                if (role.Kind == RoleTagKind.Normal)
                {
                    // A selected role with no restriction for this rule gets the privilege and the
                    // restriction added. An unselected role that has both the privilege and the
                    // restriction loses only the restriction, and the privilege stays. Every other
                    // case is left as it is.
                    if (RolesInView.Contains(role.ID) && !role.ContainsAccessRestriction("_UseRoleBasedEventRule", eeer.ID))
                    {
                        RoleTagWriter rtw = new RoleTagWriter();
                        rtw.LoadByID(role.ID);
                        rtw.AddPrivilege(rolePrivilege);
                        rtw.AddAccessRestriction(rolePrivilege, eeer);
                        rtw.Update();
                    }
                    else if (!RolesInView.Contains(role.ID) && role.Privileges.Contains(rolePrivilege) && role.ContainsAccessRestriction("_UseRoleBasedEventRule", eeer.ID))
                    {
                        RoleTagWriter rtw = new RoleTagWriter();
                        rtw.LoadByID(role.ID);
                        rtw.RemoveAccessRestriction(rolePrivilege, eeer);
                        rtw.Update();
                    }
                }
            }
        }

        private IEnumerable<int> m_getRuleRoles(int iEventRuleID)
        {
            Privilege rolePrivilege = m_RoleManager.GetPrivilegeByName("_UseRoleBasedEventRule");
            // Lazy iterator: the manager is queried only when the caller enumerates, which here
            // happens when View_OnRuleSelected copies the result into a list.
            foreach (RoleTag role in m_RoleManager.GetRolesWithAccess(rolePrivilege, iEventRuleID))
            {
                yield return role.ID;
            }
        }

        protected virtual EventExpressionEvaluatorWriter PopulateRuleFromView(EventExpressionEvaluatorWriter rule, bool bIsSaving)
        {
            // Scalar fields are overwritten from the view. Tags are cleared and refilled, so the
            // rule ends with exactly the view's tag IDs, in view order.
            rule.Name = m_View.Name;
            rule.Description = m_View.Description;
            rule.SupportUI = m_View.SupportUI;
            rule.Disabled = m_View.Disabled;
            rule.AutoClose = m_View.AutoClose;
            rule.FinishOnPreCondition = m_View.FinishOnPreCondition;
            rule.UserMatchMethod = m_View.UserMatchMethod;
            rule.ApplicationID = m_View.ApplicationContext.Application.ID;
            rule.EvaluationOperator = m_View.ExpressionOperatorMatchAll ? BooleanOperator.AND : BooleanOperator.OR;
            rule.EndEvaluationOperator = m_View.EndExpressionOperatorMatchAll ? BooleanOperator.AND : BooleanOperator.OR;
            rule.TagIDs.Clear();
                        
            foreach (int iTagID in m_View.Tags)
            {
                rule.TagIDs.Add(iTagID);
            }

            // The view's expressions are copied once, so the membership checks below run against a
            // stable list.
            List<EventExpression> GuiExpressions = new List<EventExpression>(m_View.Expressions);
            // Add all expressions that were added by GUI
            bool bScriptExpHasBeenSeen = false;
            foreach (EventExpression expression in GuiExpressions)
            {
                // Script checks run only when saving; validation builds pass bIsSaving false and
                // skip them.
                if (bIsSaving)
                {
                    ScriptExpression scriptExp = expression as ScriptExpression;
                    if(scriptExp != null)
                    {
                        if (bScriptExpHasBeenSeen)
                        {
                            // For example, two script expressions in the view make the second one
                            // throw here, and the save's catch shows this message.
                            throw new Exception("Event rule cannot contain more than one script expression.");
                        }
                        
                        try
                        {
                            scriptExp.Validate(rule.ApplicationID);
                        }
                        catch
                        {
                            // Any failure from the script's own validation is replaced by this
                            // generic message, and the inner exception is not kept.
                            throw new Exception("Error in Script Expression.");
                        }
                        bScriptExpHasBeenSeen = true;
                    }
                }
                // Contains relies on the expressions' equality, so an expression the rule already
                // holds keeps its stored instance and only new ones are appended. Adding before
                // RemoveAll means the remove pass drops only those missing from the view.
                if (!rule.Expressions.Contains(expression))
                {
                    rule.Expressions.Add(expression);
                }
            }
            // Remove those that the the user has removed by GUI
            rule.Expressions.RemoveAll(exp =>
            {
                // Keeps a stored expression only if an equal one is still in the view's copy.
                return !GuiExpressions.Contains(exp);
            });

            // Update notifiers. Notifiers which support UI are ALWAYS overwritten.
            List<Notifier> _GuiNotifiers = new List<Notifier>(m_View.Notifiers);

            // Find notifiers to remove
            List<Notifier> _NotifiersToRemove = new List<Notifier>();            
            // A stored notifier is dropped only when it supports UI and the view has no equal
            // notifier in the same group; notifiers without UI support always stay. For example, a
            // stored UI notifier in group 1 whose equal view notifier is in group 2 is removed
            // here, and the view's one is added below.
            foreach (Notifier _OldNotifier in rule.Notifiers)
            {
                Notifier _FoundGuiInstance = _GuiNotifiers.Find(_FindNotifier => _FindNotifier.Equals(_OldNotifier));
                bool _IsInUI = _FoundGuiInstance != null ? _FoundGuiInstance.NotifierGroup == _OldNotifier.NotifierGroup : false;
                if (_OldNotifier.SupportUI && !_IsInUI)
                {
                    _NotifiersToRemove.Add(_OldNotifier);
                }
            }

            // Remove notifiers
            foreach (Notifier _Notifier in _NotifiersToRemove)
            {
                // Removal runs in its own loop over the collected list, after the scan of
                // rule.Notifiers has finished.
                rule.Notifiers.Remove(_Notifier);
            } // foreach

            // Find and add new notifier instances
            foreach (Notifier _GuiNotifier in _GuiNotifiers)
            {
                // A snapshot copy is searched because the loop adds to rule.Notifiers. A view
                // notifier is added when the rule has no equal notifier in the same group.
                Notifier _FoundOldInstance = new List<Notifier>(rule.Notifiers).Find(_FindNotifier => _FindNotifier.Equals(_GuiNotifier));
                bool _IsInRule = _FoundOldInstance != null ? _FoundOldInstance.NotifierGroup == _GuiNotifier.NotifierGroup : false;
                if (!_IsInRule)
                {
                    // Add it!
                    rule.Notifiers.Add(_GuiNotifier);
                } // if
            } // foreach

            // Update the preconditions
            List<EvaluatorPreCondition> GuiPreConditions = new List<EvaluatorPreCondition>(m_View.PreConditions);

            // Pre-conditions are synced by equality: stored ones missing from the view are
            // removed, then view ones not yet stored are added, so the rule ends up holding the
            // view's set.
            List<EvaluatorPreCondition> preCondsToRemove = new List<EvaluatorPreCondition>();
            foreach (EvaluatorPreCondition preCond in rule.PreConditions)
            {
                if (!GuiPreConditions.Contains(preCond))
                {
                    preCondsToRemove.Add(preCond);
                }
            }
            foreach (EvaluatorPreCondition preCond in preCondsToRemove)
            {
                rule.PreConditions.Remove(preCond);
            }

            foreach (EvaluatorPreCondition preCond in GuiPreConditions)
            {
                if (!rule.PreConditions.Contains(preCond))
                {
                    rule.PreConditions.Add(preCond);
                }
            }

            // Update the postconditions
            List<EvaluatorPostCondition> GuiPostConditions = new List<EvaluatorPostCondition>(m_View.PostConditions);

            // Same two-pass sync as the pre-conditions, applied to post-conditions.
            List<EvaluatorPostCondition> postCondsToRemove = new List<EvaluatorPostCondition>();
            foreach (EvaluatorPostCondition postCond in rule.PostConditions)
            {
                if (!GuiPostConditions.Contains(postCond))
                {
                    postCondsToRemove.Add(postCond);
                }
            }
            foreach (EvaluatorPostCondition postCond in postCondsToRemove)
            {
                rule.PostConditions.Remove(postCond);
            }

            foreach (EvaluatorPostCondition postCond in GuiPostConditions)
            {
                if (!rule.PostConditions.Contains(postCond))
                {
                    rule.PostConditions.Add(postCond);
                }
            }

            // Return updated rule
            return rule;
        }

        #endregion // Model Methods

        #endregion // Private Methods

        #region Private Properties

        /// <summary>
        /// Lazily built list of the loadable expression plugins, each paired with its type. The
        /// type's ID is what the view sends when an expression is added.
        /// </summary>
        protected List<KeyValuePair<EventExpression, LoadableType>> EventExpressionLoadablesSource
        {
            get
            {
                if (m_ListExpressionLoadableSource == null)
                {
                    TypeCollection tc = new TypeCollection();
                    tc.LoadByBaseType(typeof(WelmeRel.Online.Event.EventExpression));

                    m_ListExpressionLoadableSource = new List<KeyValuePair<EventExpression, LoadableType>>();

                    for (int i = 0; i < tc.Count; i++)
                    {
                        LoadableType type = (LoadableType)tc[i];

                        if(type.TypeName == typeof(WelmeRel.Online.Event.DerivateMessageExpression).FullName)
                        {
                            //This expression is here for backwards compatibility
                            //It should not be displayed as option.
                            continue;
                        }

                        try
                        {
                            EventExpression loaded = (EventExpression)TypeManager.Load(type, true);
                            m_ListExpressionLoadableSource.Add(new KeyValuePair<EventExpression, LoadableType>(loaded, type));
                        }
                        catch (Exception)
                        {
                            // A plugin that fails to load is logged and left out, so the list can
                            // be shorter than the type collection.
                            m_nlog.Warn("Could not load EventExpression plugin of type: {0}", type);
                        }
                    }
                }

                return m_ListExpressionLoadableSource;
            }
        }

        /// <summary>
        /// Built the same way as the expression list: load failures are skipped with a warning.
        /// </summary>
        protected List<KeyValuePair<Notifier, LoadableType>> NotifierLoadablesSource
        {
            get
            {
                if (m_ListNotifierLoadableSource == null)
                {
                    TypeCollection tc = new TypeCollection();
                    tc.LoadByBaseType(typeof(WelmeRel.Online.Notification.Notifier));

                    m_ListNotifierLoadableSource = new List<KeyValuePair<Notifier, LoadableType>>();

                    for (int i = 0; i < tc.Count; i++)
                    {
                        LoadableType type = (LoadableType)tc[i];
                        try
                        {
                            Notifier loaded = (Notifier)TypeManager.Load(type, false);
                            m_ListNotifierLoadableSource.Add(new KeyValuePair<Notifier, LoadableType>(loaded, type));
                        }
                        catch (Exception)
                        {
                            m_nlog.Warn("Could not load Notifier plugin of type: {0}", type);
                        }
                    }
                }
                return m_ListNotifierLoadableSource;
            }
        }

        /// <summary>
        /// Loads every condition type and keeps those that are pre-conditions; unlike the
        /// expression and notifier lists, load exceptions are not caught here.
        /// </summary>
        protected List<KeyValuePair<EvaluatorPreCondition, LoadableType>> PreConditionLoadablesSource
        {
            get
            {
                if (m_ListEvaluatorPreConditionLoadableSource == null)
                {
                    TypeCollection tc = new TypeCollection();
                    tc.LoadByBaseType(typeof(WelmeRel.Online.Event.EvaluatorCondition));

                    m_ListEvaluatorPreConditionLoadableSource = new List<KeyValuePair<EvaluatorPreCondition, LoadableType>>();

                    for (int i = 0; i < tc.Count; i++)
                    {
                        LoadableType type = (LoadableType)tc[i];

                        EvaluatorCondition evCond = (EvaluatorCondition)TypeManager.Load(type, false);
                        if (evCond is EvaluatorPreCondition)
                        {
                            m_ListEvaluatorPreConditionLoadableSource.Add(new KeyValuePair<EvaluatorPreCondition, LoadableType>((evCond as EvaluatorPreCondition), type));
                        }
                    }
                }

                return m_ListEvaluatorPreConditionLoadableSource;
            }
        }

        /// <summary>
        /// Same filter over the same condition types, keeping those that are post-conditions.
        /// </summary>
        protected List<KeyValuePair<EvaluatorPostCondition, LoadableType>> PostConditionLoadablesSource
        {
            get
            {
                if (m_ListEvaluatorPostConditionLoadableSource == null)
                {
                    TypeCollection tc = new TypeCollection();
                    tc.LoadByBaseType(typeof(WelmeRel.Online.Event.EvaluatorCondition));

                    m_ListEvaluatorPostConditionLoadableSource = new List<KeyValuePair<EvaluatorPostCondition, LoadableType>>();

                    for (int i = 0; i < tc.Count; i++)
                    {
                        LoadableType type = (LoadableType)tc[i];

                        EvaluatorCondition evCond = (EvaluatorCondition)TypeManager.Load(type, false);
                        if (evCond is EvaluatorPostCondition)
                        {
                            m_ListEvaluatorPostConditionLoadableSource.Add(new KeyValuePair<EvaluatorPostCondition, LoadableType>((evCond as EvaluatorPostCondition), type));
                        }
                    }
                }

                return m_ListEvaluatorPostConditionLoadableSource;
            }
        }

        /// <summary>
        /// Tags of the view's application, read once and cached until a refresh clears the field.
        /// </summary>
        protected virtual IEnumerable<UserTag> TagSource
        {
            get
            {
                if (m_TagSource == null)
                {
                    UserTagReader utr = new UserTagReader();
                    m_TagSource = utr.GetByApplication(m_View.ApplicationContext.Application.ID);
                }

                return m_TagSource;
            }
        }

        /// <summary>
        /// Only Normal roles are offered, the same kind that m_updateRoles changes.
        /// </summary>
        protected virtual IEnumerable<RoleTag> RoleSource
        {
            get
            {
                if (m_RoleSource == null)
                {
                    List<RoleTag> l = new List<RoleTag>();
                    foreach (RoleTag role in m_RoleManager.GetRoles())
                    {
                        if (role.Kind == Privitix.Directory.Security.RoleTagKind.Normal)
                        {
                            l.Add(role);
                        }
                    }
                    m_RoleSource = l;
                }
                return m_RoleSource;
            }
        }
        #endregion // Private Properties
    }
}
