/*
 * Lets a user either pick values for a report parameter with a fixed list of label/value choices
 * (select view) or define those choices (edit view) inside an ASP.NET user control. InitControl
 * stores the parameter and report context in view state. Render fills a checkbox list or drop-down
 * once from them, and GetValue and SetValue read and set the selection, raising ValueChanged. In
 * edit view the pairs live in the CustomValues list, which the add and delete handlers change and
 * ToReportSqlParameter packs into one string. InitControl must run before Render, GetValue or
 * SetValue, since they read the stored parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3;
using WelmeRel.Reporting.Web.v3.Controls;
using WelmeRel.WebControls;
using NLog;
using ErrorEventArgs = System.IO.ErrorEventArgs;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public partial class CustomValueParameterInstanceControl : Privitix.Web.UI.UserControlBase, IReportSqlParameterInstanceControl
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region IReportSqlParameterInstanceControl Members
        /// <summary>
        /// Raised with the parameter name and the value from GetValue whenever the selection
        /// changes or is set through SetValue.
        /// </summary>
        public event ReportParameterInstanceEventHandler ValueChanged;
        /// <summary>
        /// Starts with an empty handler, so it can be raised even when no page code has subscribed;
        /// the handlers below route caught exceptions here.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ControlError = delegate { };
        public event EventHandler Deleting;
        public event EventHandler Editing;

        public void SetParentControl(ReportParameterSelectorControl parentControl)
        {
            ParentControl = parentControl;
        }

        public string GetName()
        {
            return Name;
        }

        public void SetAutoPostback(bool bAutoPostback)
        {
            // Both list controls get the flag because Render decides later which one is shown,
            // from the parameter's MultiValue setting.
            CheckBoxListParamValues.AutoPostBack = bAutoPostback;
            DropDownListParamValues.AutoPostBack = bAutoPostback;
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
            ReportSqlParameter reportSqlParameter = null;

            // The active view decides the result: select view rebuilds the stored parameter
            // unchanged, edit view builds a new one from the edit fields, and any other view
            // returns null.
            if (MultiViewParameterDisplayMode.GetActiveView() == ViewSelect)
            {
                reportSqlParameter = Param.ToParam();
            }
            else if (MultiViewParameterDisplayMode.GetActiveView() == ViewEdit)
            {
                // Strips the brackets that Render puts around names, e.g. "[Region]" becomes
                // "Region"; TrimStart removes every leading bracket, not just one.
                string strName = TextBoxParamName.Text.TrimStart('[');
                strName = strName.TrimEnd(']');

                string strValues = "";
                // Packs the pairs as label:value joined by commas, e.g. ("Low","1") and
                // ("High","3") give "Low:1,High:3"; that is why ButtonAddNewValue_Click rejects
                // commas and colons. An empty list gives an empty string.
                foreach (var pair in CustomValues)
                {
                    strValues += pair.Key + ":" + pair.Value;
                    strValues += ",";
                }
                strValues = strValues.TrimEnd(',');
                
                // Values entered in the edit view are plain text, so the new parameter is always
                // typed as string.
                Type dataType = typeof(string);
                reportSqlParameter = new CustomValueReportSqlParameter(strName, CheckBoxMultiValue.Checked, dataType, strValues);
            }
            return reportSqlParameter;
        }

        public void SetDisplayMode(ParameterDisplayMode mode)
        {
            if (mode == ParameterDisplayMode.Select)
            {
                MultiViewParameterDisplayMode.SetActiveView(ViewSelect);
            }
            else if (mode == ParameterDisplayMode.Edit)
            {
                if (Param != null)
                {
                    ReportSqlParameter param = Param.ToParam();
                    if (param != null)
                    {
                        // A parameter that already has a name cannot be renamed here; only an
                        // unnamed one leaves the name box editable.
                        if (param.Name != null)
                        {
                            TextBoxParamName.Enabled = false;                            
                        }
                        TextBoxParamName.Text = param.Name;

                        if (CustomValues == null)
                        {
                            CustomValues = new List<KeyValuePair<string, string>>();
                        }
                        
                        // CustomValues is cleared before the existing values are added, so calling
                        // Edit twice on the same view state lists each pair once.
                        CustomValues.Clear();
                        var param2 = Param.ToParam();
                        // The values come from the stored parameter itself, so editing starts from
                        // the pairs it was defined with; a value that is not a string becomes null
                        // through the "as string" cast.
                        List<GenericParameterValue> values = new List<GenericParameterValue>(param2.GetValues(null, ReportDefinitionContext.ScopeID));

                        foreach (var paramvalue in values)
                        {
                            CustomValues.Add(new KeyValuePair<string, string>(paramvalue.Name, paramvalue.Value as string));
                        }
                        GridViewSelectableValues.DataSource = CustomValues;
                        GridViewSelectableValues.DataBind();

                        CheckBoxMultiValue.Checked = param.MultiValue;
                    }
                }
                // The edit view is activated even when no parameter is stored, leaving the edit
                // fields as they were.
                MultiViewParameterDisplayMode.SetActiveView(ViewEdit);
            }
        }

        public void InitControl(ReportSqlParameter param, ReportDefinitionContext context)
        {
            // Only CustomValueReportSqlParameter instances are accepted, because
            // ToReportSqlParameter builds that type back from the edit view.
            if (param == null) throw new ArgumentNullException("param", "param is null.");
            if (!(param is CustomValueReportSqlParameter))
            {
                string message = string.Format("CustomValueParameterInstanceControl expects type {0} but got parameter of type {1}.",
                    typeof(CustomValueReportSqlParameter).Name, param.GetType().Name);
                throw new ArgumentException(message, "param");
            }

            ReportDefinitionContext = context;
            // The parameter is wrapped in ParamRepr before being put in view state, so ParamRepr
            // must be serializable for view state to persist it.
            Param = new ParamRepr(param);

            Name = param.Name;
        }

        public void Render()
        {
            // The Initiated flag in view state makes this run once; later postbacks keep the list
            // items and selection that the controls restored themselves.
            if (!Initiated)
            {                
                CheckBoxVisibility.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Hide"];

                ReportSqlParameter param = Param.ToParam();
                LabelName.Text = "[" + param.Name + "]";
                LabelFriendlyName.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang[ReportDefinitionContext.ReportDefinitionName].Server[param.FriendlyName];

                if (ParentControl != null)
                {
                    // The parent selector decides whether the bracketed variable name and the
                    // localized label are shown.
                    LabelName.Visible = ParentControl.ShowVariables;
                    LabelFriendlyName.Visible = ParentControl.ShowLables;
                }
                
                ParameterValues contextValues = new ParameterValues();
                List<GenericParameterValue> values = new List<GenericParameterValue>(param.GetValues(contextValues, ReportDefinitionContext.ScopeID));

                ListControl control = null;
                // A multi-value parameter uses the checkbox list and a single-value one the
                // drop-down; the other placeholder is hidden.
                if (param.MultiValue)
                {
                    PlaceHolderMulti.Visible = true;
                    PlaceHolderSingle.Visible = false;
                    control = CheckBoxListParamValues;
                }
                else
                {
                    PlaceHolderMulti.Visible = false;
                    PlaceHolderSingle.Visible = true;

                    control = DropDownListParamValues;
                }

                control.Items.Clear();
                List<ListItem> sorteditems = new List<ListItem>();
                foreach (GenericParameterValue value in values)
                {
                    string text = value.Name;
                    if (ReportDefinitionContext != null && ReportDefinitionContext.ReportDefinitionName != null)
                    {
                        // With a report definition name the display text is looked up in that
                        // report's language table, keyed by the value's name; otherwise the raw
                        // name is shown.
                        text = Privitix.Directory.Session.CurrentSession.Locale.Lang[ReportDefinitionContext.ReportDefinitionName].Server[value.Name];
                    }
                    var item = new ListItem(text, Convert.ToString(value.Value));
                    sorteditems.Add(item);
                }
                // Items are sorted by their displayed, localized text, so the order follows the
                // current language rather than the stored order.
                sorteditems.Sort((ListItem li1, ListItem li2) => { return li1.Text.CompareTo(li2.Text); });

                control.DataSource = sorteditems;
                control.DataTextField = "Text";
                control.DataValueField = "Value";
                control.DataBind();

                // Only a non-empty string default is preselected; a default of another type is
                // ignored here.
                if(!string.IsNullOrEmpty(param.DefaultValue as string))
                {
                    control.SelectedValue = param.DefaultValue as string;
                }

                Initiated = true;
            }            
        }

        private ReportParameterSelectorControl m_Parent = null;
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

        public bool Initiated
        {
            get
            {
                // Convert.ToBoolean turns a missing view-state entry (null) into false, so a new
                // control starts out not initiated.
                return Convert.ToBoolean(ViewState[UniqueID + "I"]);
            }
            set
            {
                ViewState[UniqueID + "I"] = value;
            }
        }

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

        /// <summary>
        /// Holds the label/value pairs being edited; it is null until SetDisplayMode(Edit) creates
        /// it, and it keeps duplicates because adding does not check for them.
        /// </summary>
        public List<KeyValuePair<string, string>> CustomValues
        {
            get
            {
                return (List<KeyValuePair<string, string>>)ViewState[UniqueID + "CUSTOMVALUES"];
            }
            set
            {
                ViewState[UniqueID + "CUSTOMVALUES"] = value;
            }
        }
        #endregion

        // ReportDefinitionContext (contains report specific info)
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

        public void Update(string strParamName, object value)
        {

        }

        public object GetValue()
        {
            object value = null;

            // Selected item values are strings and are converted to the parameter's data type, so
            // a value that cannot convert throws; the selection handler turns that into
            // ControlError.
            ReportSqlParameter param = Param.ToParam();
            Type type = param.DataType;

            if (param.MultiValue)
            {
                List<object> items = new List<object>();
                foreach (ListItem item in CheckBoxListParamValues.Items)
                {
                    if (item.Selected)
                    {
                        items.Add(Convert.ChangeType(item.Value, type));
                    }
                }
                // A multi-value parameter always yields an object array, which is empty when
                // nothing is checked; a single-value one yields one converted object.
                value = items.ToArray();
            }
            else
            {
                value = Convert.ChangeType(DropDownListParamValues.SelectedValue, type);
            }

            return value;
        }

        public void SetValue(ReportParameter param)
        {
            ReportSqlParameter chosenParameter = Param.ToParam();
            if (param is GenericReportParameter)
            {
                object value = (param as GenericReportParameter).Value;
                foreach (ListItem item in DropDownListParamValues.Items)
                {
                    // Both sides are converted to the parameter's data type before comparing, so
                    // e.g. "5" and the integer 5 match for an Int32 parameter.
                    item.Selected = (Convert.ChangeType(item.Value, chosenParameter.DataType).Equals(Convert.ChangeType(value, chosenParameter.DataType)));
                }
            }
            else if (param is ArrayReportParameter)
            {
                ArrayReportParameter array = param as ArrayReportParameter;
                List<object> listValues = array.ToList<object>();

                foreach (ListItem item in CheckBoxListParamValues.Items)
                {
                    // Array values are matched by their ToString text against the checkbox item
                    // values, with no type conversion; null entries never match.
                    item.Selected = listValues.Exists(delegate(object val) { return val != null && val.ToString() == item.Value; });
                }
            }

            // Signal about the change
            ValueChanged(Name, GetValue());
        }

        public void SetValue(string strvalue)
        {

        }

        protected void ButtonDelete_Click(object sender, EventArgs e)
        {
            // Deleting and editing are left to the subscriber; this control only signals the
            // request.
            Deleting(this, EventArgs.Empty);
        }

        protected void ButtonEdit_Click(object sender, EventArgs e)
        {
            Editing(this, EventArgs.Empty);
        }

        protected void ButtonAddNewValue_Click(object sender, EventArgs e)
        {
            try
            {
                // Page.IsValid reflects the page's validators, including the required-field
                // validators on the new label and value boxes.
                if (Page.IsValid)
                {
                    if (TextBoxNewLabel.Text.Contains(",") || TextBoxNewLabel.Text.Contains(":"))
                    {
                        // A rejected label or value throws into the catch below, which raises
                        // ControlError and leaves CustomValues and the text boxes unchanged.
                        throw new ArgumentException("Label may not contain the comma (,) or colon (:) character");
                    }
                    if (TextBoxNewValue.Text.Contains(",") || TextBoxNewValue.Text.Contains(":"))
                    {
                        throw new ArgumentException("Value may not contain the comma (,) or colon (:) character");
                    }

                    // Label and value are trimmed before storing, so they match the trimmed pair
                    // that the grid's delete command rebuilds.
                    CustomValues.Add(new KeyValuePair<string, string>(TextBoxNewLabel.Text.Trim(), TextBoxNewValue.Text.Trim()));
                    // The list is kept sorted by label with culture-aware string comparison after
                    // each addition.
                    CustomValues.Sort((KeyValuePair<string, string> kvp1, KeyValuePair<string, string> kvp2) => { return kvp1.Key.CompareTo(kvp2.Key); });

                    GridViewSelectableValues.DataSource = CustomValues;
                    GridViewSelectableValues.DataBind();

                    // The input boxes are cleared only after a successful add, so a rejected entry
                    // stays visible for correction.
                    TextBoxNewValue.Text = "";
                    TextBoxNewLabel.Text = "";                    
                }
            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }

        protected void ListControl_SelectedValueChanged(object sender, EventArgs e)
        {
            try
            {
                ValueChanged(Name, GetValue());
            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }

        protected void GridViewSelectableValues_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (e.CommandName == "DeleteValue")
                {
                    // The argument is read in the "[label, value]" form that KeyValuePair.ToString
                    // produces, e.g. "[Low, 1]" becomes ("Low","1") after trimming brackets and
                    // spaces.
                    string strPair = e.CommandArgument as string;
                    if (strPair != null)
                    {
                        strPair = strPair.TrimStart('[');
                        strPair = strPair.TrimEnd(']');

                        string[] parts = strPair.Split(',');
                        // Because labels and values cannot contain commas, a well-formed argument
                        // splits into exactly two parts; anything else removes nothing.
                        if (parts.Length == 2)
                        {
                            var pairToRemove = new KeyValuePair<string, string>(parts[0].Trim(), parts[1].Trim());
                            if (CustomValues != null)
                            {
                                // Remove deletes the first pair equal in both label and value, so
                                // only one copy of a duplicated pair goes per command.
                                CustomValues.Remove(pairToRemove);
                            }
                        }
                    }
                }
                // The grid is rebound after every row command, not only after a delete.
                GridViewSelectableValues.DataSource = CustomValues;
                GridViewSelectableValues.DataBind();
            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }
        #region IParameterControl Members

        public bool Hidden
        {
            get
            {
                if (ViewState != null && ViewState[UniqueID + "HIDDEN"] != null)
                {
                    // An unset entry reads as not hidden.
                    return (bool)ViewState[UniqueID + "HIDDEN"];
                }
                return false;
            }
            set
            {
                ViewState[UniqueID + "HIDDEN"] = value;
            }
        }

        public void SetVisibility(bool hidden)
        {
            // Setting visibility also makes the hide checkbox visible, which is what
            // ToogleHiddenEnabled checks before changing its enabled state.
            CheckBoxVisibility.Visible = true;

            CheckBoxVisibility.Checked = hidden;
            Hidden = hidden;
        }

        public bool GetVisibility()
        {
            return Hidden;
        }

        protected void CheckBoxVisibility_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox's postback state is copied to view state, so GetVisibility reports what
            // the user last chose.
            Hidden = CheckBoxVisibility.Checked;
        }

        public void ToogleHiddenEnabled(bool enabled)
        {
            if (CheckBoxVisibility.Visible)
                CheckBoxVisibility.Enabled = enabled;
        }

        public void HideUnselectedValues(bool hide)
        {
        }

        public void EnableValues(ReportParameter parameter)
        {
        }

        #endregion
    }
}
