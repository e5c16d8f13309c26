/*
 * Hosts a stored report in insert, edit or view mode as an ASP.NET user control, leaving all
 * report data work to handlers attached to its events. OnInit instantiates the parameter template
 * for the current mode. Page_Load parses the client time zone offset from the query string and, on
 * the first request, localizes the buttons and shows the control group for that mode. Mode and
 * report ID live in ViewState with query string fallbacks, and the report is loaded lazily with
 * its periodical parameters time-shifted. Save, preview and paging handlers raise CollectReport,
 * PageNext or PagePrevious, honour Cancel, and then render through DoRenderReport, which fills a
 * print panel and raises RenderReport.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.DAO;
using Privitix.Web.UI;
using System.Globalization;
using NLog;

using WelmeRel.Online.Reporting;

namespace WelmeRel.Reports.Web
{
	public class StoredReportControl : UserControlBase
	{
		#region Private members
		/// <summary>
		/// Shared by every instance; each catch block logs the exception itself and then a short
		/// context message.
		/// </summary>
		private static NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();
		
		#endregion

		#region POST Html
		/// <summary>
		/// DoRenderReport replaces the [ID] token with the client ID of the panel holding the
		/// rendered report, so print() copies only that panel's HTML into a popup window and prints
		/// it.
		/// </summary>
		private static readonly string JS_PRINT_FUNCTION = "<script type=\"text/javascript\">"
			+"	function print() "
			+"	{ "
			+"		var a = window.open('','','width=595,height=842,scrollbars=yes'); "
			+"		a.document.open(\"text/html\"); "
			+"		a.document.write(document.getElementById('[ID]').innerHTML); "
			+"		a.document.close(); "
			+"		a.print(); "
			+"	} </script>";
		
		#endregion

		#region Internal class ReportTemplate : Control
		/// <summary>
		/// Naming container for instantiated templates, giving the controls inside each template
		/// their own ID scope.
		/// </summary>
		public class ReportTemplate : System.Web.UI.Control, INamingContainer {}
		#endregion
		
		#region Protected members
		/// <summary>
		/// Cleared and refilled in OnInit with the template matching the current mode.
		/// </summary>
		protected PlaceHolder PlaceHolderContent;
		protected PlaceHolder PlaceHolderEditInsertControls;
		protected Button ButtonSave;
		protected Button ButtonRender;
		protected PlaceHolder PlaceHolderViewControls;
		protected Button ButtonPreviousPeriod;
		protected Button ButtonNextPeriod;
		protected DropDownList DropDownListPeriodSkip;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnPrint;
		protected Label LabelError;
		protected PlaceHolder PlaceHolderRenderArea;


		#endregion

		#region Private members
		/// <summary>
		/// Set from markup through the template properties below; a null template just skips
		/// instantiation.
		/// </summary>
		private ITemplate m_EditInsertParameterTemplate;
		private ITemplate m_ViewParameterTemplate;
		private ITemplate m_RenderAreaTemplate;

		/// <summary>
		/// Built once by the ReportContext getter and reused for the rest of the request.
		/// </summary>
		private ReportContext m_Context;
		private StoredReport m_Report;
		/// <summary>
		/// Client offset in hours from the toffset query value; the fractional part becomes minutes
		/// in ReportContext.
		/// </summary>
		private double m_dblClientTimeZoneOffset;
		private bool m_bEnablePaging;
		private bool m_bEnablePrinting;
		#endregion

		#region Events
		public delegate void ReportHandler(Object sender, ReportEventArgs e);
		/// <summary>
		/// Raised only by SetEdit, so a handler can fill the parameter controls from the loaded
		/// report.
		/// </summary>
		public event ReportHandler BindReport;
		/// <summary>
		/// Raised by save and preview; the handler copies control values into e.Report, may replace
		/// it and may set Cancel.
		/// </summary>
		public event ReportHandler CollectReport;
		/// <summary>
		/// Raised by DoRenderReport only when a render area template is also set.
		/// </summary>
		public event ReportHandler RenderReport;
		
		public delegate void ReportPagingHandler(object sender, ReportPagingEventArgs e);
		/// <summary>
		/// PageNext is raised by the next button; PagePrevious is raised by both the previous
		/// button and the period dropdown.
		/// </summary>
		public event ReportPagingHandler PageNext;
		public event ReportPagingHandler PagePrevious;

		/// <summary>
		/// Receives the period dropdown as sender so the handler can fill it; with no handler,
		/// SetView hides the dropdown.
		/// </summary>
		public event ReportHandler FillDropDownListPeriodSkip;

		#endregion

		#region Overrides

		/// <summary>
		/// Templates are instantiated in OnInit so the dynamic controls exist before view state and
		/// posted values are loaded on every request. Any mode value outside the three cases
		/// matches no case and adds nothing.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			try
			{
				ReportMode mode = Mode;
				ReportTemplate template;

				switch( mode )
				{
					case ReportMode.Edit:
					case ReportMode.Insert:

						if (m_EditInsertParameterTemplate != null)
						{
							// Clearing first means the template's controls replace the
							// placeholder's markup content rather than being appended to it.
							PlaceHolderContent.Controls.Clear();
							
							template = new ReportTemplate();
							m_EditInsertParameterTemplate.InstantiateIn(template);
							PlaceHolderContent.Controls.Add(template);
						}
						break;

					case ReportMode.View:

						if (m_ViewParameterTemplate != null)
						{
							PlaceHolderContent.Controls.Clear();

							template = new ReportTemplate();
							m_ViewParameterTemplate.InstantiateIn(template);
							PlaceHolderContent.Controls.Add(template);
						}
						break;
				}
				
				base.OnInit(e);
			}
			catch( Exception ex )
			{
				// Exceptions are swallowed here so the page still renders and shows the message in
				// LabelError.
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Exception init StoredReportControl. Message = {0}", ex.Message);

				LabelError.Text = String.Format("Error occurred when init Report. Details: {0}", ex.Message);
			}
		}

		protected override void Page_Load( object sender, EventArgs e)
		{
			LabelError.Text = String.Empty;

			try
			{
				// A comma is turned into a point so "5,5" and "5.5" both parse as 5.5 with the
				// invariant culture; if parsing fails, TryParse leaves the field at 0.
				String timezoneOffset = Request.QueryString["toffset"];
				if (timezoneOffset != null)
				{
					timezoneOffset = timezoneOffset.Replace(',', '.');
					double.TryParse(timezoneOffset, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out m_dblClientTimeZoneOffset );
				}
				else
				{
					m_dblClientTimeZoneOffset = 0;
				}

				base.Page_Load(sender, e);

				// Labels and visibility are set only on the first request; postbacks rely on view
				// state to keep them.
				if (!IsPostBack)
				{
					m_nlog.Info("StoredReportControl init Mode = {0} ReportID = {1}", Mode, Request.QueryString["appid"]);

					ButtonSave.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_CONTROL_SAVE"];
					ButtonRender.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_CONTROL_PREVIEW"];
					ButtonPreviousPeriod.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_CONTROL_PREV"];
					ButtonNextPeriod.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_CONTROL_NEXT"];
					btnPrint.Value = WebContext.Locale.Lang["Reports"].Server["REPORT_CONTROL_PRINT"];

					// Exceptions rethrown by these setters land in the catch below and are shown
					// in LabelError.
					if( Mode == ReportMode.Insert )
						SetInsert();
					else if( Mode == ReportMode.Edit )
						SetEdit();
					else if( Mode == ReportMode.View )
						SetView();
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Exception loading StoredReportControl. Message = {0}", ex.Message);

				LabelError.Text = String.Format("Error occurred when loading Report. Details: {0}", ex.Message);
			}
		}
		#endregion

		#region Protected void SetInsert()

		/// <summary>
		/// No BindReport here, because insert mode starts without a stored report.
		/// </summary>
		protected virtual void SetInsert()
		{
			try
			{
				PlaceHolderEditInsertControls.Visible = true;
				PlaceHolderViewControls.Visible = false;

				Mode = ReportMode.Insert;
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().FullName, ex);
				m_nlog.Error("Error setting Mode = {0}", Mode);
				throw ex;
			}
		}


		#endregion

		#region Protected void SetEdit()

		/// <summary>
		/// Report may be null here if no positive reportid was found, and BindReport handlers
		/// receive that null.
		/// </summary>
		protected virtual void SetEdit()
		{
			try
			{
				PlaceHolderEditInsertControls.Visible = true;
				PlaceHolderViewControls.Visible = false;

				Mode = ReportMode.Edit;

				if (BindReport != null)
				{
					BindReport(this, new ReportEventArgs(Report, ReportContext, Mode));
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().FullName, ex);
				m_nlog.Error("Error setting Mode = {0}", Mode);

				throw ex;
			}
		}
		#endregion

		#region Protected void SetView()

		/// <summary>
		/// The report, if any, is rendered before the control groups are switched; the paging and
		/// print controls follow EnablePaging and EnablePrinting.
		/// </summary>
		protected virtual void SetView()
		{
			try
			{
				
				Mode = ReportMode.View;

				if (Report != null)
				{
					DoRenderReport(Report);
				}

				PlaceHolderEditInsertControls.Visible = false;
				PlaceHolderViewControls.Visible = true;
				
				ButtonNextPeriod.Visible = EnablePaging;
				ButtonPreviousPeriod.Visible = EnablePaging;
				btnPrint.Visible = EnablePrinting;
				if (FillDropDownListPeriodSkip != null)
				{
					
					FillDropDownListPeriodSkip(DropDownListPeriodSkip, new ReportEventArgs(Report, ReportContext, ReportMode.View));
				}
				else
				{
					DropDownListPeriodSkip.Visible = false;
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().FullName, ex);
				m_nlog.Error("Error setting Mode = {0}", Mode);

				throw ex;
			}
		}
		#endregion

		#region OnError

		/// <summary>
		/// Errors reported through the base class are shown only in LabelError.
		/// </summary>
		protected override void OnError(string strMessage, Exception ex)
		{
			LabelError.Text = strMessage;
		}
		#endregion

		#region Template serialize

		/// <summary>
		/// Single instance lets controls inside the template be reached as direct fields, and
		/// InnerProperty means the template is written as a nested element in the control's markup.
		/// </summary>
		[TemplateContainer(typeof(ReportTemplate))]
			[TemplateInstance(TemplateInstance.Single)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ITemplate EditInsertParametersTemplate
		{
			get
			{
				return m_EditInsertParameterTemplate ;
			}
			set
			{
				m_EditInsertParameterTemplate = value;
			}
		}

		[TemplateContainer(typeof(ReportTemplate))]
			[TemplateInstance(TemplateInstance.Single)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ITemplate ViewParametersTemplate
		{
			get
			{
				return m_ViewParameterTemplate ;
			}
			set
			{
				m_ViewParameterTemplate = value;
			}
		}

		[TemplateContainer(typeof(ReportTemplate))]
			[TemplateInstance(TemplateInstance.Single)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ITemplate RenderAreaTemplate
		{
			get
			{
				return m_RenderAreaTemplate;
			}
			set
			{
				m_RenderAreaTemplate = value;
			}
		}

		/// <summary>
		/// Plain field, not kept in ViewState, so it must be set on every request, for example in
		/// markup; only SetView reads it.
		/// </summary>
		public bool EnablePaging
		{
			get
			{
				return m_bEnablePaging;
			}
			set
			{
				m_bEnablePaging = value;
			}
		}

		public bool EnablePrinting
		{
			get
			{
				return m_bEnablePrinting;
			}
			set
			{
				m_bEnablePrinting = value;
			}
		}

		/// <summary>
		/// Stored as integers 0, 1 and 2 in ViewState and in the reportmode query value.
		/// </summary>
		public enum ReportMode { Insert=0, Edit, View }

		/// <summary>
		/// The ReportMode for this ReportControl.
		/// Cached in ViewState.
		/// </summary>
		public virtual ReportMode Mode
		{
			// ViewState wins over the query string; a missing or unparsable query value yields 0,
			// which is Insert. The value is written back, so later reads on this and later
			// postbacks ignore the query string, e.g. ?reportmode=2 gives View.
			get
			{
				int i = 0;
				if( ViewState["reportmode"] != null )
					i = (int)ViewState["reportmode"];
				else
				{
					int.TryParse(Request.QueryString["reportmode"], out i );
				}

				ViewState["reportmode"] = i;
				return (ReportMode) i;
			}
			set
			{
				ViewState["reportmode"] = (int) value;
			}
		}

		/// <summary>
		/// The StoredReport represented by this instance.
		/// </summary>
		protected virtual StoredReport Report
		{
			// Loads at most once per request; ids that are zero, negative or unparsable leave the
			// report null, and the lookup is retried on each access. A loaded report has its
			// periodical parameters shifted immediately, so callers never see unshifted dates.
			get
			{
				if( m_Report == null )
				{
					// Try load the status from ViewState.
					int i = 0;
					if( ViewState["reportid"] != null )
						i = (int) ViewState["reportid"];
					else
					{
						int.TryParse(Request.QueryString["reportid"], out i );
					}

					// Try load the report from database.
					if( i > 0 )
					{
						m_Report = new StoredReport();
						ViewState["reportid"] = i;
						m_Report.LoadByID(i);
						m_AdjustTimeZone(m_Report);
					}
				}

				return m_Report;
			}
			// Keeping ViewState in step means later postbacks reload this same report by its ID.
			set
			{
				// Set the report object.
				m_Report = value;

				// Set ViewState
				if( value != null )
					ViewState["reportid"] = value.ID;
				else
					ViewState.Remove("reportid");
			}
		}

		/// <summary>
		/// Returns the parameter context that should be sent to the reportType.
		/// If parameters indepedent of reportType is used, it could overide this field and
		/// inject those parameters here.
		/// </summary>
		public virtual ReportContext ReportContext
		{
			// Convert.ToInt32 rounds to the nearest whole number instead of truncating, so the
			// minutes can be negative but the total still matches: 2.75 gives hour 3, delta -0.25,
			// min -15, a TimeSpan of 2:45. Page_Load parses the offset before any event handler
			// can first read this property.
			get
			{
				if( m_Context == null )
				{
					int hour = Convert.ToInt32(m_dblClientTimeZoneOffset);
					double delta = m_dblClientTimeZoneOffset - hour;
					int min = Convert.ToInt32(delta * 60);
					m_Context = new ReportContext(WebContext.Application.ID, WebContext.Locale, ClientCulture, new System.TimeSpan( hour, min,0) );
				}

				return m_Context;
			}
		}

		/// <summary>
		/// Uses the first Accept-Language entry; any failure, such as a null UserLanguages or an
		/// unknown culture name, keeps the current culture.
		/// </summary>
		protected virtual CultureInfo ClientCulture
		{
			get
			{
				string clientLanguage = String.Empty;
				CultureInfo ci = CultureInfo.CurrentCulture;
				try
				{
					if( Request.UserLanguages.Length > 0 )
						clientLanguage = Request.UserLanguages[0];
					ci = CultureInfo.CreateSpecificCulture(clientLanguage);
				}
				catch( Exception ) { /* Ignore this, instead default culture will be used. */ }

				return ci;
			}
		}
		#endregion

		#region Event handling

		/// <summary>
		/// The selected value becomes the new offset directly, so the value read from ViewState is
		/// overwritten. PagePrevious is raised for every selection, and the offset is saved only if
		/// the handler does not cancel. A non-integer value makes Int32.Parse throw, and the catch
		/// shows the selected item's text.
		/// </summary>
		protected void SkipPeriod_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (PagePrevious != null)
				{
					int iPage = this.ViewState["period_offset"] == null ? 0 : (int)this.ViewState["period_offset"];

					iPage = Int32.Parse(DropDownListPeriodSkip.SelectedValue);
					ReportPagingEventArgs eventArgs = new ReportPagingEventArgs(iPage, Report, ReportContext);
						
					PagePrevious(this, eventArgs);

					if (!eventArgs.Cancel)
					{
						this.ViewState["period_offset"] = iPage;

						DoRenderReport(Report);
					}
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Exception Skip to period {0}", DropDownListPeriodSkip.SelectedItem.Text);

				LabelError.Text = String.Format("Error occurred when render period {0}", DropDownListPeriodSkip.SelectedItem.Text);
			}
		}

		/// <summary>
		/// Button save click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void ButtonSave_Click(object sender, EventArgs e)
		{
			try
			{
				if (CollectReport != null)
				{
					ReportEventArgs eventArgs = new ReportEventArgs(Report, ReportContext, Mode);
					CollectReport( this, eventArgs );

					if (!eventArgs.Cancel &&
						eventArgs.Report != null)
					{
						if( String.IsNullOrEmpty(eventArgs.Report.Name) )
						{
							throw new ReportException("Name of StoredReport must be set");
						}

						eventArgs.Report.Update();
						Report = eventArgs.Report;
						if( Mode == ReportMode.Insert )
							Mode = ReportMode.Edit;

						Page.ClientScript.RegisterStartupScript(this.GetType(),"UpdateParent","<script type=\"text/javascript\">updateParentStoredReports();</script>");
					}
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Exception saving report");

				LabelError.Text = string.Format("Error occurred when saving report. Details: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Preview button event handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void ButtonRender_Click(object sender, EventArgs e)
		{
			try
			{
				if (CollectReport != null)
				{
					bool newReport = false;
					if (Report == null)
					{
						newReport = true;
					}
					ReportEventArgs eventArgs = new ReportEventArgs(Report, ReportContext, Mode);

					CollectReport(this, eventArgs);

					if (!eventArgs.Cancel)
					{
						if (eventArgs.Report != null)
						{
							if (newReport)
							{
								m_AdjustTimeZone(eventArgs.Report);
							}

							DoRenderReport(eventArgs.Report);
						}
						else
						{
							throw new ReportException("Collect report must set ReportEventArgs.Report");
						}
					}
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Exception Previeweing Report");
				LabelError.Text = string.Format("Error occurred when previewing report. Details: {0}", ex.Message);
			}
		}
		
		/// <summary>
		/// Skip one period backward.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void ButtonPreviousPeriod_Previous( object sender, EventArgs e )
		{
			try
			{
				if ( PagePrevious != null )
				{
					int iPage = this.ViewState["period_offset"] == null ? 0 : (int) this.ViewState["period_offset"];

						iPage--;
						if (DropDownListPeriodSkip.Items.Count > Math.Abs(iPage) && iPage <= 0)
						{
							DropDownListPeriodSkip.SelectedIndex = Math.Abs(iPage);
						}
						ReportPagingEventArgs eventArgs = new ReportPagingEventArgs(iPage, Report, ReportContext);
						
						PagePrevious(this, eventArgs);

						if (!eventArgs.Cancel)
						{
							this.ViewState["period_offset"] = iPage;

							DoRenderReport(Report);
						}
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Exception paging report");

				LabelError.Text = string.Format("Error occurred when step to previous period: {0}.", DropDownListPeriodSkip.SelectedItem.Text);
			}
		}

		/// <summary>
		/// Skip one period forward.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void ButtonNextPeriod_Next( object sender, EventArgs e )
		{
			try
			{
				if (PageNext != null)
				{
					int iPage = this.ViewState["period_offset"] == null ? 0 : (int)this.ViewState["period_offset"];

						iPage++;
						if (DropDownListPeriodSkip.Items.Count > Math.Abs(iPage) && iPage <= 0 )
						{
							DropDownListPeriodSkip.SelectedIndex = Math.Abs(iPage);
						}
						ReportPagingEventArgs eventArgs = new ReportPagingEventArgs(iPage, Report, ReportContext);
						
						PageNext(this, eventArgs);

						if (!eventArgs.Cancel)
						{
							this.ViewState["period_offset"] = iPage;

							DoRenderReport(Report);
						}
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Exception paging report");

				LabelError.Text = string.Format("Error occurred when step to next period: {0}.", DropDownListPeriodSkip.SelectedItem.Text);
			}
		}

		#endregion
		#region Public

		/// <summary>
		/// Render the report to view.
		/// </summary>
		/// <param name="report"></param>
		protected virtual void DoRenderReport(StoredReport report )
		{
			try
			{
				m_nlog.Info("Render StoredReport = {0}", report);

				DAOFactory.SetRoundTripAttribute("report", report.Name);

				if (RenderReport != null && m_RenderAreaTemplate != null)
				{
					Panel p = new Panel();
					// The fixed ID plus its ClientID is what the print script looks up; the script
					// is registered under a fixed key, so the page holds only one copy.
					p.ID = "PrintArea";
					
					m_RenderAreaTemplate.InstantiateIn(p);
					PlaceHolderRenderArea.Controls.Add( p );
					Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "print", JS_PRINT_FUNCTION.Replace("[ID]", p.ClientID));

					ReportEventArgs eventArgs = new ReportEventArgs(report, ReportContext, Mode);
					// Render printing area
					RenderReport(this, eventArgs);
				}
			}
			catch ( Exception ex )
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Exception rendering report {0}", report);

				throw ex;
			}
		}

		/// <summary>
		/// Report is settable so CollectReport handlers can supply a report when none exists yet,
		/// and Cancel tells the raising handler to skip its follow-up work.
		/// </summary>
		public class ReportEventArgs : EventArgs
		{
			private bool m_bCanceled = false;
			private StoredReport m_Report;
			private ReportMode m_Mode;
			private ReportContext m_Context;

			public ReportEventArgs(StoredReport report, ReportContext context, ReportMode mode)
			{
				m_Report = report;
				m_Context = context;
				m_Mode = mode;
			}

			public StoredReport Report
			{
				get
				{
					return m_Report;
				}
				set
				{
					m_Report = value;
				}
			}

			public ReportMode Mode
			{
				get
				{
					return m_Mode;
				}
			}
			public ReportContext Context
			{
				get
				{
					return m_Context;
				}
			}
			public bool Cancel
			{
				get
				{
					return m_bCanceled;
				}
				set
				{
					m_bCanceled = value;
				}
			}
		}

		/// <summary>
		/// Always carries View mode; PageIndex is the period offset after the step, with 0 as the
		/// report's own period and negative values for earlier periods.
		/// </summary>
		public class ReportPagingEventArgs : ReportEventArgs
		{
			int m_iPageIndex;

			public ReportPagingEventArgs(int iPageIndex, StoredReport report, ReportContext context) : base(report, context, ReportMode.View)
			{
				m_iPageIndex = iPageIndex;
			}

			public int PageIndex
			{
				get
				{
					return m_iPageIndex;
				}
			}
		}

		#endregion

		/// <summary>
		/// Adjusts the time zone of all parameters. DateTime parameter would be converted from ReportContext.Locale time
		/// to UTC time.
		/// </summary>
		/// <param name="report"></param>
		private void m_AdjustTimeZone(StoredReport report)
		{
			List<KeyValuePair<string, ReportParameter>> paramColl = new List<KeyValuePair<string, ReportParameter>>();
			foreach (KeyValuePair<string, ReportParameter> pair in report.Parameters)
			{
				KeyValuePair<string, ReportParameter> temp = pair;
				if (temp.Value is PeroidicalParameter)
				{
					paramColl.Add(new KeyValuePair<string, ReportParameter>(temp.Key, (temp.Value as PeroidicalParameter).ShiftTimeZone(ReportContext.Locale.TimeZone)));
				}
			}

			foreach (KeyValuePair<string, ReportParameter> kp in paramColl)
			{
				KeyValuePair<string, ReportParameter> temp = kp;
				report.Parameters[temp.Key] = temp.Value;
			}
		}
	}
}
