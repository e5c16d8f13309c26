/*
 * Drives a rule editor with two modes: a grid listing event rules, and a multi-step accordion for
 * creating or editing one rule. An EventRuleSetupPresenter is built with this control as its view.
 * The presenter fills the view through the List… methods and property setters, and user actions
 * leave as events such as OnSaveRule or OnAddExpression. Pre-conditions, post-conditions,
 * expressions, end expressions and notifiers are plugin user controls, each loaded from a virtual
 * path and wrapped in a row Panel inside its own panel. Each plugin's control ID holds its
 * database ID and path. SaveViewState stores these IDs, CreateChildControls uses them to rebuild
 * the plugins on postback, and m_GetDatabaseID reads the database ID back when values are
 * collected.
 */
using static Privitix.Localization.Language;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privitix.Validation;
using Privitix.Web.UI;
using WelmeRel.Online.Event;
using WelmeRel.Online.Notification;
using WelmeRel.Presentation;
using NLog;
using Privitix.Directory;
using WelmeRel.Online.Notification.Channel;
using WelmeRel.WebControls.Notifiers;
using Privitix.Reflection;
using WelmeRel.WebControls.EvaluatorConditions;
using WelmeRel.WebControls.EventExpressions;
using Privitix;
using Privitix.Text;

namespace WelmeRel.WebControls
{
    public class EventRuleSetupControl : UserControlBase, IEventRuleSetupView
    {
        /// <summary>
        /// Logger for plugin load failures, a missing tag checkbox and exceptions passed to
        /// ShowException.
        /// </summary>
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        #region Events

        /// <summary>
        /// Raised with SelectedEventRuleID when a grid row is selected.
        /// </summary>
        public event EventRuleEventHandler OnRuleSelected;

        /// <summary>
        /// Raised by Accordion_Next after validation. When the handler sets the out flag to true,
        /// it has handled navigation itself, and the default move to the next step and the Save
        /// update are skipped.
        /// </summary>
        public event StepChangedEventHandler OnStepChange;

        /// <summary>
        /// Returns the validation errors for the accordion step with the given index.
        /// Accordion_Next calls it for one step and CheckValid for every step.
        /// </summary>
        public event ValidationEventHandler OnValidateStep;

        public event EventHandler OnNewRule;

        /// <summary>
        /// Raised by ButtonSave_Clicked with the selected rule ID by reference, plus a flag that is
        /// true only when the save-despite-warnings button was pressed.
        /// </summary>
        public event EventRuleSaveEventHandler OnSaveRule;

        public event EventRuleEventHandler OnCancelRule;

        public event EventRuleEventHandler OnDeleteRule;

        /// <summary>
        /// Remove events carry three values: the rule ID, an expression rebuilt from the row's
        /// plugin, and that plugin's control ID. RemoveExpression or RemoveEndExpression later uses
        /// the control ID to find the row.
        /// </summary>
        public event RemoveExpressionHandler OnRemoveExpression;

        /// <summary>
        /// Add events carry the rule ID and the LoadableType ID chosen in the matching drop-down
        /// list.
        /// </summary>
        public event AddExpressionHandler OnAddExpression;

        public event RemoveExpressionHandler OnRemoveEndExpression;

        public event AddExpressionHandler OnAddEndExpression;

        /// <summary>
        /// Carries the rule ID and the LoadableType ID chosen in DropDownListNotifierTypes.
        /// </summary>
        public event AddNotifierHandler OnAddNotifier;

        public event RemoveNotifierHandler OnRemoveNotifier;

        /// <summary>
        /// Forwarded from the OnIsDirty event of each expression plugin wired in
        /// m_AppendExpression.
        /// </summary>
        public event EventHandler OnExpressionDirty;

        #endregion Events

        /// <summary>
        /// Recreated on every visible Page_Load. The Presenter property creates one lazily while it
        /// is still null.
        /// </summary>
        private EventRuleSetupPresenter m_presenter;

        #region ControlFields

        /// <summary>
        /// SetMode shows this in ListRules mode and shows PlaceHolderEditRule in the two edit
        /// modes.
        /// </summary>
        protected PlaceHolder PlaceHolderListRules;
        protected GridView GridViewRules;
        protected Button ButtonAddNew;

        protected PlaceHolder PlaceHolderEditRule;

        #region Accordion

        /// <summary>
        /// Multi-step editor. Its items are indexed from 0 to Count-1, and the accordion command
        /// arguments parse to those indexes.
        /// </summary>
        protected AccordionWizard Accordion;

        #region Step1

        protected AccordionItem Step1;

        protected TextBox TextBoxRuleName;
        protected TextBox TextBoxRuleDescription;
        protected RadioButton RadioButtonOfflineAndRealTime;
        protected RadioButton RadioButtonOffline;
        protected Button ButtonStep1Next;

        #endregion Step1

        #region Step 2

        protected AccordionItem Step2;

        protected Repeater RepeaterTags;
        protected Button ButtonStep2Prev;
        protected Button ButtonStep2Next;

        #endregion Step 2

        #region Step 3

        protected AccordionItem Step3;

        /// <summary>
        /// Holds one row Panel per pre-condition plugin, built by m_AppendPreCondition.
        /// </summary>
        protected Panel PanelPreConditions;
        protected CheckBox CheckBoxFinishOnPreCond;

        protected Button Button1;
        protected Button Button2;

        #endregion Step 3

        #region Step 4

        protected AccordionItem Step4;

        protected Panel PanelExpressions;
        /// <summary>
        /// Type chooser for main expressions. It is visible only while the panel has no rows, or
        /// after a row's Add command.
        /// </summary>
        protected DropDownList DropDownListExpressionTypes;
        protected PlaceHolder PlaceHolderBooleanOperator;
        protected RadioButton RadioButtonOr;
        protected RadioButton RadioButtonAnd;
        protected HtmlImage imgAdvClose;
        protected HtmlImage imgAdvOpen;
        protected HtmlGenericControl PanelExpressionsAdvanced;
        protected Panel PanelEndExpressions;
        protected DropDownList DropDownListEndExpressionTypes;
        protected PlaceHolder PlaceHolderEndBooleanOperator;
        protected RadioButton RadioButtonEndOr;
        protected RadioButton RadioButtonEndAnd;

        protected Panel PanelPostConditions;
        protected Button ButtonStep3Prev;
        protected Button ButtonStep3Next;
        #endregion Step 4

        #region Step 5

        protected AccordionItem Step5;
        /// <summary>
        /// Holds one row Panel per notifier plugin. Its Controls.Count is the row count used for
        /// visibility and row styles.
        /// </summary>
        protected Panel PanelNotifiers;
        protected DropDownList DropDownListNotifierTypes;

        protected Button ButtonStep4Prev;
        protected Button ButtonStep4Next;
        #endregion Step 5


        #region StepFinish

        protected PlaceHolder PlaceHolderFinish;

        protected Button ButtonSave;
        protected Button ButtonCancel;

        #endregion StepFinish


        #region StepDelete
        /// <summary>
        /// SetMode hides this for new rules and shows it when editing.
        /// </summary>
        protected PlaceHolder PlaceHolderDelete;

        protected Button ButtonDelete;
        #endregion
        #endregion Accordion

        /// <summary>
        /// Shows the message from ShowException. Page_Load clears it on each visible request.
        /// </summary>
        protected Label LabelUnhandledError;

        #region SaveWithError
        /// <summary>
        /// Dialogue shown by ShowSaveWithErrorsDialogue and ShowSaveWithWarningsDialogue. Its
        /// ButtonSaveIgnoreWarnings reuses ButtonSave_Clicked with the override flag set.
        /// </summary>
        protected HtmlGenericControl DivSaveWithErrorsDialogue;
        protected Label LabelSaveWithWarningTitle;
        protected Button ButtonSaveIgnoreWarnings;
        protected Button ButtonCloseWarningDialouge;
        #endregion


        #endregion ControlFields

        /// <summary>
        /// Does nothing while hidden, so a hidden control gets no presenter here and does not run
        /// the base load.
        /// </summary>
        protected override void Page_Load(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                // Replaces any presenter the Presenter property created earlier in this request.
                m_presenter = new EventRuleSetupPresenter(this);
                base.Page_Load(sender, e);
                // Clears any message ShowException left in an earlier request, since the label's
                // text otherwise persists through view state.
                LabelUnhandledError.Text = string.Empty;
            }
        }

