/*
 * An ASP.NET user control for editing a report definition: its name, its description, the query it
 * draws on, and (through the embedded ReportLayout control) its layout. It can also export the
 * definition as an XML template. Initialize must run first: it stores the context in ViewState,
 * loads the definition and binds the form, and for an existing definition with no query it
 * attaches the selected query before the layout is shown. Save, Cancel and the query editor button
 * only raise events, so the host page does the persisting and navigation. Exceptions are caught
 * and passed on through ControlError, and the ID and context survive postbacks in ViewState under
 * keys prefixed with UniqueID.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using WelmeRel.Reporting.v3;
using Privitix.Web.UI;
using Privitix.DAO;
using System.IO;
using System.Xml.Serialization;
using Privitix.Validation;
using WelmeRel.WebControls;
using NLog;
using System.Web.Services;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class SetupReportDefinitionControl : UserControlBase
    {
        protected Panel ErrorMessagePanel;
        protected Label ErrorLabel;
        protected Panel PanelTypedParameterHelp;
        protected TextBox TextBoxName;
        protected RequiredFieldValidator NameRequiredValidator;
        protected TextBox TextBoxDescription;
        protected PlaceHolder PlaceHolderTableEditor;
        protected ReportLayoutControl ReportLayout;
        protected DropDownList DropDownListQuerySelector;
        protected Button QueryEditorButton;
        protected Panel ExportTemplatePanel;
        protected Button ExportTemplateButton;
        protected HtmlGenericControl ErrorExportTemplate;
        protected Panel ButtonBoxPanel;
        protected Button ButtonSaveReportDefinition;
        protected Button ButtonCancelReportDefinition;
        protected Panel BackButtonBoxPanel;
        protected Button ButtonBack;

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each event starts with an empty delegate, so raising it with no subscriber does not
        /// throw a NullReferenceException.
        /// </summary>
        public event EventHandler<SaveReportDefinitionEventArgs> Save = delegate { };
        // No arguments required for cancel
        public event EventHandler Cancel = delegate { };
        // No arguments required for QueryEditor click
        public event EventHandler QueryEditor = delegate { };

        /// <summary>
        /// Initialize and the button handlers catch their exceptions and raise this event instead
        /// of letting them reach the page.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ControlError = delegate { };

        public void Initialize(ReportDefinitionContext context)
        {
            try
            {
                CachedQueryReader.ClearCache();

                if (context == null)
                {
                  throw new ArgumentException("context is null");
                }

                ReportDefinition objReportDefinition = null;

                // An ID of zero or less leaves the definition null, so binding clears the fields
                // and sets ReportDefinitionID to 0.
                if (context.ReportDefinitionID > 0)
                {
                    objReportDefinition = new ReportDefinitionReader().GetById(context.ReportDefinitionID);
                }

                // This must be set before binding, because m_BindQueries reads the scope from it
                // and binds nothing while it is null.
                ReportDefinitionContext = context;

                m_bindReportDefinition(objReportDefinition, context.State == "new");

                if(context.State == "new")
                {
                  PlaceHolderTableEditor.Visible = false;
                }
                else
                {
                  // A definition with no query gets one here. After binding, the dropdown holds
                  // the first query in scope, or the "-1" placeholder, which fails the positive
                  // check and skips this step.
                  ReportDefinition oQueryTemplate = new ReportDefinitionReader().GetById(context.ReportDefinitionID);
                  if (oQueryTemplate != null && SelectedQueryID > 0)
                  {
                      if (oQueryTemplate.Query == null)
                      {
                          ReportDefinitionWriter writer = new ReportDefinitionWriter();
                          writer.LoadByID(context.ReportDefinitionID);

                          writer.QueryID = SelectedQueryID;
                          writer.TableDefinition = TableDefinition.CreateFromQuery(new QueryReader().GetQuery(SelectedQueryID));

                          // Clearing revisions and then reloading means ReportLayout is
                          // initialized with the table definition just built from the query, not
                          // the stale one loaded earlier.
                          writer.Update();
                          writer.ClearRevisions(context.ReportDefinitionID);
                          objReportDefinition = new ReportDefinitionReader().GetById(context.ReportDefinitionID);
                      }
                  }
                  // The state is compared case-insensitively, and a null state counts as
                  // exportable.
                  if (oQueryTemplate != null && oQueryTemplate.State != null && oQueryTemplate.State.ToLowerInvariant() == "unsaved")
                  {
                      ExportTemplateButton.Enabled = false;
                      ErrorExportTemplate.Visible = true;
                  }
                  else
                  {
                      ExportTemplateButton.Enabled = true;
                      ErrorExportTemplate.Visible = false;
                  }

                  PlaceHolderTableEditor.Visible = true;
                  ReportLayout.Initialize(objReportDefinition, context.ScopeID);                  
                }
            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }

        public void AddQuery(Query q)
        {
            // The parameter is ignored. The whole list is reloaded from the current scope, so it
            // reflects whatever the query store now holds.
            m_BindQueries();
        }
        public void RemoveQuery(Query q)
        {
            m_BindQueries();
        }

        public int SelectedQueryID
        {
            get
            {
                // The placeholder item yields -1 and an unbound list yields 0, so callers treat
                // only positive values as a real query.
                if (DropDownListQuerySelector.Items.Count > 0)
                    return Convert.ToInt32(DropDownListQuerySelector.SelectedValue);
                else
                    return 0;
            }
        }

        #region constants
        private static class Constants
        {
            public const string Expression = "Expression";
            public const string Title = "Title";
            public const string Unit = "Unit";
            public const string Sorting = "Sorting";
            public const string Insert = "Insert";
            public const string Save = "Save";
            public const string Remove = "Remove";
            public const string DATA_TABLE = "DATA_TABLE";
            public const string REPORTDEFINITION_ID = "REPORTDEFINITION_ID";
            public const string MoveUp = "MoveUp";
            public const string MoveDown = "MoveDown";
        }
        #endregion

        #region event handlers

        protected void ButtonSaveReportDefinition_Click(object sender, EventArgs e)
        {
            try
            {
                // This also rejects the "-1" placeholder shown when the scope has no queries.
                if (!(SelectedQueryID>0 ))
                {
                    ErrorLabel.Text= "Please specify a query for the report";
                    ErrorMessagePanel.Visible = true;
                    return;
                }

                // Validate returns null when either ID is not positive or either record is
                // missing. The null becomes an empty list, so a definition with ID 0 passes
                // straight to Save.
                var validationErrors = new List<ValidationError>(Validate(ReportDefinitionID, SelectedQueryID) ?? Enumerable.Empty<ValidationError>());
                if (validationErrors.Count > 0)
                {
                    // Only the first validation error is shown, and the help panel for typed
                    // parameters is revealed with it.
                    ErrorLabel.Text = validationErrors[0].Message;
                    ErrorMessagePanel.Visible = true;
                    PanelTypedParameterHelp.Visible = true;
                    // The layout is rebuilt from the stored definition so it renders again on this
                    // postback beside the error.
                    ReportLayout.Initialize(new ReportDefinitionReader().GetById(ReportDefinitionID), ReportDefinitionContext.ScopeID);                    
                }
                else 
                {
                    // The control does not write name or description itself. It hands them, with
                    // the "saved" state, to the Save subscriber.
                    Save(this, new SaveReportDefinitionEventArgs(TextBoxName.Text, TextBoxDescription.Text, SelectedQueryID, ReportDefinitionID, "saved"));
                }

            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Returns null rather than an empty sequence when validation cannot run, so callers must
        /// handle null.
        /// </summary>
        protected IEnumerable<ValidationError> Validate(int iReportDefinitionID, int iQueryID)
        {
            IEnumerable<ValidationError> validationErrors = null;
            if (iReportDefinitionID > 0 && iQueryID > 0)
            {
                Query oQuery = new QueryReader().GetQuery(iQueryID);
                ReportDefinition oReportDefinition = new ReportDefinitionReader().GetById(iReportDefinitionID);

                if (oReportDefinition != null && oQuery != null)
                {
                    validationErrors = oReportDefinition.Validate(oQuery);
                }
            }
            return validationErrors;
        }

        protected void ButtonCancelReportDefinition_Click(object sender, EventArgs e)
        {
            try
            {
                Cancel(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }

        protected void QueryEditorButton_Click(object sender, EventArgs e)
        {
            try
            {
                QueryEditor(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }

        protected void ExportTemplateButton_Click(object sender, EventArgs e)
        {
            try
            {
                ReportDefinitionWriter reportDefinitionWriter = new ReportDefinitionWriter();
                reportDefinitionWriter.LoadByID(ReportDefinitionID);

                List<BOItem> items = new List<BOItem>();

                // Export all ProviderQueries that are dependencies to query used by report definition
                foreach (var query in reportDefinitionWriter.Query.GetDependencies())
                {
                    // The exact runtime type is compared, so subclasses of ProviderQuery are not
                    // exported. The report definition writer is added after these dependencies.
                    if (query.GetType().Equals(typeof(ProviderQuery)))
                    {
                        items.Add(new QueryWriter(query));
                    }
                }

                items.Add(reportDefinitionWriter);

                Privitix.Templating.TemplateExporter exporter = new Privitix.Templating.TemplateExporter(items);


               using (var memoryStream = new MemoryStream())
                {
                    exporter.Export(memoryStream);

                    Response.Clear();
                    Response.ContentType = "application/octet-stream";
                    Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}.xml\"", reportDefinitionWriter.Name));
                    // Flushing sends the headers, including the attachment file name built from
                    // the definition name, before the body is written.
                    Response.Flush();
                    // Export leaves the stream at its end. Without rewinding, ReadToEnd would
                    // return an empty string and the download would be empty.
                    memoryStream.Position = 0;
                    using (var textStream = new StreamReader(memoryStream))
                    {
                        string s = textStream.ReadToEnd();
                        Response.Write(s);
                    }
                    // Response.End stops the page from rendering after the file is written. It
                    // raises a ThreadAbortException, which the first catch below lets pass on.
                    Response.End();
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Catching it here first keeps the general handler below from raising ControlError
                // for what is the normal end of a download.
                throw;
            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }

        public ReportDefinitionContext ReportDefinitionContext
        {
            get
            {
                // Returns null until Initialize sets it. The stored object must be serializable
                // for ViewState to keep it across postbacks.
                return (ReportDefinitionContext)this.ViewState[UniqueID + "ReportDefinitionContext"];
            }
            set
            {
                this.ViewState[UniqueID + "ReportDefinitionContext"] = value;
            }
        }

        #endregion

        #region private Methods
        private void m_bindReportDefinition(ReportDefinition reportDefinition, bool isNew)
        {
            if (reportDefinition != null)
                ReportDefinitionID = reportDefinition.ID;
            else
                ReportDefinitionID = 0;

            // Fields are reset first so that a null definition leaves an empty, editable form.
            TextBoxName.Text = String.Empty;
            TextBoxDescription.Text = String.Empty;
            DropDownListQuerySelector.Enabled = true;

            // Queries are bound before SelectedValue is assigned, since the value has to match an
            // item in the freshly bound list.
            m_BindQueries();
            if (reportDefinition != null)
            {
                TextBoxName.Text = reportDefinition.Name;
                TextBoxDescription.Text = reportDefinition.Description;
                if (reportDefinition.Query != null)
                {
                    DropDownListQuerySelector.SelectedValue = reportDefinition.Query.ID.ToString();
                }
                // A read-only definition locks the inputs, hides export, save, cancel and the
                // query editor, and shows only the back button panel.
                TextBoxName.Enabled = !reportDefinition.ReadOnly;
                TextBoxDescription.Enabled = !reportDefinition.ReadOnly;
                ExportTemplatePanel.Visible = !reportDefinition.ReadOnly;
                BackButtonBoxPanel.Visible = reportDefinition.ReadOnly;
                ButtonBoxPanel.Visible = !reportDefinition.ReadOnly;
                DropDownListQuerySelector.Enabled = !reportDefinition.ReadOnly;
                QueryEditorButton.Visible = !reportDefinition.ReadOnly;
            }
        }

        private void m_BindQueries()
        {
            if (ReportDefinitionContext != null)
            {
                DropDownListQuerySelector.DataSource = new QueryReader().GetByScope(ReportDefinitionContext.ScopeID, true);
                DropDownListQuerySelector.DataValueField = "ID";
                DropDownListQuerySelector.DataTextField = "Name";
                DropDownListQuerySelector.DataBind();

                if (DropDownListQuerySelector.Items.Count == 0)
                {
                    // With no queries, a placeholder with value -1 keeps the list non-empty, so
                    // SelectedQueryID returns -1 and saving is refused.
                    DropDownListQuerySelector.Items.Add(new ListItem("No Report Query created", "-1"));
                }
            }
        }
        #endregion

        #region properties

        private int ReportDefinitionID
        {
            // Before anything is stored the entry is null, which Convert.ToInt32 turns into 0.
            get { return Convert.ToInt32(ViewState[UniqueID + "REPORTDEFINITION_ID"]); }
            set { ViewState[UniqueID + "REPORTDEFINITION_ID"] = value; }
        }
        #endregion

        #region helper methods
        private void m_showErrorMessage(string errorText)
        {
            // This shows the message in the same panel and label that the save handler fills
            // directly.
            ErrorMessagePanel.Visible = true;
            ErrorLabel.Text = errorText;
        }
        #endregion
    }
}
