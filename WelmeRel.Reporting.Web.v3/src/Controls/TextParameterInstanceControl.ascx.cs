/*
 * Web Forms user control that shows one text report parameter, either as a value box (select view)
 * or as fields for editing the parameter's name and default value (edit view). InitControl must
 * run first: it stores the parameter, its name and the report context in ViewState under keys
 * prefixed with this control's UniqueID, so they survive postbacks. Render then fills the labels
 * and the default text once, guarded by the Initiated flag. GetValue and ToReportSqlParameter read
 * back from the active view, and button and checkbox handlers either raise events or update the
 * Hidden flag in ViewState.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3;
using NLog;
using Privitix.Web.UI;
using Privitix.Directory;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class TextParameterInstanceControl : UserControlBase, IReportSqlParameterInstanceControl
    {
        protected MultiView MultiViewParameterDisplayMode;
        protected View ViewSelect;
        protected Label LabelName;
        protected Label LabelFriendlyName;
        protected TextBox TextBoxValue;
        protected CheckBox CheckBoxVisibility;
        protected PlaceHolder PlaceHolderEdit;
        protected Button ButtonEdit;
        protected Button ButtonDelete;
        protected View ViewEdit;
        protected TextBox TextBoxParamName;
        protected TextBox TextBoxDefaultValue;

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #region Fields
        /// <summary>
        /// A plain field, not kept in ViewState, so it is null on each new request until
        /// SetParentControl is called again.
        /// </summary>
        private ReportParameterSelectorControl m_Parent = null;
        #endregion

        #region IReportSqlParameterInstanceControl Members

        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ControlError = delegate { };
        #endregion

        #region Properties
        
        /// <summary>
        /// The parent ReportParameterSelectorControl
        /// </summary>
        /// <value>Parent</value>
        public ReportParameterSelectorControl ParentControl
        {
            get
            {
                return m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }

        /// <summary>
        /// Gets or sets if the control has be initiated
        /// </summary>
        /// <value>If initiated</value>
        public bool Initiated
        {
            get
            {
                // Convert.ToBoolean(null) returns false, so a control that has never been rendered
                // reads as not initiated.
                return Convert.ToBoolean(ViewState[UniqueID + "I"]);
            }
            set
            {
                ViewState[UniqueID + "I"] = value;
            }
        }

        /// <summary>
        /// The report parameter associated with the UI
        /// </summary>
        /// <value>A prepresentation of the parameter</value>
        public ParamRepr Param
        {
            get 
            {
                // Returns null until InitControl has stored a value; the stored object must be
                // serializable for ViewState to persist it.
                return (ParamRepr)ViewState[UniqueID + "P"];
            }
            set
            {
                ViewState[UniqueID + "P"] = value;
            }
        }

        public string Name
        {
            get
            {
                return (string)ViewState[UniqueID + "NAME"];
            }
            set
            {
                ViewState[UniqueID + "NAME"] = value;
            }
        }

        public string TextValue
        {
            get
            {
                // The as cast yields null rather than throwing when nothing has been stored.
                return ViewState[this.UniqueID + "TXTVAL"] as string;
            }
            set
            {
                ViewState[this.UniqueID + "TXTVAL"] = value;
            }
        }

        public ReportDefinitionContext ReportDefinitionContext
        {
            get
            {
                return (ReportDefinitionContext)ViewState[this.UniqueID + "ReportDefinitionContext"];
            }
            set
            {
                ViewState[this.UniqueID + "ReportDefinitionContext"] = value;
            }
        }

        #endregion

        #region Public events

        /// <summary>
        /// Raised by SetValue with the parameter name and the value converted by GetValue.
        /// </summary>
        public event ReportParameterInstanceEventHandler ValueChanged;

        /// <summary>
        /// Triggered when control is queued for deletion
        /// </summary>
        public event EventHandler Deleting;

        public event EventHandler Editing;

        #endregion

        #region IReportSqlParameterInstanceControl Members

        public void SetParentControl(ReportParameterSelectorControl parentControl)
        {
            this.ParentControl = parentControl;
        }

        public string GetName()
        {
            return Name;
        }

        public void SetAutoPostback(bool bAutoPostback)
        {
            
        }

        public void SetEnableEdit(bool bEnableEdit)
        {
            PlaceHolderEdit.Visible = bEnableEdit;
        }

        public bool GetIsInitiated()
        {
            return Initiated;
        }

        public ReportSqlParameter ToReportSqlParameter()
        {
            ReportSqlParameter param = null;
            // The result comes from whichever view is active; if neither is active, null is
            // returned.
            if (MultiViewParameterDisplayMode.GetActiveView() == ViewEdit)
            {
                // Brackets are stripped from both ends, so "[Region]" becomes "Region" and "[[A]]"
                // becomes "A".
                string strName = TextBoxParamName.Text.TrimStart('[').TrimEnd(']');
                param = new TextSqlParameter(strName, false, typeof(string), TextBoxDefaultValue.Text);
            }
            else if (MultiViewParameterDisplayMode.GetActiveView() == ViewSelect)
            {
                // Rebuilt from the stored representation, so text typed into TextBoxValue does not
                // affect this result.
                param = Param.ToParam();
            }

            return param;
        }

        public void SetDisplayMode(ParameterDisplayMode mode)
        {
            if (mode == ParameterDisplayMode.Select)
            {
                MultiViewParameterDisplayMode.SetActiveView(this.ViewSelect);
            }
            else if (mode == ParameterDisplayMode.Edit)
            {
                // The edit fields are prefilled only when a parameter has been stored; a default
                // that is not a string shows as empty.
                if (this.Param != null)
                {
                    ReportSqlParameter param = this.Param.ToParam();
                    if (param != null)
                    {
                        this.TextBoxParamName.Text = param.Name;
                        this.TextBoxDefaultValue.Text = param.DefaultValue is string ? (string)param.DefaultValue : string.Empty;
                    }
                }
                MultiViewParameterDisplayMode.SetActiveView(this.ViewEdit);
            }
        }

        public object GetValue()
        {
            object objVal = null;
            ReportSqlParameter param = Param.ToParam();
            Type dataType = param.DataType;
            // Empty input is replaced by the default and written back to the box. For example, ""
            // with default "abc" becomes "abc", and that text is then converted.
            TextBoxValue.Text = string.IsNullOrEmpty(TextBoxValue.Text) ? param.DefaultValue as string : TextBoxValue.Text;
            // The text is converted to the parameter's data type. For an int type, "42" yields 42,
            // while "abc" throws a FormatException.
            objVal = Convert.ChangeType(TextBoxValue.Text, dataType);
            return objVal;
        }

        /// <summary>
        /// Sets a value to the parameter instance
        /// </summary>
        /// <param name="param">The value to sent to the parameter</param>
        public void SetValue(ReportParameter param)
        {
            // Parameters of any other type are ignored without notice; a Value that is not a
            // string makes the cast throw.
            if ((param != null) && (param is GenericReportParameter))
            {
                this.TextBoxValue.Text = (string)((GenericReportParameter)param).Value;

                // Raised after the box is updated, so GetValue converts the new text.
                ValueChanged(Name, GetValue());
            }
        }

        public void SetValue(string strvalue)
        {
            
        }

        public void Update(string strParamName, object value)
        {

        }

        public void InitControl(ReportSqlParameter param, ReportDefinitionContext context)
        {
            if (param == null)
            {
                throw new ArgumentNullException("param", "param is null.");
            }

            if (!(param is TextSqlParameter))
            {
                string strError = string.Format("TextParameterInstanceControl expects type {0} but got parameter of type {1}.", typeof(TextSqlParameter).Name, param.GetType().Name);
                throw new ArgumentException(strError, "param");
            }

            // The context must be stored here because Render uses its ReportDefinitionName for the
            // friendly-name lookup.
            this.ReportDefinitionContext = context;
            Param = new ParamRepr(param);
            Name = param.Name;
        }
        #endregion

        #region Public methods
        public void Render()
        {

            // Because the flag is restored from ViewState, later postbacks skip this block and do
            // not overwrite text the user has entered with the default.
            if (!Initiated)
            {
                // The checkbox caption is read from the current session's locale, in the
                // "Reporting" section.
                CheckBoxVisibility.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Hide"];
                ReportSqlParameter param = Param.ToParam();

                if (param == null)
                {
                    m_nlog.Error("param was null");
                }
                LabelName.Text = "[" + param.Name + "]";
                // The friendly name is looked up in the locale section named after the report
                // definition, using the parameter's FriendlyName as key.
                LabelFriendlyName.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang[ReportDefinitionContext.ReportDefinitionName].Server[param.FriendlyName];

                // A null default shows an empty box; a default of any other non-string type makes
                // the cast throw.
                TextBoxValue.Text = param.DefaultValue == null ? string.Empty : (string)param.DefaultValue;

                // Without a parent, both labels keep the visibility set in markup.
                if (ParentControl != null)
                {
                    LabelName.Visible = ParentControl.ShowVariables;
                    LabelFriendlyName.Visible = ParentControl.ShowLables;
                }

                Initiated = true;
            }
        }
        #endregion

        #region Protected event methods
        /// <summary>
        /// Clicks are forwarded with this control as sender, so a listener can tell which parameter
        /// instance was clicked.
        /// </summary>
        protected void ButtonDelete_Click(object sender, EventArgs e)
        {
            this.Deleting(this, EventArgs.Empty);
        }

        protected void ButtonEdit_Click(object sender, EventArgs e)
        {
            this.Editing(this, EventArgs.Empty);
        }

        #endregion

        #region Hidden
        public bool Hidden
        {
            get
            {
                // Reads false when nothing has been stored yet.
                return (ViewState != null && ViewState[this.UniqueID + "HIDDEN"] != null) ? (bool)ViewState[this.UniqueID + "HIDDEN"] : false;
            }
            set
            {
                ViewState[this.UniqueID + "HIDDEN"] = value;
            }
        }
        public void SetVisibility(bool hidden)
        {
            // Making the checkbox visible here is what lets ToogleHiddenEnabled change its enabled
            // state later.
            CheckBoxVisibility.Visible = true;
            CheckBoxVisibility.Checked = hidden;
            this.Hidden = hidden;
        }
        public bool GetVisibility()
        {
            return Hidden;
        }
        protected void CheckBoxVisibility_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the stored Hidden flag in step with the user's choice on postback.
            this.Hidden = CheckBoxVisibility.Checked;
        }
        public void ToogleHiddenEnabled(bool enabled)
        {
            // Has no effect while the checkbox is hidden.
            if (CheckBoxVisibility.Visible)
                CheckBoxVisibility.Enabled = enabled;
        }
        #endregion

        protected void TextBoxValue_TextChanged(object sender, EventArgs e)
        {
            // Only the stored TextValue copy is updated here; GetValue reads the text box
            // directly, not this copy.
            TextValue = TextBoxValue.Text;
        }

        public void HideUnselectedValues(bool hide)
        {
            
        }

        public void EnableValues(ReportParameter parameter)
        {

        }      

    }
}
