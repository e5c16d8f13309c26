/*
 * A web user control that lets a user pick a time of day from an hour list and a minute list for a
 * report SQL parameter, or, in edit mode, enter the parameter's name. InitControl checks the
 * parameter type, sets localized labels and stores the parameter, its name and the report context.
 * Render then fills the two drop-downs once from the parameter's values and marks the control
 * initiated. That state lives in ViewState under keys built from UniqueID plus a suffix, so it
 * survives postbacks. The file also holds the event arguments for showing a report definition and
 * the interface that parameter instance controls implement.
 */
using System;
using Privitix.Web.UI;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Privitix.Directory;
using NLog;
using WelmeRel.Reporting.v3;
using Jayrock.Json;
using System.IO;
using WelmeRel.Online.Reporting;

namespace WelmeRel.Reporting.Web.v3.Controls
{
	/// <summary>
	///  Represents a user control with DropDownListHour and DropDownListMinutes data (for example to pick such a time value)
	/// </summary>
    public class TimeSpanParameterInstanceControl : Privitix.Web.UI.UserControlBase, IReportSqlParameterInstanceControl
    {
        /// <summary>
        /// ASP.NET binds these protected fields to the server controls with matching IDs in the
        /// user control's markup.
        /// </summary>
        protected MultiView MultiViewParameterDisplayMode;
        protected View ViewSelect;
        protected Label LabelName;
        protected Label LabelFriendlyName;
        protected Label LabelHours;
        protected Label LabelMinutes;
        protected DropDownList DropDownListHours;
        protected DropDownList DropDownListMinutes;
        protected CheckBox CheckBoxVisibility;
        protected PlaceHolder PlaceHolderEdit;
        protected Button ButtonEdit;
        protected Button ButtonDelete;
        protected View ViewEdit;
        protected TextBox TextBoxParamName;

        #region Events
        /// <summary>
        /// Held only for the current request, unlike the ViewState-backed properties below, so
        /// SetParentControl must be called again on each postback; if it is not, Render skips the
        /// parent's label visibility settings.
        /// </summary>
        ReportParameterSelectorControl m_Parent = null;
        /// <summary>
        /// ControlError starts with an empty handler, but ValueChanged, Deleting and Editing do
        /// not, so a subscriber must be attached before SetValue or the button clicks raise them.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ControlError = delegate { };
        public event ReportParameterInstanceEventHandler ValueChanged;
        public event EventHandler Deleting;
        public event EventHandler Editing;
        #endregion

        #region Public methods
        public void SetParentControl(ReportParameterSelectorControl parentControl)
        {
            ParentControl = parentControl;
        }

        public string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Auto postback is ignored by this control.
        /// </summary>
        public void SetAutoPostback(bool bAutoPostback)
        {
        }

        public void SetEnableEdit(bool bEnableEdit)
        {
            this.PlaceHolderEdit.Visible = bEnableEdit;
        }

        public bool GetIsInitiated()
        {
            return Initiated;
        }

        /// <summary>
        /// The result depends on the active view. Select rebuilds the stored parameter, Edit builds
        /// a fresh, empty time-span parameter from the typed name, and any other view returns null.
        /// </summary>
        public ReportSqlParameter ToReportSqlParameter()
        {
            ReportSqlParameter p = null;

            if (this.MultiViewParameterDisplayMode.GetActiveView() == this.ViewSelect)
            {
                p = this.Param.ToParam();
            }
            else if (this.MultiViewParameterDisplayMode.GetActiveView() == this.ViewEdit)
            {
                // Strips the brackets Render puts around the name, so "[StartTime]" becomes
                // "StartTime"; runs of brackets are all removed, e.g. "[[x]]" gives "x".
                string paramName = TextBoxParamName.Text.TrimStart('[').TrimEnd(']'); 
                p = new TimeSpanReportSqlParameter(paramName);
            }

            return p;
        }

