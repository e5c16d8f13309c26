/*
 * Lets a user browse, edit, run, save and delete report queries for one scope, and offers to
 * process an empty report data provider. Queries are loaded once per request into a cached list,
 * split into four repeaters, and the selected one is edited through text boxes and two parameter
 * sub-controls. The context and the selected query ID live in view state, so InitControl must set
 * the context before anything reads QuerySource. Errors, warnings and success messages are not
 * shown here; they are raised as events for the host to display. Provider processing runs on a
 * thread-pool worker while the request waits for it, up to a fixed timeout.
 */
#region
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using WelmeRel.Reporting.v3;
using System.Collections.ObjectModel;
using Privitix.Directory;
using WelmeRel.Reporting.v3.Provider;
#endregion

#region
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WelmeRel.WebControls;
using NLog;
using Privitix.Collections; 
#endregion
namespace WelmeRel.Reporting.Web.v3.Controls
{
    #region Public Class

    /// <summary>
    /// Hosts the query editor and raises events so the host page can react to saves, deletes,
    /// navigation and messages.
    /// </summary>
    public class ReportQueryControl : Privitix.Web.UI.UserControlBase
    {
        #region Controls

        /// <summary>
        /// Shown by ShowProcessDialogue when an executed query returns no rows and a provider it
        /// uses has never run; hidden again by the Yes and No handlers.
        /// </summary>
        protected Panel ProcessDialogue;
        protected Label LabelProcessMessage;
        protected Button ButtonProcessNo;
        protected Button ButtonProcessYes;
        /// <summary>
        /// Filled once with every application sorted by name; the selected ID sets the session
        /// application and time zone for processing.
        /// </summary>
        protected DropDownList DropDownListProcessApplications;
        /// <summary>
        /// Filled once with one entry per day, from today in UTC back one year; each value is that
        /// day's UTC ticks.
        /// </summary>
        protected DropDownList DropDownListProcessDate;
        protected Repeater RepeaterUserQueries;
        protected Repeater RepeaterProviderQueries;
        protected Repeater RepeaterSpeedQueries;
        protected Repeater RepeaterQueries;
        protected TextBox TextBoxName;
        protected RadioButtonList RadioButtonListSqlDialects;
        protected TextBox TextBoxMySQL;
        protected TextBox TextBoxTSQL;
        protected Button ButtonExecute;
        protected Button ButtonSave;
        protected Button ButtonDeleteQuery;
        protected ReportParameterSelectorControl ReportParameterSelector;
        protected ReportParameterEditControl ReportParameterEdit;
        protected Button ButtonAddParameter;
        protected PlaceHolder PlaceHolderQuery;
        protected GridView GridViewQueryResult;
        protected Panel ButtonPanel;
        protected Button ButtonBack;
        /// <summary>
        /// Shown by m_saveQuery when other queries depend on the edited one; ButtonForceSave
        /// repeats the save with warnings ignored.
        /// </summary>
        protected HtmlGenericControl DivSaveWithErrorsDialogue;
        protected Label LabelSaveWithWarningTitle;
        protected Button ButtonForceSave;
        protected Button ButtonCancelSave;
        /// <summary>
        /// Shown by DeleteQuery when other queries depend on the one being deleted;
        /// ButtonForceDelete repeats the delete with warnings ignored.
        /// </summary>
        protected HtmlGenericControl DivDeleteWithErrorsDialouge;
        protected Label LabelDeleteWithWarningsTitle;
        protected Button ButtonForceDelete;
        protected Button ButtonCancelDelete;
        /// <summary>
        /// Hidden field whose value is searched for the client IDs of expanded column lists, so
        /// Page_Load can restore each tree node's open or closed look after a postback.
        /// </summary>
        protected HtmlInputHidden cbOpen;

        #endregion Controls

        #region Public Events
        /// <summary>
        /// Every event starts with an empty delegate, so raising it needs no null check even when
        /// the host has not subscribed.
        /// </summary>
        public event EventHandler<QueryEventArgs> Add = delegate { };
        /// <summary>
        /// Raised before a delete with arguments whose Cancel flag a handler can set to stop the
        /// removal.
        /// </summary>
        public event EventHandler<QueryEventArgs> Deleting = delegate { };
        public event EventHandler<QueryEventArgs> Delete = delegate { };

        public event EventHandler Back = delegate { };

        /// <summary>
        /// The three message events are the only route by which this control reports errors,
        /// warnings and successes; ShowError, ShowWarning and ShowSuccess raise them.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ControlError = delegate { };
        public event EventHandler<MessageEventArgs> ControlWarning = delegate { };
        public event EventHandler<MessageEventArgs> ControlSuccess = delegate { };

        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #endregion Public Events

        #region Member Variables

        /// <summary>
        /// Cached query list for the current request. It is an instance field, so it starts as null
        /// on every request and is filled lazily by QuerySource; setting it to null forces a
        /// reload.
        /// </summary>
        List<Query> m_lstQuerySource = null;

        #endregion Member Variables

        /// <summary>
        /// Carries the arguments of a processing run to the thread-pool worker in DoProcess, which
        /// takes only a single object state.
        /// </summary>
        class WorkerState
        {

            int m_iReportDataProviderID;
            int m_iApplicationID;
            DateTime m_dtDate;
            ProcessComplete m_callback;

            public WorkerState(int iReportDataProvider, int iApplicationID, DateTime dtDate, ProcessComplete callback)
            {
                m_iReportDataProviderID = iReportDataProvider;
                m_iApplicationID = iApplicationID;
                m_dtDate = dtDate;
                m_callback = callback;
            }

