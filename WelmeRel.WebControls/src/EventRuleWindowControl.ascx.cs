using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Privitix.Web.UI;
using WelmeRel.Online.Event;
using Privitix.Directory;
using Privitix.Directory.Security;
using WelmeRel.Presentation;
using Privitix.Reflection;
using WelmeRel.WebControls.EvaluatorConditions;
using WelmeRel.WebControls.EventExpressions;
using WelmeRel.Online.Notification;
using WelmeRel.WebControls.Notifiers;
using Privitix.Text;
using System.Reflection;
using Privitix.Validation;
using Privitix.Localization;

using Jayrock.Json;

using System.Text;
using Privitix;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// Implements IEventRuleWindowView for the presenter and IPostBackEventHandler so that a
    /// client-side postback aimed at this control can start the save-and-export path in
    /// RaisePostBackEvent.
    /// </summary>
    public class EventRuleWindowControl : UserControlBase, IEventRuleWindowView, IPostBackEventHandler
    {
        /// <summary>
        /// Logs plugin load failures, missing repeater checkboxes and exceptions passed to
        /// ShowException.
        /// </summary>
        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Replaced on every visible Page_Load; the Presenter getter also creates it on first
        /// access if no load has run yet.
        /// </summary>
        private EventRuleWindowPresenter m_presenter;

        protected PlaceHolder PlaceHolderEditRule;
        /// <summary>
        /// Steps are addressed by index: the accordion command handlers parse the index from the
        /// CommandArgument, and CheckValid reads each item's Index.
        /// </summary>
        protected AccordionWizard Accordion;
        protected AccordionItem Step1;
        protected TextBox TextBoxRuleName;
        protected TextBox TextBoxRuleDescription;
        protected RadioButton RadioButtonEnabled;
        protected RadioButton RadioButtonDisabled;
        protected Button ButtonStep1Next;
        protected AccordionItem Step2;
        protected RadioButton RadioButtonTags;
        protected RadioButton RadioButtonRoles;
        protected Panel PanelTags;
        protected Repeater RepeaterTags;
        protected Panel PanelRoles;
        protected Repeater RepeaterRoles;
        protected Button ButtonStep2Prev;
        protected Button ButtonStep2Next;
        protected AccordionItem Step3;
        protected Panel PanelPreConditions;
        protected CheckBox CheckBoxFinishOnPreCond;
        protected Button Button1;
        protected Button Button2;
        protected AccordionItem Step4;
        protected Panel PanelExpressions;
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
        protected AccordionItem Step5;
        protected Panel PanelNotifiers;
        protected DropDownList DropDownListNotifierTypes;
        protected Button ButtonStep4Prev;
        protected Button ButtonStep4Next;
        protected AccordionItem Step6;
        /// <summary>
        /// Carries the client-side presentation settings as a string through PresenterValues, so
        /// they survive the postback.
        /// </summary>
        protected HiddenField HiddenFieldPresentation;
        protected CheckBox CheckBoxRealTime;
        protected PlaceHolder PlaceHolderPresentation;
        protected RadioButton RadioButtonManualClose;
        protected RadioButton RadioButtonAutoClose;
        protected Button ButtonStep6Prev;
        protected Button ButtonStep6Next;
        protected PlaceHolder PlaceHolderFinish;
        protected Button ButtonRefresh;
        protected Button ButtonSave;
        protected Button ButtonCancel;
        protected Button ButtonDelete;
        protected Label LabelUnhandledError;
        /// <summary>
        /// A single dialog used for both the error case and the warning case; the two Show methods
        /// differ only in its title and in whether the ignore-warnings button is shown.
        /// </summary>
        protected HtmlGenericControl DivSaveWithErrorsDialogue;
        protected Label LabelSaveWithWarningTitle;
        protected Button ButtonSaveIgnoreWarnings;
        protected Button ButtonCloseWarningDialouge;

        public EventRuleWindowControl()
            : base()
        {
        }
        
		#region Events

        #region IEventRuleWindowView

        /// <summary>
        /// Raised by FetchData with the rule ID when an existing rule is opened; OnNewRule is
        /// raised instead when the ID is zero.
        /// </summary>
        public event EventRuleEventHandler OnRuleSelected;

        public event StepChangedEventHandler OnStepChange;
        /// <summary>
        /// Returns the validation messages for one step index; both Accordion_Next (one step) and
        /// CheckValid (all steps) depend on it.
        /// </summary>
        public event ValidationEventHandler OnValidateStep;

        //EventRule
        public event EventHandler OnNewRule;
        /// <summary>
        /// The rule ID is passed by reference, so a handler can hand back the ID of a newly stored
        /// rule; DoSaveAndExport relies on this to load the rule it just saved.
        /// </summary>
        public event EventRuleSaveEventHandler OnSaveRule;
        public event EventRuleEventHandler OnCancelRule;
        public event EventRuleEventHandler OnDeleteRule;
        public event EventHandler OnRefreshRule;

        //Expressions
        public event RemoveExpressionHandler OnRemoveExpression;
        /// <summary>
        /// Receives the rule ID and the loadable type ID chosen in an expression type drop-down;
        /// the handler is expected to call AddExpression or AddEndExpression back.
        /// </summary>
        public event AddExpressionHandler OnAddExpression;
        public event RemoveExpressionHandler OnRemoveEndExpression;
        public event AddExpressionHandler OnAddEndExpression;

        //Notifiers
        public event AddNotifierHandler OnAddNotifier;
        /// <summary>
        /// Receives the rule ID, the notifier rebuilt from its control and the control's ID, which
        /// RemoveNotifier uses to find the row to drop.
        /// </summary>
        public event RemoveNotifierHandler OnRemoveNotifier;

        //Expression cotrols
        public event EventHandler OnExpressionDirty;

		#endregion

		#endregion

        #region Page event handlers

        /// <summary>
        /// Runs only when the control is visible. When it is hidden, no presenter is created, base
        /// loading is skipped and no client script is registered.
        /// </summary>
        protected override void Page_Load(object sender, EventArgs e)
        {
            if (Visible)
            {
                this.m_presenter = new EventRuleWindowPresenter(this);

                    base.Page_Load(sender, e);

                    // Clears any message left from an earlier ShowException, so an error is shown
                    // for only one response.
                    LabelUnhandledError.Text = string.Empty;

                // The client rule script is emitted only while the real-time presentation option
                // is ticked, which matches the placeholder visibility set by SupportUI and
                // CheckBoxRealTime_CheckedChanged.
                if (CheckBoxRealTime.Checked)
                {
                    InitPresentation();
                }
            }
        }

        #endregion        

        #region ISetupView

        /// <summary>
        /// Delegates all start-up work to the presenter, which drives the view through the methods
        /// below.
        /// </summary>
        public void InitControl()
        {
            Presenter.Init();
        }



        /// <summary>
        /// Init the client side javascript that will init the client side widgets.
        /// </summary>
        private void InitPresentation()
        {
            // Loads the stored expressions for the current EventRuleId together with their
            // presentation values; for a new rule (ID 0) this may return null.
            EventExpressionEvaluatorReader reader = new EventExpressionEvaluatorReader();
            EventExpressionEvaluatorBag ruleExpressions = reader.GetByIDWithPresenterValues(EventRuleId);
            // The literal JSON null is kept when no rule was found, so the client call still gets
            // a valid first argument.
            string jsonRule = "null";

            if (ruleExpressions != null)
            {
                // Serializes the whole expression bag to JSON text in memory, so it can be placed
                // directly into the startup script.
                StringBuilder sbRule = new StringBuilder();
                using (System.IO.TextWriter writer = new System.IO.StringWriter(sbRule))
                using (JsonWriter jsonWriter = new JsonTextWriter(writer))
                    Privitix.Serialization.Json.Serialize(ruleExpressions, jsonWriter);
                jsonRule = sbRule.ToString();
            }

            //get all notifier names (in a json array) to fill autocompletion lists in client side rule setup js methods
            List<string> notifierNames = new List<string>();

            // Only argument notifiers with a non-empty ArgumentName contribute. Each one is
            // rebuilt from its control with the database ID taken from the control ID.
            foreach (INotifierControl notifier in m_FindControls<INotifierControl>(this.PanelNotifiers))
            {
                if ((notifier as ArgumentNotifierControl) != null)
                {
                    var argNotifier = notifier.ToNotifier(m_GetDatabaseID(notifier)) as WelmeRel.Online.Notification.Argument.ArgumentNotifier;
                    if (argNotifier != null)
                    {
                        if (!String.IsNullOrEmpty(argNotifier.ArgumentName))
                        {
                            notifierNames.Add(argNotifier.ArgumentName);
                        }
                    }
                }
            }
            // Sorting gives the client autocompletion list a stable alphabetical order regardless
            // of the order of the notifier rows.
            notifierNames.Sort();

            StringBuilder sbNotifiers = new StringBuilder();
            using (System.IO.TextWriter writer = new System.IO.StringWriter(sbNotifiers))
            using (JsonWriter jsonWriter = new JsonTextWriter(writer))
            {
                // Produces a plain JSON string array; with no argument notifiers it is "[]".
                jsonWriter.WriteStartArray();

                foreach (string notifierName in notifierNames)
                    jsonWriter.WriteString(notifierName);

                jsonWriter.WriteEndArray();
            }
            string jsonNotifierNames = sbNotifiers.ToString();

            // For a new rule with no argument notifiers the script becomes
            // "window.parent.Privitix.EventRuleForm.setRule(null, []);". The call targets the
            // parent window, so this control is expected to be hosted in a frame or child window.
            string initScript = string.Format("window.parent.Privitix.EventRuleForm.setRule({0}, {1});", jsonRule, jsonNotifierNames);
            // The fixed key "setRule" means that only one such script is emitted per response,
            // even if this method runs more than once.
            this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "setRule", initScript, true);
        }

        /// <summary>
        /// Kept in ViewState so the rule being edited is known on every postback. An unset value
        /// reads as 0, which FetchData treats as a new rule.
        /// </summary>
        private int EventRuleId
        {
            get
            {
                if (ViewState["EventRuleId"] == null)
                    return 0;
                else
                    return (int)ViewState["EventRuleId"];
            }
            set
            {
                ViewState["EventRuleId"] = value;
            }
        }

		/// <summary>
		/// List individual event rule to the client and let the user browse and edit.
		/// If the eventId is zero we are creating a new rule.
		/// </summary>
		public void FetchData(int eventId)
		{
            // Stored before the events are raised, so the handlers and every later postback see
            // the same ID.
            EventRuleId = eventId;

			if (eventId == 0)
			{
				if (OnNewRule != null) {
					OnNewRule(this, null);
				}
			}
			else
			{
				//Trigger event selected, load the rule setup UI.
                if (OnRuleSelected != null)
                    OnRuleSelected(eventId);
			}
		}

        /// <summary>
        /// Lazily creates the presenter if Page_Load has not already done so; the presenter is
        /// handed this control as its view.
        /// </summary>
        public virtual EventRuleWindowPresenter Presenter
        {
            get
            {
                if (this.m_presenter == null)
                {
                    this.m_presenter = new EventRuleWindowPresenter(this);
                }
                return m_presenter;
            }
        }

        /// <summary>
        /// Inserted unescaped between single quotes in the CloseWindow script, so it must not
        /// contain a quote.
        /// </summary>
        public string ParentWindowId
        {
            get;
            set;
        }
		
        /// <summary>
        /// Closes the parent window. One presenter should never call CloseWindow(...) two times
        /// since it is ambigious in the user view. In that case 
        /// the parent should show a dialogue box before closing.
        /// </summary>
        /// <param name="refreshParentWindow">True to update parent.</param>
        public void CloseWindow(bool refreshParentWindow)
        {
            // With ParentWindowId "w1" and refresh requested, the script is "refreshParent();
            // closeWindow('w1');"; without refresh, only the closeWindow call is emitted.
            string _strOpenerCall = null;

            if (refreshParentWindow)
            {
                _strOpenerCall = "refreshParent(); closeWindow('" + ParentWindowId + "');";
            }
            else
            {
                _strOpenerCall = "closeWindow('" + ParentWindowId + "');";
            }
            // Registered under the fixed key "close", so a second call in the same response does
            // not add a second script.
            Page.ClientScript.RegisterStartupScript(Page.GetType(), "close", _strOpenerCall, true);
        }
        
        /// <summary>
        /// Blocks saving and deleting by disabling Save, hiding the save dialog and hiding Delete
        /// outright, not merely disabling it.
        /// </summary>
        public void DisableButtons()
        {
            ButtonSave.Enabled = false;
            DivSaveWithErrorsDialogue.Visible = false;
            ButtonDelete.Visible = false;
        }

        /// <summary>
        /// Sets the texts of the six command buttons from the server language strings.
        /// </summary>
        public virtual void Translate()
        {
            ButtonSave.Text = Lang.Server["CC_RULE_EDIT_BUTTON_SAVE"];
            ButtonCancel.Text = Lang.Server["CC_RULE_EDIT_BUTTON_CANCEL"];
            ButtonDelete.Text = Lang.Server["CC_RULE_EDIT_BUTTON_DELETE"];
            ButtonRefresh.Text = Lang.Server["CC_RULE_EDIT_BUTTON_REFRESH"];
            ButtonSaveIgnoreWarnings.Text = Lang.Server["CC_RULE_BUTTON_SAVE_WITH_WARNINGS"];
            ButtonCloseWarningDialouge.Text = Lang.Server["CC_RULE_BUTTON_CLOSE_WARNING_DIALOUGE"];
        }

        /// <summary>
        /// Finds the refreshable controls among the notifier controls on the page. 
        /// Created due to template control must be selected in different ways. 
        /// </summary>
        /// <returns></returns>
        public List<WelmeRel.Presentation.IRefreshableControl> GetRefreshableControls()
        {
            // Searches the notifier panel depth-first, so refreshable controls nested anywhere
            // inside a notifier row are included.
            List<WelmeRel.Presentation.IRefreshableControl> controls = new List<WelmeRel.Presentation.IRefreshableControl>();
            foreach (IRefreshableControl control in m_FindControls<IRefreshableControl>(this.PanelNotifiers))
            {
                if (control is IRefreshableControl)
                {
                    controls.Add(control as WelmeRel.Presentation.IRefreshableControl);
                }
            }
            return controls;
        }

        #endregion

        #region Accordion event handlers
        /// <summary>
        /// The CommandArgument holds the step index as text; int.Parse throws if it is not a
        /// number, and an index outside Items throws as well.
        /// </summary>
        protected void Accordion_ItemExpand(object sender, CommandEventArgs e)
        {
            int index = int.Parse(e.CommandArgument.ToString());

            AccordionItem item = Accordion.Items[index];
            Accordion.ExpandItem(item);
        }

        protected void Accordion_ItemCollapse(object sender, CommandEventArgs e)
        {
            int index = int.Parse(e.CommandArgument.ToString());

            AccordionItem item = Accordion.Items[index];
            Accordion.CollapseItem(item);
        }

        /// <summary>
        /// Going back always disables Save, so the user has to come forward again through
        /// Accordion_Next, which re-runs validation.
        /// </summary>
        protected void Accordion_Previous(object sender, CommandEventArgs e)
        {
            this.ButtonSave.Enabled = false;

            int index = int.Parse(e.CommandArgument.ToString());

            // On the first step (index 0) there is nothing before it, and the accordion stays
            // where it is.
            if (index != 0)
            {
                AccordionItem itemPrev = Accordion.Items[index - 1];
                Accordion.MoveTo(itemPrev);
            }
        }

        /// <summary>
        /// Validates the step being left, asks OnStepChange whether to take over, and otherwise
        /// moves forward or enables saving. With six items and no errors, index 2 moves to item 3,
        /// while index 5 (the last) enables Save. Any error-severity message on any step keeps the
        /// user in place and leaves Save disabled.
        /// </summary>
        protected void Accordion_Next(object sender, CommandEventArgs e)
        {
            int index = int.Parse(e.CommandArgument.ToString());

            AccordionItem item = Accordion.Items[index];
            IEnumerable<ValidationError> errors = null;

            //Validate the step we left.
            bool handled = false;
            bool isErrors = false;
            if (OnValidateStep != null) {
                // Requires the handler to return a sequence: a null result would fail in the
                // foreach below.
                errors = OnValidateStep(index);
                item.ClearErrors();
                foreach (ValidationError e3 in errors) {
                    // Each message is shown translated into the current locale, while its severity
                    // is kept.
                    item.AddError(new ValidationError(e3.ToString(this.ApplicationContext.Locale.Lang, this.LanguageModuleName), e3.Severity));
                    // Only Severity.Error blocks moving on; a step with only warnings still
                    // advances, but its warnings are shown.
                    if (!isErrors && e3.Severity == Severity.Error) {
                        isErrors = true;
                    }
                }
            }

            //Notify us and ask to cancel the step change, either if we are at last step by setting isLastStep and hand in 
            // Validation errors.
            if (OnStepChange != null) {
                // A handler that sets handled to true takes full control of the step change, and
                // nothing below runs.
                OnStepChange(index, out handled);
            }
            
            if (!handled){
                // Reaching the last step or finding errors both land in the else branch, where
                // Save becomes enabled only if there were no errors.
                if (index + 1 != Accordion.Items.Count && !isErrors)
                {
                    // go to next step
                    AccordionItem itemNext = Accordion.Items[index + 1];
                    Accordion.MoveTo(itemNext);
                }
                else
                {
                    // go to save
                    this.ButtonSave.Enabled = !isErrors;
                }
            }
        }
        #endregion

        #region General properties
        public string Name
        {
            get { return TextBoxRuleName.Text; }
            set { TextBoxRuleName.Text = value; }
        }

        public string Description
        {
            get { return TextBoxRuleDescription.Text; }
            set { TextBoxRuleDescription.Text = value; }
        }

        /// <summary>
        /// The setter also shows or hides the presentation placeholder; the getter reads only the
        /// checkbox.
        /// </summary>
        public bool SupportUI
        {
            get { return CheckBoxRealTime.Checked; }
            set
            {
                CheckBoxRealTime.Checked = value;
                PlaceHolderPresentation.Visible = CheckBoxRealTime.Checked;
            }
        }

        /// <summary>
        /// Read from the Enabled radio button alone, so the rule counts as disabled whenever that
        /// button is unchecked.
        /// </summary>
        public bool Disabled
        {
            get { return !RadioButtonEnabled.Checked; }
            set
            {
                RadioButtonEnabled.Checked = !value;
                RadioButtonDisabled.Checked = value;
            }
        }

        /// <summary>
        /// The setter keeps the two radio buttons opposite; the getter reads only the auto-close
        /// button.
        /// </summary>
        public bool AutoClose
        {
            get { return RadioButtonAutoClose.Checked; }
            set
            { 
                RadioButtonAutoClose.Checked = value;
                RadioButtonManualClose.Checked = !value;
            }
        }

        public string PresenterValues
        {
            get
            {
                return this.HiddenFieldPresentation.Value;
            }
            set
            {
                this.HiddenFieldPresentation.Value = value;
            }
        }

        /// <summary>
        /// When set, the checkbox text is assigned separately in SetMode.
        /// </summary>
        public bool FinishOnPreCondition
        {
            get { return this.CheckBoxFinishOnPreCond.Checked; }
            set { this.CheckBoxFinishOnPreCond.Checked = value; }
        }
        #endregion

        #region User matching properties

        public UserMatchMethod UserMatchMethod
        {
            get
            {
                // The getter throws when neither radio button is checked, which happens after the
                // setter receives a value other than Tags or Roles.
                if (RadioButtonTags.Checked)
                    return UserMatchMethod.Tags;
                else if (RadioButtonRoles.Checked)
                    return UserMatchMethod.Roles;
                else
                    throw new Exception("unhandled radio button");
            }
            set
            {
                // Each radio button is checked only when it matches the value, so any other enum
                // value clears both.
                RadioButtonTags.Checked = (value == UserMatchMethod.Tags);
                RadioButtonRoles.Checked = (value == UserMatchMethod.Roles);
            }
        }
        #endregion

        /// <summary>
        /// Write-only; it changes Enabled, whereas DisableButtons and SetMode change Delete's
        /// visibility.
        /// </summary>
        public bool CanDelete
        {
            set { ButtonDelete.Enabled = value; }
        }

        /// <summary>
        /// Lists the tags.
        /// </summary>
        public void ListRuleTags(IEnumerable<UserTag> tags, List<int> selected)
        {
            // Pairs every tag with whether its ID is in the selected list; the bool becomes the
            // initial checkbox state.
            List<KeyValuePair<UserTag, bool>> _enumerationToDisplay = new List<KeyValuePair<UserTag, bool>>();

            foreach (UserTag tag in tags)
            {
                _enumerationToDisplay.Add(new KeyValuePair<UserTag, bool>(tag, selected.Contains(tag.ID)));
            }

            // Selected tags come first and ties are ordered by name, case-insensitive and
            // culture-invariant. For example, "beta" (selected), "Alpha" and "alpha2" (selected)
            // end up as alpha2, beta, Alpha.
            _enumerationToDisplay.Sort(
                        delegate(KeyValuePair<UserTag, bool> a, KeyValuePair<UserTag, bool> b)
                        {
                            if (a.Value == b.Value)
                            {
                                return string.Compare(a.Key.Name, b.Key.Name, StringComparison.InvariantCultureIgnoreCase);
                            }
                            else
                            {
                                if (a.Value == true)
                                {
                                    return -1;
                                }
                                else
                                {
                                    return 1;
                                }
                            }
                        }
                    );
            // Binding runs RepeaterTags_DataBinding for each row, which turns each pair into a
            // checkbox.
            this.RepeaterTags.DataSource = _enumerationToDisplay;
            this.RepeaterTags.DataBind();
        }

        /// <summary>
        /// Same ordering as ListRuleTags: selected roles first, then by name, case-insensitive.
        /// </summary>
        public void ListRuleRoles(IEnumerable<Privitix.Directory.Security.RoleTag> tags, List<int> selected)
        {
            List<KeyValuePair<Privitix.Directory.Security.RoleTag, bool>> _enumerationToDisplay = new List<KeyValuePair<Privitix.Directory.Security.RoleTag, bool>>();

            foreach (Privitix.Directory.Security.RoleTag tag in tags)
            {
                _enumerationToDisplay.Add(new KeyValuePair<Privitix.Directory.Security.RoleTag, bool>(tag, selected.Contains(tag.ID)));
            }

            _enumerationToDisplay.Sort(
                        delegate(KeyValuePair<Privitix.Directory.Security.RoleTag, bool> a, KeyValuePair<Privitix.Directory.Security.RoleTag, bool> b)
                        {
                            if (a.Value == b.Value)
                            {
                                return string.Compare(a.Key.Name, b.Key.Name, StringComparison.InvariantCultureIgnoreCase);
                            }
                            else
                            {
                                if (a.Value == true)
                                {
                                    return -1;
                                }
                                else
                                {
                                    return 1;
                                }
                            }
                        }
                    );
            this.RepeaterRoles.DataSource = _enumerationToDisplay;
            this.RepeaterRoles.DataBind();
        }
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// Header, footer and separator rows are skipped; only item and alternating rows carry a
        /// tag pair.
        /// </summary>
        protected void RepeaterTags_DataBinding(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                CheckBox _checkBoxTag = e.Item.FindControl("CheckBoxTag") as CheckBox;
                if (_checkBoxTag != null)
                {
                    // Marks a tag that has no users, so its checkbox can be highlighted with a
                    // warning style.
                    bool _checkedBecauseNoUsers = false;

                    // The DataItem must be the KeyValuePair built in ListRuleTags; any other data
                    // source makes this cast throw.
                    KeyValuePair<UserTag, bool> _tag = (KeyValuePair<UserTag, bool>) e.Item.DataItem;

                    ErrorControl _errorTagNeedsUsers = e.Item.FindControl("ErrorControlNoUserInTag") as ErrorControl;
                    if (_errorTagNeedsUsers != null)
                    {
                        // A tag with no users gets a warning that is shown next to the checkbox;
                        // the tag can still be selected.
                        if (_tag.Key.UsersIDs.Count == 0)
                        {
                            _checkedBecauseNoUsers = true;
                            ValidationError _tagNeedsUsers = new Privitix.Validation.ValidationError(WebContext.Locale.Lang[LanguageModuleName].Server["TAG_HAS_NO_USERS"], Severity.Warn);
                            _errorTagNeedsUsers.AddError(_tagNeedsUsers);
                        }
                    }

                    _checkBoxTag.Checked = _tag.Value;
                    _checkBoxTag.Text = _tag.Key.Name;
                    if (_checkedBecauseNoUsers)
                    {
                        _checkBoxTag.CssClass = "TextWarning";
                    }
                    // The tag ID is stored as a "value" attribute, and the Tags getter parses it
                    // back.
                    _checkBoxTag.Attributes.Add("value", _tag.Key.ID.ToString());
                }
                else
                {
                    m_nlog.Warn("Could not find Tag CheckBox in repeater " + RepeaterTags.ID);
                }
            }
        }

        /// <summary>
        /// Same as RepeaterTags_DataBinding but for roles, without the empty-tag warning.
        /// </summary>
        protected void RepeaterRoles_DataBinding(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                CheckBox _checkBoxRole = e.Item.FindControl("CheckBoxRole") as CheckBox;
                if (_checkBoxRole != null)
                {
                    // The DataItem must be the pair built in ListRuleRoles.
                    KeyValuePair<Privitix.Directory.Security.RoleTag, bool> _role = (KeyValuePair<Privitix.Directory.Security.RoleTag, bool>) e.Item.DataItem;

                    _checkBoxRole.Checked = _role.Value;
                    _checkBoxRole.Text = _role.Key.Name;
                    _checkBoxRole.Attributes.Add("value", _role.Key.ID.ToString());
                }
                else
                {
                    m_nlog.Warn("Could not find Role CheckBox in repeater " + RepeaterRoles.ID);
                }
            }
        }

        /// <summary>
        /// A lazy iterator: it reads checkbox states only when enumerated. Every CheckBox in the
        /// repeater must have a numeric "value" attribute, or int.Parse throws.
        /// </summary>
        public IEnumerable<int> Tags
        {
            get
            {
                foreach (CheckBox _checkbox in this.m_FindControls<CheckBox>(RepeaterTags))
                {
                    if (_checkbox.Checked)
                    {
                        yield return int.Parse(_checkbox.Attributes["value"]);
                    }
                }
            }
        }

        /// <summary>
        /// Works like Tags, but reads the role checkboxes in RepeaterRoles.
        /// </summary>
        public IEnumerable<int> Roles
        {
            get
            {
                foreach (CheckBox _checkbox in this.m_FindControls<CheckBox>(RepeaterRoles))
                {
                    if (_checkbox.Checked)
                    {
                        yield return int.Parse(_checkbox.Attributes["value"]);
                    }
                }
            }
        }
        #region Preconditions

        /// <summary>
        /// Rebuilds the panel from scratch; a loaded control that does not implement
        /// IEvaluatorPreConditionControl is skipped silently.
        /// </summary>
        public void ListPreConditions(IEnumerable<EvaluatorPreCondition> enumerablePreConditions)
        {
            PanelPreConditions.Controls.Clear();

            foreach (EvaluatorPreCondition preCondition in enumerablePreConditions)
            {
                string vFile = ResolveUrl(preCondition.VirtualASCXFilePath);
                // Load failures are logged and rethrown by m_LoadControlPlugin, so one broken path
                // stops the whole list.
                UserControlBase expCtrl = m_LoadControlPlugin(vFile);

                if (expCtrl is IEvaluatorPreConditionControl)
                {
                    // With ID 12 and path "/c/p.ascx", the ID becomes "12_/c/p.ascx_<guid>".
                    // m_GetDatabaseID later reads 12 back, CreateChildControls reads the path, and
                    // the GUID keeps repeated types distinct.
                    string ID = string.Format("{0}_{1}_{2}", preCondition.ID, vFile, Guid.NewGuid().ToString());

                    // The control goes into the tree first; it then receives its ID and its data.
                    m_AppendPreCondition(expCtrl, ID);

                    expCtrl.ID = ID;
                    (expCtrl as IEvaluatorPreConditionControl).FromEvaluatorPreCondition(preCondition);

                }
            }
        }

        /// <summary>
        /// Each control rebuilds its condition with the database ID taken from its own ID, so new
        /// and stored conditions are told apart by that number.
        /// </summary>
        public IEnumerable<EvaluatorPreCondition> PreConditions
        {
            get
            {
                foreach (IEvaluatorPreConditionControl preConditionControl in m_FindControls<IEvaluatorPreConditionControl>(this.PanelPreConditions))
                {
                    // Enumerated lazily: each read walks the panel again and builds new condition
                    // objects.
                    EvaluatorPreCondition preCondition = preConditionControl.ToEvaluatorPreCondition(m_GetDatabaseID(preConditionControl));
                    yield return preCondition;
                }
            }
        }
        #endregion

        #region Postconditions
        /// <summary>
        /// Same flow as ListPreConditions for post-conditions, in their own panel.
        /// </summary>
        public void ListPostConditions(IEnumerable<EvaluatorPostCondition> enumerablePostConditions)
        {
            PanelPostConditions.Controls.Clear();

            foreach (EvaluatorPostCondition postCondition in enumerablePostConditions)
            {
                string vFile = ResolveUrl(postCondition.VirtualASCXFilePath);
                UserControlBase expCtrl = m_LoadControlPlugin(vFile);

                if (expCtrl is IEvaluatorPostConditionControl)
                {
                    string ID = string.Format("{0}_{1}_{2}", postCondition.ID, vFile, Guid.NewGuid().ToString());

                    m_AppendPostCondition(expCtrl, ID);

                    expCtrl.ID = ID;
                    (expCtrl as IEvaluatorPostConditionControl).FromEvaluatorPostCondition(postCondition);

                }
            }
        }

        /// <summary>
        /// Works like PreConditions: each control rebuilds its post-condition with the ID parsed
        /// from its control ID.
        /// </summary>
        public IEnumerable<EvaluatorPostCondition> PostConditions
        {
            get
            {
                foreach (IEvaluatorPostConditionControl postConditionControl in m_FindControls<IEvaluatorPostConditionControl>(this.PanelPostConditions))
                {
                    EvaluatorPostCondition postCondition = postConditionControl.ToEvaluatorPostCondition(m_GetDatabaseID(postConditionControl));
                    yield return postCondition;
                }
            }
        }
        #endregion

        #region Expressions

        /// <summary>
        /// True means all expressions must match (And); the setter keeps the Or button opposite.
        /// </summary>
        public bool ExpressionOperatorMatchAll
        {
            get { return this.RadioButtonAnd.Checked; }
            set
            {
                RadioButtonAnd.Checked = value;
                RadioButtonOr.Checked = !value;
            }
        }

        /// <summary>
        /// Same as ExpressionOperatorMatchAll, but for the end-expression operator.
        /// </summary>
        public bool EndExpressionOperatorMatchAll
        {
            get { return this.RadioButtonEndAnd.Checked; }
            set
            {
                RadioButtonEndAnd.Checked = value;
                RadioButtonEndOr.Checked = !value;
            }
        }

        /// <summary>
        /// Clears both expression panels and sorts each UI-capable expression into the start or end
        /// panel by IsEndExpression; expressions without UI support are left out.
        /// </summary>
        public void ListExpressions(IEnumerable<EventExpression> expressions)
        {
            PanelExpressions.Controls.Clear();
            PanelEndExpressions.Controls.Clear();
            
            foreach (EventExpression expression in expressions)
            {
                if (expression.SupportUI)
                {
                    string vFile = ResolveUrl(expression.VirtualASCXFilePath);
                    UserControlBase expCtrl = m_LoadControlPlugin(vFile);

                    if (expCtrl is IEventExpressionControl)
                    {
                        string ID = string.Format("{0}_{1}_{2}", expression.ID, vFile, Guid.NewGuid().ToString());

                        if (!expression.IsEndExpression)
                        {
                            m_AppendExpression(expCtrl, ID, PanelExpressions);
                        }
                        else
                        {
                            m_AppendExpression(expCtrl, ID, PanelEndExpressions);
                        }

                        expCtrl.ID = ID;
                        (expCtrl as WelmeRel.WebControls.EventExpressions.IEventExpressionControl).FromEventExpression(expression);
                        // Read-only expressions are shown but disabled, and
                        // ButtonExpressionCommand_Clicked refuses to remove them.
                        expCtrl.Enabled = !expression.ReadOnlyUI;
                       

                    }

                    
                }                       
            }

            // Must run after all rows are added, because the buttons compare against the final row
            // count to show only the last Add button.
            m_SetupAddRemoveButtons(PanelExpressions);            
            m_SetupAddRemoveButtons(PanelEndExpressions);
            m_SetupAdvancedExpressionsPanel();

            // Each expression is one row Panel, so Controls.Count is the number of rows. With two
            // expressions the type drop-down is hidden and the And/Or choice is shown; with none,
            // the drop-down is shown and the operator hidden.
            this.DropDownListExpressionTypes.Visible = (this.PanelExpressions.Controls.Count == 0);
            this.DropDownListEndExpressionTypes.Visible = (this.PanelEndExpressions.Controls.Count == 0);

            this.PlaceHolderBooleanOperator.Visible = (PanelExpressions.Controls.Count > 1);
            this.PlaceHolderEndBooleanOperator.Visible = (PanelEndExpressions.Controls.Count > 1);
        }

        /// <summary>
        /// Rebuilds both type drop-downs. Each starts with a "-1" placeholder, and only types that
        /// support UI and are not read-only are offered.
        /// </summary>
        public void ListExpressionTypes(IEnumerable<KeyValuePair<EventExpression, LoadableType>> expressionTypes)
        {
            DropDownListExpressionTypes.Items.Clear();
            DropDownListEndExpressionTypes.Items.Clear();

            DropDownListExpressionTypes.Items.Add(new ListItem(Lang.Server["CC_RULES_SELECT"], "-1"));
            DropDownListEndExpressionTypes.Items.Add(new ListItem(Lang.Server["CC_RULES_SELECT"], "-1"));

            List<KeyValuePair<string, string>> localizedNames = new List<KeyValuePair<string, string>>();
            List<string> unlocalizedNames = new List<string>();

            foreach (var item in expressionTypes)
            {
                // The display text is the localized type name, and the value is the loadable type
                // ID that the SelectedIndexChanged handlers send to the presenter.
                if (item.Key.SupportUI && item.Key.ReadOnlyUI == false)
                {
                    localizedNames.Add(new KeyValuePair<string, string>(Lang.Server[item.Key.Name], item.Value.ID.ToString()));
                }
                // Collects the localized names of types allowed once per rule, so they can be
                // handled specially below.
                if (item.Key.OnePerRule)
                {
                    unlocalizedNames.Add(Lang.Server[item.Key.Name]);
                }
                
            }

            // Sorts by localized display text, case-insensitive, so the list order follows the
            // user's language.
            localizedNames.Sort(delegate(KeyValuePair<string, string> a, KeyValuePair<string, string> b)
            { return string.Compare(a.Key, b.Key, StringComparison.InvariantCultureIgnoreCase); });

            foreach (var item in localizedNames)
            {
                ListItem listItem = new ListItem(item.Key, item.Value);
                this.DropDownListExpressionTypes.Items.Add(listItem);
                // A one-per-rule type is disabled in the start list when a start expression of the
                // same localized name already exists, and in that case it is not added to the end
                // list. Every other type also goes into the end list.
                if (unlocalizedNames.Contains(item.Key) && this.PanelExpressions.Controls.Count > 0)
                {
                    foreach (IEventExpressionControl c in this.m_FindControls<IEventExpressionControl>(this.PanelExpressions))
                    {
                        if (c != null && Lang.Server[c.ToEventExpression(0).Name] == item.Key)
                        {
                            
                                ListItem foundListItem = findListItemByLocalizedText(this.DropDownListExpressionTypes, item.Key);
                                if (foundListItem != null) foundListItem.Enabled = false;
                        }
                    }
                }
                else
                {
                    // The same ListItem instance is added to both drop-downs.
                    DropDownListEndExpressionTypes.Items.Add(listItem);
                }
            }
        }

        /// <summary>
        /// Yields start expressions first, then end expressions, with IsEndExpression set from the
        /// panel each came from rather than from the control. Controls that return null are
        /// skipped.
        /// </summary>
        public IEnumerable<EventExpression> Expressions
        {
            get
            {
                foreach (IEventExpressionControl c in this.m_FindControls<IEventExpressionControl>(this.PanelExpressions))
                {
                    EventExpression expression = (c as IEventExpressionControl).ToEventExpression(m_GetDatabaseID(c));

                    if (expression != null)
                    {
                        expression.IsEndExpression = false;
                        yield return expression;
                    }
                }
                foreach (IEventExpressionControl c in this.m_FindControls<IEventExpressionControl>(this.PanelEndExpressions))
                {
                    EventExpression expression = (c as IEventExpressionControl).ToEventExpression(m_GetDatabaseID(c));
                    
                    if (expression != null)
                    {
                        expression.IsEndExpression = true;
                        yield return expression;
                    }
                }
            }
        }

        /// <summary>
        /// After the row is removed, the type's entry in the start drop-down is re-enabled, so a
        /// one-per-rule type can be chosen again.
        /// </summary>
        public void RemoveExpression(EventExpression expression, string strCustomID)
        {
            RemoveExpression(expression, strCustomID, this.PanelExpressions);

            ListItem foundListItem = findListItemByLocalizedText(this.DropDownListExpressionTypes, expression.Name);
            if (foundListItem != null) foundListItem.Enabled = true;
        }

        public void RemoveEndExpression(EventExpression expression, string strCustomID)
        {
            RemoveExpression(expression, strCustomID, this.PanelEndExpressions);
        }

        /// <summary>
        /// Shared by both removal paths. It finds the plugin control by the ID the presenter passed
        /// back, removes its whole row and refreshes visibility, buttons and the advanced panel.
        /// </summary>
        private void RemoveExpression(EventExpression expression, string strCustomID, System.Web.UI.WebControls.Panel expPanel)
        {
            // If no control has this ID, FindControl returns null and m_FindContainerControl
            // throws when it reads Parent.
            Control ctrl = expPanel.FindControl(strCustomID);
            // Climbs from the plugin control to the row Panel built in m_AppendExpression, so the
            // buttons and table markup are removed with it.
            ctrl = m_FindContainerControl(ctrl);
            expPanel.Controls.Remove(ctrl);

            // The same visibility rules as ListExpressions, recomputed from the remaining row
            // count.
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
            m_SetupAddRemoveButtons(expPanel);
            m_SetupAdvancedExpressionsPanel();
        }

        /// <summary>
        /// Adds to the start panel and, for a one-per-rule type, disables its entry in the start
        /// drop-down so it cannot be added twice.
        /// </summary>
        public void AddExpression(EventExpression expression)
        {
            AddExpression(expression, this.PanelExpressions);

            if (expression.OnePerRule)
            {
                ListItem foundListItem  = findListItemByLocalizedText(this.DropDownListExpressionTypes, expression.Name);
                if (foundListItem != null) foundListItem.Enabled = false;
            }
        }

        public void AddEndExpression(EventExpression expression)
        {
            AddExpression(expression, this.PanelEndExpressions);
        }

        /// <summary>
        /// Only UI-capable expressions are added; otherwise the panels and buttons stay untouched.
        /// </summary>
        private void AddExpression(EventExpression expression, System.Web.UI.WebControls.Panel expPanel)
        {
            if (expression.SupportUI)
            {
                string vFile = ResolveUrl(expression.VirtualASCXFilePath);
                UserControlBase expCtrl = m_LoadControlPlugin(vFile);


                if (expCtrl is IEventExpressionControl)
                {
                    // Counts the controls already in this panel to build a non-positive
                    // placeholder database ID.
                    List<IEventExpressionControl> lstExpCtrl = new List<IEventExpressionControl>(this.m_FindControls<IEventExpressionControl>(expPanel));

                    // With two expressions already present the prefix is "-2" (the first new one
                    // gets "0"), so m_GetDatabaseID yields 0 or a negative number for new rows and
                    // never a positive stored ID.
                    string ID = string.Format("{0}_{1}_{2}", lstExpCtrl.Count * -1, vFile, Guid.NewGuid().ToString());

                    m_AppendExpression(expCtrl, ID, expPanel);
                    expCtrl.ID = ID;

                    (expCtrl as IEventExpressionControl).FromEventExpression(expression);
                }

                // Runs even when the loaded control was not an expression control, so the counts
                // reflect whatever rows the panel holds.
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

                m_SetupAddRemoveButtons(expPanel);
                m_SetupAdvancedExpressionsPanel();
            }
        }

        /// <summary>
        /// Translates the key with the server language module and returns the first item with that
        /// text, or null if none matches.
        /// </summary>
        private ListItem findListItemByLocalizedText(DropDownList list, string strUnlocalizedText)
        {
            return list.Items.FindByText(Lang.Server[strUnlocalizedText]);
        }
        #endregion

        #region Notifiers 

        /// <summary>
        /// Rebuilds the notifier panel: each UI-capable notifier becomes a row with its plugin
        /// control and a group textbox. Read-only notifiers are shown disabled.
        /// </summary>
        public void ListNotifiers(IEnumerable<Notifier> notifiers, ITemplateResolver templateResolver)
        {
            //remove all notifier controls in a notifier panel
            PanelNotifiers.Controls.Clear();

            //Add the needed ones (INotifierControls)
            foreach (Notifier notifier in notifiers)
            {
                if (notifier.SupportUI)
                {
                    string vFile = ResolveUrl(notifier.VirtualASCXFilePath);
                    UserControlBase notifierCtrl = m_LoadControlPlugin(vFile);

                    if (notifierCtrl is INotifierControl)
                    {
                        // Same "<databaseId>_<path>_<guid>" scheme as the other plugin lists;
                        // m_AppendNotifier also uses it for the group textbox ID.
                        string ID = string.Format("{0}_{1}_{2}", notifier.ID, vFile, Guid.NewGuid().ToString());

                        m_AppendNotifier(notifierCtrl, ID);
                    
                        notifierCtrl.ID = ID;
                        (notifierCtrl as INotifierControl).FromNotifier(notifier, templateResolver);
					
						//Set the notifier group so that it can be reached to mark the group empty
						TextBox tb = (TextBox)notifierCtrl.Parent.FindControl(string.Format("tbNotifierGroup_{0}", notifierCtrl.ID));
						// The textbox was created by m_AppendNotifier as "tbNotifierGroup_" plus
						// this same ID, so the cast and lookup succeed only while both use the
						// same ID.
						tb.Text = notifier.NotifierGroup;
						
                        notifierCtrl.Enabled = !notifier.ReadOnlyUI;
                    }
                }
			}

            // Hides every Add button except the last row's and disables removal of the channel
            // notifier row.
            m_SetupAddRemoveButtons(PanelNotifiers);

            if (PanelNotifiers.Controls.Count == 0)
            {
                DropDownListNotifierTypes.Visible = true;
            }
            else
            {
                DropDownListNotifierTypes.Visible = false;
            }
        }

        /// <summary>
        /// Fills the notifier type drop-down after a "-1" placeholder, offering only types that
        /// support UI and are not read-only.
        /// </summary>
        public void ListNotifierTypes(IEnumerable<KeyValuePair<Notifier, LoadableType>> notifierTypes)
        {
            DropDownListNotifierTypes.Items.Clear();
            DropDownListNotifierTypes.Items.Add(new ListItem(Lang.Server["CC_NOTIFIER_SELECT"], "-1"));

            foreach (var item in notifierTypes)
            {
                if (item.Key.SupportUI && item.Key.ReadOnlyUI == false) {
                    // Falls back to the module name as the display text when the notifier's
                    // language module is not available.
                    string notifierName = item.Key.ModuleName;
                    Language.Module module = WebContext.Locale.Lang[item.Key.ModuleName];
                    if (module != null) {
                        // ButtonNotifierCommand_Clicked builds this text again the same way to
                        // find the entry, so both places must produce identical text.
                        notifierName = module.Server[item.Key.NotifierTypeName];
                    }
                    DropDownListNotifierTypes.Items.Add(new ListItem(notifierName, item.Value.ID.ToString()));
                } 
            }
        }

        /// <summary>
        /// Adds a new notifier row with a non-positive placeholder ID and the default group; the
        /// group's textbox starts with Notifier.DEFAULT_GROUP.
        /// </summary>
        public void AddNotifier(Notifier notifier, ITemplateResolver templateResolver)
        {
            if (notifier.SupportUI)
            {
                string vFile = ResolveUrl(notifier.VirtualASCXFilePath);
                UserControlBase notifierCtrl = m_LoadControlPlugin(vFile);

                if (notifierCtrl is INotifierControl)
                {
                    List<INotifierControl> lstNotifierCtrl = new List<INotifierControl>(this.m_FindControls<INotifierControl>(PanelNotifiers));

                    // With one notifier already present the prefix is "-1", marking the row as not
                    // yet stored.
                    string ID = string.Format("{0}_{1}_{2}", lstNotifierCtrl.Count * -1, vFile, Guid.NewGuid().ToString());
                                        
                    m_AppendNotifier(notifierCtrl, ID);
                    notifierCtrl.ID = ID;
                    (notifierCtrl as INotifierControl).FromNotifier(notifier, templateResolver);
                    //Set the notifier group so that it can be reached to mark the group empty
                    TextBox tb = (TextBox)notifierCtrl.Parent.FindControl(string.Format("tbNotifierGroup_{0}", notifierCtrl.ID));
                    tb.Text = Notifier.DEFAULT_GROUP;
                }
                DropDownListNotifierTypes.Visible = PanelNotifiers.Controls.Count == 0;
                m_SetupAddRemoveButtons(PanelNotifiers);               

                // In wizard mode a change to the notifiers forces the user through Next again
                // before Save is enabled.
                if (Accordion.Mode == AccordionWizard.FlowMode.Wizard)
                {
                    ButtonSave.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Removes the row holding the notifier control with the given ID. Afterwards it shows the
        /// type drop-down if the panel is empty and refreshes the buttons.
        /// </summary>
        public void RemoveNotifier(Notifier notifier, string strCustomID)
        {
            // FindControl returns null for an unknown ID, and the container search then throws.
            Control ctrl = this.PanelNotifiers.FindControl(strCustomID);
            ctrl = m_FindContainerControl(ctrl);
            PanelNotifiers.Controls.Remove(ctrl);
            DropDownListNotifierTypes.Visible = PanelNotifiers.Controls.Count == 0;

            m_SetupAddRemoveButtons(PanelNotifiers);

            if (Accordion.Mode == AccordionWizard.FlowMode.Wizard)
            {
                ButtonSave.Enabled = false;
            }
        }

        /// <summary>
        /// Every INotifierControl must also be a UserControlBase, because its row's group textbox
        /// is found through ctrl.Parent.
        /// </summary>
        public IEnumerable<Notifier> Notifiers
        {
            get
            {
                foreach (INotifierControl c in this.m_FindControls<INotifierControl>(PanelNotifiers))
                {
                    UserControlBase ctrl = c as UserControlBase;
					// Looks up the group textbox by the same "tbNotifierGroup_" plus control ID
					// used when the row was built.
					TextBox tb = (TextBox)ctrl.Parent.FindControl(string.Format("tbNotifierGroup_{0}", ctrl.ID));
                    Notifier notifier = c.ToNotifier(m_GetDatabaseID(c));
					// The group typed by the user overrides whatever group the control's
					// ToNotifier set.
					notifier.NotifierGroup = tb.Text;
                    yield return notifier;
                }
            }
        }

        #endregion

        #region Control event handlers

        /// <summary>
        /// Handles both the Save button and the save-ignoring-warnings button; the sender decides
        /// whether warnings are ignored.
        /// </summary>
        protected void ButtonSave_Clicked(object sender, System.EventArgs e)
        {
            if (OnSaveRule != null)
            {
                // Only the button inside the warnings dialog sets this, so a plain Save lets the
                // presenter stop at warnings and show the dialog.
                bool ignoreWarnings = (sender == this.ButtonSaveIgnoreWarnings);
                int id = this.EventRuleId; // HACK! Only because Int cannot be sent by reference.
                OnSaveRule(ref id, ignoreWarnings);
            }
        }

        /// <summary>
        /// Passes the current rule ID to the presenter, which decides what cancelling means.
        /// </summary>
        protected void ButtonCancel_Clicked(object sender, System.EventArgs e)
        {
            if (OnCancelRule != null)
                OnCancelRule(this.EventRuleId);
        }

        /// <summary>
        /// The presenter receives the ID; a new rule has ID 0 here.
        /// </summary>
        protected void ButtonDelete_Clicked(object sender, System.EventArgs e)
        {
            if (OnDeleteRule != null)
                OnDeleteRule(this.EventRuleId);
        }

        /// <summary>
        /// Saves with warnings ignored, reloads the saved rule by the ID the save handler returned
        /// and streams it as an XML attachment. On failure the download becomes error.txt with the
        /// exception text.
        /// </summary>
        protected void DoSaveAndExport()
        {
            if (OnSaveRule != null)
            {
                bool ignoreWarnings = true;
                int id = this.EventRuleId; // HACK! Only because Int cannot be sent by reference.
                OnSaveRule(ref id, ignoreWarnings);

                EventExpressionEvaluatorWriter reader = new EventExpressionEvaluatorWriter();
                // Uses the ID returned through ref, so a rule saved for the first time is loaded
                // under its new ID rather than 0.
                reader.LoadByID(id);
                Privitix.Templating.TemplateExporter exporter = new Privitix.Templating.TemplateExporter(reader);

                try
                {
                    Response.Clear();
                    Response.ContentType = "application/octet-stream";
                    // A rule named "Alarm" downloads as "Alarm.xml"; the name is placed unescaped
                    // inside the quoted filename.
                    Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}.xml\"", reader.Name));

                    exporter.Export(Response.OutputStream, Privitix.Templating.TemplateType.EventRule);
                }
                catch (Exception ex)
                {
                    // Clears any partial export body and its headers, so the error file replaces
                    // the export instead of being appended to it.
                    Response.Clear();
                    Response.ClearHeaders();

                    Response.ContentType = "application/octet-stream";
                    Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"error.txt\""));

                    System.IO.StreamWriter output = new System.IO.StreamWriter(Response.OutputStream);
                    output.WriteLine("Error while trying to export event rule '" + reader.Name +"':");
                    output.WriteLine(ex);
                    output.Close();
                }
                finally
                {
                    // Ends the response in every case, so the normal page output is not rendered
                    // after the file.
                    Response.End();
                }
            }
        }

        protected void ButtonRefresh_Clicked(object sender, System.EventArgs e)
        {
            if (OnRefreshRule != null)
                OnRefreshRule(sender, e);
        }

        protected void ButtonCloseWarningDialouge_Clicked(object sender, System.EventArgs e)
        {
            this.DivSaveWithErrorsDialogue.Visible = false;
        }
        #endregion

        /// <summary>
        /// Shows the shared dialog with the error title and hides the ignore button, so errors
        /// cannot be saved past.
        /// </summary>
        public void ShowSaveWithErrorsDialogue(List<ValidationError> errors)
        {
            this.LabelSaveWithWarningTitle.Text = this.Lang.Server["CC_RULE_SAVE_ERROR_TITLE"];
            this.ButtonSaveIgnoreWarnings.Visible = false;
            this.DivSaveWithErrorsDialogue.Visible = true;
        }

        /// <summary>
        /// Shows the ignore-warnings button, whose click reaches ButtonSave_Clicked with
        /// ignoreWarnings true.
        /// </summary>
        public void ShowSaveWithWarningsDialogue(List<ValidationError> warnings)
        {
            this.LabelSaveWithWarningTitle.Text = this.Lang.Server["CC_RULE_SAVE_WARNING_TITLE"];
            this.DivSaveWithErrorsDialogue.Visible = true;
            this.ButtonSaveIgnoreWarnings.Visible = true;
        }

        /// <summary>
        /// Validates every step at once. It returns the raw messages to the caller and shows
        /// translated copies on each accordion item; the list is empty when no validation handler
        /// is attached.
        /// </summary>
        public List<ValidationError> CheckValid()
        {
            List<ValidationError> errors = new List<ValidationError>();

            if (OnValidateStep != null)
            {
                foreach (AccordionItem item in Accordion.Items)
                {
                    // Clears each step's old messages first, so fixed problems no longer show.
                    item.ClearErrors();

                    foreach (ValidationError e1 in OnValidateStep(item.Index)) {
                        errors.Add(e1);
                        item.AddError(new ValidationError(e1.ToString(this.ApplicationContext.Locale.Lang, this.LanguageModuleName), e1.Severity));
                    }                    
                }
            }

            return errors;
        }

        /// <summary>
        /// Writes the full exception to the log and shows only its message in the error label,
        /// which the next Page_Load clears.
        /// </summary>
        public void ShowException(Exception ex)
        {
            m_nlog.ErrorException(ex.GetType().ToString(), ex);

            m_nlog.Error("Unhandled exception in EventRuleSetupControl", ex.Message);

            LabelUnhandledError.Text = ex.Message;
        }

        /// <summary>
        /// Recognizes only "CreateNewRule" and "EditRule"; any other value leaves the control
        /// unchanged.
        /// </summary>
        public void SetMode(string strMode)
        {
            switch (strMode)
            {
                case "CreateNewRule":

                    // Wizard mode walks the steps in order starting at Step1, with Save disabled
                    // until Accordion_Next reaches the last step without errors.
                    Accordion.Mode = AccordionWizard.FlowMode.Wizard;
                    Accordion.DataBind();
                    
                    PlaceHolderEditRule.Visible = true;
                    ButtonSave.Enabled = false;
                    ButtonDelete.Visible = false;
                    PlaceHolderBooleanOperator.Visible = false;
                    
                    Accordion.MoveTo(Step1);

                    CheckBoxFinishOnPreCond.Text = Lang.Server["CC_RULE_FINISHONPRECOND"];
                    break;

                case "EditRule":
                    // Editing uses the Unmanged mode with every step expanded, so the user can
                    // jump anywhere; Delete is shown, and Save keeps its current state.
                    Accordion.Mode = AccordionWizard.FlowMode.Unmanged;
                    Accordion.DataBind();

                    PlaceHolderEditRule.Visible = true;
                    ButtonDelete.Visible = true;
                    PlaceHolderBooleanOperator.Visible = false;

                    Accordion.ExpandAll();

                    CheckBoxFinishOnPreCond.Text = Lang.Server["CC_RULE_FINISHONPRECOND"];
                    break;
            }
        }

        /// <summary>
        /// The context.
        /// </summary>
        public Privitix.ApplicationContext ApplicationContext
        {
            // Returns the web context; the m_Append methods check it for null before reading
            // translated button texts.
            get { return this.WebContext; }
        }

        /// <summary>
        /// Keeps the presentation placeholder's visibility in step with the checkbox on every
        /// change.
        /// </summary>
        protected void CheckBoxRealTime_CheckedChanged(object sender, EventArgs e)
        {
            this.PlaceHolderPresentation.Visible = CheckBoxRealTime.Checked;
        }

        /// <summary>
        /// The selected value is the loadable type ID from ListExpressionTypes. If no handler is
        /// attached, nothing is added.
        /// </summary>
        protected void DropDownListExpressionTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (OnAddExpression != null)
            {
                OnAddExpression(this.EventRuleId, int.Parse(this.DropDownListExpressionTypes.SelectedValue));
            }
            // Resetting to the placeholder lets the same type be picked again and still raise a
            // change.
            DropDownListExpressionTypes.SelectedIndex = 0;
        }

        /// <summary>
        /// Same as the start-expression handler, but for end expressions.
        /// </summary>
        protected void DropDownListEndExpressionTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (OnAddEndExpression != null)
            {
                OnAddEndExpression(this.EventRuleId, int.Parse(this.DropDownListEndExpressionTypes.SelectedValue));
            }
            DropDownListEndExpressionTypes.SelectedIndex = 0;
        }

        /// <summary>
        /// Handles the Add and Remove buttons of both expression panels, telling start from end
        /// rows by the command name that m_AppendExpression chose.
        /// </summary>
        protected void ButtonExpressionCommand_Clicked(object sender, CommandEventArgs e)
        {
            if (e.CommandName == "Remove" || e.CommandName == "RemoveEndExpression")
            {
                // Removal goes ahead only when both removal events have handlers, even though only
                // one of them is raised.
                if (OnRemoveExpression != null && OnRemoveEndExpression != null)
                {
                    Control ctrl = m_FindContainerControl((Control)sender);
                    List<IEventExpressionControl> lstCtrl = new List<IEventExpressionControl>(this.m_FindControls<IEventExpressionControl>(ctrl));
                    // The row must hold exactly one expression control; otherwise the click is
                    // ignored.
                    if (lstCtrl.Count == 1)
                    {
                        IEventExpressionControl expressionCtrl = lstCtrl[0];
                        int databaseID = m_GetDatabaseID(expressionCtrl);
                        EventExpression expression = expressionCtrl.ToEventExpression(databaseID);
                        
                        // The expression is rebuilt only to check ReadOnlyUI, so read-only
                        // expressions cannot be removed from the UI.
                        if (!expression.ReadOnlyUI)
                        {
                            if (e.CommandName == "Remove")
                            {
                                OnRemoveExpression(this.EventRuleId, expression, expressionCtrl.ID);
                            }
                            else if (e.CommandName == "RemoveEndExpression")
                            {
                                OnRemoveEndExpression(this.EventRuleId, expression, expressionCtrl.ID);
                            }
                        }
                    }
                }
            }
            else if (e.CommandName == "Add")
            {
                // Add only reveals the type drop-down; the expression is created when a type is
                // chosen.
                DropDownListExpressionTypes.Visible = true;
            }
            else if (e.CommandName == "AddEndExpression")
            {
                DropDownListEndExpressionTypes.Visible = true;
            }
        }

        /// <summary>
        /// Raises OnAddNotifier with the chosen loadable type ID and resets to the placeholder, as
        /// the expression drop-downs do.
        /// </summary>
        protected void DropDownListNotifierTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (OnAddNotifier != null)
            {
                OnAddNotifier(this.EventRuleId, int.Parse(this.DropDownListNotifierTypes.SelectedValue));
            }
            DropDownListNotifierTypes.SelectedIndex = 0;
        }

        /// <summary>
        /// Handles the notifier row buttons. After a removal or add request it recomputes which
        /// notifier types may still be added.
        /// </summary>
        protected void ButtonNotifierCommand_Clicked(object sender, CommandEventArgs e)
        {
            if (e.CommandName == "Remove")
            {
                if (OnRemoveNotifier != null)
                {
                    Control ctrl = m_FindContainerControl((Control)sender);
                    List<INotifierControl> lstCtrl = new List<INotifierControl>(this.m_FindControls<INotifierControl>(ctrl));
                    if (lstCtrl.Count == 1)
                    {
                        INotifierControl notifier = lstCtrl[0];
                        int databaseID = m_GetDatabaseID(notifier);
                        Notifier n = null;
                        // A failure while rebuilding the notifier or in the removal handler is
                        // swallowed, and the row stays.
                        try
                        {
                            n = notifier.ToNotifier(databaseID);
                            if (!n.ReadOnlyUI)
                            {
                                OnRemoveNotifier(this.EventRuleId, n, notifier.ID); 
                            }
                        } catch (Exception)
                        {
                        }
                    }
                }
            }
            else if (e.CommandName == "Add")
            {
                DropDownListNotifierTypes.Visible = true;
            }

            // Re-enables every entry first, so only the limits checked below decide what is
            // disabled.
            foreach (ListItem li in DropDownListNotifierTypes.Items)
            {
                li.Enabled = true;
            }

            // Visits one notifier per runtime type, since the instance limit applies per type.
            foreach (Notifier notifier in Privitix.Collections.Enumerable.DistinctBy(this.Notifiers, n => n.GetType()))    
            { 
                bool match = true;
                // An InstancesAllowed of -1 or lower means no limit. With a limit of 1 and one
                // existing notifier of that type, the type's entry is disabled.
                if (notifier.InstancesAllowed > -1)
                {
                    if (Privitix.Collections.Enumerable.Count(this.Notifiers, n => n.GetType().Equals(notifier.GetType())) >= notifier.InstancesAllowed)
                    {
                        match = false;
                    }
                }
                // The item is found by text from the notifier's own language module, built the
                // same way ListNotifierTypes produced it for the item.
                string notifierName = notifier.ModuleName;
                Language.Module module = this.ApplicationContext.Locale.Lang[notifier.ModuleName];
                if (module != null)
                {
                    notifierName = module.Server[notifier.NotifierTypeName];
                }
                // Disables nothing when no entry has this text, for example when the type is not
                // offered in the list.
                ListItem item = this.DropDownListNotifierTypes.Items.FindByText(notifierName);
                if (item != null)
                {
                    item.Enabled = match;
                }
            }
        }

        #region Helper methods

        /// <summary>
        /// Loads a plugin control by virtual path. A control that is not a UserControlBase yields
        /// null, which the callers' type checks skip.
        /// </summary>
        private UserControlBase m_LoadControlPlugin(string strVPath)
        {
            UserControlBase expCtrl = null;
            try
            {
                expCtrl = LoadControl(strVPath) as UserControlBase;
            }
            catch (Exception ex)
            {
                // Logs the exception, the path and any inner message before rethrowing, so the
                // caller still sees the failure.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not load control on virtual path: {0}.  Message = {1}", strVPath, ex.Message);
                if (ex.InnerException != null)
                    m_nlog.Error("InnerException: {0}", ex.InnerException.Message);
                throw ex;
            }
            return expCtrl;
        }

        /// <summary>
        /// Wraps an expression control in a row Panel holding a two-cell table, with hidden Add and
        /// visible Remove buttons. It also forwards the control's dirty notification.
        /// </summary>
        private void m_AppendExpression(UserControlBase expCtrl, string ID, System.Web.UI.WebControls.Panel expPanel)
        {
            string rowClass;
            // Alternates row styles by the number of rows already in the panel: the first row
            // (count 0) gets EventExpressionRow, the second AltEventExpressionRow.
            if (expPanel.Controls.Count % 2 == 0)
            {
                rowClass = "EventExpressionRow";
            }
            else
            {
                rowClass = "AltEventExpressionRow";
            }

            Panel panel = new Panel();
            // The row Panel is the container that m_FindContainerControl climbs to, so removing it
            // removes the table markup and the buttons too.
            panel.Controls.Add(new LiteralControl(string.Format("<table class='{0}' style='width:100%'><tr><td>", rowClass)));
            panel.Controls.Add(expCtrl);            
            
            panel.Controls.Add(new LiteralControl("</td><td style='text-align:right;'>"));

            Button btnAdd = new Button();
            // Starts hidden; m_SetupAddRemoveButtons makes only the last row's Add button visible.
            btnAdd.Visible = false;
            btnAdd.ID = string.Format("btnAdd_{0}", ID);
            btnAdd.CommandName = "Add";
            btnAdd.CommandArgument = ID;
            // Both buttons carry the expression control's ID as CommandArgument; the handler finds
            // the control by walking to the row container instead.
            btnAdd.Command += new CommandEventHandler(ButtonExpressionCommand_Clicked);
            btnAdd.UseSubmitBehavior = false;
            btnAdd.CssClass = "basicBtn";

            Button btnRemove = new Button();
            btnRemove.ID = string.Format("btnRemove_{0}", ID);
            btnRemove.CommandName = "Remove";
            btnRemove.CommandArgument = ID;
            btnRemove.Command += new CommandEventHandler(ButtonExpressionCommand_Clicked);
            btnRemove.UseSubmitBehavior = false;
            btnRemove.CssClass = "basicBtn";

            // End-expression rows get their own command names, so the shared handler raises the
            // end-expression events.
            if (expPanel == this.PanelEndExpressions)
            {
                btnAdd.CommandName = "AddEndExpression";
                btnRemove.CommandName = "RemoveEndExpression";
            }

            if (ApplicationContext != null)
            {
                btnRemove.Text = Lang.Server["CC_RULE_EDIT_BUTTON_REMOVE_EXPRESSION"];
                btnAdd.Text = Lang.Server["CC_RULE_EDIT_BUTTON_ADD_EXPRESSION"];
            }
            
            panel.Controls.Add(btnAdd);
            panel.Controls.Add(btnRemove);
            panel.Controls.Add(new LiteralControl("</td></tr></table>"));
            expPanel.Controls.Add(panel);

            // A new handler is attached each time a row is built, including the rebuild in
            // CreateChildControls, so the dirty event keeps working across postbacks.
            if (expCtrl is IEventExpressionControl)
            {
                IEventExpressionControl evNotifier = expCtrl as IEventExpressionControl;
                
                evNotifier.OnIsDirty += delegate(object sender, EventArgs e)
                {
                    if (OnExpressionDirty != null)
                    {
                        OnExpressionDirty(sender, e);
                    }
                };
            }
        }

        /// <summary>
        /// Shows only the Add button of the last row and disables removal of a channel notifier
        /// row. Buttons named ButtonEdit are left alone.
        /// </summary>
        private void m_SetupAddRemoveButtons(Control ctrl)
        {
            int i = 0;
            // Counts the panel's direct children, which are the row Panels.
            int total = ctrl.Controls.Count;

            foreach (Button button in this.m_FindControls<Button>(ctrl))
            {
             
                // set add button to visible for last add button
                if (button.ID == "ButtonEdit"){ // hack for import control
                }else
                {
                    if (button.ID.IndexOf("btnAdd") != -1)
                    {
                        // With three rows the Add buttons are numbered 1, 2, 3, and only the third
                        // becomes visible.
                        button.Visible = (++i == total);
                    }

                    // do not allow removal of channel notifier
                    if (ctrl == this.PanelNotifiers && button.ID.IndexOf("btnRemove") != -1)
                    {
                        // The CommandArgument holds the control ID, which contains the plugin
                        // path, so a path containing ChannelNotifierControl.ascx marks that row.
                        if (button.CommandArgument != null && button.CommandArgument.IndexOf("ChannelNotifierControl.ascx") != -1)
                        {
                            button.Enabled = false;
                        }
                    }
                }
            }        
        }

        /// <summary>
        /// Sets inline display styles from whether any end expressions exist: the close image shows
        /// when there are none, while the open image and the advanced panel show when there are
        /// some.
        /// </summary>
        private void m_SetupAdvancedExpressionsPanel()
        {
            // show advanced expr img close if there are no expression controls in the advanced expr panel
            imgAdvClose.Style.Add("display", (PanelEndExpressions.Controls.Count > 0) ? "none" : "block");

            // show advanced expr img open if there are any expression controls in the advanced expr panel
            imgAdvOpen.Style.Add("display", (PanelEndExpressions.Controls.Count > 0) ? "block" : "none");

            // expand advanced expressions panel if there is any expression controls in it
            PanelExpressionsAdvanced.Style.Add("display", (PanelEndExpressions.Controls.Count > 0) ? "block" : "none");
        }

        /// <summary>
        /// Wraps a notifier control in a row with an expander cell, a toggle for an advanced
        /// section holding the group textbox, and Add and Remove buttons.
        /// </summary>
        private void m_AppendNotifier(UserControlBase notifierCtrl, string ID)
        {
            // Strips slashes and dots for use in the HTML ids and data-id, so "3_/a/b.ascx_<guid>"
            // becomes "3_abascx_<guid>".
            string ssID = ID.Replace("/", "").Replace(".", "");

            string rowClass;
            if (PanelNotifiers.Controls.Count % 2 == 0)
            {
                rowClass = "EventExpressionRow";
            }
            else
            {
                rowClass = "AltEventExpressionRow";
            }

            Panel panel = new Panel();

            // open table row, expander cell and notifier body cell
            panel.Controls.Add(new LiteralControl(string.Format("<table class='{0}' style='width:100%;'><tr><td style='width:21px; text-align:center; vertical-align:middle;'></td><td>", rowClass)));

            // add notifier control
            panel.Controls.Add(notifierCtrl);

            // add notifier group line
            panel.Controls.Add(new LiteralControl("<div id='btnAdvanced_" + ssID + "' style='clear:both; float:left; cursor:pointer; margin-right:20px;' class='btnAdvanced' data-id='" + ssID + "'><img src='../../../WebControls/images/EventRuleSetup/arrow_collapsed.gif' alt='' style='vertical-align:middle;' /><span style='text-decoration:underline; vertical-align:middle;'>" + Lang.Server["CC_RULE_RULES_ADVANCED_LINKTEXT"] + "</span></div>"));
            // This div starts hidden and holds the group textbox; the toggle above is matched to
            // it by the shared stripped ID.
            panel.Controls.Add(new LiteralControl("<div id='divAdvanced_" + ssID + "' style='float:left; display:none;'>" + Lang.Server["Notifier Group"] + " "));

            TextBox tb = new TextBox();
            // Named with the unstripped ID, which is what ListNotifiers, AddNotifier and Notifiers
            // look up.
            tb.ID = string.Format("tbNotifierGroup_{0}", ID);
            panel.Controls.Add(tb);
            

            // close expander cell and notifier body cell, open remove/add cell
            panel.Controls.Add(new LiteralControl("</div></td><td style='text-align:right; vertical-align:middle;'>"));

            Button btnAdd = new Button();
            // Starts hidden, as in m_AppendExpression; m_SetupAddRemoveButtons later shows only
            // the last one.
            btnAdd.Visible = false;

            btnAdd.ID = string.Format("btnAdd_{0}", ID);


            btnAdd.CommandName = "Add";
			btnAdd.CommandArgument = ID;
            btnAdd.Command += new CommandEventHandler(ButtonNotifierCommand_Clicked);
            btnAdd.UseSubmitBehavior = false;
            btnAdd.CssClass = "basicBtn";

            Button btnRemove = new Button();

            btnRemove.ID = string.Format("btnRemove_{0}", ID);

            btnRemove.CommandName = "Remove";
			btnRemove.CommandArgument = ID;
            btnRemove.Command += new CommandEventHandler(ButtonNotifierCommand_Clicked);
            btnRemove.UseSubmitBehavior = false;
            btnRemove.CssClass = "basicBtn";

            // set the button text translations
            if (ApplicationContext != null)
            {
                btnRemove.Text = Lang.Server["CC_RULE_EDIT_BUTTON_REMOVE_NOTIFIER"];
                btnAdd.Text = Lang.Server["CC_RULE_EDIT_BUTTON_ADD_NOTIFIER"];
            }

            // add the controls, close table row
            panel.Controls.Add(btnAdd);
            panel.Controls.Add(btnRemove);
            panel.Controls.Add(new LiteralControl("</td></tr></table>"));

            // add all the resulting controls for the notifier control to the list of notifier controls
            PanelNotifiers.Controls.Add(panel);
        }

        /// <summary>
        /// Wraps a pre-condition control in a single-cell table row, alternating the row style by
        /// the current row count; there are no add or remove buttons.
        /// </summary>
        private void m_AppendPreCondition(UserControlBase preConditionCtrl, string ID)
        {
            string rowClass;
            if (PanelPreConditions.Controls.Count % 2 == 0)
            {
                rowClass = "PreConditionRow";
            }
            else
            {
                rowClass = "AltPreConditionRow";
            }

            Panel panel = new Panel();

            // open table row and preCondition body cell
            panel.Controls.Add(new LiteralControl(string.Format("<table class='{0}' style='width:100%;'><tr><td>", rowClass)));

            // add preCondition control
            panel.Controls.Add(preConditionCtrl);
            
            // close preCondition cell and table row
            panel.Controls.Add(new LiteralControl("</td></tr></table>"));

            // add all the resulting controls for the preCondition control to the list of preCondition controls
            PanelPreConditions.Controls.Add(panel);
        }

        /// <summary>
        /// Same layout as m_AppendPreCondition with the post-condition row styles.
        /// </summary>
        private void m_AppendPostCondition(UserControlBase postConditionCtrl, string ID)
        {
            string rowClass;
            if (PanelPostConditions.Controls.Count % 2 == 0)
            {
                rowClass = "PostConditionRow";
            }
            else
            {
                rowClass = "AltPostConditionRow";
            }

            Panel panel = new Panel();

            // open table row, expander cell and postCondition body cell
            panel.Controls.Add(new LiteralControl(string.Format("<table class='{0}' style='width:100%'><tr><td>", rowClass)));
            // add postCondition control
            panel.Controls.Add(postConditionCtrl);

            // close expander cell and postCondition body cell, open remove/add cell
            panel.Controls.Add(new LiteralControl("</td></tr></table>"));
        

            // add all the resulting controls for the postCondition control to the list of postCondition controls
            try
            {
                PanelPostConditions.Controls.Add(panel);
            }
            catch { }
        }

        /// <summary>
        /// Walks up from the given control's parent to the nearest Panel, which for plugin controls
        /// and their buttons is the row Panel.
        /// </summary>
        private Control m_FindContainerControl(Control control)
        {
            // find the container (panel) for the expression control
            Control ctrl = control.Parent;
            // If there is no Panel ancestor, Parent eventually returns null and the loop throws.
            while (!(ctrl is Panel))
            {
                ctrl = ctrl.Parent;
            }
            return ctrl;
        }

        /// <summary>
        /// Yields the root itself if it matches, then every matching descendant in pre-order. It
        /// keeps searching inside matches, so nested matches are returned too.
        /// </summary>
        private IEnumerable<T> m_FindControls<T>(Control control) where T : class
        {
            //This iterator retrieves all control objects in the control tree that implements T in
		    //a depth-first manner.
		    if (control is T)
			    yield return control as T;

		    // Lazy and recursive: each call re-walks the tree, so callers that enumerate twice
		    // search twice.
		    foreach (Control child in control.Controls)
			    foreach (T descendant in m_FindControls<T>(child))
				    yield return descendant;
        }
        
        /// <summary>
        /// Reads the number before the first '_' of a plugin control's ID.
        /// "12_/c/p.ascx_&lt;guid&gt;" gives 12 and "-2_..." gives -2. A non-numeric prefix or a
        /// control that is not a UserControlBase gives 0.
        /// </summary>
        private int m_GetDatabaseID<T>(T control) where T : IUserControl
        {
            int databaseID = 0;

            UserControlBase uc = control as UserControlBase;
            if (uc != null)
            {
                // An ID with no '_' makes IndexOf return -1, and Substring then throws.
                int.TryParse(uc.ID.Substring(0, uc.ID.IndexOf('_')), out databaseID);
            }

            return databaseID;
        }
        #endregion

        #region Client ID Save handling

        /// <summary>
        /// Filled by LoadViewState and used by CreateChildControls to reload the dynamic plugin
        /// controls under their old IDs.
        /// </summary>
        private string[] m_ExpressionControlIDViewState = null;
        private string[] m_EndExpressionControlIDViewState = null;
        private string[] m_NotifierControlIDViewState = null;
        private string[] m_PreConditionControlIDViewState = null;
        private string[] m_PostConditionControlIDViewState = null;

        /// <summary>
        /// Reloads every plugin row recorded in view state with its old ID, so that posted values
        /// and button events reach the same controls again. The controls get only their IDs here;
        /// From methods are not called.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();            

            if (m_ExpressionControlIDViewState != null && this.PanelExpressions != null)
            {
                foreach (string controlID in m_ExpressionControlIDViewState)
                {                    
                    // For "12_/c/p.ascx_<guid>" the path starts just after the first '_'. It ends
                    // after the last "ascx", which is always in the path because a GUID holds only
                    // hex digits and dashes.
                    int nStartIndex = controlID.IndexOf('_') + 1;
                    string strControl = controlID.Substring(nStartIndex, controlID.LastIndexOf("ascx") + 4-nStartIndex );
                    UserControlBase uc = m_LoadControlPlugin(strControl);

                    // The row is appended before the ID is set, matching the order used when the
                    // row was first built.
                    m_AppendExpression(uc, controlID, this.PanelExpressions);
                    uc.ID = controlID;                    
                }
            }

            if (m_EndExpressionControlIDViewState != null && this.PanelEndExpressions != null)
            {
                foreach (string controlID in m_EndExpressionControlIDViewState)
                {                    
                    int nStartIndex = controlID.IndexOf('_') + 1;
                    string strControl = controlID.Substring(nStartIndex, controlID.LastIndexOf("ascx") + 4-nStartIndex);
                    UserControlBase uc = m_LoadControlPlugin(strControl);

                    m_AppendExpression(uc, controlID, this.PanelEndExpressions);
                    uc.ID = controlID;
                }
            }

            // Notifier rows are rebuilt with m_AppendNotifier, so their group textbox and buttons
            // reappear under the same IDs that Notifiers looks up.
            if (m_NotifierControlIDViewState != null && this.PanelNotifiers != null)
            {
                foreach (string controlID in m_NotifierControlIDViewState)
                {                    
                    int nStartIndex = controlID.IndexOf('_') + 1;
                    string strControl = controlID.Substring(nStartIndex, controlID.LastIndexOf("ascx") + 4 - nStartIndex);
                    UserControlBase uc = m_LoadControlPlugin(strControl);

                    m_AppendNotifier(uc, controlID);
                    uc.ID = controlID;
                }
            }

            if (m_PreConditionControlIDViewState != null && this.PanelPreConditions != null)
            {
                foreach (string controlID in m_PreConditionControlIDViewState)
                {
                    int nStartIndex = controlID.IndexOf('_') + 1;
                    string strControl = controlID.Substring(nStartIndex, controlID.LastIndexOf("ascx") + 4-nStartIndex);
                    UserControlBase uc = m_LoadControlPlugin(strControl);

                    m_AppendPreCondition(uc, controlID);
                    uc.ID = controlID;
                }
            }

            if (m_PostConditionControlIDViewState != null && this.PanelPostConditions != null)
            {
                foreach (string controlID in m_PostConditionControlIDViewState)
                {
                    int nStartIndex = controlID.IndexOf('_') + 1;
                    string strControl = controlID.Substring(nStartIndex, controlID.LastIndexOf("ascx") + 4-nStartIndex);
                    UserControlBase uc = m_LoadControlPlugin(strControl);

                    m_AppendPostCondition(uc, controlID);
                    uc.ID = controlID;
                }
            }
        }

        /// <summary>
        /// When the control is visible and all five panels exist, it saves a six-slot array. Slots
        /// 0 to 4 hold the control IDs of the expression, end-expression, notifier, pre-condition
        /// and post-condition panels, and slot 5 holds the base state.
        /// </summary>
        protected override object SaveViewState()
        {
            if (Visible && 
                this.PanelExpressions != null && 
                this.PanelEndExpressions != null && 
                this.PanelNotifiers != null && 
                this.PanelPreConditions != null && 
                this.PanelPostConditions != null)
            {
                object[] viewState = new object[6];
                List<string> lstExpressionControlID = new List<string>();
                List<string> lstEndExpressionControlID = new List<string>();
                List<string> lstNotifierControlID = new List<string>();
                List<string> lstPreConditionControlID = new List<string>();
                List<string> lstPostConditionControlID = new List<string>();

                foreach (IEventExpressionControl control in this.m_FindControls<IEventExpressionControl>(this.PanelExpressions))
                {
                    lstExpressionControlID.Add(control.ID);
                }

                foreach (IEventExpressionControl control in this.m_FindControls<IEventExpressionControl>(this.PanelEndExpressions))
                {
                    lstEndExpressionControlID.Add(control.ID);
                }

                // The foreach casts each notifier control to UserControlBase and throws if one is
                // not.
                foreach (UserControlBase control in this.m_FindControls<INotifierControl>(this.PanelNotifiers))
                {
                    lstNotifierControlID.Add(control.ID);
                }

                foreach (UserControlBase control in this.m_FindControls<IEvaluatorPreConditionControl>(this.PanelPreConditions))
                {
                    lstPreConditionControlID.Add(control.ID);
                }

                foreach (UserControlBase control in this.m_FindControls<IEvaluatorPostConditionControl>(this.PanelPostConditions))
                {
                    lstPostConditionControlID.Add(control.ID);
                }

                viewState[0] = lstExpressionControlID.ToArray();
                viewState[1] = lstEndExpressionControlID.ToArray(); ;
                viewState[2] = lstNotifierControlID.ToArray();
                viewState[3] = lstPreConditionControlID.ToArray();
                viewState[4] = lstPostConditionControlID.ToArray();
                // The base state goes last, so LoadViewState can pass slot 5 on to the base class
                // unchanged.
                viewState[5] = base.SaveViewState();

                return viewState;
            }
            else
            {
                // A hidden control saves only the base state, so no plugin rows are rebuilt on the
                // next postback.
                return base.SaveViewState();
            }
        }

        /// <summary>
        /// Recognizes the array written by SaveViewState by its length and the string arrays in its
        /// first four slots; any other state goes to the base class as a whole.
        /// </summary>
        protected override void LoadViewState(object savedState)
        {
            // Slot 4 is not type-checked here; it is cast directly below.
            if (savedState != null &&
                savedState is object[] &&
                ((object[])savedState).Length == 6 &&
                ((object[])savedState)[0] is string[] &&
                ((object[])savedState)[1] is string[] &&
                ((object[])savedState)[2] is string[] &&
                ((object[])savedState)[3] is string[])
            {
                object[] viewState = (object[])savedState;

                this.m_ExpressionControlIDViewState = (string[])viewState[0];
                this.m_EndExpressionControlIDViewState = (string[])viewState[1];
                this.m_NotifierControlIDViewState = (string[])viewState[2];
                this.m_PreConditionControlIDViewState = (string[])viewState[3];
                this.m_PostConditionControlIDViewState = (string[])viewState[4];

                base.LoadViewState(viewState[5]);
            }
            else
            {
                // Used for state saved while the control was hidden, in which case the ID arrays
                // stay null and CreateChildControls adds nothing.
                base.LoadViewState(savedState);
            }
        }
        #endregion

        #region PostBacks

        /// <summary>
        /// Called for a client postback aimed at this control; only the "_SaveAndExport" argument
        /// does anything, and all others are ignored.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (eventArgument == "_SaveAndExport")
            {
                this.DoSaveAndExport();
            }
        }
        #endregion
    }
}