        //! We need to be able to change the display mode individually for each control
        public void SetDisplayMode(ParameterDisplayMode mode)
        {
            // Select only switches the view, while Edit first copies the stored parameter's name
            // into the text box.
            if (mode == ParameterDisplayMode.Select)
            {
                this.MultiViewParameterDisplayMode.SetActiveView(this.ViewSelect);
            }
            else if (mode == ParameterDisplayMode.Edit)
            {
                // Update the text boxes
                if (null != this.Param)
                {
                    ReportSqlParameter p = this.Param.ToParam();

                    if (null != p)
                    {
                        // A parameter that already has a name gets a read-only name box so the
                        // existing name cannot be changed; with a null name the box stays editable
                        // and its text is empty.
                        if (null != p.Name)
                            this.TextBoxParamName.Enabled = false;
                        this.TextBoxParamName.Text = p.Name;
                    }
                }

                this.MultiViewParameterDisplayMode.SetActiveView(this.ViewEdit);
            }
        }

        /// <summary>
        /// Must be called before Render, which reads Param and ReportDefinitionContext. Throws for
        /// a null parameter or any type other than TimeSpanReportSqlParameter.
        /// </summary>
        public void InitControl(ReportSqlParameter param, ReportDefinitionContext context)
        {
            if (param == null) throw new ArgumentNullException("param", "param is null.");

            if (!(param is TimeSpanReportSqlParameter))
            {
                string msg = string.Format("TimeSpanParameterInstanceControl expects type {0} but got parameter of type {1}.", typeof(TimeSpanReportSqlParameter).Name, param.GetType().Name);
                throw new ArgumentException(msg, "param");
            }

            // The hour and minute captions come from the "Reporting" section of the current
            // session's language.
            LabelHours.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Hours"];
            LabelMinutes.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Minutes"];
            ReportDefinitionContext = context;
            // Stored in ViewState, so ParamRepr must be serializable by the page's view state.
            Param = new ParamRepr(param);
            Name = param.Name;
        }

        /// <summary>
        /// Renders the control
        /// </summary>
        public void Render()
        {
            // Initiated persists in ViewState, so after the first call later calls, including
            // those on postbacks, change nothing.
            if (!Initiated)
            {
                this.CheckBoxVisibility.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Hide"];
                ReportSqlParameter p = Param.ToParam();

                // The bracketed form is the one that ToReportSqlParameter strips again.
                this.LabelName.Text = "[" + p.Name + "]";
                // The friendly name is translated through the language section named after the
                // report definition, not the "Reporting" section.
                this.LabelFriendlyName.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang[ReportDefinitionContext.ReportDefinitionName].Server[p.FriendlyName];
                if (ParentControl != null)
                {
                    this.LabelName.Visible = this.ParentControl.ShowVariables;
                    this.LabelFriendlyName.Visible = this.ParentControl.ShowLables;
                }

                // Values are requested with an empty ParameterValues and the context's scope ID.
                ParameterValues valuestemp = new ParameterValues();
                List<GenericParameterValue> paramValues = new List<GenericParameterValue>(p.GetValues(valuestemp, this.ReportDefinitionContext.ScopeID));

                this.DropDownListHours.Items.Clear();
                this.DropDownListMinutes.Items.Clear();

                // Only one exact shape fills the lists: a single value whose Value is an object
                // array of two string arrays, hours first and minutes second, such as {
                // {"00","01"}, {"00","30"} }. Any other shape leaves both lists empty.
                if (paramValues.Count == 1 && paramValues[0].Value is object[])
                {
                    object[] timeValues = (object[]) paramValues[0].Value;
                    if (timeValues.Length == 2 && timeValues[0] is string[] && timeValues[1] is string[])
                    {
                        string[] hours = (string[])timeValues[0];
                        string[] minutes = (string[])timeValues[1];

                        foreach (string hour in hours)
                        {
                            // Hour items show localized text but keep the raw string as their
                            // value, which is what GetValue and SetValue use.
                            this.DropDownListHours.Items.Add(new ListItem(Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server[hour], hour));
                        }

                        foreach (string minute in minutes)
                        {
                            // Minute items use the same string for text and value.
                            this.DropDownListMinutes.Items.Add(new ListItem(minute, minute));
                        }
                    }
                }

                this.Initiated = true;
            }
        }

        public void Update(string strParamName, object value)
        {
        }

        /// <summary>
        /// Returns the selected hour and minute values as strings, in the same order as the lists
        /// Render builds.
        /// </summary>
        public object GetValue()
        {
            return new object[] {this.DropDownListHours.SelectedValue, this.DropDownListMinutes.SelectedValue};
        }

