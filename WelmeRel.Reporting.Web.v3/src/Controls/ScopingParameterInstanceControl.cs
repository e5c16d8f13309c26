/*
 * Shows and edits a data-scope report parameter inside a parameter selector, switching a MultiView
 * between a read-only Select view and an Edit view. InitControl stores the parameter, the context
 * and the name in ViewState. SetDisplayMode(Select) collects into Deps the parameter names of the
 * parameter's query and of the queries it depends on; Render then asks the parent for those
 * values, fetches the scope's values and lists them as checked, disabled items. Update re-renders
 * when a dependency changes, and GetValue returns every listed value. In Edit mode the dropdowns
 * are filled from the scope's queries and their columns, and ToReportSqlParameter builds a new
 * parameter from the choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using NLog;

using WelmeRel.Reporting.v3;
using Privitix.Validation;
using System.IO;
using Privitix.Directory;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class ScopingParameterInstanceControl : Privitix.Web.UI.UserControlBase, IReportSqlParameterInstanceControl
    {
        protected MultiView MultiViewParameterDisplayMode;
        protected View ViewSelect;
        protected Label TypedParameterName;
        protected Label LabelFriendlyName;
        protected CheckBoxList CheckBoxListParamValues;
        protected System.Web.UI.HtmlControls.HtmlInputHidden Hidden1;
        protected PlaceHolder PlaceHolderEdit;
        protected Button ButtonEdit;
        protected Button ButtonDelete;
        protected View ViewEdit;
        protected DropDownList DropDownListTypedParameter;
        protected ListItem EventRules;
        protected ListItem Users;
        protected DropDownList DropDownListQueries;
        protected DropDownList DropDownListQueryIDField;

        /// <summary>
        /// Occurs when column value changes in control
        /// </summary>
        public event ReportParameterInstanceEventHandler ValueChanged;

        /// <summary>
        /// Raised by ButtonDelete_Click and ButtonEdit_Click respectively.
        /// </summary>
        public event EventHandler Deleting;
        public event EventHandler Editing;

        /// <summary>
        /// Starts with an empty handler, so raising it never meets a null delegate. SetDisplayMode
        /// and DropDownListQueries_IndexChanged pass their caught exceptions out through this
        /// event.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ControlError = (a, b) => { };
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Backed by the plain field m_Parent rather than ViewState, so it must be set again on
        /// each request, via SetParentControl or this setter, before Render or
        /// SetDisplayMode(Select) use it.
        /// </summary>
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
        /// Determines wether control is initiated or not
        /// </summary>
        public bool Initiated
        {
            // Convert.ToBoolean(null) returns false, so a missing key means the control has not
            // rendered its values yet.
            get
            {
                return Convert.ToBoolean(ViewState[this.UniqueID + "I"]);
            }
            set
            {
                ViewState[this.UniqueID + "I"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the parameter.
        /// </summary>
        /// <value>The parameter.</value>
        public ParamRepr Param
        {
            // Stored in ViewState, so the ParamRepr wrapper has to be serializable to survive
            // postbacks.
            get
            {
                return (ParamRepr)ViewState[this.UniqueID + "P"];
            }
            set
            {
                ViewState[this.UniqueID + "P"] = value;
            }

        }
        /// <summary>
        /// Gets the deps.
        /// </summary>
        /// <value>The deps.</value>
        public System.Collections.ArrayList Deps
        {
            // Created on first access and stored in ViewState. Items added through the returned
            // list are therefore saved with the view state. It holds parameter names, and its
            // callers check Contains before adding, so no name appears twice.
            get
            {
                if (ViewState[this.UniqueID + "DEPS"] == null)
                {
                    ViewState[this.UniqueID + "DEPS"] = new System.Collections.ArrayList();
                }
                return (System.Collections.ArrayList)ViewState[this.UniqueID + "DEPS"];
            }
        }

        public string TypedParameter
        {
            get { return (string)ViewState[this.UniqueID + "TYPEDPARAMETER"]; }
            set { ViewState[this.UniqueID + "TYPEDPARAMETER"] = value; }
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

        public bool Hidden
        {
            get
            {
                // Defaults to false when the key has never been set.
                return ViewState[this.UniqueID + "HIDDEN"] != null ? (bool)ViewState[this.UniqueID + "HIDDEN"] : false;
            }
            set
            {
                ViewState[this.UniqueID + "HIDDEN"] = value;
            }
        }

        ReportParameterSelectorControl m_Parent = null;
        protected override void Page_Load(object sender, EventArgs e)
        { }
        public void SetParentControl(ReportParameterSelectorControl parentControl)
        {
            ParentControl = parentControl;
        }

        #region IReportParameterInstanceControl Members


        public virtual string GetName()
        {
            return TypedParameter;
        }

        public void SetAutoPostback(bool bAutoPostback)
        {
        }


        /// <summary>
        /// When editing is enabled, preselects the stored query and its ID column. The dropdown
        /// items must already exist, and DropDownListQueries is filled only by
        /// SetDisplayMode(Edit).
        /// </summary>
        public void SetEnableEdit(bool bEnableEdit)
        {
            this.PlaceHolderEdit.Visible = bEnableEdit;
            if (bEnableEdit == true)
            {
                if (Param != null && Param.ToParam() != null)
                {
                    if (Param.ToParam() is DataScopeReportSqlParameter)
                    {
                        DataScopeReportSqlParameter scopingSqlParameter = (Param.ToParam()) as DataScopeReportSqlParameter;
                        if (scopingSqlParameter != null)
                        {
                            DropDownListQueries.SelectedValue = scopingSqlParameter.Query;
                            // Items carry the column name as text and "name;type" as value, so the
                            // lookup by text turns the stored column name into the matching item
                            // value. If there is no match, the raw ValueField is used instead.
                            ListItem idItem = DropDownListQueryIDField.Items.FindByText(scopingSqlParameter.ValueField);
                            DropDownListQueryIDField.SelectedValue = idItem != null ? idItem.Value : scopingSqlParameter.ValueField;
                        }
                    }
                }

            }
        }

        public bool GetIsInitiated()
        {
            return Initiated;
        }

        /// <summary>
        /// Returns a newly built parameter in Edit view and the stored parameter in Select view.
        /// Any other active view yields null.
        /// </summary>
        public virtual ReportSqlParameter ToReportSqlParameter()
        {
            ReportSqlParameter returnValue = null;

            if (MultiViewParameterDisplayMode.GetActiveView() == ViewEdit)
            {
                //Create DataScopeReportSqlParameter
                string typedParameter = DropDownListTypedParameter.SelectedValue;
                // Uses SelectedItem.Text, the bare column name, rather than SelectedValue, which
                // holds the "name;type" pair built by BindDropDownFields. The same name is passed
                // for both column arguments.
                returnValue = new DataScopeReportSqlParameter(typedParameter, true, typeof(int), DropDownListQueries.SelectedValue, DropDownListQueryIDField.SelectedItem.Text,
                                                    DropDownListQueryIDField.SelectedItem.Text);
            }
            else if (MultiViewParameterDisplayMode.GetActiveView() == ViewSelect)
            {
                returnValue = Param.ToParam();
            }

            return returnValue;
        }

        /// <summary>
        /// Any exception, including a failed cast of the stored parameter to
        /// QueryReportSqlParameter, is caught and raised through ControlError. In that case the
        /// view switch at the end of each branch is skipped.
        /// </summary>
        public virtual void SetDisplayMode(ParameterDisplayMode mode)
        {
            try
            {
                if (mode == ParameterDisplayMode.Select)
                {
                    if (Param != null)
                    {
                        ReportSqlParameter qsp = Param.ToParam();
                        if (qsp != null)
                        {
                            string strQueryName = ((QueryReportSqlParameter)qsp).Query;
                            Query qOriginal = ParentControl.GetQuery(strQueryName);
                            // Dependency queries' parameters are added first and then the query's
                            // own. For example, query A with parameter x depending on query B with
                            // parameter y gives Deps = [y, x].
                            foreach (Query q in qOriginal.GetDependencies())
                            {
                                foreach (ReportSqlParameter p in q.Parameters)
                                {
                                    if (!Deps.Contains(p.Name))
                                    {
                                        Deps.Add(p.Name);
                                    }
                                }
                            }
                            foreach (ReportSqlParameter p in qOriginal.Parameters)
                            {
                                if (!Deps.Contains(p.Name))
                                {
                                    Deps.Add(p.Name);
                                }
                            }
                        }
                    }
                    MultiViewParameterDisplayMode.SetActiveView(ViewSelect);
                }
                else if (mode == ParameterDisplayMode.Edit)
                {
                    if ((this.ReportDefinitionContext != null) && (this.ReportDefinitionContext.ScopeID != null))
                    {
                        QueryReader qr = new QueryReader();
                        // Lists the scope's queries but removes the one whose ID equals
                        // SelectedQueryID, so that query is never offered as a choice.
                        List<Query> lst = new List<Query>(qr.GetByScope(this.ReportDefinitionContext.ScopeID, false));
                        lst.RemoveAll(q => q.ID == ReportDefinitionContext.SelectedQueryID);
                        DropDownListQueries.DataSource = lst;
                        DropDownListQueries.DataTextField = "Name";
                        // Name serves as both text and value, so the FindByText check below
                        // matches the SelectedValue assignment.
                        DropDownListQueries.DataValueField = "Name";
                        DropDownListQueries.DataBind();
                        // After DataBind the first query is selected by default, so the column
                        // list is first built for that query.
                        BindDropDownFields();

                        if (this.Param != null)
                        {
                            QueryReportSqlParameter qsp = Param.ToParam() as QueryReportSqlParameter;
                            if (qsp != null)
                            {
                                if (qsp.Name != null)
                                {
                                    // A parameter that already has a name cannot have its typed
                                    // parameter changed.
                                    this.DropDownListTypedParameter.Enabled = false;
                                }
                                if (DropDownListQueries.Items.FindByText(qsp.Query) != null)
                                {
                                    DropDownListQueries.SelectedValue = qsp.Query;
                                    // Rebinds so the column list matches the stored query rather
                                    // than the first query in the list.
                                    BindDropDownFields();
                                    DropDownListTypedParameter.SelectedValue = qsp.Name;
                                }
                            }
                        }
                    }
                    MultiViewParameterDisplayMode.SetActiveView(ViewEdit);

                }
            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Accepts only QueryReportSqlParameter and throws otherwise. Render and SetEnableEdit
        /// additionally expect a DataScopeReportSqlParameter. Initiated is not reset here.
        /// </summary>
        public void InitControl(ReportSqlParameter param, ReportDefinitionContext context)
        {

            if (param == null) throw new ArgumentNullException("param", "param is null.");
            if ((param is QueryReportSqlParameter) == false) { string msg = string.Format("QueryParameterInstanceControl expects type {0} but got parameter of type {1}.", typeof(QueryReportSqlParameter).Name, param.GetType().Name); throw new ArgumentException(msg, "param"); }
            this.ReportDefinitionContext = context;
            Param = new ParamRepr(param);
            TypedParameter = param.Name;
        }

        public void Render()
        {
            // Does nothing once Initiated is true. Update clears the flag to force a rebuild. If
            // an exception escapes midway, the flag stays false and the next call tries again.
            if (!Initiated)
            {
                var param = Param.ToParam();
                if (param is DataScopeReportSqlParameter == false)
                {
                    string msg = string.Format("QueryParameterInstanceControl expects type {0} but got parameter of type {1}.", typeof(DataScopeReportSqlParameter).Name, param.GetType().Name); throw new ArgumentException(msg, "param");
                }

                if (ParentControl != null)
                {
                    // Shows the bracketed parameter name and its label
                    this.TypedParameterName.Text = "[" + param.Name + "]";
                    this.LabelFriendlyName.Text = param.Name;

                    this.TypedParameterName.Visible = ParentControl.ShowVariables;
                    this.LabelFriendlyName.Visible = ParentControl.ShowLables;

                }

                ParameterValues pValues = new ParameterValues();

                // Gathers the current value of every dependency name from the parent, so the value
                // query is evaluated against the user's other selections.
                foreach (string strParam in Deps)
                {
                    var pVal = ParentControl.GetValue(strParam);
                    pValues.AddParameter(strParam, pVal);
                    ParentControl.EnableNotify(strParam);
                }
                List<GenericParameterValue> values = new List<GenericParameterValue>();

                foreach (var kv in param.GetValues(pValues, this.ReportDefinitionContext.ScopeID))
                {
                    values.Add(kv);
                }

                ListControl lop = CheckBoxListParamValues;

                lop.Items.Clear();

                // Each value becomes an item whose text is looked up in the Reporting localization
                // table by the value's name. Its value is Convert.ToString of the value, which
                // gives "" for null. Items are checked and disabled, so the whole scope is shown
                // but cannot be deselected.
                List<ListItem> items = values.ConvertAll(
                    kvValue =>
                    {
                        var li = new ListItem(Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server[kvValue.Name], Convert.ToString(kvValue.Value));
                        li.Selected = true;
                        li.Enabled = false;
                        return li;
                    });
                // Sorted by the localized text, ignoring case, so "apple", "Banana" and "cherry"
                // keep that order.
                items.Sort((ListItem a, ListItem b) => String.Compare(a.Text, b.Text, StringComparison.InvariantCultureIgnoreCase));

                foreach (var li in items)
                {
                    lop.Items.Add(li);
                }
                
                Initiated = true;
            }
        }

        /// <summary>
        /// The value argument is not used; Render reads fresh values from the parent for every
        /// dependency. Names not in Deps leave the list untouched.
        /// </summary>
        public void Update(string strParamName, object value)
        {
            if (Deps.Contains(strParamName))
            {
                Initiated = false;
                Render();

            }
        }


        /// <summary>
        /// Converts every listed value to the parameter's DataType, whether or not the item is
        /// checked; for example, "42" becomes 42 when DataType is int. An empty list yields an
        /// empty object array.
        /// </summary>
        public virtual object GetValue()
        {
            object returnValue = null;
            var param = Param.ToParam();
            Type targetDataType = param.DataType;
            List<object> selectedValues = new List<object>();

            foreach (ListItem row in CheckBoxListParamValues.Items)
            {
                selectedValues.Add(Convert.ChangeType(row.Value, targetDataType));
            }
            returnValue = selectedValues.ToArray();

            return returnValue;
        }


        public void SetValue(WelmeRel.Online.Reporting.ReportParameter param)
        {

        }
        public void SetValue(string strvalue)
        {

        }
        #endregion

        /// <summary>
        /// Fetches the schema of the selected query within the context's scope and fills the
        /// ID-field dropdown with one item per column: the text is the column name and the value is
        /// the column name, ";" and its data type. Does nothing when there is no
        /// ReportDefinitionContext.
        /// </summary>
        protected void BindDropDownFields()
        {
            if (ReportDefinitionContext != null)
            {
                QueryReader qReader = new QueryReader();
                Query qry = qReader.GetQuery(DropDownListQueries.SelectedValue, this.ReportDefinitionContext.ScopeID);
                List<DbColumn> lstReportAllFields = new List<DbColumn>(qry.ExecuteSchema());
                // Cleared first so repeated calls, one for each query change, do not pile up
                // items.
                DropDownListQueryIDField.Items.Clear();

                QueryReportSqlParameter qsp = null;
                if (Param != null && Param.ToParam() is QueryReportSqlParameter)
                {
                    qsp = Param.ToParam() as QueryReportSqlParameter;
                }
                foreach (DbColumn f in lstReportAllFields)
                {
                    DropDownListQueryIDField.Items.Add(new ListItem((f.ColumnName), f.ColumnName + ";" + f.DataType));
                }
            }
        }

        /// <summary>
        /// Postback handler for a query change, which rebuilds the column list. Failures go to
        /// ControlError instead of breaking the page.
        /// </summary>
        protected void DropDownListQueries_IndexChanged(object sender, EventArgs e)
        {
            try
            {
                BindDropDownFields();
            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }
        protected void ButtonDelete_Click(object sender, EventArgs eventArgs)
        {
            this.Deleting(this, EventArgs.Empty);
        }
        protected void ButtonEdit_Click(object sender, EventArgs eventArgs)
        {
            this.Editing(this, EventArgs.Empty);
        }


        public void SetVisibility(bool hidden)
        {

        }

        /// <summary>
        /// Always returns false, independent of the Hidden property.
        /// </summary>
        public bool GetVisibility()
        {
            return false;
        }

        public void ToogleHiddenEnabled(bool enabled)
        {
        }
        public void HideUnselectedValues(bool hide)
        {
            // Do nothing
        }

        public void EnableValues(WelmeRel.Online.Reporting.ReportParameter parameter)
        {

        }
    }
}