        #region IEventRuleSetupView Members
        /// <summary>
        /// Inits the control.
        /// </summary>
        public void InitControl()
        {
            // Goes through the Presenter property, so it also works when Page_Load skipped
            // presenter creation because the control was hidden.
            this.Presenter.Init();
        }

        /// <summary>
        /// Gets the presenter.
        /// </summary>
        /// <value>The presenter.</value>
        public virtual EventRuleSetupPresenter Presenter
        {
            get
            {
                // Lazy creation covers calls that arrive before Page_Load, or while the control is
                // hidden.
                if (m_presenter == null)
                {
                    m_presenter = new EventRuleSetupPresenter(this);
                }
                return m_presenter;
            }
        }

        /// <summary>
        /// Translates this instance.
        /// </summary>
        public virtual void Translate()
        {
              // Button captions come from the server language resources. Other captions are set in
              // SetMode and in the append helpers.
              ButtonAddNew.Text = (string)Lang.Server["CC_RULES_BUTTON_ADDNEW"];
              ButtonSave.Text = (string)Lang.Server["CC_RULE_EDIT_BUTTON_SAVE"];
              ButtonCancel.Text = (string)Lang.Server["CC_RULE_EDIT_BUTTON_CANCEL"];
              ButtonDelete.Text = (string)Lang.Server["CC_RULE_EDIT_BUTTON_CONFIRM_DELETE_YES"];
              ButtonSaveIgnoreWarnings.Text = (string)Lang.Server["CC_RULE_BUTTON_SAVE_WITH_WARNINGS"];
              ButtonCloseWarningDialouge.Text = (string)Lang.Server["CC_RULE_BUTTON_CLOSE_WARNING_DIALOUGE"];
        }

        #endregion IEventRuleSetupView Members

        #region Accordion Event Handling
        
        protected void Accordion_ItemExpand(object sender, CommandEventArgs e)
        {
            // CommandArgument holds the item index as text, e.g. "2" selects the third item.
            int shownIndex = int.Parse(e.CommandArgument.ToString());
            AccordionItem item = Accordion.Items[shownIndex];

            Accordion.ExpandItem(item);
        }

        protected void Accordion_ItemCollapse(object sender, CommandEventArgs e)
        {
            int shownIndex = int.Parse(e.CommandArgument.ToString());
            AccordionItem item = Accordion.Items[shownIndex];
            Accordion.CollapseItem(item);
        }




        protected void Accordion_Previous(object sender, CommandEventArgs e)
        {
            // Going back always disables saving, so Save is enabled again only by another Next on
            // the last step without errors.
            ButtonSave.Enabled = false;
            int hiddenIndex = int.Parse(e.CommandArgument.ToString());
            // At index 0 there is no previous item, so nothing moves.
            if ((hiddenIndex - 1) != -1)
            {
                AccordionItem item = Accordion.Items[hiddenIndex - 1];
                Accordion.MoveTo(item);
            }
        }

        protected void Accordion_Next(object sender, CommandEventArgs e)
        {
            // An OnStepChange handler sets bGoToStep. When it is true, the handler has taken over,
            // and neither the default move nor the Save update happens.
            bool bGoToStep = false;
            int hiddenIndex = int.Parse(e.CommandArgument.ToString());
            AccordionItem item = Accordion.Items[hiddenIndex];
            bool bError = false;
            // With no validator attached, bError stays false and the step always counts as valid.
            if (OnValidateStep != null)
            {
                IEnumerable<ValidationError> errors = OnValidateStep(hiddenIndex);
                // Old messages on the item are replaced by the ones from this validation.
                item.ClearErrors();
                foreach (ValidationError error in errors)
                {
                    // Messages are stored localized for display. Only Error severity blocks moving
                    // on, so warnings are shown but the user can still continue.
                    item.AddError(new ValidationError(error.ToString(ApplicationContext.Locale.Lang, this.LanguageModuleName), error.Severity));
                    if (!bError)
                    {
                        if (error.Severity == Severity.Error)
                        {
                            bError = true;
                        }
                    }
                }
            }

            if (OnStepChange != null)
            {
                OnStepChange(hiddenIndex, out bGoToStep);
            }

            if (!bGoToStep)
            {
                // Example with five items: Next on index 1 without errors moves to index 2. Next
                // on index 4, the last one, stays put and enables Save. Any Error-level message
                // keeps the current item and disables Save.
                if (hiddenIndex + 1 != Accordion.Items.Count && !bError)
                {
                    AccordionItem nextItem = Accordion.Items[hiddenIndex + 1];
                    Accordion.MoveTo(nextItem);
                }
                else
                {
                    ButtonSave.Enabled = !bError;
                }
            }
        }

        #endregion


        public int SelectedEventRuleID
        {
            get
            {
                // Zero when no row is selected, e.g. after SetMode("ListRules") sets SelectedIndex
                // to -1, so a new rule is handled with ID 0.
                int selectedID = 0;
                if (GridViewRules.SelectedDataKey != null)
                {
                    selectedID = Convert.ToInt32(GridViewRules.SelectedDataKey.Value);
                }
                return selectedID;
            }
        }

        public void ListEventRules(Dictionary<EventExpressionEvaluator, IEnumerable<ValidationError>> rules)
        {
            // Each row's error control is filled from the dictionary entry for that row's rule.
            // This handler is added to RowDataBound on every call of this method.
            GridViewRules.RowDataBound += delegate(object sender, GridViewRowEventArgs e)
                {
                    if (e.Row.RowType == DataControlRowType.DataRow)
                    {
                        if (e.Row.DataItem is EventExpressionEvaluator)
                        {
                            EventExpressionEvaluator CurrRule = e.Row.DataItem as EventExpressionEvaluator;
                            ErrorControl errorControl = e.Row.FindControl("RuleErrorControl") as ErrorControl;
                            if (CurrRule != null && errorControl != null)
                            {
                                errorControl.ClearErrors();
                                // Indexes the same dictionary whose Keys are bound below, so every
                                // bound rule has an entry.
                                foreach (ValidationError error in rules[CurrRule])
                                {
                                    errorControl.AddError(new ValidationError(
                                        error.ToString(this.ApplicationContext.Locale.Lang, this.LanguageModuleName), error.Severity));
                                }
                            }
                        }
                    }
                };
            // Binding the keys raises RowDataBound once per row, which runs the handler above.
            GridViewRules.DataSource = rules.Keys;
            GridViewRules.DataBind();
        }

        #region Tab General

        public string Name
        {
            get
            {
                return TextBoxRuleName.Text;
            }
            set
            {
                TextBoxRuleName.Text = value;
            }
        }

        public string Description
        {
            get
            {
                return TextBoxRuleDescription.Text;
            }
            set
            {
                TextBoxRuleDescription.Text = value;
            }
        }

        /// <summary>
        /// The setter keeps the two radio buttons exclusive. The getter checks only the
        /// offline-only one.
        /// </summary>
        public bool OfflineOnly
        {
            get
            {
                return RadioButtonOffline.Checked;
            }
            set
            {
                RadioButtonOffline.Checked = value;
                RadioButtonOfflineAndRealTime.Checked = !value;
            }
        }

        /// <summary>
        /// Bound to the checkbox whose caption SetMode sets from CC_RULE_FINISHONPRECOND.
        /// </summary>
        public bool FinishOnPreCondition
        {
            get
            {
                return CheckBoxFinishOnPreCond.Checked;
            }
            set
            {
                CheckBoxFinishOnPreCond.Checked = value;
            }
        }