        /// <summary>
        /// Only a TimeSpanReportParameter moves the selections, but ValueChanged is raised for any
        /// argument, with the current selection.
        /// </summary>
        public void SetValue(ReportParameter param)
        {
            if (param is TimeSpanReportParameter)
            {
                // Hours and Minutes are the components of the time of day, so 14:05 gives "14" and
                // "05" after "D2" padding. These strings must exist as item values in the lists,
                // or setting SelectedValue fails.
                TimeSpan p = ((TimeSpanReportParameter)param).TimeOfDay;
                
                this.DropDownListHours.SelectedValue = p.Hours.ToString("D2");
                this.DropDownListMinutes.SelectedValue = p.Minutes.ToString("D2");
            }

            this.ValueChanged(this.Name, this.GetValue());
        }

        /// <summary>
        /// String values are ignored by this control.
        /// </summary>
        public void SetValue(string strvalue)
        {
        }
        #endregion

        #region Util
        /// <summary>
        /// Forwards the delete button click as Deleting, with this control as sender.
        /// </summary>
        protected void ButtonDelete_Click(object sender, EventArgs e)
        {
            Deleting(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forwards the edit button click as Editing, with this control as sender.
        /// </summary>
        protected void ButtonEdit_Click(object sender, EventArgs e)
        {
            Editing(this, EventArgs.Empty);
        }

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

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
        /// With no stored entry, Convert.ToBoolean(null) yields false, so a new control reports
        /// itself as not initiated.
        /// </summary>
        public bool Initiated
        {
            get
            {
                return Convert.ToBoolean(ViewState[UniqueID + "I"]);
            }
            set
            {
                ViewState[UniqueID + "I"] = value;
            }
        }

        
        /// <summary>
        /// Returns null until InitControl has stored a parameter.
        /// </summary>
        public ParamRepr Param
        {
            get
            {
                return (ParamRepr)ViewState[UniqueID + "P"];
            }
            set
            {
                ViewState[UniqueID + "P"] = value;
            }
        }

        /// <summary>
        /// Set from the parameter's name in InitControl. It is also the name reported by GetName
        /// and passed with ValueChanged.
        /// </summary>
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

        public string FriendlyName
        {
            get
            {
                return (string)ViewState[UniqueID + "FRIENDLYNAME"];
            }
            set
            {
                ViewState[UniqueID + "FRIENDLYNAME"] = value;
            }
        }

        public ReportDefinitionContext ReportDefinitionContext
        {
            get
            {
                return (ReportDefinitionContext)ViewState[UniqueID + "ReportDefinitionContext"];
            }
            set
            {
                ViewState[UniqueID + "ReportDefinitionContext"] = value;
            }
        }

        /// <summary>
        /// Defaults to false when nothing has been stored yet.
        /// </summary>
        public bool Hidden
        {
            get
            {
                return ViewState != null && ViewState[UniqueID + "HIDDEN"] != null
                    ? (bool)ViewState[UniqueID + "HIDDEN"]
                    : false;
            }
            set
            {
                ViewState[UniqueID + "HIDDEN"] = value;
            }
        }

        /// <summary>
        /// Shows the hide checkbox and keeps its tick and the stored Hidden flag in step.
        /// </summary>
        public void SetVisibility(bool hidden)
        {
            this.CheckBoxVisibility.Visible = true;
            this.CheckBoxVisibility.Checked = hidden;
            this.Hidden = hidden;
        }

        public bool GetVisibility()
        {
            return this.Hidden;
        }

        /// <summary>
        /// Keeps Hidden in step with the user's tick so the flag persists across postbacks.
        /// </summary>
        protected void CheckBoxVisibility_CheckedChanged(object sender, EventArgs e)
        {
            this.Hidden = this.CheckBoxVisibility.Checked;
        }

        /// <summary>
        /// Changes Enabled only while the checkbox is visible, which SetVisibility ensures.
        /// </summary>
        public void ToogleHiddenEnabled(bool enabled)
        {
            if (this.CheckBoxVisibility.Visible)
                this.CheckBoxVisibility.Enabled = enabled;
        }

        public void HideUnselectedValues(bool hide)
        {
            // not supported
        }

        public void EnableValues(ReportParameter parameter)
        {
            // not supported
        }
        #endregion
    }

    // Custom EventArgs used to display the report definitions dialog
    public class ViewReportDefinitionEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the report definition ID, optional name and scope passed to the constructor.
        /// </summary>
        int iReportDefinitionID;
        string m_strReportDefinitionName;
        string m_strScope;

        /// <summary>
        /// Leaves the report definition name null.
        /// </summary>
        public ViewReportDefinitionEventArgs(int iReportDefinitionID, string strScope)
            : this(iReportDefinitionID, strScope, null)
        {
        }

        public ViewReportDefinitionEventArgs(int iReportDefinitionID, string strScope, string strReportDefinitionName)
        {
            this.iReportDefinitionID = iReportDefinitionID;
            this.m_strReportDefinitionName = strReportDefinitionName;
            this.m_strScope = strScope;
        }

        public int ReportDefinitionID
        {
            get
            {
                return this.iReportDefinitionID;
            }
        }

        public string ReportDefinitionName
        {
            get
            {
                return this.m_strReportDefinitionName;
            }
        }

        /// <summary>
        /// Returns the scope string given to the constructor as strScope.
        /// </summary>
        public string ScopeID
        {
            get
            {
                return this.m_strScope;
            }
        }
    }