            public int ProviderID
            {
                get { return m_iReportDataProviderID; }
            }
            public int ApplicationID
            {
                get { return m_iApplicationID; }
            }
            public DateTime Date
            {
                get { return m_dtDate; }
            }
            public ProcessComplete Callback
            {
                get { return m_callback; }
            }
        }

        /// <summary>
        /// Called by DoProcess with null on success or with the exception that stopped processing.
        /// </summary>
        private delegate void ProcessComplete(Exception ex);

        #region Page Events

        /// <summary>
        /// Restores the expand or collapse state of each query's column list from the hidden field,
        /// so a postback does not collapse the tree the user opened.
        /// </summary>
        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);


            foreach (RepeaterItem item in Enumerable.ForEachAll<RepeaterItem>(RepeaterQueries.Items, RepeaterUserQueries.Items, RepeaterProviderQueries.Items))
            {

                HtmlGenericControl cols = item.FindControl("cols") as HtmlGenericControl;
                HtmlImage img = item.FindControl("imgTable") as HtmlImage;

                if (cols != null && img != null)
                {
                    // This is a plain substring search on the hidden field's value; a match on the
                    // client ID marks the node as open.
                    if (cbOpen.Value.IndexOf(cols.ClientID) > -1)
                    {
                        img.Attributes.Add("src", "~/CommonScripts/mocha-ui/plugins/tree/images/minus.gif");
                        cols.Attributes["class"] = "t-open";
                    }
                    else
                    {
                        img.Attributes.Add("src", "~/CommonScripts/mocha-ui/plugins/tree/images/plus.gif");
                        cols.Attributes["class"] = "t-closed";
                    }
                }

            }
        }
        /// <summary>
        /// Replaces the stored context only when either context is missing, the scope is missing,
        /// or the scope changes; a call with the same scope keeps the stored context, including its
        /// selected query.
        /// </summary>
        public virtual void InitControl(ReportDefinitionContext context)
        {
            try
            {
                if (!(context != null && context.ScopeID != null && ReportDefinitionContext != null) || ReportDefinitionContext.ScopeID != context.ScopeID)
                {
                    // Orphan cleanup runs only when the context changes, and its failures are
                    // logged inside ClearOrphans so initialization still continues.
                    ClearOrphans();
                    ReportDefinitionContext = context;
                }
                // Passing true resets the editor, so every call to InitControl clears the text
                // boxes and the selected query ID.
                m_bindQueries(QuerySource, true);

            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error initiating ReportQueryControl. Message: {0}", ex.Message);

                ShowError(ex);
                

            }
        }
        
        /// <summary>
        /// Returns the editor to a blank new-query state; SelectedQueryID set to 0 means nothing is
        /// selected, so Delete stays disabled until a saved user query is picked.
        /// </summary>
        protected void ResetGUI()
        {
            ButtonDeleteQuery.Enabled = false;

            ReportParameterEdit.Clear();
            ReportParameterEdit.Visible = false;

            ButtonAddParameter.Visible = true;
            
            ReportParameterSelector.Clear();

            ButtonSave.Enabled = true;
            TextBoxName.Enabled = true;
            TextBoxName.Text = string.Empty;
            TextBoxMySQL.Text = string.Empty;

            TextBoxMySQL.Enabled = true;
            TextBoxTSQL.Text = string.Empty;

            ButtonAddParameter.Enabled = true;

            SelectedQueryID = 0;

            GridViewQueryResult.DataBind();
        }

        /// <summary>
        /// Only the value "mssql" shows the T-SQL box; any other value, including no selection,
        /// shows the MySQL box, and exactly one box stays visible.
        /// </summary>
        protected virtual void RadioButtonListSqlDialects_SelectedIndexChanged(object sender, EventArgs e)
        {
            TextBoxTSQL.Visible = (RadioButtonListSqlDialects.SelectedValue == "mssql");
            TextBoxMySQL.Visible = (RadioButtonListSqlDialects.SelectedValue != "mssql");
        }
        #endregion Page Events

        #region GUI Bindings


        /// <summary>
        /// Sorts the cached queries into four lists and binds each to its repeater, which in turn
        /// fires RepeaterQuery_DataItemBound for each item.
        /// </summary>
        void m_bindQueries(IEnumerable<Query> queries, bool resetGui)
        {
            try
            {
                if (resetGui)
                    ResetGUI();

                List<Query> lstReportQueries = new List<Query>();
                List<Query> lstUserQueries = new List<Query>();
                List<Query> lstProviderQueries = new List<Query>();
                List<Query> lstSpeedQueries = new List<Query>();
                // Queries with no scope are global and are split by type; any query carrying a
                // scope counts as a user query, whatever its type.
                foreach (Query q in QuerySource)
                {
                    if (q.ScopeID == null)
                    {
                        if (q is ProviderQuery)
                            lstProviderQueries.Add(q);
                        else if (q is SpeedQuery)
                            lstSpeedQueries.Add(q);
                        else
                            lstReportQueries.Add(q);
                    }
                    else
                        lstUserQueries.Add(q);
                }

                // Names are compared case-insensitively with the invariant culture, so "orders"
                // and "Orders" sort next to each other and the order does not depend on the
                // server's culture.
                Comparison<Query> comp = delegate(Query a, Query b)
                                         {
                                             return string.Compare(a.Name, b.Name,
                                                                   StringComparison.InvariantCultureIgnoreCase);
                                         };

                lstReportQueries.Sort(comp);
                lstUserQueries.Sort(comp);
                lstProviderQueries.Sort(comp);
                lstSpeedQueries.Sort(comp);

                RepeaterQueries.DataSource = lstReportQueries;
                RepeaterQueries.DataBind();

                RepeaterProviderQueries.DataSource = lstProviderQueries;
                RepeaterProviderQueries.DataBind();

                RepeaterUserQueries.DataSource = lstUserQueries;
                RepeaterUserQueries.DataBind();

                RepeaterSpeedQueries.DataSource = lstSpeedQueries;
                RepeaterSpeedQueries.DataBind();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error binding Report Query item. Message = " + ex.Message);

                ShowError(ex);
            }
        }
        /// <summary>
        /// Runs once per repeater item, so each listed query runs its own schema lookup to fill the
        /// nested column list; a slow schema lookup slows the whole list.
        /// </summary>
        protected void RepeaterQuery_DataItemBound(Object sender, RepeaterItemEventArgs e)
        {
            try
            {
                Query q = e.Item.DataItem as Query;
                Repeater r = e.Item.FindControl("RepeaterQueryColumns") as Repeater;
                HtmlImage img = e.Item.FindControl("imgTable") as HtmlImage;
                HtmlGenericControl cols = e.Item.FindControl("cols") as HtmlGenericControl;

                if (img != null && cols != null)
                {
                    // Wires the tree toggle to this item's column list by its client ID, the same
                    // ID Page_Load looks for in the hidden field.
                    img.Attributes.Add("onclick", "tOpen(this, '"+cols.ClientID+"')");
                }

                if (q != null && r != null)
                {
                    r.DataSource = q.ExecuteSchema();
                    r.DataBind();
                }
            }
            catch (Privitix.DAO.FillException ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error binding Report Query item. Message = " + ex.Message);

                // A fill error is reported with its inner exception when there is one, because
                // that carries the underlying database message.
                if (ex.InnerException != null)
                    ShowError(ex.InnerException);
                else
                    ShowError(ex);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error binding Report Query item. Message = " + ex.Message);

                ShowError(ex);
            }
        }

        /// <summary>
        /// Loads the clicked query into the editor: user queries are shown as stored, while any
        /// other query type is turned into an editable SELECT of all its columns.
        /// </summary>
        protected virtual void LinkButtonQuery_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Clearing this flag means the "no processed data" prompt may appear again for the
                // newly selected query even if it was declined earlier.
                ViewState["IgnoreProviderData"] = null;

                ResetGUI();

                LinkButton lnkDataSource = sender as LinkButton;


                if (lnkDataSource != null)
                {
                    GridViewQueryResult.DataSource = new object[] { };
                    GridViewQueryResult.DataBind();

                    // The link's command argument holds the query's ID, and Convert.ToInt32 throws
                    // if it is not numeric; that failure ends up in the catch below.
                    SelectedQueryID = Convert.ToInt32(lnkDataSource.CommandArgument);

                    if (ReportDefinitionContext == null)
                        ReportDefinitionContext = new ReportDefinitionContext();

                    ReportDefinitionContext.SelectedQueryID = SelectedQueryID;

                    Query m_selectedQuery = GetQuery(SelectedQueryID);

                    if (m_selectedQuery != null)
                    {
                        ButtonSave.Enabled = true;
                        TextBoxName.Enabled = true;
                        TextBoxMySQL.Enabled = true;

                        if (m_selectedQuery is UserQuery)
                        {
                            TextBoxName.Text = m_selectedQuery.Name;
                            
                            TextBoxMySQL.Text = m_selectedQuery.QueryText.MySQL;
                            TextBoxTSQL.Text = m_selectedQuery.QueryText.TSQL;

                            ButtonAddParameter.Enabled = true;
                        }
                        else
                        {
                            // Setting -1 here means a later save looks up ID -1 rather than this
                            // query, so, unless some query carries that ID, the save takes the
                            // new-query path and stores a fresh user query.
                            SelectedQueryID = -1; // Discriminate it to be saved...
                            string strValue = "";
                            // Builds one line per column. For a query named Sales with columns A
                            // and B this gives "\r\n\tSales.A,\r\n\tSales.B," before the trailing
                            // comma is cut.
                            foreach (DbColumn col in m_selectedQuery.ExecuteSchema())
                                strValue += string.Format("\r\n\t{0}.{1},", m_selectedQuery.Name, col.ColumnName);
                            // Drops the final comma. With no columns the string is empty,
                            // Substring gets length -1 and throws, and the catch reports that as
                            // an error.
                            strValue = strValue.Substring(0, strValue.Length - 1);

                            TextBoxMySQL.Text = "SELECT " + strValue + "\r\nFROM " + m_selectedQuery.Name;
                            TextBoxTSQL.Text = "SELECT " + strValue + "\r\nFROM " + m_selectedQuery.Name;
                        }
                        // Only a positive ID enables Delete, so new queries (0) and generated ones
                        // (-1) cannot be deleted.
                        ButtonDeleteQuery.Enabled = (SelectedQueryID > 0);

                        // Parameters of the queries this one depends on are collected before its
                        // own parameters; List.Contains uses ReportSqlParameter's equality, so
                        // duplicates are dropped by that rule rather than by name.
                        List<ReportSqlParameter> dependentParams = new List<ReportSqlParameter>();
                        foreach (Query q in m_selectedQuery.GetDependencies())
                        {
                            foreach (ReportSqlParameter param in q.Parameters)
                                if (!dependentParams.Contains(param))
                                    dependentParams.Add(param);
                        }

                        foreach (ReportSqlParameter param in m_selectedQuery.Parameters)
                            if (!dependentParams.Contains(param))
                                dependentParams.Add(param);


                        ReportParameterSelector.InitControl(dependentParams, ReportDefinitionContext);
                        ReportParameterEdit.InitControl(ReportDefinitionContext);

                        ReportParameterSelector.Visible = true;
                        ReportParameterEdit.Visible = false;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error selecting Report Query. Message = " + ex.Message);
                ShowError(ex);
            }
        }

        /// <summary>
        /// An empty table is given one blank row so the grid still has a row to show its columns;
        /// this changes the caller's table.
        /// </summary>
        protected void BindResultGrid(DataTable dtResult)
        {
            if (dtResult.Rows.Count == 0)
            {
                dtResult.Rows.Add(dtResult.NewRow());
            }
            GridViewQueryResult.DataSource = dtResult;
            GridViewQueryResult.DataBind();
        }
        #endregion GUI Bildings

        #region Member Vars

        /// <summary>
        /// Kept in view state under a key prefixed with UniqueID so several instances on one page
        /// do not overwrite each other; the context must therefore be serializable.
        /// </summary>
        public ReportDefinitionContext ReportDefinitionContext
        {
            get { return (ReportDefinitionContext) ViewState[UniqueID + "ReportDefinitionContext"]; }
            set { ViewState[UniqueID + "ReportDefinitionContext"] = value; }
        }
        #endregion Member Vars

        #region Button Events

        /// <summary>
        /// Runs the editor's SQL as a temporary query with ID -1 and returns early, without
        /// executing, when any parameter still lacks a value.
        /// </summary>
        protected virtual void ButtonExecute_Clicked(object sender, EventArgs e)
        {
            try
            {


                string sql_my = TextBoxMySQL.Text;
                string sql_t = TextBoxTSQL.Text;

                // The context is read without a null check, so executing before InitControl or a
                // selection throws and is reported by the generic catch.
                UserQuery q = new UserQuery(-1, ReportDefinitionContext.ScopeID, "TmpQuery", new Query.QueryTexts(sql_my, sql_t), ReportParameterSelector.GetParameters());
                ParameterValues values = ReportParameterSelector.GetValues();

                bool bNeedParams = false;
                // The first parameter without a value stops the scan; the selector is then rebuilt
                // with every parameter, including those of dependencies, so the user can fill them
                // in.
                foreach (ReportSqlParameter param in q.GetAllParametersIncludingDependent())
                {
                    if (!values.ContainsParameter(param.Name))
                    {
                        bNeedParams = true;
                        ShowWarning("Prepare required parameters");
                        ReportParameterSelector.InitControl(q.GetAllParametersIncludingDependent(), ReportDefinitionContext);
                        break;
                    }
                }

                // Values are read again because the selector may have just been rebuilt above.
                values = ReportParameterSelector.GetValues();
                List<string> unknownParamsMsg, missingParams;
                // Both output lists come back filled, and the two lists are joined into one HTML
                // warning below; each name is wrapped in brackets and a <br /> tag.
                q.ValidateParameters(values, out unknownParamsMsg, out missingParams); // Params that have the wrong name...

                string strMsg = string.Empty;
                if (missingParams.Count > 0)
                {
                    strMsg = "You are missing following parameters:<br />";
                    foreach (string msg in missingParams)
                    {
                        strMsg += "[" + msg + "]<br />";
                    }
                }

                if (unknownParamsMsg.Count > 0)
                {
                    strMsg += "You have unused parameters in your query:<br />";
                    foreach (string  msg in unknownParamsMsg)
                    {
                        strMsg += " [" + msg + "]<br />";
                    }
                }

                if (!string.IsNullOrEmpty(strMsg))
                    ShowWarning(strMsg);

                if (!bNeedParams)
                {
                    DataSet data = q.Execute(values);
                    // More rows than one grid page only raises a warning; all rows are still bound
                    // to the grid.
                    if (data.Tables[0].Rows.Count > GridViewQueryResult.PageSize)
                        ShowWarning("Limit to 200 of " + data.Tables[0].Rows.Count + " rows");

                    else if (data.Tables[0].Rows.Count == 0 && ViewState["IgnoreProviderData"] == null) // 0 with rows generated would also mean processing was needed, but this is possible because of filters...
                    {
                        // An empty result may mean a provider behind the query has never run; the
                        // first provider whose last run is DateTime.MinValue opens the processing
                        // dialogue, and later ones are not checked.
                        ReportDataProviderReader r = new ReportDataProviderReader();
                        foreach (ReportDataProvider provider in r.GetByQuery(q))
                        {
                            if (provider.GetLastRunTimeStamp(-1) == DateTime.MinValue)
                            {
                                ShowProcessDialogue(provider);
                                break;
                            }
                        }

                        PlaceHolderQuery.Visible = false;
                    
                    }

                    BindResultGrid(data.Tables[0]);
                    PlaceHolderQuery.Visible = true;
                }
            }
            catch (Privitix.DAO.DAOException ex)
            {
                // Data-access errors are shown with their inner message when present, which
                // usually carries the database's own text.
                string msg = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                ShowError(new Exception(msg));
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }
        /// <summary>
        /// Saves the editor's contents either over the selected query or as a new user query. When
        /// other queries depend on it and bIgnoreWarn is false, it only shows the warning dialogue
        /// and returns without saving; failures while writing are rethrown to the button handler.
        /// </summary>
        private void m_saveQuery(bool bIgnoreWarn)
        {
            m_nlog.Info("Begin saving Query");
            bool bHasWarnings = false;
            DivSaveWithErrorsDialogue.Visible = false;

            Query origQuery = GetQuery(SelectedQueryID);

            // Dependants are checked only for an existing query; a brand-new query cannot have any
            // yet.
            if (origQuery != null && !bIgnoreWarn)
            {
                ReadOnlyCollection<Query> deps = origQuery.GetDependentQueries();

                if (deps.Count > 0)
                {
                    LabelSaveWithWarningTitle.Text = "Changes to this query may affect following queries to";
                    foreach (Query p in deps)
                    {
                        // Query names are HTML-encoded because the label text is rendered as
                        // markup next to the <br /> tags.
                        LabelSaveWithWarningTitle.Text += "<br />'" + System.Web.HttpUtility.HtmlEncode(p.Name) + "'";
                    }

                    DivSaveWithErrorsDialogue.Visible = true;
                    bHasWarnings = true;
                    m_nlog.Info("Query have warnings {0}", LabelSaveWithWarningTitle.Text);
                }

            }

            // Both operands are plain bools, so the non-short-circuit | gives the same result as
            // ||: save when there were no warnings or when they are to be ignored.
            if (!bHasWarnings | bIgnoreWarn)
            {
                if (origQuery != null)
                {
                    // An existing query keeps its ID and scope but is rebuilt as a UserQuery from
                    // the text boxes, whatever type it had before.
                    origQuery = new UserQuery(SelectedQueryID, origQuery.ScopeID, TextBoxName.Text, new Query.QueryTexts(TextBoxMySQL.Text, TextBoxTSQL.Text), ReportParameterSelector.GetParameters());
                }
                else
                {
                    // A new name must differ, ignoring case, from every query in the cached list,
                    // including global and provider queries; "Orders" clashes with "ORDERS".
                    if (Enumerable.FindIf(QuerySource, delegate(Query q) { return string.Compare(q.Name, TextBoxName.Text, StringComparison.InvariantCultureIgnoreCase) == 0; }) != null)
                        throw new ReportingException("Query name must be Unique");

                    origQuery = new UserQuery(-1, ReportDefinitionContext.ScopeID, TextBoxName.Text, new Query.QueryTexts(TextBoxMySQL.Text, TextBoxTSQL.Text), ReportParameterSelector.GetParameters());
                }

                // The SQL is parsed with the current parameter values before writing.
                origQuery.ParseSql(ReportParameterSelector.GetValues());

                m_nlog.Info("Saving {0} Query: {1} with warnings {2}", origQuery, bHasWarnings, origQuery.ID >= 0 ? " New" : String.Empty);

                QueryWriter writerHandler = new QueryWriter(origQuery);
                try
                {
                    // The write happens inside a transaction that is committed only if Update
                    // returns; an exception leaves it uncommitted when the using block disposes
                    // it.
                    using (Privitix.DAO.AutoTransaction at = new Privitix.DAO.AutoTransaction())
                    {
                        writerHandler.Update();
                        at.Commit();
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException("Error saving Report Query. Message = " + ex.Message, ex);
                    throw;
                }

                // The cache is dropped so the lists reload from storage, and false keeps the
                // editor's contents in place after a save.
                m_lstQuerySource = null;
                m_bindQueries(QuerySource, false);

                // Add is raised only after a successful commit and rebind.
                Add(this, new QueryEventArgs(origQuery));
                m_nlog.Info("Query {0} saved", origQuery);
            }
        }
        /// <summary>
        /// Deletes the selected query after checking for dependants in the same way as m_saveQuery,
        /// but it reports its own errors instead of rethrowing them.
        /// </summary>
        protected virtual void DeleteQuery(bool bIgnoreWarn)
        {
            m_nlog.Info("Begin delete Query");
            bool bHasWarnings = false;
            DivDeleteWithErrorsDialouge.Visible = false;

            Query origQuery = GetQuery(SelectedQueryID);

            if (origQuery != null && !bIgnoreWarn)
            {
                try
                {
                    ReadOnlyCollection<Query> deps = origQuery.GetDependentQueries();

                    if (deps.Count > 0)
                    {
                        LabelDeleteWithWarningsTitle.Text = "Removing this query will break following queries:";
                        foreach (Query p in deps)
                        {
                            LabelDeleteWithWarningsTitle.Text += "<br />'" + System.Web.HttpUtility.HtmlEncode(p.Name) + "'";
                        }

                        DivDeleteWithErrorsDialouge.Visible = true;
                        bHasWarnings = true;
                        m_nlog.Info("Query has dependencies to: {0}", LabelDeleteWithWarningsTitle.Text);
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.WarnException(ex.GetType().ToString(), ex);
                    m_nlog.Warn("Dependencies are broken. This will happend if the dependency tree is not intact");
                }
            }
            if (!bHasWarnings | bIgnoreWarn)
            {
                QueryEventArgs deletingArgs = new QueryEventArgs(origQuery);
                // Subscribers to Deleting can cancel through the shared arguments object, which is
                // read right after the event returns.
                Deleting(this, deletingArgs);

                if (!deletingArgs.Cancel)
                {
                    QueryWriter writerHandler = new QueryWriter(origQuery);
                    try
                    {
                        using (Privitix.DAO.AutoTransaction at = new Privitix.DAO.AutoTransaction())
                        {
                            if (bHasWarnings)
                                m_nlog.Error("Deleting query which will break dependency tree. Query: {0}", origQuery);
                            else
                                m_nlog.Info("Deleting query: {0}", origQuery);

                            // Remove and Update run together in one transaction, so the removal is
                            // stored only when both succeed and Commit is reached.
                            writerHandler.Remove();
                            writerHandler.Update();

                            m_lstQuerySource = null;
                            // The lists are rebound inside the transaction, before Commit, and
                            // with a GUI reset, so SelectedQueryID returns to 0.
                            m_bindQueries(QuerySource, true);

                            at.Commit();
                        }

                        // Delete is raised only after the commit has succeeded.
                        Delete(this, new QueryEventArgs(origQuery));
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException(string.Format("Error deleting Report Query. Message = {0}", ex.Message), ex);
                        ShowError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Only invalidates the cache; the lists are not rebound until something next reads
        /// QuerySource and binds it.
        /// </summary>
        public void Refresh()
        {
            m_lstQuerySource = null;
        }

        /// <summary>
        /// Swaps the parameter list for an empty editor; ReportParameterEditControl_Add or _Cancel
        /// swap them back.
        /// </summary>
        protected void ButtonAddParameter_Clicked(object sender, EventArgs e)
        {
            // Prepare page to enter a new parameter
            try
            {
                ReportParameterEdit.InitControl(ReportDefinitionContext);
                ReportParameterSelector.Visible = false;
                ReportParameterEdit.Visible = true;
                ButtonAddParameter.Visible = false;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error initiating ReportParameterEditControl. Message: {0}", ex.Message);
                ShowError(ex);
            }
        }
        /// <summary>
        /// The selector raises this event with the parameter itself as sender, so the cast relies
        /// on the selector always passing a ReportSqlParameter.
        /// </summary>
        protected void ReportParameterSelector_ParamEdit(object sender, EventArgs e)
        {
            ButtonAddParameter.Visible = false;
            ReportParameterEdit.Visible = true;
            ReportParameterSelector.Visible = false;

            ReportParameterEdit.AddParameterInstanceForEdit((ReportSqlParameter)sender);
        }

        protected void ReportParameterEditControl_Cancel(object sender, EventArgs e)
        {
            try
            {
                ReportParameterEdit.Visible = false;
                ReportParameterEdit.Clear();

                ReportParameterSelector.Visible = true;
                ButtonAddParameter.Visible = true;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error canceling parameter: ", ex.Message);

                ShowError(new Exception("Error canceling parameter: " + ex.Message));
            }
        }

        /// <summary>
        /// Merges the edited parameter into the selector's list, replacing any parameter with the
        /// same name, and for a query-based parameter also brings in the parameters that its query
        /// and that query's dependencies need.
        /// </summary>
        protected void ReportParameterEditControl_Add(object sender, EventArgs e)
        {
            try
            {
                ReportParameterSelector.Visible = true;
                ReportParameterEdit.Visible = false;
                ButtonAddParameter.Visible = true;

                ReportSqlParameter param = ReportParameterEdit.Collect();
                if (param != null)
                {
                    List<ReportSqlParameter> parameters = new List<ReportSqlParameter>(ReportParameterSelector.GetParameters());
                    // Matching is by exact name, so editing "Region" replaces the old "Region"
                    // instead of adding a second one.
                    parameters.RemoveAll(delegate(ReportSqlParameter param1) { return param1.Name == param.Name; });

                    parameters.Add(param);


                    if (param is QueryReportSqlParameter)
                    {
                        // The selector resolves the referenced query; if it finds none, the loop
                        // below throws and the catch reports "Error adding parameter".
                        Query dependentQuery = ReportParameterSelector.GetQuery(((QueryReportSqlParameter)param).Query);

                        List<ReportSqlParameter> dependentParams = new List<ReportSqlParameter>();
                        foreach (Query dependentDependentQuery in dependentQuery.GetDependencies())
                        {
                            foreach (ReportSqlParameter dependentDependentParam in dependentDependentQuery.Parameters)
                            {
                                // Dependency parameters are gathered first and de-duplicated by
                                // name, the first one found winning.
                                if (!dependentParams.Exists(delegate(ReportSqlParameter p1) { return p1.Name == dependentDependentParam.Name; }))
                                    dependentParams.Add(dependentDependentParam);
                            }
                        }
                        foreach (ReportSqlParameter qParam in dependentQuery.Parameters)
                        {
                            if (!dependentParams.Exists(delegate(ReportSqlParameter p1) { return p1.Name == qParam.Name; }))
                                dependentParams.Add(qParam);
                        }

                        // Add the dependent parameters to the list of parameters
                        foreach (ReportSqlParameter addParam in dependentParams)
                        {
                            // Names already in the list are kept as they are. With parameters From
                            // and Region, where Region's query needs From and Country, only
                            // Country is added.
                            if (!parameters.Exists(delegate(ReportSqlParameter p)
                            {
                                return addParam.Name == p.Name;
                            }))
                            {
                                parameters.Add(addParam);
                            }
                        }
                    }

                    // Rebuilding the selector with the merged list makes the new and pulled-in
                    // parameters appear together.
                    ReportParameterSelector.InitControl(parameters, ReportDefinitionContext);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error adding parameter: ", ex.Message);

                ShowError(new Exception("Error adding parameter: " + ex.Message));
            }
        }



        #endregion Button Events

        #region Save/Del

        protected virtual void ButtonSave_Clicked(Object sender, EventArgs e)
        {
            try
            {
                m_saveQuery(false);
                // The success message is skipped when the dependency dialogue opened, because in
                // that case nothing was saved yet.
                if (!DivSaveWithErrorsDialogue.Visible)
                    ShowSuccess("Saved query successfully!");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not save query. Message: {0}", ex.Message);

                ShowError(ex);
            }
        }

        /// <summary>
        /// Runs after the user confirms the dependency warning; m_saveQuery does not hide the save
        /// dialogue on this path.
        /// </summary>
        protected virtual void ButtonForceSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                m_saveQuery(true);
                
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Forced saving of query. Message: {0}", ex.Message);

                ShowError(ex);
            }
        }

        protected void ButtonCancelSave_Clicked(object sender, EventArgs e)
        {
            DivSaveWithErrorsDialogue.Visible = false;
        }

        protected virtual void ButtonDeleteQuery_Clicked(object sender, EventArgs e)
        {
            DeleteQuery(false);
        }

        /// <summary>
        /// Runs the delete with warnings ignored, then hides the confirmation dialogue whether or
        /// not the delete succeeded.
        /// </summary>
        protected void ButtonForceDelete_Clicked(object sender, EventArgs e)
        {
            DeleteQuery(true);
            DivDeleteWithErrorsDialouge.Visible = false;
        }

        protected void ButtonCancelDelete_Clicked(object sender, EventArgs e)
        {
            DivDeleteWithErrorsDialouge.Visible = false;
        }

        #endregion Save/Del
        #region Back

        protected virtual void ButtonBack_Clicked(Object sender, EventArgs e)
        {
            Back(this, EventArgs.Empty);
        }

        #endregion Back
        #region Member Properties

        /// <summary>
        /// Stored in view state per instance. Convert.ToInt32 turns a missing entry into 0, so a
        /// first request reads as "nothing selected".
        /// </summary>
        protected virtual int SelectedQueryID
        {
            get { return Convert.ToInt32(ViewState[UniqueID + "QueryID"]); }
            set { ViewState[UniqueID + "QueryID"] = value; }
        }

        /// <summary>
        /// Looks the ID up in the cached list; callers treat a null result as "no such query",
        /// which also covers 0 and -1.
        /// </summary>
        protected Query GetQuery( int iQueryID )
        {
            return Enumerable.FindIf(QuerySource, delegate(Query m) { return m.ID == iQueryID; });
        }

        /// <summary>
        /// Loads every query visible from the context's scope once per request. It throws if
        /// ReportDefinitionContext is still null, so InitControl or a selection must set it first.
        /// </summary>
        protected virtual IEnumerable<Query> QuerySource
        {
            get
            {
                if (m_lstQuerySource == null)
                {
                    QueryReader r = new QueryReader();
                    m_lstQuerySource = new List<Query>(r.GetByScope(ReportDefinitionContext.ScopeID, false));
                    // Sorts by type name in descending, case-insensitive order, so for example
                    // UserQuery comes before SpeedQuery, which comes before ProviderQuery;
                    // m_bindQueries then re-sorts each list by name.
                    m_lstQuerySource.Sort(delegate(Query a, Query b) { return string.Compare(b.GetType().Name, a.GetType().Name, StringComparison.InvariantCultureIgnoreCase); });
                }

                return m_lstQuerySource;
            }
        }
        #endregion Member Properties

        #region Subcontrol event handlers

        /// <summary>
        /// Sub-control errors are passed on with the sub-control as sender, so the host sees which
        /// one failed.
        /// </summary>
        protected void ParameterEdit_Error(object sender, ErrorEventArgs e)
        {
            ControlError(sender, e);
        }

        protected void ParameterSelector_Error(object sender, ErrorEventArgs e)
        {
            ControlError(sender, e);
        }
        #endregion Subcontrol event handlers

        #region Refactorized

        protected void ShowError(Exception ex)
        {
            ControlError(this, new ErrorEventArgs(ex));
        }
        protected void ShowWarning(string strWarning)
        {
            ControlWarning(this, new MessageEventArgs(strWarning));
        }

        protected void ShowSuccess(string strMessage)
        {
            ControlSuccess(this, new MessageEventArgs(strMessage));
        }

        /// <summary>
        /// Opens the processing prompt for one provider and keeps the provider's ID in the Yes
        /// button's command argument for ButtonProcessYes_Clicked.
        /// </summary>
        protected void ShowProcessDialogue(ReportDataProvider provider)
        {
            LabelProcessMessage.Text = string.Format("Dependent provider '{0}' has no processed data.", provider.Name);
            ProcessDialogue.Visible = true;
            ButtonProcessYes.CommandArgument = provider.ID.ToString();

            // Filling is skipped once the list already has items, for example when they are
            // restored from view state, so the application list is not read again on each prompt.
            if (DropDownListProcessApplications.Items.Count == 0)
            {
                List<ApplicationBag> lstApps = new List<ApplicationBag>(new Privitix.Directory.ApplicationReader().GetAll(0, -1));
                lstApps.Sort(delegate(ApplicationBag a, ApplicationBag b) { return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase); });
                DropDownListProcessApplications.DataTextField = "Name";
                DropDownListProcessApplications.DataValueField = "ID";
                DropDownListProcessApplications.DataSource = lstApps;
                DropDownListProcessApplications.DataBind();
            }

            if (DropDownListProcessDate.Items.Count == 0)
            {
                // Adds one day per step from today back to the same date a year earlier, both ends
                // included, so there are 366 or 367 entries; each value is the UTC midnight ticks
                // that ButtonProcessYes_Clicked parses.
                for (DateTime dt = DateTime.UtcNow.Date; dt >= DateTime.UtcNow.Date.AddYears(-1); dt = dt.AddDays(-1))
                {
                    DropDownListProcessDate.Items.Add(new ListItem(dt.ToShortDateString(), dt.Ticks.ToString() ));
                }
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. It opens its own data round trip and a session for the
        /// system user in the chosen application, processes the provider for one day, and reports
        /// the outcome through the callback.
        /// </summary>
        private void DoProcess(object state)
        {
            WorkerState wstate = (WorkerState)state;
            try
            {
                Privitix.DAO.DAOFactory.StartRoundTrip();
                Privitix.Directory.User user = new WelmeRel.Online.GateUser();
                user.LoadByUsername(Privitix.Directory.User.SYSTEM_USERNAME);
                // The session gets the chosen application ID because the provider is processed for
                // that application.
                Session s = new Privitix.Directory.AuthenticationManager().CreateSession(user, null);
                s.ApplicationID = wstate.ApplicationID;

                Privitix.Directory.Session.StartSessionRoundTrip(s);

                ReportDataProvider provider = new ReportDataProviderReader().GetByID(wstate.ProviderID);
                if (provider == null) throw new Privitix.DAO.NotFoundException(string.Format("Report data provider ID: {0} was not found", wstate.ProviderID));
                // The period starts at the chosen date and ends one day later, covering every day
                // of the week, so exactly one day of data is processed.
                provider.Process(new ReportDataProviderContext(new WelmeRel.Online.Reporting.CustomPeriodParameter(wstate.Date, wstate.Date.AddDays(1), WelmeRel.Online.Reporting.DaysInWeek.All), null, wstate.ApplicationID));

                // The callback runs on both the success and the failure path, so the waiting
                // request is always signalled unless the wait has already timed out.
                wstate.Callback(null);
            }
            catch (Exception ex)
            {
                wstate.Callback(ex);
            }
            finally
            {
                Privitix.Directory.Session.EndSessionRoundTrip();
                Privitix.DAO.DAOFactory.EndRoundTrip("");
            }
        }

        /// <summary>
        /// Starts provider processing for the chosen application and date and blocks the request
        /// until the worker reports back or 110 seconds pass; the dialogue is hidden in every case.
        /// </summary>
        protected void ButtonProcessYes_Clicked(object sender, EventArgs e)
        {
            try
            {
                int providerID = Convert.ToInt32(ButtonProcessYes.CommandArgument);
                int applicationID = Convert.ToInt32(DropDownListProcessApplications.SelectedValue);
                long ticks = Convert.ToInt64(DropDownListProcessDate.SelectedValue);

                // The dropdown value holds UTC ticks of a day's midnight, so the kind is set to
                // UTC before it is converted to the application's time zone.
                DateTime dtProcessDate = new DateTime(ticks, DateTimeKind.Utc);

                try
                {
                    // Any failure in reading or applying the application's time zone is swallowed,
                    // and the UTC date is then used unchanged.
                    string timeZoneID = SettingsManager.GetApplicationSettings(applicationID).GetValue("TimeZone") as string;
                    Privitix.Localization.TimeZone timeZone = new Privitix.Localization.TimeZoneManager().GetResource(timeZoneID);
                    dtProcessDate = timeZone.ToLocalTime(dtProcessDate);
                }
                catch 
                {
                    // Don't worry about it...
                }

                // The worker's callback captures these locals: it stores the exception and signals
                // the event, and WaitOne makes that value visible to this thread.
                Exception asyncException = null;
                System.Threading.AutoResetEvent done = new System.Threading.AutoResetEvent(false);
                ThreadPool.QueueUserWorkItem(new WaitCallback(DoProcess), new WorkerState(providerID, applicationID, dtProcessDate, delegate(Exception ex)
                {
                    asyncException = ex;
                    done.Set();
                }));

                // The wait is 110000 ms, which is 110 s. On timeout the worker keeps running in
                // the background and the request only reports that processing is still going.
                bool success = done.WaitOne(110000, false);
                
                if(!success || asyncException != null)
                    ShowError(new Exception( !success ? string.Format("Provider still processing data after {0} seconds. Issue the CommandQueue to monitor processing status.", 110000 / 1000) :  asyncException.Message));
                else
                    ShowSuccess("Processing data done");
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            finally
            {
                ProcessDialogue.Visible = false;
            }
        }

        protected void ButtonProcessNo_Clicked(object sender, EventArgs e)
        {
            // Declining the prompt stops ButtonExecute_Clicked from offering it again for empty
            // results until another query is selected, which clears the flag.
            ViewState["IgnoreProviderData"] = true;
            ProcessDialogue.Visible = false;
        }
        /// <summary>
        /// Asks the query writer to delete orphan queries and only logs failures, so a failed
        /// cleanup never stops InitControl.
        /// </summary>
        protected void ClearOrphans()
        {
            try
            {
                QueryWriter w = new QueryWriter();
                w.DeleteOrphans();
            }
            catch(Exception ex)
            {
                m_nlog.Warn("Failed to delete orphan queries");
                m_nlog.WarnException(ex.GetType().ToString(), ex);
            }

        }
        
        #endregion Refactorized
    }

    #endregion Public Class
}
