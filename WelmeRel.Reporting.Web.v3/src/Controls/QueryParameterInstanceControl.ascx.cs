/*
 * Lets a user pick values for a report parameter whose choices come from a stored query, and lets
 * an editor define that parameter by choosing a query and its label and value columns. The
 * parameter, its name, the report context, the dependency names and the flags are kept in
 * ViewState under keys built from UniqueID plus a suffix, so they survive postbacks. InitControl
 * has to run first, because most members read Param. Select mode gathers the names of the
 * parameters the query depends on, and Render then fills the value list using the parent control's
 * current values for those names. When one of those names changes, Update clears Initiated and
 * renders again, and selection changes go out through ValueChanged.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Collections;
using Privitix.Web.UI;
using Privitix.Directory;
using Privitix.Diagnostics;
using Privitix;
using WelmeRel.Reporting.v3;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.Web.v3;
namespace WelmeRel.Reporting.Web.v3.Controls
{
	public partial class QueryParameterInstanceControl : Privitix.Web.UI.UserControlBase,
		IReportSqlParameterInstanceControl
	{
		#region member variables
		/// <summary>
		/// Parent selector that supplies queries, the current values of other parameters and
		/// display flags. SetDisplayMode(Select) and Render call into it, so it has to be set
		/// before them.
		/// </summary>
		ReportParameterSelectorControl m_Parent = null;

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		#endregion

		#region Properties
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
		/// True once Render has filled the value list, and Update sets it back to false to force a
		/// rebuild. A missing entry reads as false because Convert.ToBoolean(null) returns false.
		/// </summary>
		public bool Initiated
		{
			get { return Convert.ToBoolean(ViewState[UniqueID + "I"]); }
			set { ViewState[UniqueID + "I"] = value; }
		}
		/// <summary>
		/// Parameter wrapped in ParamRepr so it can be kept in ViewState, with ToParam giving back
		/// the ReportSqlParameter. It is null until InitControl runs.
		/// </summary>
		public ParamRepr Param
		{
			get { return (ParamRepr)ViewState[UniqueID + "P"]; }
			set { ViewState[UniqueID + "P"] = value; }
		}
		/// <summary>
		/// Names of the parameters used by the selected query and by the queries it depends on. The
		/// list is created empty on first read and filled by SetDisplayMode(Select). Render looks
		/// up each name in the parent, and Update re-renders only for names in this list.
		/// </summary>
		public ArrayList Deps
		{
			get
			{
				if (ViewState[UniqueID + "DEPS"] == null)
				{
					ViewState[UniqueID + "DEPS"] = new ArrayList();
				}
				return (ArrayList)ViewState[UniqueID + "DEPS"];
			}
		}
		public string Name
		{
			get { return (string)ViewState[UniqueID + "NAME"]; }
			set { ViewState[UniqueID + "NAME"] = value; }
		}
		public ReportDefinitionContext ReportDefinitionContext
		{
			get { return (ReportDefinitionContext)ViewState[UniqueID + "ReportDefinitionContext"]; }
			set { ViewState[UniqueID + "ReportDefinitionContext"] = value; }
		}
        #endregion

		protected override void Page_Load(object sender, EventArgs e)
		{
		}
  
		/// <summary>
		/// Any error from GetValue's type conversion or from a ValueChanged handler is reported
		/// through ControlError instead of escaping the postback.
		/// </summary>
		protected void ListControl_SelectedValueChanged(object sender, EventArgs e)
		{
			try
			{
				ValueChanged(Name, GetValue());
			}
			catch (Exception ex)
			{
				ControlError(this, new System.IO.ErrorEventArgs(ex));
			}
		}
		#region IReportParameterInstanceControl Members
		public event ReportParameterInstanceEventHandler ValueChanged;
		public event EventHandler Deleting;
		public event EventHandler Editing;

		public bool Hidden
		{
			// Reads false when nothing has been stored yet.
			get { return (ViewState != null && ViewState[UniqueID + "HIDDEN"] != null) ? (bool)ViewState[UniqueID + "HIDDEN"] : false; }
			set { ViewState[UniqueID + "HIDDEN"] = value; }
		}

		/// <summary>
		/// Shows the hide checkbox and keeps its ticked state in step with the stored Hidden flag.
		/// </summary>
		public void SetVisibility(bool hidden)
		{
			CheckBoxVisibility.Visible = true;
			CheckBoxVisibility.Checked = hidden;
			Hidden = hidden;
		}

		/// <summary>
		/// Counts as hidden when either the checkbox is ticked or the stored flag is set.
		/// </summary>
		public bool GetVisibility()
		{
			return CheckBoxVisibility.Checked || Hidden;
		}

		protected void CheckBoxVisibility_CheckedChanged(object sender, EventArgs e)
		{
			Hidden = CheckBoxVisibility.Checked;
		}

		/// <summary>
		/// Changes only whether the hide checkbox can be used, and only when it is already visible.
		/// </summary>
		public void ToogleHiddenEnabled(bool enabled)
		{
			if (CheckBoxVisibility.Visible)
				CheckBoxVisibility.Enabled = enabled;
		}

		/// <summary>
		/// Disables every unselected item in whichever list matches the parameter's MultiValue
		/// setting, so only the current selections stay choosable.
		/// </summary>
		public void HideUnselectedValues(bool hide)
		{
			ReportSqlParameter param = Param.ToParam();

			if (param.MultiValue)
			{
				foreach (ListItem li in CheckBoxListParamValues.Items)
				{
					if (!li.Selected)
						li.Enabled = false;
				}
			}
			else
			{
				foreach (ListItem li in DropDownListParamValues.Items)
				{
					if (!li.Selected)
						li.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Enables exactly the items whose Value equals the string form of one of the given values,
		/// and disables the rest. For example, values {3, 7} leave items "3" and "7" enabled. A
		/// parameter of another type, or an empty array, gives no values and leaves every item as
		/// it was.
		/// </summary>
		public void EnableValues(ReportParameter parameter)
		{
			List<object> values = new List<object>();

			if (parameter is ArrayReportParameter)
			{
				values = ((ArrayReportParameter)parameter).ToList<object>();
			}
			else if (parameter is GenericReportParameter)
			{
				values.Add(((GenericReportParameter)parameter).Value);
			}

			if (values.Count > 0)
			{
				ReportSqlParameter p = this.Param.ToParam();

				if (p.MultiValue)
				{
					foreach (ListItem li in CheckBoxListParamValues.Items)
					{
						if (values.Exists(delegate(object _value) { return _value != null && _value.ToString() == li.Value; }))
							li.Enabled = true;
						else
							li.Enabled = false;
					}
				}
				else
				{
					foreach (ListItem li in DropDownListParamValues.Items)
					{
						if (values.Exists(delegate(object _value) { return _value != null && _value.ToString() == li.Value; }))
							li.Enabled = true;
						else
							li.Enabled = false;
					}
				}
			}
		}

		public void SetParentControl(ReportParameterSelectorControl parentControl)
		{
			ParentControl = parentControl;
		}
		public virtual string GetName()
		{
			return Name;
		}

		//Not pretty but will do
		public void SetAutoPostback(bool bAutoPostback)
		{
			// Sets auto-postback on both lists together, so a selection change in either one posts
			// back at once.
			CheckBoxListParamValues.AutoPostBack = bAutoPostback;
			DropDownListParamValues.AutoPostBack = bAutoPostback;
		}

		/// <summary>
		/// Shows or hides the edit placeholder, and when shown also presets the edit form from the
		/// stored parameter.
		/// </summary>
		public void SetEnableEdit(bool bEnableEdit)
		{
			PlaceHolderEdit.Visible = bEnableEdit;
			if (bEnableEdit)
			{
				// Preselects the stored query, its value and label columns by text, and the
				// multi-value flag. DropDownListQueries must already hold the query name. A column
				// name that isn't listed makes FindByText return null and IndexOf return -1, which
				// clears that selection.
				if (Param != null && Param.ToParam()!=null && Param.ToParam() is WelmeRel.Reporting.v3.QueryReportSqlParameter)
				{
					WelmeRel.Reporting.v3.QueryReportSqlParameter qrSqlParam = (Param.ToParam()) as WelmeRel.Reporting.v3.QueryReportSqlParameter;
					if (qrSqlParam != null)
					{
						this.DropDownListQueries.SelectedValue = qrSqlParam.Query;
						this.DropDownListQueryValueField.SelectedIndex = this.DropDownListQueryValueField.Items.IndexOf(this.DropDownListQueryValueField.Items.FindByText(qrSqlParam.ValueField));
						this.DropDownListQueryLabelField.SelectedIndex = this.DropDownListQueryLabelField.Items.IndexOf(this.DropDownListQueryLabelField.Items.FindByText(qrSqlParam.LabelField));
						this.CheckBoxMultiValue.Checked = qrSqlParam.MultiValue;
					}
				}
			}
		}

		public bool GetIsInitiated()
		{
			return Initiated;
		}
		#region IReportSqlParameterInstanceControl Members

		/// <summary>
		/// In the edit view this builds a new parameter from the form, in the select view it
		/// returns the stored one, and in any other view it returns null.
		/// </summary>
		public virtual ReportSqlParameter ToReportSqlParameter()
		{
			ReportSqlParameter sqlParameter = null;
			if (MultiViewParameterDisplayMode.GetActiveView() == ViewEdit)
			{
				//Construct a SQLParameter from the form.
				string name = TextBoxParamName.Text.TrimStart('[').TrimEnd(']');
				// Value-field items hold "Column;TypeName" (see BindDropDownFields), so removing
				// the column text and its semicolon leaves the type name. For example,
				// "Id;System.Int32" becomes "System.Int32" for Type.GetType. The name above loses
				// its brackets too, so "[Region]" becomes "Region".
				sqlParameter = new QueryReportSqlParameter(name, CheckBoxMultiValue.Checked,
					Type.GetType(DropDownListQueryValueField.SelectedValue.Replace(DropDownListQueryValueField.SelectedItem.Text + ";", "")),
					DropDownListQueries.SelectedValue,
					DropDownListQueryLabelField.SelectedItem.Text,
					DropDownListQueryValueField.SelectedItem.Text);
			}
			else if (MultiViewParameterDisplayMode.GetActiveView() == ViewSelect)
			{
				sqlParameter = Param.ToParam();
			}
			return sqlParameter;
		}

		public virtual void SetDisplayMode(ParameterDisplayMode mode)
		{
            try
            {
                if (mode == ParameterDisplayMode.Select)
                {
                    if (Param != null)
                    {
                        ReportSqlParameter sqlParam = Param.ToParam();
                        if (sqlParam != null)
                        {
                            // The direct cast relies on InitControl having accepted only a
                            // QueryReportSqlParameter.
                            string queryName = ((QueryReportSqlParameter)sqlParam).Query;
                            Query query = ParentControl.GetQuery(queryName);
                            // Collects the parameter names of every query this one depends on,
                            // then those of the query itself. Names already present are skipped,
                            // so repeated calls add no duplicates.
                            foreach (Query q in query.GetDependencies())
                            {
                                foreach (ReportSqlParameter par in q.Parameters)
                                {
                                    if (!Deps.Contains(par.Name))
                                    {
                                        Deps.Add(par.Name);
                                    }
                                }
                            }
                            foreach (ReportSqlParameter par in query.Parameters)
                            {
                                if (!Deps.Contains(par.Name))
                                {
                                    Deps.Add(par.Name);
                                }
                            }
                        }
                    }
                    MultiViewParameterDisplayMode.SetActiveView(ViewSelect);
                }
                else if (mode == ParameterDisplayMode.Edit)
                {
                    //Bind dropdown list. Not in Page_Load since we want to bind the list to items saved in the DB.
                    if (ReportDefinitionContext!=null && ReportDefinitionContext.ScopeID != null)
                    {
                        QueryReader qr = new QueryReader();

                        List<Query> allQueries = new List<Query>(qr.GetByScope(ReportDefinitionContext.ScopeID, false));

                        //To prevent circular dependencies don't list the query that is in the same report as the one this param was defined within.
                        allQueries.RemoveAll(delegate(Query q) { return q.ID == ReportDefinitionContext.SelectedQueryID; });
                        
                        // Text and value are both the query name, so the FindByText check and the
                        // SelectedValue assignment below refer to the same item.
                        DropDownListQueries.DataSource = allQueries;
                        DropDownListQueries.DataTextField = "Name";
                        DropDownListQueries.DataValueField = "Name";
                        DropDownListQueries.DataBind();

                        //if changes occurs above that also changes DropDownListQueries selected value and fires change event.
                        BindDropDownFields();

                        //Don't try to set values in DropDownListQueries if its null
                        if (Param != null)
                        {
                            QueryReportSqlParameter queryParam = (Param.ToParam() as QueryReportSqlParameter);
                            if (queryParam != null)
                            {
                                if (queryParam.Name != null)
                                {
                                    //Dont let the user change the name of a parameter set in the database.
                                    TextBoxParamName.Enabled = false;
                                }
                                // The first bind used whichever query the list selected by
                                // default. Once the stored query is selected, the column lists are
                                // bound again to its schema before the name is restored.
                                if (DropDownListQueries.Items.FindByText(queryParam.Query) != null)
                                {
                                    DropDownListQueries.SelectedValue = queryParam.Query;
                                    BindDropDownFields();
                                    TextBoxParamName.Text = queryParam.Name;
                                }
                            }
                        }
                    }

                    MultiViewParameterDisplayMode.SetActiveView(ViewEdit);
                }
            }catch(Exception ex)
            {
                ControlError(this, new System.IO.ErrorEventArgs(ex));
            }
		}

		/// <summary>
		/// Accepts only a QueryReportSqlParameter and throws otherwise. It stores the context, the
		/// wrapped parameter and its name, which the rest of the control reads.
		/// </summary>
		public void InitControl(ReportSqlParameter param, ReportDefinitionContext context)
		{
			if (param == null)
			{
				throw new ArgumentNullException("param", "param is null.");
			}
			if (!(param is QueryReportSqlParameter))
			{
				string message = string.Format("QueryParameterInstanceControl expects type {0} but got parameter of type {1}.", typeof(QueryReportSqlParameter).Name, param.GetType().Name);
				throw new ArgumentException(message, "param");
			}
			ReportDefinitionContext = context;
			Param = new ParamRepr(param);
			Name = param.Name;
		}

		public void Render()
		{
			// Does its work once per initiation. Later calls do nothing until Update clears
			// Initiated.
			if (!Initiated)
			{
				CheckBoxVisibility.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Hide"];
				ReportSqlParameter sqlParam = Param.ToParam();

				if (!(sqlParam is QueryReportSqlParameter))
				{
					string message = string.Format("QueryParameterInstanceControl expects type {0} but got parameter of type {1}.", typeof(QueryReportSqlParameter).Name, sqlParam.GetType().Name);
					throw new ArgumentException(message, "param");
				}

				// If looking up the localized texts throws, the labels keep their current text and
				// rendering continues.
				try
				{
					LabelName.Text = "[" + sqlParam.Name + "]";
					LabelFriendlyName.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang[ReportDefinitionContext.ReportDefinitionName].Server[sqlParam.FriendlyName];
					if (ParentControl != null)
					{
						LabelName.Visible = ParentControl.ShowVariables;
						LabelFriendlyName.Visible = ParentControl.ShowLables;
					}
				}
				catch
				{
				}

				// Fetches each dependency's current value from the parent and passes it to the
				// query, calling EnableNotify on the parent for each name. A dependency equal to
				// this parameter's own name throws before any lookup.
				ParameterValues dependencyValues = new ParameterValues();
				foreach (string dependency in Deps)
				{
					if (dependency == Name)
						throw new InvalidOperationException("Self dependecy collision detected. The Query in this parameter is dependent on it self. Name of dependence (and the param it self) parameter: " + dependency);
					ReportParameter dependencyValue = ParentControl.GetValue(dependency);
					dependencyValues.AddParameter(dependency, dependencyValue);
					ParentControl.EnableNotify(dependency);
				}

				List<GenericParameterValue> values = new List<GenericParameterValue>();
				// ScopeID limits the query to the report's scope. The values are copied into a
				// list so they can be converted and sorted.
				foreach (GenericParameterValue value in sqlParam.GetValues(dependencyValues, ReportDefinitionContext.ScopeID))
				{
					values.Add(value);
				}

				ListControl listControl = null;
				if (sqlParam.MultiValue)
				{
					PlaceHolderMulti.Visible = true;
					PlaceHolderSingle.Visible = false;
					listControl = CheckBoxListParamValues;
				}
				else
				{
					PlaceHolderMulti.Visible = false;
					PlaceHolderSingle.Visible = true;
					listControl = DropDownListParamValues;
				}
				// The list is cleared first so a re-render after Update replaces the old items
				// instead of appending to them.
				listControl.Items.Clear();

				// Each item shows the localized Name and carries the value as a string, which
				// GetValue and SetValue later convert back to DataType.
				List<ListItem> items = values.ConvertAll<ListItem>(delegate(GenericParameterValue kvValue)
				{
					return new ListItem(Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server[kvValue.Name], Convert.ToString(kvValue.Value));
				});
				// Sorts by the displayed text, ignoring case, so "beta" and "Alpha" end up as
				// "Alpha", "beta".
				items.Sort(delegate(ListItem a, ListItem b) { return string.Compare(a.Text, b.Text, StringComparison.InvariantCultureIgnoreCase); });

				foreach (ListItem item in items)
				{
					listControl.Items.Add(item);
				}
				Initiated = true;
			}
		}

		/// <summary>
		/// Re-renders only when the changed parameter is one this query depends on. Render then
		/// reads the current values from the parent.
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
		/// For a multi-value parameter this returns an object[] of the ticked items converted to
		/// DataType, which is empty when none are ticked. For a single-value parameter it converts
		/// the drop-down's selected value. Conversion throws when the text doesn't fit the type, so
		/// an empty selection with DataType Int32 gives a FormatException.
		/// </summary>
		public virtual object GetValue()
		{
			object result = null;
			ReportSqlParameter sqlParam = Param.ToParam();
			Type dataType = sqlParam.DataType;
			if (sqlParam.MultiValue)
			{
				List<object> values = new List<object>();
				foreach (ListItem li in CheckBoxListParamValues.Items)
				{
					if (li.Selected)
					{
						values.Add(Convert.ChangeType(li.Value, dataType));
					}
				}
				result = values.ToArray();
			}
			else
			{
				result = Convert.ChangeType(DropDownListParamValues.SelectedValue, dataType);
			}
			return result;
		}

		/// <summary>
		/// Selects the items matching the given value or values, then raises ValueChanged with the
		/// resulting value from GetValue.
		/// </summary>
		public void SetValue(ReportParameter param)
		{
			ReportSqlParameter sqlParam = Param.ToParam();
			if (param is GenericReportParameter)
			{
				object value = ((GenericReportParameter)param).Value;
				// For an ApplicationID parameter whose control is not Visible, the incoming value
				// is replaced by the current application's ID.
				if (Name == "ApplicationID" && !Visible)
				{
					value = WebContext.Application.ID;
				}
				foreach (ListItem li in DropDownListParamValues.Items)
				{
					// Both sides are converted to DataType before comparing, so "5" and the
					// integer 5 match when DataType is Int32.
					li.Selected = Convert.ChangeType(li.Value, sqlParam.DataType).Equals(Convert.ChangeType(value, sqlParam.DataType));
				}
			}
			else if (param is ArrayReportParameter)
			{
				List<object> values = ((ArrayReportParameter)param).ToList<object>();
				foreach (ListItem li in CheckBoxListParamValues.Items)
				{
					// Array values are compared by their string form with each check box item.
					// Every matching item is ticked and every other item is cleared.
					li.Selected = Privitix.Collections.Enumerable.Exists<object>(values, delegate(object val) { return val != null && val.ToString() == li.Value; });
				}
			}
			ValueChanged(Name, GetValue());
		}

		/// <summary>
		/// Converts the text to DataType, wraps it with ToStorableParameter and hands it to the
		/// other overload. Nothing happens if the stored parameter is not a query parameter.
		/// </summary>
		public void SetValue(string strvalue)
		{
			ReportSqlParameter sqlParam = Param.ToParam();
			if (sqlParam is QueryReportSqlParameter)
			{
				object value = Convert.ChangeType(strvalue, sqlParam.DataType);
				SetValue(sqlParam.ToStorableParameter(value));
			}
		}

		/// <summary>
		/// Loads the selected query in the report's scope, reads its schema, and lists every column
		/// in both the label and the value list with the value "Column;TypeName".
		/// </summary>
		protected void BindDropDownFields()
		{
			if (ReportDefinitionContext!=null)
			{
				//Bind dropdown lists to whats in db.
				QueryReader qr = new QueryReader();
				Query query = qr.GetQuery(DropDownListQueries.SelectedValue, ReportDefinitionContext.ScopeID);
				List<DbColumn> schema = new List<DbColumn>(query.ExecuteSchema());
                
				//Bind schema to dropdown lists.
				DropDownListQueryLabelField.Items.Clear();
				DropDownListQueryValueField.Items.Clear();

                // Matches are remembered here and applied after the loop, because SelectedValue
                // can only be set to a value already in the list.
                ListItem labelSelect = null;
                ListItem valueSelect = null;
				
				QueryReportSqlParameter queryParam = null;
                if (Param != null && Param.ToParam() is QueryReportSqlParameter)
                {
                    queryParam = (Param.ToParam() as QueryReportSqlParameter);
                }

				foreach (DbColumn col in schema)
				{
					DropDownListQueryLabelField.Items.Add(new ListItem(col.ColumnName, col.ColumnName + ";" + col.DataType.ToString()));
					DropDownListQueryValueField.Items.Add(new ListItem(col.ColumnName, col.ColumnName + ";" + col.DataType.ToString()));
                    
					// Stored field choices are not restored when the name box holds ApplicationID.
					if (queryParam != null && TextBoxParamName.Text != "ApplicationID")
					{
                        if (queryParam.LabelField != null && col.ColumnName == queryParam.LabelField)
                            labelSelect = new ListItem(col.ColumnName, col.ColumnName + ";" + col.DataType.ToString());

                        if (queryParam.ValueField != null && col.ColumnName == queryParam.ValueField)
                            valueSelect = new ListItem(col.ColumnName, col.ColumnName + ";" + col.DataType.ToString());
					}
				}
                // Now set the values
                //Do this last put label and value fields might not have got values.
                if (queryParam != null && TextBoxParamName.Text != "ApplicationID")
                {
                    if (labelSelect != null && labelSelect.Value != null)
                        DropDownListQueryLabelField.SelectedValue = labelSelect.Value;
                    if (valueSelect != null && valueSelect.Value != null)
                        DropDownListQueryValueField.SelectedValue = valueSelect.Value;
                    CheckBoxMultiValue.Checked = queryParam.MultiValue;
                }
			}
		}

		/// <summary>
		/// Rebinds the column lists to the newly chosen query. Lookup or schema errors are reported
		/// through ControlError.
		/// </summary>
		protected void DropDownListQueries_IndexChanged(object sender, EventArgs e)
		{
            try
            {
			    BindDropDownFields();
			}catch(Exception ex)
			{
				ControlError(this, new System.IO.ErrorEventArgs(ex));
			}
		}

		/// <summary>
		/// Tells the owner to remove this instance.
		/// </summary>
		protected void ButtonDelete_Click(object sender, EventArgs e)
		{
			Deleting(this, EventArgs.Empty);
		}

		protected void ButtonEdit_Click(object sender, EventArgs e)
		{
			// Tells the owner to switch this instance to editing.
			Editing(this, EventArgs.Empty);
		}
		#endregion

		/// <summary>
		/// Starts with an empty handler, so raising it works even when nobody has subscribed.
		/// </summary>
		public event EventHandler<System.IO.ErrorEventArgs> ControlError = delegate(object sender, System.IO.ErrorEventArgs args) { };
		#endregion
	}

}
