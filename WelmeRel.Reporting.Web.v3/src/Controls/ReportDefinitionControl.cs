/*
 * Runs a report-definition editor as one MultiView whose views are a list, a setup view, a query
 * editor, a data-provider setup and a create-new view. The definition being edited (ID, name,
 * scope, state) lives in ViewState, so it survives postbacks. The first load either creates a
 * report, copying a template when its ID is above zero, or shows the list. Child controls raise
 * events that the handlers here answer by switching views, writing the definition inside a
 * transaction, or showing messages. Errors take over the message area: they hide status and notice
 * panels, and later status or notice messages are dropped while an error shows.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Specialized;
using WelmeRel.Reporting.v3;
using System.IO;

namespace WelmeRel.Reporting.Web.v3.Controls
{
	public class ReportDefinitionControl : Privitix.Web.UI.UserControlBase, Privitix.Web.UI.ILayoutContentV2, Privitix.Web.UI.ILayoutContent
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		protected Panel ErrorMessagePanel;
		protected Label ErrorLabel;
		protected Panel StatusMessagePanel;
		protected Label SuccessLabel;
		protected Panel NoticeMessagePanel;
		protected Label LabelNotice;
		protected MultiView ReportDefinitionMultiView;
		protected View ListReportDefinitionsView;
		protected ListReportDefinitionsControl ListReportDefinitions;
		protected View SetupReportDefinitionView;
		protected SetupReportDefinitionControl SetupReportDefinition;
		protected View QueryEditorView;
		protected ReportQueryControl ReportQuery;
		protected View SetupDataProviderView;
		protected ReportDataProviderControl SetupReportDataProvider;
		protected View CreateNewReportView;
		protected CreateNewReportControl CreateNewReport;

		#region ILayoutContentV2 Members

		/// <summary>
		/// Work happens only on the first request: the context is reset, then a request carrying
		/// both "New" and "ReportDefinitionID" creates a report and any other request shows the
		/// list. Exceptions are reported through ControlError rather than rethrown.
		/// </summary>
		public void OnLoaded(bool bIsPostBack, Privitix.Web.UI.PageBase page, System.Collections.Specialized.NameValueCollection args)
		{
			try
			{
				if (!bIsPostBack)
				{
					ReportDefinitionContext = new ReportDefinitionContext();
					if(args["New"] != null && args["ReportDefinitionID"] != null)
					{
						// A value of "0" means no template, so NewReport builds an empty report. A
						// non-numeric value makes Convert.ToInt32 throw FormatException, which the
						// catch below turns into an on-page error.
						NewReport(Convert.ToInt32(args["ReportDefinitionID"]));
					}
					else
					{
						ReportDefinitionMultiView.SetActiveView(ListReportDefinitionsView);
						// Selecting the view is not enough to fill it, so the list's activate
						// handler is also called directly to initialize the list.
						ListReportDefinitions_Activate(ListReportDefinitionsView, EventArgs.Empty);
					}
				}
			}
			catch (Exception ex)
			{
				this.ControlError(this, new ErrorEventArgs(ex));
			}
		}

		public void OnLoaded(bool bIsPostBack)
		{
			OnLoaded(bIsPostBack, null, null);
		}

		public void OnUnload()
		{
		}

		#endregion

		/// <summary>
		/// Shows the exception message on the page, then logs the exception under its type name,
		/// followed by its message alone.
		/// </summary>
		protected void ControlError(object sender, ErrorEventArgs e)
		{
			Exception exception = e.GetException();

			SetError(exception.Message);

			if (m_nlog != null)
			{
				m_nlog.ErrorException(exception.GetType().ToString(), exception);
				m_nlog.Error(exception.Message);
			}
		}

		/// <summary>
		/// Maps the radio index to a view: 0 is setup, 1 is the query editor and 2 is the data
		/// provider. Any other index, such as -1 when nothing is selected, leaves the active view
		/// unchanged.
		/// </summary>
		protected void RadioButtonListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			RadioButtonList rl = sender as RadioButtonList;
			if (rl != null)
			{
				switch (rl.SelectedIndex)
				{
				case (0):
					this.ReportDefinitionMultiView.SetActiveView(SetupReportDefinitionView);
					break;
				case (1):
					this.ReportDefinitionMultiView.SetActiveView(QueryEditorView);
					break;
				case (2):
					this.ReportDefinitionMultiView.SetActiveView(SetupDataProviderView);
					break;
				}
			}
		}


		#region ILayoutContent Members
		/// <summary>
		/// The ViewState key is prefixed with UniqueID, so two instances on one page keep separate
		/// contexts. The getter returns null until a value is stored, and a stored value must be
		/// serializable for ViewState to persist it.
		/// </summary>
		public ReportDefinitionContext ReportDefinitionContext
		{
			get
			{
				return (ReportDefinitionContext)this.ViewState[this.UniqueID + "ReportDefinitionContext"];
			}
			set
			{
				this.ViewState[this.UniqueID + "ReportDefinitionContext"] = value;
			}
		}
		#endregion

		// Listing event handlers.
		protected void ListReportDefinitions_Activate(object sender, EventArgs e)
		{
			ListReportDefinitions.Initialize();
		}

		// Setup/Aggregate matrix event handler
		protected void SetupReportDefinition_Activate(object sender, EventArgs e)
		{
			// Builds a fresh context that copies only ID, name and scope, with State blank. A
			// "new" state set by NewReport is therefore not passed on through this path.
			ReportDefinitionContext context = new ReportDefinitionContext();
			context.State = "";
			if (this.ReportDefinitionContext != null)
			{
				context.ReportDefinitionID = this.ReportDefinitionContext.ReportDefinitionID;
				context.ReportDefinitionName = this.ReportDefinitionContext.ReportDefinitionName;
				context.ScopeID = this.ReportDefinitionContext.ScopeID;
			}
			SetupReportDefinition.Initialize(context);
		}

		// New query event handler
		protected void QueryEditorView_Activate(object sender, EventArgs e)
		{
			ReportQuery.InitControl(this.ReportDefinitionContext);
		}

		// Setup data provider event handler
		protected void SetupDataProviderView_Activate(object sender, EventArgs e)
		{
			SetupReportDataProvider.InitControl();
		}

		// Create New Report event handler
		protected void CreateNewReportView_Activate(object sender, EventArgs e)
		{
			CreateNewReport.Initialize();
		}

		//
		// Subscriber event handlers
		//
		protected void ListReportDefinitions_View(object sender, ViewReportDefinitionEventArgs e)
		{
			// Replaces the whole context, so nothing from the previously selected definition, such
			// as its State, carries over.
			ReportDefinitionContext = new ReportDefinitionContext();
			ReportDefinitionContext.ScopeID = e.ScopeID;
			ReportDefinitionContext.ReportDefinitionID = e.ReportDefinitionID;
			ReportDefinitionContext.ReportDefinitionName = e.ReportDefinitionName;

			this.ReportDefinitionMultiView.SetActiveView(SetupReportDefinitionView);
		}

		protected void ListReportDefinitions_New(object sender, EventArgs e)
		{
			this.ReportDefinitionMultiView.SetActiveView(CreateNewReportView);
		}

		/// <summary>
		/// Each call creates a new scope GUID and resets the ID to 0. Example: template 12 is
		/// loaded and copied as "Copy of &lt;name&gt;" into the new scope, and the copy's nonzero
		/// ID skips the empty-report branch. Template 0 stores an "unsaved" definition named "New
		/// Report" and sets the context state to "new". The template path leaves the context State
		/// as it was.
		/// </summary>
		protected void NewReport(int iTemplateID)
		{
			try
			{
				if (this.ReportDefinitionContext == null)
				{
					this.ReportDefinitionContext = new ReportDefinitionContext();
				}

				ReportDefinitionContext.ScopeID = Guid.NewGuid().ToString();
				ReportDefinitionContext.ReportDefinitionID = 0;

				// Create the new report from template if supplied
				if (iTemplateID > 0)
				{
					// The loaded item is cast to ReportDefinitionWriter. A failing load or cast
					// throws, and the catch at the end reports the error.
					ReportDefinitionWriter rdTemplate = (ReportDefinitionWriter)Privitix.DAO.BOItem.CreateBoItem("reportv3_report_definition", "report_definition_id", iTemplateID);
					ReportDefinitionWriter rd = rdTemplate.Copy("Copy of " + rdTemplate.Name, ReportDefinitionContext.ScopeID);
					ReportDefinitionContext.ReportDefinitionName = rd.Name;
					ReportDefinitionContext.ReportDefinitionID = rd.ID;
				}

				// Create an empty report if no template was supplied
				if (ReportDefinitionContext.ReportDefinitionID == 0)
				{
					ReportDefinitionWriter rd = new ReportDefinitionWriter();
					rd.TableDefinition = TableDefinition.CreateEmpty();
					rd.Name = "New Report";
					rd.State = "unsaved";
					rd.ScopeID = ReportDefinitionContext.ScopeID;
					rd.Update();

					ReportDefinitionContext.ReportDefinitionID = rd.ID;
					ReportDefinitionContext.ReportDefinitionName = rd.Name;
					ReportDefinitionContext.State = "new";
				}

				// The setup control is initialized with the stored context itself, not with a copy
				// as in SetupReportDefinition_Activate.
				ReportDefinitionMultiView.SetActiveView(SetupReportDefinitionView);
				SetupReportDefinition.Initialize(ReportDefinitionContext);
			}
			catch (Exception exception)
			{
				this.ControlError(this, new ErrorEventArgs(exception));
			}
		}
		//
		// Setup Report Definition Event Handlers
		//
		protected void SetupReportDefinition_Save(object sender, SaveReportDefinitionEventArgs e)
		{
			// Writes nothing when there is no context or when TempReportDefinitionID is 0 or less,
			// but the view still returns to the list. Otherwise the definition is loaded, the
			// event's fields are applied, the table is saved and its revisions are cleared, and
			// the transaction commits only after all of these return.
			if (this.ReportDefinitionContext != null)
			{
				using (Privitix.DAO.AutoTransaction transaction = new Privitix.DAO.AutoTransaction())
				{
					if (e.TempReportDefinitionID > 0)
					{
						ReportDefinitionWriter rd = new ReportDefinitionWriter();
						rd.LoadByID(e.TempReportDefinitionID);
						rd.Name = e.Name;
						rd.ScopeID = ReportDefinitionContext.ScopeID;
						rd.Description = e.Description;
						rd.QueryID = e.QueryId;
						rd.State = e.State;

						// Apply latest revision to the report definition object
						TableDefinition table = rd.GetLatestRevision();
						// A null result means no revision exists, so the definition keeps its
						// current table.
						if (table != null)
						{
							rd.TableDefinition = table;
						}

						// Save report definition
						rd.Update();

						// Remove revisions
						rd.ClearRevisions(e.TempReportDefinitionID);
					}

					transaction.Commit();
				}
			}

			this.ReportDefinitionMultiView.SetActiveView(ListReportDefinitionsView);
		}

		protected void SetupReportDefinition_Cancel(object sender, EventArgs e)
		{
			CancelEdit();
			this.ReportDefinitionMultiView.SetActiveView(ListReportDefinitionsView);
		}

		/// <summary>
		/// Does nothing when the ID is 0 or less. Otherwise it marks the definition "saved" and
		/// clears its revisions before calling Update, the reverse order from the save handler.
		/// </summary>
		public void CancelEdit()
		{
			if (ReportDefinitionContext.ReportDefinitionID > 0)
			{
				// Purge all revisions
				ReportDefinitionWriter rd = new ReportDefinitionWriter();
				rd.LoadByID(ReportDefinitionContext.ReportDefinitionID);

				rd.State = "saved";

				rd.ClearRevisions(ReportDefinitionContext.ReportDefinitionID);
				rd.Update();
			}
		}
		//
		// Query Editor Event Handlers
		//
		protected void SetupReportDefinition_QueryEditor(object sender, EventArgs e)
		{
			this.ReportDefinitionMultiView.SetActiveView(QueryEditorView);
		}
		//
		// Event when the query editor (frame) has added a query
		//
		protected void ReportQuery_Add(object sender, QueryEventArgs e)
		{
			// The service's query cache is cleared after every added query, so rendering picks up
			// the new one.
			this.SetupReportDefinition.AddQuery(e.Query);
			m_ClearServerQueryCache();
		}
		//
		// Event when the query editor (frame) close action is performed
		//
		protected void ReportQuery_Back(object sender, EventArgs e)
		{
			this.ReportDefinitionMultiView.SetActiveView(SetupReportDefinitionView);
		}

		protected void ReportQuery_Deleting(object sender, QueryEventArgs e)
		{
			// A deletion is vetoed through e.Cancel only when the query is the one the setup
			// control currently has selected, and the user is told why.
			if (this.SetupReportDefinition.SelectedQueryID == e.Query.ID)
			{
				e.Cancel = true;
				SetError("Query cannot be removed since it is currently being used by the table layout. Please select another query first.");
			}
		}

		//
		// Query Editor Event Handlers
		//
		protected void ReportQuery_Delete(object sender, QueryEventArgs e)
		{
			this.SetupReportDefinition.RemoveQuery(e.Query);
		}

		// 
		// Event register action when the query editor control fires an error 
		//
		protected void ReportQuery_Error(object sender, ErrorEventArgs e)
		{
			SetError(e.GetException().Message);
		}

		protected void ReportQuery_Success(object sender, MessageEventArgs e)
		{
			SetStatus(e.Message);
		}

		protected void ReportQuery_Warning(object sender, MessageEventArgs e)
		{
			SetNotice(e.Message);
		}

		//
		// Setup Data Provider User Control Event Handlers
		//
		protected void SetupReportDataProvider_Save(object sender, int iReportDataProviderID)
		{
			// After a provider is saved, the query list is refreshed and the service cache
			// cleared, then the user returns to the query editor. Deleting a provider only
			// refreshes the list.
			this.ReportQuery.Refresh();
			m_ClearServerQueryCache();
			ReportDefinitionMultiView.SetActiveView(QueryEditorView);
		}

		protected void SetupReportDataProvider_Delete(object sender, int iReportDataProviderID)
		{
			this.ReportQuery.Refresh();
		}

		// 
		// Event register action when the setup data provider control fires an error 
		//
		protected void SetupDataProvider_Error(object sender, ErrorEventArgs e)
		{
			SetError(e.GetException().Message);
		}

		protected void NewReport_Error(object sender, ErrorEventArgs e)
		{
			SetError(e.GetException().Message);
		}

		/// <summary>
		/// The service renders from its own copy of the queries (CachedQueryReader), which a save here clears only in
		/// this process: the service is told to clear it too. A failure is only logged; the save stands.
		/// </summary>
		private void m_ClearServerQueryCache()
		{
			try
			{
				WelmeRel.Online.Net.Tcp.WelmeRelClientTrust.Execute(new Privitix.Nmea.Command.Cache(new CachedQueryReader(), Privitix.Nmea.Command.ICacheAction.Clear, null));
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException("Could not clear the service's query cache", ex);
			}
		}

		//
		// Error reporting
		//
		private void SetStatus(string strStatus)
		{
			// Dropped while an error is visible. Unlike errors and notices, the status text is
			// replaced rather than appended.
			if (!ErrorMessagePanel.Visible)
			{
				StatusMessagePanel.Visible = true;
				SuccessLabel.Text = strStatus;
			}
		}

		private void SetError(string strErrorMessage)
		{
			ErrorMessagePanel.Visible = true;
			StatusMessagePanel.Visible = false;
			NoticeMessagePanel.Visible = false;
			// Messages accumulate within a request. Example: SetError("A") then SetError("B")
			// gives "A<br />B<br />".
			ErrorLabel.Text += (strErrorMessage + "<br />");
		}

		private void SetNotice(string strNotice)
		{
			if (!ErrorMessagePanel.Visible)
			{
				NoticeMessagePanel.Visible = true;
				// Appended the same way as errors, and skipped entirely once an error panel is
				// showing.
				LabelNotice.Text += (strNotice + "<br />");
			}
		}
	}
}