    /// <summary>
    /// Interface used for displaying report parameters in GUI. A report parameter
    /// can be represented in various controls, thereby the interface.
    /// </summary>
    public interface IReportSqlParameterInstanceControl
    {
        event EventHandler<ErrorEventArgs> ControlError;

        /// <summary>
        /// Triggers when a value has been changed. Is used by the parameter control.
        /// </summary>
        event ReportParameterInstanceEventHandler ValueChanged;

        /// <summary>
        /// Triggers when the parameter is deleted.
        /// </summary>
        event EventHandler Deleting;

        /// <summary>
        /// Triggers when the parameter is edited
        /// </summary>
        event EventHandler Editing;

        /// <summary>
        /// Sets the display mode (edit update or select value).
        /// </summary>
        void SetDisplayMode(ParameterDisplayMode mode);

        /// <summary>
        /// Gets the name of the instance control.
        /// </summary>
        string GetName();

        /// <summary>
        /// Sets the parent control.
        /// </summary>
        void SetParentControl(ReportParameterSelectorControl parentControl);

        /// <summary>
        /// Inits the control.
        /// <param name="param">The param.</param>
        /// <param name="context">The context.</param>
        /// </summary>
        void InitControl(ReportSqlParameter param, ReportDefinitionContext context);

        /// <summary>
        /// Renders this instance.
        /// </summary>
        void Render();

        /// <summary>
        /// Gets the value.
        /// </summary>
        object GetValue();

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="param">The report param.</param>
        void SetValue(ReportParameter param);

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="strValue">The string value.</param>
        void SetValue(string strValue);

        /// <summary>
        /// Asks the control to post back when its value changes; an implementation may ignore it,
        /// as the time-span control does.
        /// </summary>
        void SetAutoPostback(bool bAutoPostback);

        /// <summary>
        /// Updates the specified string param name.
        /// </summary>
        /// <param name="strParamName">Name of the param.</param>
        /// <param name="value">The value.</param>
        void Update(string strParamName, object value);

        /// <summary>
        /// Gets the is initiated.
        /// </summary>
        bool GetIsInitiated();

        /// <summary>
        /// Sets the enable edit.
        /// </summary>
        /// <param name="bEnableEdit">if set to <c>true</c> [b enable edit].</param>
        void SetEnableEdit(bool bEnableEdit);

        /// <summary>
        /// Serialises the control to a report parameter.
        /// </summary>
        ReportSqlParameter ToReportSqlParameter();

        /// <summary>
        /// Sets the visibility.
        /// </summary>
        /// <param name="hidden">if set to <c>true</c> [hidden].</param>
        void SetVisibility(bool hidden);

        /// <summary>
        /// Gets the visibility.
        /// </summary>
        /// <returns>if hidden</returns>
        bool GetVisibility();

        /// <summary>
        /// Enables or disables the control's hide checkbox when it is shown.
        /// </summary>
        void ToogleHiddenEnabled(bool enabled);

        /// <summary>
        /// The time-span control implements this as a no-op.
        /// </summary>
        void HideUnselectedValues(bool hide);

        /// <summary>
        /// The time-span control implements this as a no-op.
        /// </summary>
        void EnableValues(ReportParameter parameter);
    }
}