        /// <summary>
        /// Pairs each tag with whether its ID is in selected. For example, tags 1, 2 and 3 with
        /// selected {2} bind as (1,false), (2,true), (3,false).
        /// </summary>
        public void ListRuleTags(IEnumerable<UserTag> tags, List<int> selected)
        {
            List<KeyValuePair<UserTag, bool>> allTags = new List<KeyValuePair<UserTag, bool>>();
            foreach (UserTag tag in tags)
            {
                allTags.Add(new KeyValuePair<UserTag, bool>(tag, selected.Contains(tag.ID)));
            }

            RepeaterTags.DataSource = allTags;
            RepeaterTags.DataBind();
        }
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }
        /// <summary>
        /// Runs for each repeater item. Only data and alternating items have a checkbox, so header
        /// and footer items are skipped.
        /// </summary>
        protected void RepeaterTags_DataBinding(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                CheckBox cb = e.Item.FindControl("CheckBoxTag") as CheckBox;
                if (cb != null)
                {
                    bool bDisable = false;
                    KeyValuePair<UserTag, bool> TagItem = (KeyValuePair<UserTag, bool>)(e.Item.DataItem);
                    ErrorControl tempErrorCtrl = e.Item.FindControl("ErrorControlNoUserInTag") as ErrorControl;
                    // A tag with no users gets a warning message and the TextWarning class. Its
                    // checkbox keeps its checked state and stays usable: bDisable only changes the
                    // style.
                    if (tempErrorCtrl != null && TagItem.Key.UsersIDs.Count == 0)
                    {
                        bDisable = true;
                        ValidationError err = new ValidationError(WebContext.Locale.Lang[this.LanguageModuleName].Server["TAG_HAS_NO_USERS"], Severity.Warn);
                        tempErrorCtrl.AddError(err);
                    }
                    cb.Checked = TagItem.Value;
                    cb.Text = TagItem.Key.Name;
                    if (bDisable)
                    {

                        cb.CssClass = "TextWarning";
                    }
                    // The tag ID is kept in a value attribute, which the Tags property parses back
                    // when reading the selection.
                    cb.Attributes.Add("value", TagItem.Key.ID.ToString());
                }
                else
                {
                    m_nlog.Warn("Could not find Tag CheckBox in repeater RepeaterTags");
                }
            }
        }

        /// <summary>
        /// Lazy: each enumeration walks the repeater's controls and parses the value attribute of
        /// every checked box into a tag ID.
        /// </summary>
        public IEnumerable<int> Tags
        {
            get
            {
                foreach (CheckBox cb in this.m_FindControls<CheckBox>(RepeaterTags))
                {
                    if (cb.Checked)
                    {
                        yield return int.Parse(cb.Attributes["value"]);
                    }
                }
            }
        }
        #endregion Tab General

        #region PreCondition

        /// <summary>
        /// Rebuilds the pre-condition panel from scratch. A plugin that does not load as a
        /// UserControlBase, or does not implement IEvaluatorPreConditionControl, is skipped.
        /// </summary>
        public void ListPreConditions(IEnumerable<EvaluatorPreCondition> enumerablePreConditions)
        {
            PanelPreConditions.Controls.Clear();
            foreach (EvaluatorPreCondition preCondition in enumerablePreConditions)
            {
                string path = this.ResolveUrl(preCondition.VirtualASCXFilePath);
                Privitix.Web.UI.UserControlBase preConditionCtrl = this.m_LoadControlPlugin(path);
                if (preConditionCtrl is IEvaluatorPreConditionControl)
                {
                    // The ID layout is databaseID_path_guid, e.g. "7_<path>.ascx_<guid>".
                    // m_GetDatabaseID reads the part before the first underscore, and
                    // CreateChildControls reads the path back out on postback.
                    string ID = string.Format("{0}_{1}_{2}", preCondition.ID, path, Guid.NewGuid().ToString());
                    // The row is appended before the ID is set and before the plugin is filled
                    // from the pre-condition.
                    this.m_AppendPreCondition(preConditionCtrl, ID);
                    preConditionCtrl.ID = ID;
                    (preConditionCtrl as IEvaluatorPreConditionControl).FromEvaluatorPreCondition(preCondition);
                }
            }

        }

        /// <summary>
        /// Lazy. Each plugin builds its pre-condition using the database ID parsed from its control
        /// ID, or 0 when that cannot be parsed.
        /// </summary>
        public IEnumerable<EvaluatorPreCondition> PreConditions
        {
            get
            {
                foreach (IEvaluatorPreConditionControl preCondition in m_FindControls<IEvaluatorPreConditionControl>(this.PanelPreConditions))
                {
                    yield return preCondition.ToEvaluatorPreCondition(this.m_GetDatabaseID<IEvaluatorPreConditionControl>(preCondition));
                }
            }
        }

        #endregion PreCondition

        #region PostCondition

        /// <summary>
        /// Same rebuild as ListPreConditions, for post-condition plugins in PanelPostConditions.
        /// </summary>
        public void ListPostConditions(IEnumerable<EvaluatorPostCondition> enumerablePostConditions)
        {
            PanelPostConditions.Controls.Clear();
            foreach (EvaluatorPostCondition PostCondition in enumerablePostConditions)
            {
                string path = this.ResolveUrl(PostCondition.VirtualASCXFilePath);
                Privitix.Web.UI.UserControlBase PostConditionCtrl = this.m_LoadControlPlugin(path);
                if (PostConditionCtrl is IEvaluatorPostConditionControl)
                {
                    string ID = string.Format("{0}_{1}_{2}", PostCondition.ID, path, Guid.NewGuid().ToString());
                    this.m_AppendPostCondition(PostConditionCtrl, ID);
                    PostConditionCtrl.ID = ID;
                    (PostConditionCtrl as IEvaluatorPostConditionControl).FromEvaluatorPostCondition(PostCondition);
                }
            }
        }

        /// <summary>
        /// Lazy. Each plugin builds its post-condition with the database ID parsed from its control
        /// ID.
        /// </summary>
        public IEnumerable<EvaluatorPostCondition> PostConditions
        {
            get
            {
                foreach (IEvaluatorPostConditionControl PostCondition in m_FindControls<IEvaluatorPostConditionControl>(this.PanelPostConditions))
                {
                    yield return PostCondition.ToEvaluatorPostCondition(this.m_GetDatabaseID<IEvaluatorPostConditionControl>(PostCondition));
                }
            }
        }

        #endregion PostCondition

        #region Expression

        /// <summary>
        /// True means all expressions must match (And); false means any may match (Or). The setter
        /// keeps the two radio buttons exclusive.
        /// </summary>
        public bool ExpressionOperatorMatchAll
        {
            set
            {
                this.RadioButtonAnd.Checked = value;
                this.RadioButtonOr.Checked = !value;
            }
            get
            {
                return this.RadioButtonAnd.Checked;
            }
        }

        /// <summary>
        /// Same as ExpressionOperatorMatchAll, but for the end expressions.
        /// </summary>
        public bool EndExpressionOperatorMatchAll
        {
            set
            {
                this.RadioButtonEndAnd.Checked = value;
                this.RadioButtonEndOr.Checked = !value;
            }
            get
            {
                return this.RadioButtonEndAnd.Checked;
            }
        }

        /// <summary>
        /// Clears both expression panels and refills them. Each expression goes to the main or end
        /// panel according to IsEndExpression, and expressions without UI support are left out.
        /// </summary>
        public void ListExpressions(IEnumerable<EventExpression> expressions)
        {
            this.PanelExpressions.Controls.Clear();
            this.PanelEndExpressions.Controls.Clear();
            foreach(EventExpression cEx in expressions)
            {
                if (cEx.SupportUI)
                {
                    string path = this.ResolveUrl(cEx.VirtualASCXFilePath);
                    Privitix.Web.UI.UserControlBase ExpressionCtrl = this.m_LoadControlPlugin(path);
                    if (ExpressionCtrl is IEventExpressionControl)
                    {
                        string ID = string.Format("{0}_{1}_{2}", cEx.ID, path, Guid.NewGuid().ToString());
                        if (!cEx.IsEndExpression)
                        {
                            this.m_AppendExpression(ExpressionCtrl, ID, this.PanelExpressions);
                        }
                        else
                        {
                            this.m_AppendExpression(ExpressionCtrl, ID, this.PanelEndExpressions);
                        }
                        ExpressionCtrl.ID = ID;
                        (ExpressionCtrl as IEventExpressionControl).FromEventExpression(cEx);
                    }
                }

            }
            // Once all rows exist, only the last row's Add button is shown in each panel.
            this.m_SetupAddRemoveButtons(this.PanelExpressions);
            this.m_SetupAddRemoveButtons(this.PanelEndExpressions);

            this.m_SetupAdvancedExpressionsPanel();

            // Visibility follows the row count. With 0 rows the type drop-down shows; with 1 row
            // neither it nor the operator shows; with 2 or more rows the And/Or choice shows.
            this.DropDownListExpressionTypes.Visible = (this.PanelExpressions.Controls.Count == 0);
            this.DropDownListEndExpressionTypes.Visible = (this.PanelEndExpressions.Controls.Count == 0);

            this.PlaceHolderBooleanOperator.Visible = this.PanelExpressions.Controls.Count > 1;
            this.PlaceHolderEndBooleanOperator.Visible = this.PanelEndExpressions.Controls.Count > 1;
        }

        /// <summary>
        /// Fills both type lists with a "-1" placeholder first, then one entry per UI-capable
        /// expression type. Each entry's value is the LoadableType ID that the add events pass on.
        /// </summary>
        public void ListExpressionTypes(IEnumerable<KeyValuePair<EventExpression, LoadableType>> expressionTypes)
        {
            this.DropDownListExpressionTypes.Items.Clear();
            this.DropDownListEndExpressionTypes.Items.Clear();

            this.DropDownListExpressionTypes.Items.Add(new ListItem(this.Lang.Server["CC_RULES_SELECT"], "-1"));
            this.DropDownListEndExpressionTypes.Items.Add(new ListItem(this.Lang.Server["CC_RULES_SELECT"], "-1"));

            foreach (KeyValuePair<EventExpression, LoadableType> expressionType in expressionTypes)
            {
                if (expressionType.Key.SupportUI)
                {
                    ListItem newItem = new ListItem(
                        expressionType.Key.Name,
                        expressionType.Value.ID.ToString());
                    this.DropDownListExpressionTypes.Items.Add(newItem);
                    this.DropDownListEndExpressionTypes.Items.Add(newItem);
                }
            }
        }

        /// <summary>
        /// Lazy. Main expressions come first, then end expressions. IsEndExpression is set from the
        /// panel a control sits in, overriding what the plugin returned.
        /// </summary>
        public IEnumerable<EventExpression> Expressions
        {
            get
            {
                foreach (IEventExpressionControl Ex in m_FindControls<IEventExpressionControl>(this.PanelExpressions))
                {
                    EventExpression newExpression;
                    newExpression = Ex.ToEventExpression(
                        this.m_GetDatabaseID<IEventExpressionControl>(Ex));
                    newExpression.IsEndExpression = false;
                    yield return newExpression;
                }
                foreach (IEventExpressionControl Ex in m_FindControls<IEventExpressionControl>(this.PanelEndExpressions))
                {
                    EventExpression newExpression;
                    newExpression = Ex.ToEventExpression(
                        this.m_GetDatabaseID<IEventExpressionControl>(Ex));
                    newExpression.IsEndExpression = true;
                    yield return newExpression;
                }
            }
        }

        /// <summary>
        /// RemoveExpression and RemoveEndExpression differ only in the panel searched. The row is
        /// found by strCustomID, the plugin's control ID.
        /// </summary>
        public void RemoveExpression(EventExpression expression, string strCustomID)
        {
            this.RemoveExpression(expression, strCustomID, this.PanelExpressions);
        }

        public void RemoveEndExpression(EventExpression expression, string strCustomID)
        {
            this.RemoveExpression(expression, strCustomID, this.PanelEndExpressions);
        }

        private void RemoveExpression(EventExpression expression, string strCustomID, Panel expPanel)
        {
            // FindControl locates the plugin, then m_FindContainerControl climbs to its row Panel,
            // so the whole row, buttons included, is removed.
            Control removeControl = expPanel.FindControl(strCustomID);
            removeControl = this.m_FindContainerControl(removeControl);
            expPanel.Controls.Remove(removeControl);

            // Applies the same visibility rule as ListExpressions to the panel that changed.
            if (expPanel == this.PanelExpressions)
            {
                this.DropDownListExpressionTypes.Visible = (expPanel.Controls.Count == 0);
                this.PlaceHolderBooleanOperator.Visible = (expPanel.Controls.Count > 1);
            }
            else if (expPanel == this.PanelEndExpressions)
            {
                this.DropDownListEndExpressionTypes.Visible = (expPanel.Controls.Count == 0);
                this.PlaceHolderEndBooleanOperator.Visible = (expPanel.Controls.Count > 1);
            }
            this.m_SetupAddRemoveButtons(expPanel);

            this.m_SetupAdvancedExpressionsPanel();
        }

        public void AddExpression(EventExpression expression)
        {
            this.AddExpression(expression, this.PanelExpressions);
        }

        public void AddEndExpression(EventExpression expression)
        {
            this.AddExpression(expression, this.PanelEndExpressions);
        }

        /// <summary>
        /// Each new row gets a database ID equal to minus the current row count. With 3 rows the
        /// new ID starts "-3_"; with none it starts "0_". Unsaved rows therefore parse to zero or
        /// below.
        /// </summary>
        private void AddExpression(EventExpression expression, Panel expPanel)
        {
            if (expression.SupportUI)
            {
                string path = this.ResolveUrl(expression.VirtualASCXFilePath);
                Privitix.Web.UI.UserControlBase ExpressionCtrl = this.m_LoadControlPlugin(path);
                if (ExpressionCtrl is IEventExpressionControl)
                {

                    List<IEventExpressionControl> expressionControls = new List<IEventExpressionControl>(this.m_FindControls<IEventExpressionControl>(expPanel));

                    string ID = string.Format("{0}_{1}_{2}", expressionControls.Count * -1, path, Guid.NewGuid().ToString());
                    this.m_AppendExpression(ExpressionCtrl, ID, expPanel);
                    ExpressionCtrl.ID = ID;
                    (ExpressionCtrl as IEventExpressionControl).FromEventExpression(expression);
                }

                // Visibility is refreshed for UI-capable expressions even when the plugin did not
                // implement IEventExpressionControl and no row was added.
                if (expPanel == this.PanelExpressions)
                {
                    this.DropDownListExpressionTypes.Visible = (expPanel.Controls.Count == 0);
                    this.PlaceHolderBooleanOperator.Visible = (expPanel.Controls.Count > 1);
                }
                else if (expPanel == this.PanelEndExpressions)
                {
                    this.DropDownListEndExpressionTypes.Visible = (expPanel.Controls.Count == 0);
                    this.PlaceHolderEndBooleanOperator.Visible = (expPanel.Controls.Count > 1);
                }
                this.m_SetupAddRemoveButtons(expPanel);

                this.m_SetupAdvancedExpressionsPanel();
            }
        }
        #endregion

        #region Notifier      

        /// <summary>
        /// Same rebuild pattern as ListExpressions, passing templateResolver to each notifier
        /// plugin. The type drop-down shows only when no notifier row exists.
        /// </summary>
        public void ListNotifiers(IEnumerable<Notifier> notifiers, ITemplateResolver templateResolver)
        {
            PanelNotifiers.Controls.Clear();
            foreach (Notifier notifier in notifiers)
            {
                if (notifier.SupportUI)
                {
                    string path = this.ResolveUrl(notifier.VirtualASCXFilePath);
                    Privitix.Web.UI.UserControlBase notifierCtrl = this.m_LoadControlPlugin(path);
                    if (notifierCtrl is INotifierControl)
                    {
                        string ID = string.Format("{0}_{1}_{2}", notifier.ID, path, Guid.NewGuid().ToString());
                        this.m_AppendNotifier(notifierCtrl, ID);
                        notifierCtrl.ID = ID;
                        (notifierCtrl as INotifierControl).FromNotifier(notifier, templateResolver);
                    }
                }
            }
            this.m_SetupAddRemoveButtons(PanelNotifiers);
            if (this.PanelNotifiers.Controls.Count == 0)
            {
                DropDownListNotifierTypes.Visible = true;
            }
            else
            {
                DropDownListNotifierTypes.Visible = false;
            }
        }

        /// <summary>
        /// The placeholder "-1" comes first, followed by one entry per UI-capable notifier type.
        /// </summary>
        public void ListNotifierTypes(IEnumerable<KeyValuePair<Notifier, LoadableType>> notifierTypes)
        {
            this.DropDownListNotifierTypes.Items.Clear();
            this.DropDownListNotifierTypes.Items.Add(new ListItem(this.Lang.Server["CC_NOTIFIER_SELECT"], "-1"));

            string defaultName;
            Privitix.Localization.Language.Module currentModule;
            foreach (KeyValuePair<Notifier, LoadableType> notifierType in notifierTypes)
            {
                if (notifierType.Key.SupportUI)
                {
                    // Display text falls back to ModuleName. When that language module exists, the
                    // localized NotifierTypeName is used instead.
                    defaultName = notifierType.Key.ModuleName;
                    currentModule = this.WebContext.Locale.Lang[notifierType.Key.ModuleName];
                    if(currentModule != null)
                    {
                        defaultName = currentModule.Server[notifierType.Key.NotifierTypeName];
                    }

                    // The value is the LoadableType ID that OnAddNotifier receives after parsing.
                    ListItem newItem = new ListItem(defaultName, notifierType.Value.ID.ToString());
                    this.DropDownListNotifierTypes.Items.Add(newItem);
                }

            }
        }

        /// <summary>
        /// Adds one notifier row, using the same negative-count ID scheme as AddExpression.
        /// </summary>
        public void AddNotifier(Notifier notifier, ITemplateResolver templateResolver)
        {
            if (notifier.SupportUI)
            {
                string path = this.ResolveUrl(notifier.VirtualASCXFilePath);
                Privitix.Web.UI.UserControlBase notifierCtrl = this.m_LoadControlPlugin(path);
                if (notifierCtrl is INotifierControl)
                {
                    List<INotifierControl> notifierControls = new List<INotifierControl>(this.m_FindControls<INotifierControl>(PanelNotifiers));

                    string ID = string.Format("{0}_{1}_{2}", notifierControls.Count * -1, path, Guid.NewGuid().ToString());
                    this.m_AppendNotifier(notifierCtrl, ID);
                    notifierCtrl.ID = ID;
                    (notifierCtrl as INotifierControl).FromNotifier(notifier, templateResolver);
                }
                this.DropDownListNotifierTypes.Visible = (this.PanelNotifiers.Controls.Count == 0);
                this.m_SetupAddRemoveButtons(PanelNotifiers);
                // In wizard mode, any change to the notifier list disables Save until
                // Accordion_Next passes the last step again.
                if (this.Accordion.Mode == AccordionWizard.FlowMode.Wizard)
                {
                    this.ButtonSave.Enabled = false;
                }
            }
        }

        /// <summary>
        /// The row is found by strCustomID alone, then removed whole through its row Panel, as in
        /// RemoveExpression.
        /// </summary>
        public void RemoveNotifier(Notifier notifier, string strCustomID)
        {
            Control removeControl = this.PanelNotifiers.FindControl(strCustomID);
            removeControl = this.m_FindContainerControl(removeControl);
            this.PanelNotifiers.Controls.Remove(removeControl);
            this.DropDownListNotifierTypes.Visible = (this.PanelNotifiers.Controls.Count == 0);
            this.m_SetupAddRemoveButtons(PanelNotifiers);
            if (this.Accordion.Mode == AccordionWizard.FlowMode.Wizard)
            {
                this.ButtonSave.Enabled = false;
            }

        }

        /// <summary>
        /// Lazy. Each notifier plugin builds its notifier with the database ID parsed from its
        /// control ID.
        /// </summary>
        public IEnumerable<Notifier> Notifiers
        {
            get
            {
                foreach (INotifierControl notifier in m_FindControls<INotifierControl>(this.PanelNotifiers))
                {
                    yield return notifier.ToNotifier(this.m_GetDatabaseID<INotifierControl>(notifier));
                }
            }
        }

        #endregion Notifier

        /// <summary>
        /// Serves both ButtonSave and ButtonSaveIgnoreWarnings. Only the latter sets the override
        /// flag.
        /// </summary>
        protected void ButtonSave_Clicked(object sender, EventArgs e)
        {
            if (this.OnSaveRule != null)
            {
                bool bOverrideErrors = ((sender == this.ButtonSaveIgnoreWarnings) ? true : false);
                int iEventRuleID = this.SelectedEventRuleID;
                // The ID is passed by reference so the handler can replace it. This method does
                // not read it afterwards.
                this.OnSaveRule(ref iEventRuleID, bOverrideErrors);
            }
        }

        protected void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            if (this.OnCancelRule != null)
                this.OnCancelRule(this.SelectedEventRuleID);
        }

        protected void ButtonDelete_Clicked(object sender, EventArgs e)
        {
            if (this.OnDeleteRule != null)
            {
                this.OnDeleteRule(this.SelectedEventRuleID);
            }
        }

        /// <summary>
        /// Only hides the dialogue; no save is attempted.
        /// </summary>
        protected void ButtonCloseWarningDialouge_Clicked(object sender, EventArgs e)
        {
            DivSaveWithErrorsDialogue.Visible = false;
        }

        /// <summary>
        /// Errors cannot be overridden, so the ignore-warnings button is hidden, unlike in
        /// ShowSaveWithWarningsDialogue.
        /// </summary>
        public void ShowSaveWithErrorsDialogue(List<ValidationError> errors)
        {
            LabelSaveWithWarningTitle.Text = this.Lang.Server["CC_RULE_SAVE_ERROR_TITLE"];
            ButtonSaveIgnoreWarnings.Visible = false;
            DivSaveWithErrorsDialogue.Visible = true;
        }

        /// <summary>
        /// Warnings may be overridden: the ignore-warnings button is shown and routes to
        /// ButtonSave_Clicked with the override flag.
        /// </summary>
        public void ShowSaveWithWarningsDialogue(List<ValidationError> warnings)
        {
            LabelSaveWithWarningTitle.Text = this.Lang.Server["CC_RULE_SAVE_WARNING_TITLE"];
            DivSaveWithErrorsDialogue.Visible = true;
            ButtonSaveIgnoreWarnings.Visible = true;
        }

        /// <summary>
        /// Validates every accordion step. The returned list holds the errors as the validator gave
        /// them, while each item gets localized copies for display. With no validator attached, the
        /// list is empty.
        /// </summary>
        public List<ValidationError> CheckValid()
        {
            List<ValidationError> errors = new List<ValidationError>();
            if (this.OnValidateStep != null)
            {
                foreach (AccordionItem item in this.Accordion.Items)
                {
                    item.ClearErrors();
                    foreach(ValidationError error in this.OnValidateStep(item.Index))
                    {
                        errors.Add(error);
                        item.AddError(new ValidationError(
                            error.ToString(
                            this.ApplicationContext.Locale.Lang,
                            this.LanguageModuleName),
                            error.Severity));
                    }
                }
            }
            return errors;
        }

        public void ShowException(Exception ex)
        {
            // The exception is logged, and only its message reaches the page, through
            // LabelUnhandledError.
            this.m_nlog.ErrorException(ex.GetType().ToString(), ex);
            this.m_nlog.Error("Unhandled exception in EventRuleSetupControl", ex.Message);
            LabelUnhandledError.Text = ex.Message;
        }

        /// <summary>
        /// Switches the control between its three display modes by name. Any other string changes
        /// nothing.
        /// </summary>
        public void SetMode(string strMode)
        {
            switch (strMode)
            {
                case "ListRules":
                    PlaceHolderListRules.Visible = true;
                    PlaceHolderEditRule.Visible = false;
                    this.DivSaveWithErrorsDialogue.Visible = false;
                    // Clearing the selection makes SelectedEventRuleID return 0.
                    GridViewRules.SelectedIndex = -1;
                    Accordion.Mode = AccordionWizard.FlowMode.Unmanged;
                    Accordion.DataBind();
                    break;
                case "CreateNewRule":
                    PlaceHolderListRules.Visible = false;
                    PlaceHolderEditRule.Visible = true;
                    // For a new rule, Save stays disabled until Accordion_Next reaches the last
                    // step without errors.
                    ButtonSave.Enabled = false;
                    PlaceHolderDelete.Visible = false;
                    PlaceHolderBooleanOperator.Visible = false;
                    Accordion.Mode = AccordionWizard.FlowMode.Wizard;
                    Accordion.MoveTo(this.Step1);
                    Accordion.DataBind();
                    this.RadioButtonOfflineAndRealTime.Text = this.Lang.Server["CC_RULE_EXEC_MODE_OFFLINE_REALTIME"];
                    this.RadioButtonOffline.Text = this.Lang.Server["CC_RULE_EXEC_MODE_OFFLINE"];
                    this.CheckBoxFinishOnPreCond.Text = this.Lang.Server["CC_RULE_FINISHONPRECOND"];
                    break;
                case "EditRule":
                    PlaceHolderListRules.Visible = false;
                    PlaceHolderEditRule.Visible = true;
                    PlaceHolderDelete.Visible = true;
                    PlaceHolderBooleanOperator.Visible = false;
                    // Editing leaves the accordion unmanaged with all steps expanded.
                    // ButtonSave.Enabled is not changed here.
                    Accordion.Mode = AccordionWizard.FlowMode.Unmanged;
                    Accordion.ExpandAll();
                    Accordion.DataBind();
                    this.RadioButtonOfflineAndRealTime.Text = this.Lang.Server["CC_RULE_EXEC_MODE_OFFLINE_REALTIME"];
                    this.RadioButtonOffline.Text = this.Lang.Server["CC_RULE_EXEC_MODE_OFFLINE"];
                    this.CheckBoxFinishOnPreCond.Text = this.Lang.Server["CC_RULE_FINISHONPRECOND"];
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns WebContext. Its locale is used to localize validation messages.
        /// </summary>
        public ApplicationContext ApplicationContext
        {
            get
            {
                return this.WebContext;
            }
        }

        protected void ButtonAddNew_Clicked(object sender, EventArgs e)
        {
            if (this.OnNewRule != null)
                this.OnNewRule(sender, e);
        }

        /// <summary>
        /// Raises OnRuleSelected with the ID from the grid's selected data key.
        /// </summary>
        protected void GridViewRules_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.OnRuleSelected(this.SelectedEventRuleID);
        }

        /// <summary>
        /// The selected value is parsed as an int and raised as a type ID. The list is then reset
        /// to the placeholder, so picking the same type again counts as a new selection.
        /// </summary>
        protected void DropDownListExpressionTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.OnAddExpression != null)
                this.OnAddExpression(this.SelectedEventRuleID, int.Parse(this.DropDownListExpressionTypes.SelectedValue));
            this.DropDownListExpressionTypes.SelectedIndex = 0;
        }

        protected void DropDownListEndExpressionTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.OnAddEndExpression != null)
                this.OnAddEndExpression(this.SelectedEventRuleID, int.Parse(this.DropDownListEndExpressionTypes.SelectedValue));
            this.DropDownListEndExpressionTypes.SelectedIndex = 0;
        }

        /// <summary>
        /// Shared by every expression row's Add and Remove buttons. The command names tell
        /// main-panel rows from end-panel rows.
        /// </summary>
        protected void ButtonExpressionCommand_Clicked(object sender, CommandEventArgs e)
        {
            if (e.CommandName == "Remove" || e.CommandName == "RemoveEndExpression")
            {
                // Remove events are raised only when both remove events have handlers.
                if (this.OnRemoveExpression != null && this.OnRemoveEndExpression != null)
                {
                    // The sender's row Panel is expected to hold exactly one expression plugin.
                    // Otherwise nothing is raised.
                    Control commandControl = this.m_FindContainerControl(sender as Control);
                    List<IEventExpressionControl> expressionControls = new List<IEventExpressionControl>(this.m_FindControls<IEventExpressionControl>(commandControl));
                    if (expressionControls.Count == 1)
                    {
                        IEventExpressionControl expressionCtrl = expressionControls[0];

                        int key = this.m_GetDatabaseID<IEventExpressionControl>(expressionCtrl);

                        // The expression is rebuilt from the plugin with its parsed database ID.
                        // The plugin's control ID goes along, so the row can be removed later.
                        EventExpression expression = expressionCtrl.ToEventExpression(key);
                        if (e.CommandName == "Remove")
                        {
                            this.OnRemoveExpression(this.SelectedEventRuleID, expression, expressionCtrl.ID);
                        }
                        else if (e.CommandName == "RemoveEndExpression")
                        {
                            this.OnRemoveEndExpression(this.SelectedEventRuleID, expression, expressionCtrl.ID);
                        }
                    }
                }
            }
            else if (e.CommandName == "Add")
            {
                // Add only reveals the type drop-down. The row itself is added once a type is
                // chosen.
                this.DropDownListExpressionTypes.Visible = true;
            }
            else if (e.CommandName == "AddEndExpression")
            {
                this.DropDownListEndExpressionTypes.Visible = true;
            }
        }

        /// <summary>
        /// Same pattern as the expression drop-downs: raise with the parsed type ID, then reset to
        /// the placeholder.
        /// </summary>
        protected void DropDownListNotifierTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.OnAddNotifier != null)
                this.OnAddNotifier(this.SelectedEventRuleID, int.Parse(this.DropDownListNotifierTypes.SelectedValue));
            this.DropDownListNotifierTypes.SelectedIndex = 0;
        }

        protected void ButtonNotifierCommand_Clicked(object sender, CommandEventArgs e)
        {
            if (e.CommandName == "Remove")
            {
                if (this.OnRemoveNotifier != null)
                {
                    Control commandControl = this.m_FindContainerControl(sender as Control);
                    List<INotifierControl> notifierControls = new List<INotifierControl>(this.m_FindControls<INotifierControl>(commandControl));
                    if (notifierControls.Count == 1)
                    {
                        INotifierControl notifierCtrl = notifierControls[0];

                        int key = this.m_GetDatabaseID<INotifierControl>(notifierCtrl);

                        // If the plugin cannot build a notifier, the exception is swallowed and
                        // the handler receives null.
                        Notifier notifier = null;
                        try
                        {
                            notifier = notifierCtrl.ToNotifier(key);
                        }
                        catch
                        {
                        }
                        this.OnRemoveNotifier(this.SelectedEventRuleID, notifier, notifierCtrl.ID);
                    }
                }
            }
            else if (e.CommandName == "Add")
            {
                this.DropDownListNotifierTypes.Visible = true;
            }
            // After any command, every notifier type is re-enabled except one whose display text
            // matches an existing channel notifier. This keeps a second channel notifier from
            // being chosen. With none present, every type is enabled.
            string str= null;
            foreach (INotifierControl rowCtrl in m_FindControls<INotifierControl>(this.PanelNotifiers))
            {
                Notifier currentNotifier = null;
                try
                {
                    currentNotifier = rowCtrl.ToNotifier(this.m_GetDatabaseID<INotifierControl>(rowCtrl));
                }
                catch
                {
                }
                // Only the first channel notifier found is used for the lookup.
                if (currentNotifier is ChannelNotifier)
                {
                    // The name is looked up in the VehicleTracker language module and compared
                    // with the drop-down text, so it matches only when that text is the same
                    // localized string.
                    str = ApplicationContext.Locale.Lang["VehicleTracker"].Server[currentNotifier.NotifierTypeName];
                    break;
                }
            }
            foreach (ListItem item in this.DropDownListNotifierTypes.Items)
            {
                item.Enabled = item.Text != str;
            }
        }

        #region Helper Methods

        #region class Path Handlers

        /// <summary>
        /// Loads a plugin control. A control that is not a UserControlBase comes back as null,
        /// which the callers' interface checks then skip. Load failures are logged, with any inner
        /// message, and rethrown.
        /// </summary>
        private Privitix.Web.UI.UserControlBase m_LoadControlPlugin(string strVPath)
        {
            Privitix.Web.UI.UserControlBase controlPlugin = null;
            try
            {
                controlPlugin = this.LoadControl(strVPath) as Privitix.Web.UI.UserControlBase;
            }
            catch (Exception ex)
            {
                this.m_nlog.ErrorException(ex.GetType().ToString(), ex);
                this.m_nlog.Error("Could not load control on virtual path: {0}.  Message = {1}", strVPath, ex.Message);
                if (ex.InnerException != null)
                {
                    this.m_nlog.Error("InnerException: {0}", ex.InnerException.Message);
                }
                throw ex;
            }
            return controlPlugin;
        }
        #endregion class Path Handlers

        #region private method
        /// <summary>
        /// Wraps a plugin in a row Panel: an HTML table with the plugin on the left and hidden Add
        /// and Remove buttons on the right.
        /// </summary>
        private void m_AppendExpression(Privitix.Web.UI.UserControlBase expCtrl, string ID, Panel expPanel)
        {
            // Rows alternate styles by existing row count: 0 gives EventExpressionRow, 1 gives
            // AltEventExpressionRow, 2 gives EventExpressionRow again.
            string rowStyle = expPanel.Controls.Count % 2 == 1 ? "AltEventExpressionRow" : "EventExpressionRow";
            Panel newPanel = new Panel();
            newPanel.Controls.Add(new LiteralControl(String.Format("<table class='{0}' style='width:910px'><tr><td>",rowStyle)));
            newPanel.Controls.Add(expCtrl);
            newPanel.Controls.Add(new LiteralControl("</td><td style='text-align:right;'>"));

            Button BtnAdd = new Button();
            BtnAdd.Visible = false;
            // m_SetupAddRemoveButtons searches for the btnAdd_ and btnRemove_ prefixes. Using the
            // row ID as CommandArgument ties each button to its row.
            BtnAdd.ID = string.Format("btnAdd_{0}", ID);
            BtnAdd.CommandName = "Add";
            BtnAdd.CommandArgument = ID;
            BtnAdd.Command += new CommandEventHandler(this.ButtonExpressionCommand_Clicked);

            Button BtnRemove = new Button();
            BtnRemove.ID = string.Format("btnRemove_{0}", ID);
            BtnRemove.CommandName = "Remove";
            BtnRemove.CommandArgument = ID;
            BtnRemove.Command += new CommandEventHandler(this.ButtonExpressionCommand_Clicked);

            // End-panel rows use their own command names, so ButtonExpressionCommand_Clicked
            // raises the end-expression events for them.
            if (expPanel == this.PanelEndExpressions)
            {
                BtnAdd.CommandName = "AddEndExpression";
                BtnRemove.CommandName = "RemoveEndExpression";
            }

            // Captions are set only when an application context exists. Otherwise the buttons are
            // left without text.
            if (this.ApplicationContext != null)
            {
                BtnRemove.Text = this.Lang.Server["CC_RULE_EDIT_BUTTON_REMOVE_EXPRESSION"];
                BtnAdd.Text = this.Lang.Server["CC_RULE_EDIT_BUTTON_ADD_EXPRESSION"];
            }
            newPanel.Controls.Add(BtnAdd);
            newPanel.Controls.Add(BtnRemove);

            newPanel.Controls.Add(new LiteralControl("</td></tr></table>"));
            expPanel.Controls.Add(newPanel);
            if (expCtrl is IEventExpressionControl)
            {
                IEventExpressionControl expressionControl = expCtrl as IEventExpressionControl;
                // Dirty notifications from the plugin are passed on through OnExpressionDirty,
                // whose subscribers are checked each time one fires.
                expressionControl.OnIsDirty += (sender, e) =>
                    {
                        if (this.OnExpressionDirty != null)
                        {
                            this.OnExpressionDirty(sender, e);
                        }
                    };
            }
        }

        /// <summary>
        /// Shows only the Add button of the last row. Add buttons are counted in tree order, and
        /// only the one whose count equals the number of rows stays visible; e.g. with 3 rows only
        /// the third Add shows. In the notifier panel, Remove is disabled on rows whose ID contains
        /// the channel notifier control path.
        /// </summary>
        private void m_SetupAddRemoveButtons(Control ctrl)
        {
            int i = 0;
            int count = ctrl.Controls.Count;
            foreach (Button button in m_FindControls<Button>(ctrl))
            {
                if (button.ID.IndexOf("btnAdd") != -1)
                {
                    button.Visible = (++i == count);
                }
                if ((ctrl == this.PanelNotifiers) && (button.ID.IndexOf("btnRemove") != -1))
                {
                    if (button.CommandArgument != null)
                    {
                        if (button.CommandArgument.IndexOf("ChannelNotifierControl.ascx") != -1)
                        {
                            button.Enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The advanced section and its open icon show only when end expressions exist. The close
        /// icon shows when there are none.
        /// </summary>
        private void m_SetupAdvancedExpressionsPanel()
        {
            this.imgAdvClose.Style.Add("display", this.PanelEndExpressions.Controls.Count > 0 ? "none" : "block");
            this.imgAdvOpen.Style.Add("display", this.PanelEndExpressions.Controls.Count > 0 ? "block" : "none");
            this.PanelExpressionsAdvanced.Style.Add("display", this.PanelEndExpressions.Controls.Count > 0 ? "block" : "none");
        }

        /// <summary>
        /// Same row layout as m_AppendExpression, but with a leading icon cell and the buttons
        /// routed to ButtonNotifierCommand_Clicked.
        /// </summary>
        private void m_AppendNotifier(Privitix.Web.UI.UserControlBase notifierCtrl, string ID)
        {
            string rowStyle = this.PanelNotifiers.Controls.Count % 2 == 1 ? "AltEventExpressionRow" : "EventExpressionRow";
            Panel newPanel = new Panel();

            // The icon shows when the rule is offline-only and the notifier is neither a channel
            // nor a DriverID notifier control. It reflects OfflineOnly at the moment the row is
            // built.
            bool isOfflineNotifierWarning = this.OfflineOnly &&
                                            !(notifierCtrl is ChannelNotifierControl || notifierCtrl is WelmeRel.WebControls.DriverID.DriverIDNotifierControl);

            string img = "<img src=\"WebControls/Images/ErrorControl/notification_small.png\" />";
            newPanel.Controls.Add(new LiteralControl(String.Format("<table class='{0}' style='width:910px;'><tr><td style='width:21px; text-align:center; vertical-align:middle;'>{1}</td><td>", rowStyle, isOfflineNotifierWarning ? img : "")));
            newPanel.Controls.Add(notifierCtrl);
            newPanel.Controls.Add(new LiteralControl("</td><td style='text-align:right;'>"));

            Button BtnAdd = new Button();
            BtnAdd.Visible = false;
            BtnAdd.ID = string.Format("btnAdd_{0}", ID);
            BtnAdd.CommandName = "Add";
            BtnAdd.CommandArgument = ID;
            BtnAdd.Command += new CommandEventHandler(this.ButtonNotifierCommand_Clicked);

            Button BtnRemove = new Button();
            BtnRemove.ID = string.Format("btnRemove_{0}", ID);
            BtnRemove.CommandName = "Remove";
            BtnRemove.CommandArgument = ID;
            BtnRemove.Command += new CommandEventHandler(this.ButtonNotifierCommand_Clicked);

            if (this.ApplicationContext != null)
            {
                BtnRemove.Text = this.Lang.Server["CC_RULE_EDIT_BUTTON_REMOVE_NOTIFIER"];
                BtnAdd.Text = this.Lang.Server["CC_RULE_EDIT_BUTTON_ADD_NOTIFIER"];
            }
            newPanel.Controls.Add(BtnAdd);
            newPanel.Controls.Add(BtnRemove);

            newPanel.Controls.Add(new LiteralControl("</td></tr></table>"));
            this.PanelNotifiers.Controls.Add(newPanel);
        }

        /// <summary>
        /// Pre-condition rows hold only the plugin, with no Add or Remove buttons. Styles alternate
        /// by row count, as in the other panels.
        /// </summary>
        private void m_AppendPreCondition(Privitix.Web.UI.UserControlBase preConditionCtrl, string ID)
        {
            string rowStyle = this.PanelPreConditions.Controls.Count % 2 == 1 ? "AltPreConditionRow" : "PreConditionRow";
            Panel newPanel = new Panel();
            newPanel.Controls.Add(new LiteralControl(String.Format("<table class='{0}' style='width:910px;'><tr><td>",rowStyle)));
            newPanel.Controls.Add(preConditionCtrl);
            newPanel.Controls.Add(new LiteralControl("</td></tr></table>"));
            this.PanelPreConditions.Controls.Add(newPanel);
        }

        /// <summary>
        /// Same layout as m_AppendPreCondition, using the post-condition row styles.
        /// </summary>
        private void m_AppendPostCondition(Privitix.Web.UI.UserControlBase postConditionCtrl, string ID)
        {
            string rowStyle = this.PanelPostConditions.Controls.Count % 2 == 1 ? "AltPostConditionRow" : "PostConditionRow";
            Panel newPanel = new Panel();
            newPanel.Controls.Add(new LiteralControl(String.Format("<table class='{0}' style='width:910px'><tr><td>",rowStyle)));
            newPanel.Controls.Add(postConditionCtrl);
            newPanel.Controls.Add(new LiteralControl("</td></tr></table>"));
            try
            {
                this.PanelPostConditions.Controls.Add(newPanel);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Climbs from the control's parent to the nearest Panel ancestor. For plugins and their
        /// buttons, that is the row Panel built by the append helpers.
        /// </summary>
        private Control m_FindContainerControl(Control control)
        {
            Control parent = control.Parent;
            while (!(parent is Panel))
            {
                parent = parent.Parent;
            }
            return parent;
        }

        /// <summary>
        /// Depth-first search that yields a matching control without looking inside it, and
        /// descends only into non-matching controls. Results are yielded lazily in tree order.
        /// </summary>
        private IEnumerable<T> m_FindControls<T>(Control control) where T : class
        {
            if (control is T)
            {
                yield return (control as T);
            }
            else
            {
                foreach (Control c in control.Controls)
                {
                    foreach (T t in this.m_FindControls<T>(c))
                    {
                        yield return t;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the text before the first underscore of the control ID: "12_..." gives 12 and
        /// "-3_..." gives -3. The result is 0 when the control is not a UserControlBase or that
        /// text is not an integer.
        /// </summary>
        private int m_GetDatabaseID<T>(T control) where T : IUserControl
        {
            int result = 0;

            Privitix.Web.UI.UserControlBase expCtrl = control as Privitix.Web.UI.UserControlBase;
            if (expCtrl != null)
            {
                int.TryParse(
                    expCtrl.ID.Substring(0, expCtrl.ID.IndexOf('_')),
                    out result);
            }
            return result;
        }

        #endregion private method

        #region Viewstate

        /// <summary>
        /// On postback, rebuilds each plugin row from the IDs that LoadViewState read, so the
        /// dynamic controls exist again with the same IDs. Plugin values are not filled in here.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Each rebuild needs both its saved ID array and its panel; otherwise that kind of
            // plugin is skipped.
            if (this.m_ExpressionControlIDViewState != null && this.PanelExpressions != null)
            {
                foreach (string id in this.m_ExpressionControlIDViewState)
                {
                    // The path runs from just after the first underscore through the last "ascx":
                    // for "5_<dir>/A.ascx_<guid>" it is "<dir>/A.ascx". A GUID string uses only
                    // hex digits and hyphens, so it cannot contain "ascx".
                    int num = id.IndexOf('_') + 1;

                    string path = id.Substring(num, (id.LastIndexOf("ascx") + 4) - num);
                    Privitix.Web.UI.UserControlBase ExpressionCtrl = this.m_LoadControlPlugin(path);
                    this.m_AppendExpression(ExpressionCtrl, id, this.PanelExpressions);
                    // Reusing the saved ID keeps the same GUID and database ID as in the earlier
                    // request.
                    ExpressionCtrl.ID = id;
                }
            }

            if (this.m_EndExpressionControlIDViewState != null && this.PanelEndExpressions != null)
            {
                foreach (string id in this.m_EndExpressionControlIDViewState)
                {
                    int num = id.IndexOf('_') + 1;

                    string path = id.Substring(num, (id.LastIndexOf("ascx") + 4) - num);
                    Privitix.Web.UI.UserControlBase ExpressionCtrl = this.m_LoadControlPlugin(path);
                    this.m_AppendExpression(ExpressionCtrl, id, this.PanelEndExpressions);
                    ExpressionCtrl.ID = id;
                }
            }

            if (this.m_NotifierControlIDViewState != null && this.PanelNotifiers != null)
            {
                foreach (string id in this.m_NotifierControlIDViewState)
                {
                    int num = id.IndexOf('_') + 1;

                    string path = id.Substring(num, (id.LastIndexOf("ascx") + 4) - num);
                    Privitix.Web.UI.UserControlBase notifierCtrl = this.m_LoadControlPlugin(path);
                    this.m_AppendNotifier(notifierCtrl, id);
                    notifierCtrl.ID = id;
                }
            }

            if (this.m_PreConditionControlIDViewState != null && this.PanelPreConditions != null)
            {
                foreach (string id in this.m_PreConditionControlIDViewState)
                {
                    int num = id.IndexOf('_') + 1;

                    string path = id.Substring(num, (id.LastIndexOf("ascx") + 4) - num);
                    Privitix.Web.UI.UserControlBase preConditionCtrl = this.m_LoadControlPlugin(path);
                    this.m_AppendPreCondition(preConditionCtrl, id);
                    preConditionCtrl.ID = id;
                }
            }

            if (this.m_PostConditionControlIDViewState != null && this.PanelPostConditions != null)
            {
                foreach (string id in this.m_PostConditionControlIDViewState)
                {
                    int num = id.IndexOf('_') + 1;

                    string path = id.Substring(num, (id.LastIndexOf("ascx") + 4) - num);
                    Privitix.Web.UI.UserControlBase postConditionCtrl = this.m_LoadControlPlugin(path);
                    this.m_AppendPostCondition(postConditionCtrl, id);
                    postConditionCtrl.ID = id;
                }
            }
        }

        /// <summary>
        /// Plugin control IDs per panel. LoadViewState fills them and CreateChildControls reads
        /// them. They stay null when no saved state of the expected shape arrived.
        /// </summary>
        private string[] m_ExpressionControlIDViewState = null;
        private string[] m_EndExpressionControlIDViewState = null;
        private string[] m_NotifierControlIDViewState = null;
        private string[] m_PreConditionControlIDViewState = null;
        private string[] m_PostConditionControlIDViewState = null;

        /// <summary>
        /// Saves a six-slot array: the control IDs of the main expressions, end expressions,
        /// notifiers, pre-conditions and post-conditions, then the base state. When the control is
        /// hidden or a panel is missing, only the base state is saved.
        /// </summary>
        protected override Object SaveViewState()
        {
            if (this.Visible && this.PanelExpressions != null && this.PanelEndExpressions != null
                    && this.PanelNotifiers != null && this.PanelPreConditions != null && this.PanelPostConditions != null)
            {
                object[] state = new object[6];

                List<string> expressionList = new List<string>();
                List<string> endExpressionList = new List<string>();
                List<string> notifierList = new List<string>();
                List<string> preConditionList = new List<string>();
                List<string> postConditionList = new List<string>();

                IEventExpressionControl eventExpressionControl;
                Privitix.Web.UI.UserControlBase tempCtrl;

                foreach(IEventExpressionControl expCtrl in this.m_FindControls<IEventExpressionControl>(this.PanelExpressions))
                {
                    eventExpressionControl = expCtrl as IEventExpressionControl;
                    expressionList.Add((eventExpressionControl as Privitix.Web.UI.UserControlBase).ID);
                }

                foreach(IEventExpressionControl expCtrl in this.m_FindControls<IEventExpressionControl>(this.PanelEndExpressions))
                {
                    eventExpressionControl = expCtrl as IEventExpressionControl;
                    endExpressionList.Add((eventExpressionControl as Privitix.Web.UI.UserControlBase).ID);
                }

                foreach(INotifierControl notCtrl in this.m_FindControls<INotifierControl>(this.PanelNotifiers))
                {
                    tempCtrl = notCtrl as Privitix.Web.UI.UserControlBase;
                    notifierList.Add(tempCtrl.ID);
                }

                foreach(IEvaluatorPreConditionControl preCondCtrl in this.m_FindControls<IEvaluatorPreConditionControl>(this.PanelPreConditions))
                {
                    tempCtrl = preCondCtrl as Privitix.Web.UI.UserControlBase;
                    preConditionList.Add(tempCtrl.ID);
                }

                foreach(IEvaluatorPostConditionControl postCondCtrl in this.m_FindControls<IEvaluatorPostConditionControl>(this.PanelPostConditions))
                {
                    tempCtrl = postCondCtrl as Privitix.Web.UI.UserControlBase;
                    postConditionList.Add(tempCtrl.ID);
                }

                state[0] = expressionList.ToArray();
                state[1] = endExpressionList.ToArray();
                state[2] = notifierList.ToArray();
                state[3] = preConditionList.ToArray();
                state[4] = postConditionList.ToArray();
                // The base state goes last, at index 5, where LoadViewState expects it.
                state[5] = base.SaveViewState();
                return state;
            }
            else
            {
                return base.SaveViewState();
            }
        }

        /// <summary>
        /// Accepts only the six-slot shape written by SaveViewState. Anything else is passed whole
        /// to the base class.
        /// </summary>
        protected override void LoadViewState(Object savedState)
        {
            if (savedState is object[] &&
                ((object[])savedState).Length == 6 &&
                ((object[])savedState)[0] is string[] &&
                ((object[])savedState)[1] is string[] &&
                ((object[])savedState)[2] is string[] &&
                ((object[])savedState)[3] is string[])
            {
                object[] state = ((object[])savedState);

                this.m_ExpressionControlIDViewState = (string[])state[0];
                this.m_EndExpressionControlIDViewState = (string[])state[1];
                this.m_NotifierControlIDViewState = (string[])state[2];
                this.m_PreConditionControlIDViewState = (string[])state[3];
                this.m_PostConditionControlIDViewState = (string[])state[4];

                base.LoadViewState(state[5]);
            }
            else
            {
                base.LoadViewState(savedState);
            }
        }

        #endregion Viewstate
        #endregion Helper Methods          
    }
}
