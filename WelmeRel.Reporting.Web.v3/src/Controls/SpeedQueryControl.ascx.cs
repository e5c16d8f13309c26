/*
 * Provides a web control for listing, editing, testing, saving, deleting and exporting speed
 * queries, switching a MultiView between a list step and an edit step. The query being edited is
 * identified only by SelectedQueryID in ViewState, so every postback handler reloads that query
 * from QueryReader rather than keeping an object between requests. Saving builds a fresh query
 * from the form, validates its name, provider count and parameters, runs its schema, and may stop
 * at a warning until the user presses the force-save button. Errors from handlers are logged and
 * appended to an on-page label rather than rethrown.
 */
using System;
using System.Globalization;
using System.Data;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using NLog;
using Privitix.Web.UI;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Templating;
using WelmeRel.Reporting.v3;
using WelmeRel.Online.Reporting;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class SpeedQueryControl : UserControlBase, ILayoutContent
    {
        protected Panel PanelErrorMessage;
        protected Label LabelError;
        protected Panel PanelStatusMessage;
        protected Label LabelSuccess;
        protected Panel PanelWarningMessage;
        protected Label LabelWarning;
        protected Panel PanelForceSave;
        protected Button ButtonForceSave;
        protected MultiView MultiView;
        protected View ViewListQueries;
        protected GridView GridViewSpeedQueries;
        protected Panel ButtonBoxPanel;
        protected Button ButtonNew;
        protected View ViewEditQuery;
        protected TextBox TextBoxName;
        protected DropDownList DropDownType;
        protected RadioButtonList RadioButtonListSqlDialects;
        protected TextBox TextBoxMySQL;
        protected TextBox TextBoxTSQL;
        protected Button ButtonBack;
        protected Button ButtonSave;
        protected Button ButtonDelete;
        protected Button ButtonExport;
        protected DropDownList DropDownListDebugApplications;
        protected DropDownList DropDownListDebugUsers;
        protected DropDownList DropDownListDebugDate;
        protected Button ButtonTest;
        protected GridView GridViewPreview;

        /// <summary>
        /// Logger shared by every handler; each catch block writes the exception and a short
        /// message here before showing the message on the page.
        /// </summary>
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        public void OnLoaded(bool bIsPostBack)
        {
            // Initial state is set up only on the first request; postbacks rely on ViewState,
            // including SelectedQueryID, to restore the control.
            if (!bIsPostBack)
            {
                try
                {
                    InitListQueriesStep();
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    m_nlog.Error("Error initiating ReportDataProvider Control. Message: {0}", ex.Message);
                    ShowError(ex.Message);
                }
            }
        }

        #region Properties

        private int SelectedQueryID
        {
            get
            {
                // Convert.ToInt32 of a missing ViewState entry (null) yields 0, and 0 is the value
                // meaning no query or a new query.
                return Convert.ToInt32(ViewState["SPEEDQUERY_ID"]);
            }
            set
            {
                ViewState["SPEEDQUERY_ID"] = value;
            }
        }

        #endregion

        #region Protected Methods

        protected SpeedQuery GetQuery(int iQueryID)
        {
            QueryReader reader = new QueryReader();
            // The 'as' cast makes this return null both when no query has the ID and when the
            // query is some other Query subtype, so callers treat null as not found.
            return reader.GetQuery(iQueryID) as SpeedQuery;
        }

        /// <summary>
        /// Binds speed queries to the grid view
        /// <para>Setup View state fields as well.</para>
        /// </summary>
        protected void InitListQueriesStep()
        {
            // Shows the list step and clears SelectedQueryID so a later save or delete cannot act
            // on the previously edited query.
            MultiView.SetActiveView(ViewListQueries);

            SelectedQueryID = 0;

            // Creating queries is offered only in expert mode, which depends on the request's
            // query string.
            ButtonNew.Visible = IsExpertMode;

            QueryReader reader = new QueryReader();
            List<SpeedQuery> speedQueries = new List<SpeedQuery>();

            // The reader returns all queries; only SpeedQuery instances are kept for the grid.
            foreach(Query q in reader.GetAll())
            {
                if(q is SpeedQuery)
                {
                    speedQueries.Add(q as SpeedQuery);
                }
            }
            // Editable queries are listed before read-only ones, and within each group by name
            // ignoring case; for example editable "beta", read-only "Alpha" and editable "alpha"
            // sort as "alpha", "beta", "Alpha".
            speedQueries.Sort(
                delegate(SpeedQuery a, SpeedQuery b)
                {
                    if (!a.ReadOnly && b.ReadOnly)
                        return -1;
                    else if(a.ReadOnly && !b.ReadOnly)
                        return 1;

                    return string.Compare(a.Name, b.Name, true, CultureInfo.InvariantCulture);
                }
            );

            GridViewSpeedQueries.DataSource = speedQueries;
            GridViewSpeedQueries.DataBind();
        }

        #endregion

        #region Event handlers

        protected void ButtonNew_Clicked(object sender, EventArgs e)
        {
            // ID 0 tells InitEditQueryStep to prepare an empty form for a new query.
            InitEditQueryStep(0);
        }

        protected void GridViewSpeedQueries_Command(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // The grid row's command argument carries the query ID; a non-numeric value makes
                // Convert throw, which is reported like any load failure.
                InitEditQueryStep(Convert.ToInt32(e.CommandArgument));
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error binding ReportDataProvider. ID {0}", e.CommandArgument);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Initiate the edit step
        /// </summary>
        /// <param name="iQueryID">The ID of the query to edit (0 if new)</param>
        /// <remarks>Edit state view fields as well</remarks>
        protected void InitEditQueryStep(int iQueryID)
        {
            // Switches to the edit step and records the ID before loading, so the ID survives
            // postbacks such as test runs or application changes.
            MultiView.SetActiveView(ViewEditQuery);

            //--- 'Remember' the selected query when input values change etc.
            this.SelectedQueryID = iQueryID;


            // Only DailySpeedQuery is offered; its FullName is the item value that
            // CreateSpeedQuery matches against, so the two lists must be kept in step.
            DropDownType.DataSource = new Type[] { typeof(DailySpeedQuery) };
            DropDownType.DataTextField = "Name";
            DropDownType.DataValueField = "FullName";
            DropDownType.DataBind();


            //--- Load a query into the control

            SpeedQuery editQuery = null;
            // Any positive ID loads an existing query; 0 or a negative value sets up a new, blank
            // one.
            if (iQueryID > 0)
            {
                //--- Load existing query
                editQuery = GetQuery(iQueryID);
                if (editQuery == null)
                    throw new ReportException("Query not found: " + iQueryID);

                string strType = editQuery.GetType().FullName;
                // An existing query of a type absent from the drop-down cannot be edited here, so
                // it is rejected instead of being shown under the wrong type.
                ListItem queryType = DropDownType.Items.FindByValue(strType);
                if (queryType == null)
                    throw new ReportException("Type is not supported: " + editQuery.GetType().FullName);

                queryType.Selected = true;

                TextBoxName.Text = editQuery.Name;
                // The form keeps one text box per SQL dialect, filled from the query's MySQL and
                // TSQL texts.
                TextBoxMySQL.Text = editQuery.QueryText.MySQL;
                TextBoxTSQL.Text = editQuery.QueryText.TSQL;
            }
            else
            {
                //--- Setup for a new query
                TextBoxName.Text = string.Empty;
                // Fields are cleared explicitly because they keep their values from earlier
                // postbacks.
                TextBoxMySQL.Text = string.Empty;
                TextBoxTSQL.Text = string.Empty;
            }


            //--- Set enabled state of controls
            SetControls(editQuery);


            //--- Populate controls that has values for testing
            BindTestControls();
        }

        protected void SetControls(SpeedQuery speedQuery)
        {
            // A null query means a new one: only then can the name and type be chosen, and delete
            // and export need a saved query.
            bool bNew = (speedQuery == null);
            TextBoxName.Enabled = bNew;
            DropDownType.Enabled = bNew;
            ButtonDelete.Enabled = !bNew;
            ButtonExport.Enabled = !bNew;

            // Saving, deleting, exporting and editing the SQL are allowed only in expert mode and
            // only for queries not marked ReadOnly; new queries count as not read-only.
            bool bSave = (speedQuery == null || !speedQuery.ReadOnly) && IsExpertMode;
            ButtonDelete.Visible = bSave;
            ButtonSave.Visible = bSave;
            ButtonExport.Visible = bSave;
            TextBoxMySQL.ReadOnly = !bSave;
            TextBoxTSQL.ReadOnly = !bSave;
        }

        #region Methods related to testing

        protected void BindTestControls()
        {
            //--- Bind time
            DropDownListDebugDate.Items.Clear();
            // Lists each day from today (UTC) back two years inclusive, newest first, with the
            // day's ticks as the item value; for example a two-year span gives 731 entries, or 732
            // if it spans a leap day.
            DateTime dt = DateTime.UtcNow.Date;
            while (dt >= DateTime.UtcNow.Date.AddYears(-2))
            {
                DropDownListDebugDate.Items.Add(new ListItem(dt.ToShortDateString(), dt.Ticks.ToString()));
                dt = dt.AddDays(-1);
            }

            // All applications are loaded and sorted by name ignoring case so the test drop-down
            // is alphabetical.
            List<ApplicationBag> lstApp = new List<ApplicationBag>(new ApplicationReader().GetAll(0, -1));
            lstApp.Sort
                (
                    delegate(ApplicationBag b1, ApplicationBag b2)
                    {
                        return string.Compare(b1.Name, b2.Name, StringComparison.InvariantCultureIgnoreCase);
                    }
                );


            DropDownListDebugApplications.Items.Clear();
            foreach (ApplicationBag apps in lstApp)
            {
                DropDownListDebugApplications.Items.Add(new ListItem(apps.Name, apps.ID.ToString()));
            }

            // The user list depends on the selected application, so it is rebuilt right after the
            // applications are bound.
            BindTestUserSelector();
        }

        protected void BindTestUserSelector()
        {
            DropDownListDebugUsers.Items.Clear();
            int iSelectedApplicationID = 0;
            // If no application is selected or the value is not numeric, the ID stays 0 and the
            // user list is left empty.
            int.TryParse(DropDownListDebugApplications.SelectedValue, out iSelectedApplicationID);

            if (iSelectedApplicationID > 0)
            {
                List<WelmeRel.Online.Directory.GateUserBag> usersInApplication = new List<WelmeRel.Online.Directory.GateUserBag>(new WelmeRel.Online.Directory.GateUserReader().GetGateUserByApplication(iSelectedApplicationID));

                //--- Sort users by name
                usersInApplication.Sort
                    (
                        delegate(WelmeRel.Online.Directory.GateUserBag b1, WelmeRel.Online.Directory.GateUserBag b2)
                        {
                            // Users are sorted by username ignoring case; item values are their
                            // IDs, which ButtonTest_Clicked later parses.
                            return string.Compare(b1.Username, b2.Username, StringComparison.InvariantCultureIgnoreCase);
                        }
                    );

                foreach (WelmeRel.Online.Directory.GateUserBag c in usersInApplication)
                {
                    DropDownListDebugUsers.Items.Add(new ListItem(c.Username, c.Id.ToString()));
                }
            }
        }

        protected void DropDownListDebugApplications_Changed(object sender, EventArgs e)
        {
            BindTestUserSelector();
        }

        protected void RadioButtonListSqlDialects_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The value "mssql" shows the T-SQL box; any other selection, including none, shows
            // the MySQL box.
            TextBoxTSQL.Visible = RadioButtonListSqlDialects.SelectedValue == "mssql";
            TextBoxMySQL.Visible = RadioButtonListSqlDialects.SelectedValue != "mssql";
        }

        protected void EnsureUsingOneProvider(SpeedQuery sQuery)
        {
            int iTotalProviders = 0;
            // Counts ProviderQuery dependencies and throws as soon as a second is found; a query
            // with no provider dependency passes.
            foreach (Query q in sQuery.GetDependencies())
            {
                if (q is ProviderQuery)
                {
                    if (++iTotalProviders > 1)
                    {
                        throw new ReportException("Only one provider is supported.");
                    }
                }
            }
        }

        protected void EnsureUniqueName(SpeedQuery sQuery)
        {
            List<Query> queries = new List<Query>(new QueryReader().GetAll());
            foreach (Query q in queries)
            {
                // Names are compared ignoring case, so "Sales" clashes with "SALES"; the query
                // whose ID equals SelectedQueryID is skipped so an existing query may keep its own
                // name.
                if (q.ID != SelectedQueryID && string.Compare(q.Name, sQuery.Name, /* ignoreCase */ true) == 0)
                    throw new ReportException("Name is already in use.");
            }
        }

        protected void EnsureUsingParameters(SpeedQuery sQuery)
        {
            // The only parameters offered are Period, ApplicationID and UserID, matching the
            // values ButtonTest_Clicked passes to Process.
            ParameterValues pvs = new ParameterValues();
            pvs.AddParameter("Period", new CustomPeriodParameter());
            pvs.AddParameter("ApplicationID", new GenericReportParameter(0));
            pvs.AddParameter("UserID", new GenericReportParameter(0));

            List<string> unusedPvsParams;
            List<string> missingParams;
            // ValidateParameters reports both offered parameters the query does not use and
            // parameters it needs but was not offered; either list being non-empty is an error.
            sQuery.ValidateParameters(pvs, out unusedPvsParams, out missingParams);

            string strValidateResult = string.Empty;
            if (unusedPvsParams.Count > 0)
            {
                // Messages are joined with HTML line breaks because ShowError appends them to a
                // label rendered as markup.
                strValidateResult += "Unused paramter: " + string.Join(", ", unusedPvsParams.ToArray()) + "<br/>";
            }
            if (missingParams.Count > 0)
            {
                strValidateResult += "Missing parameter: " + string.Join(", ", missingParams.ToArray()) + "<br/>";
            }

            if (!string.IsNullOrEmpty(strValidateResult))
            {
                throw new ReportException(strValidateResult);
            }
        }

        protected string GetDependentQueries(SpeedQuery sQuery)
        {
            List<Query> dependentQueries = new List<Query>(sQuery.GetDependentQueries());
            // Names are HTML-encoded since the result is placed into messages shown as markup; an
            // empty string means no other query depends on this one.
            return string.Join(", ", dependentQueries.ConvertAll<string>(delegate(Query q) { return System.Web.HttpUtility.HtmlEncode(q.Name); }).ToArray());
        }

        #endregion

        #region Methods related to save/update

        /// <summary>
        /// Return to the list of queries
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Not used</param>
        protected void ButtonBack_Clicked(object sender, EventArgs e)
        {
            // Leaving the edit step resets the selection and rebinds the list, discarding unsaved
            // edits.
            InitListQueriesStep();
        }

        /// <summary>
        /// Delete current query
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Not used</param>
        protected void ButtonDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The query is reloaded by the ID held in ViewState; an ID of 0 finds nothing and
                // is reported as not found.
                SpeedQuery sQuery = GetQuery(this.SelectedQueryID);

                if (sQuery == null)
                    throw new ReportException("Query not found");

                string strDependentQueries = GetDependentQueries(sQuery);
                // Deletion is refused while other queries depend on this one, since removing it
                // would leave them without their source.
                if (!string.IsNullOrEmpty(strDependentQueries))
                {
                    throw new ReportException("Removing this query will break following queries: " + strDependentQueries);
                }

                QueryWriter writer = new QueryWriter(sQuery);
                // Remove only marks the query; Update is what applies the change to storage.
                writer.Remove();
                writer.Update();
                ShowSuccess("Deleted query successfully!");

                // After a successful delete the control returns to the list, which also clears
                // SelectedQueryID.
                InitListQueriesStep();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not save query. Message: {0}", ex.Message);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Save the current form open as an speed query
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Not used</param>
        protected void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                SaveQuery(false);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not save query. Message: {0}", ex.Message);
                ShowError(ex.Message);
            }
        }

        protected void ButtonForceSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Called from the button shown after a warning; passing true writes the query even
                // when warnings are produced.
                SaveQuery(true);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not save query. Message: {0}", ex.Message);
                ShowError(ex.Message);
            }
        }

        protected void SaveQuery(bool bForce)
        {
            //--- Check if the query already exists -> then the user want's to update query.
            SpeedQuery currentQuery = null;
            // Existing queries are reloaded so their ID and indexes carry over to the rebuilt
            // query; a new query gets ID -1 and no indexes.
            if (this.SelectedQueryID > 0)
            {
                currentQuery = GetQuery(this.SelectedQueryID);
            }

            // The query is rebuilt from the current form values on every save, including a forced
            // save, so the form must still hold the text the warning was about.
            SpeedQuery newQuery = CreateSpeedQuery(currentQuery == null ? -1 : currentQuery.ID,
                TextBoxName.Text.Trim(),
                new Query.QueryTexts(TextBoxMySQL.Text, TextBoxTSQL.Text),
                currentQuery == null ? null : currentQuery.Indexes,
                DropDownType.SelectedValue);

            // The three checks run before ExecuteSchema so invalid input throws before the schema
            // is run; the exception reaches the calling button handler.
            EnsureUniqueName(newQuery);

            // One provider is MVP
            EnsureUsingOneProvider(newQuery);

            // One provider is MVP, no explicit parameters for the time being
            EnsureUsingParameters(newQuery);

            // ExecuteSchema runs before any write, so a query that fails here is never saved.
            newQuery.ExecuteSchema();

            //--- Generate warning
            string warning = string.Empty;

            string strDependentQueries = GetDependentQueries(newQuery);
            if (!string.IsNullOrEmpty(strDependentQueries))
            {
                warning += "Changes to this query may affect following queries: " + strDependentQueries + "<br/> ";
            }

            // A positive ID means an existing query is being replaced, so the user is told its
            // data table will be dropped.
            if (newQuery.ID > 0)
            {
                warning += "The underlying data table will be dropped. <br/> ";
            }

            // Without force, any warning stops the save: it is shown with the force-save button,
            // and nothing is written.
            if (!bForce && !string.IsNullOrEmpty(warning))
            {
                ShowWarning(warning);
                PanelForceSave.Visible = true;
            }

            // The write happens only when forced or when there is nothing to warn about; the two
            // conditions are mutually exclusive with the branch above except when forced with
            // warnings.
            if (bForce || string.IsNullOrEmpty(warning))
            {
                QueryWriter writer = new QueryWriter(newQuery);
                try
                {
                    writer.Update();
                }
                catch (Exception ex)
                {
                    m_nlog.Error("Error when trying to save Speed Query.");
                    m_nlog.ErrorException(ex.GetType().FullName, ex);

                    // The new query was built with ID -1, so a positive ID here means Update went
                    // far enough to give it one; that partial record is removed. When editing, the
                    // previous name, text and indexes are written back instead.
                    if (newQuery.ID > 0 && currentQuery == null)
                    {
                        QueryWriter removeWriter = new QueryWriter(newQuery);
                        removeWriter.Remove(true);
                        removeWriter.Update();
                    }
                    else if (currentQuery != null)
                    {
                        newQuery = CreateSpeedQuery(currentQuery.ID,
                        currentQuery.Name,
                        currentQuery.QueryText,
                        currentQuery.Indexes,
                        DropDownType.SelectedValue);

                        QueryWriter recoverWriter = new QueryWriter(newQuery);
                        recoverWriter.Update();
                    }

                    // The original exception is rethrown after recovery so the button handler logs
                    // it and shows its message.
                    throw;
                }

                // The saved ID is stored so later saves, deletes and exports target this query,
                // and the controls switch to the existing-query state, locking name and type.
                this.SelectedQueryID = newQuery.ID;
                SetControls(newQuery);

                ShowSuccess("Saved query successfully!");
            }
        }

        protected SpeedQuery CreateSpeedQuery(int iID, string strName, Query.QueryTexts queryText, IList<Index> indexes, string strSpeedQueryType)
        {
            // Only the DailySpeedQuery type name is accepted; any other string, including an empty
            // selection, throws.
            if (strSpeedQueryType == typeof(DailySpeedQuery).FullName)
            {
                return new DailySpeedQuery(iID, strName, queryText, indexes);
            }

            throw new ReportException("Type is not supported: " + strSpeedQueryType);
        }
        #endregion

        protected void ButtonTest_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Clears the previous preview first so a failing test does not leave old results
                // on the page.
                GridViewPreview.DataSource = null;
                GridViewPreview.DataBind();

                // A test query is built from the form with ID -1 and no indexes; it is processed
                // but never saved.
                SpeedQuery testQuery = CreateSpeedQuery(
                    -1,
                    TextBoxName.Text.Trim(),
                    new Query.QueryTexts(TextBoxMySQL.Text, TextBoxTSQL.Text),
                    null,
                    DropDownType.SelectedValue);

                EnsureUsingOneProvider(testQuery);
                EnsureUsingParameters(testQuery);

                // int.Parse throws when no application or user is selected, which is caught below
                // and shown as an error.
                int appidvalue = int.Parse(DropDownListDebugApplications.SelectedValue);
                int userIDValue = int.Parse(DropDownListDebugUsers.SelectedValue);
                long ticks;
                // If the date value does not parse, ticks stays 0 and the test runs from
                // DateTime.MinValue.
                if (!long.TryParse(DropDownListDebugDate.SelectedValue, out ticks))
                {
                    m_nlog.Warn("Failed to parse debug date: {0}", DropDownListDebugDate.SelectedValue);
                }
                // The chosen day is treated as local time and then, below, converted to UTC using
                // the application's TimeZone setting.
                DateTime dt = new DateTime(ticks, DateTimeKind.Local);
                try
                {
                    ApplicationSettings settings = SettingsManager.GetApplicationSettings(appidvalue); 
                    string timezone = settings.GetValue("TimeZone") as string;
                    Privitix.Localization.TimeZone zone = new Privitix.Localization.TimeZoneManager().GetResource(timezone);
                    dt = zone.ToUniversalTime(dt);
                }
                catch { }

                // The test covers exactly one day: from dt up to dt plus one day, for the selected
                // application and user.
                DataTable dataTable = testQuery.Process(appidvalue, dt, dt.AddDays(1), userIDValue);


                // Columns are rebuilt from the returned table because each query can return
                // different columns; clearing first stops columns from a previous test piling up.
                GridViewPreview.Columns.Clear();

                foreach (DataColumn dc in dataTable.Columns)
                {
                    BoundField bfield = new BoundField();
                    bfield.DataField = dc.ColumnName;
                    bfield.HeaderText = dc.ColumnName;
                    GridViewPreview.Columns.Add(bfield);
                }

                GridViewPreview.DataSource = dataTable;
                GridViewPreview.DataBind();

            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error testing speed query. Message: {0}", ex.Message);
                ShowError(ex.Message);
            }
        }
        #region Methods related to export

        /// <summary>
        /// Exports the current Speed Query into XML format.
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="ea">Not used</param>
        protected void ButtonExport_Clicked(object sender, EventArgs ea)
        {
            try
            {
                // Get the current Speed Query
                SpeedQuery currentQuery = GetQuery(this.SelectedQueryID);
                // SelectedQueryID is 0 for a new, unsaved query, so export is only possible after
                // saving.
                if (currentQuery == null)
                {
                    throw new ReportException("Speed query not found: " + this.SelectedQueryID);
                }

                // The exporter serializes the query via a QueryWriter wrapping it.
                TemplateExporter exporter = new TemplateExporter(new QueryWriter(currentQuery));

                using (System.IO.MemoryStream export = new System.IO.MemoryStream())
                {
                    // Create the export
                    exporter.Export(export);

                    // Create a response stream
                    Response.Clear();
                    Response.ContentType = "application/octet-stream";
                    // The query name is used as the downloaded file name with an .xml extension.
                    Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}.xml\"", currentQuery.Name));
                    Response.Flush();

                    // The stream must be rewound after writing, otherwise the reader would start
                    // at the end and read nothing.
                    export.Position = 0;

                    using (System.IO.StreamReader sr = new System.IO.StreamReader(export))
                    {
                        string newXML = sr.ReadToEnd();
                        Response.Write(newXML);
                    }

                    // Response.End ends the request so no page markup is appended after the XML.
                    Response.End();
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error exporting speed query. Message: {0}", ex.Message);
                ShowError(ex.Message);
            }
        }
        
        #endregion
        #region Helper methods

        /// <summary>
        /// Display error message with a red panel on the page
        /// </summary>
        /// <param name="strError">The message to display</param>
        private void ShowError(string strError)
        {
            PanelErrorMessage.Visible = true;
            // Text is appended, not replaced, so several errors raised during one request are all
            // shown.
            LabelError.Text += strError;
        }

        /// <summary>
        /// Displays a successful action
        /// </summary>
        /// <param name="strMessage">The message to display</param>
        private void ShowSuccess(string strMessage)
        {
            PanelStatusMessage.Visible = true;
            // Appended like errors, so a save message and a delete message in one request both
            // appear.
            LabelSuccess.Text += strMessage;
        }

        private void ShowWarning(string strMessage)
        {
            PanelWarningMessage.Visible = true;
            // Appended as well; SaveQuery builds its warning text with HTML line breaks between
            // parts.
            LabelWarning.Text += strMessage;
        }
        #endregion
        #endregion
        #region Public properties

        /// <summary>
        /// Gets if expert mode should be available
        /// </summary>
        /// <value>True if shown.</value>
        protected bool IsExpertMode
        {
            get
            {
                // Expert mode is on only when the "expert" query-string value equals this exact,
                // case-sensitive code; a missing parameter gives null and turns it off.
                return Request.QueryString["expert"] == "EXP0001";
            }
        }
        #endregion
    }
}
