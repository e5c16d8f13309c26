using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using NLog;
using Privitix;
using Privitix.Directory;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3.Command;
using WelmeRel.Reporting.v3.Job;
using WelmeRel.Reporting.v3.Output;
using WelmeRel.Reporting.v3.Provider;
using WelmeRel.Reporting.v3.Rendering;
using WelmeRel.Reporting.v3.ScheduledReportProgress;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// A report of an application: a report definition (query and layout) with stored parameter
	/// values, output options and recipients. It generates its output, and runs view and send jobs:
	/// data that is not processed yet is processed by the server service first
	/// (ReportDataProviderProcessCmdExe), then the result is rendered and delivered.
	/// </summary>
	public class Report : IBORepresentation
	{
		/// <summary>
		/// Who asked for a job.
		/// </summary>
		public enum ClientContext
		{
			System,
			UI,
			Unknow
		}

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private int m_iID;
		private string m_strName;
		private string m_strDescription;
		private int m_iQueryID;
		private Query m_query;
		private readonly TableDefinition m_tableDefinition;
		private readonly int m_iReportDefinitionID;
		private readonly string m_strReportDefinitionName;
		private readonly int m_iApplicationID;
		private readonly ReportOptions m_options;
		private ReportDeliveryTransport m_deliveryTransport;
		private readonly ParameterValues m_parameters = new ParameterValues();
		private readonly List<int> m_lstRecipients = new List<int>();

		/// <summary>
		/// A stored report (see ReportReader).
		/// </summary>
		public Report(int iID, string strName, string strDescription, int iQueryID, TableDefinition tableDefinition, int iReportDefinitionID,
			string strReportDefinitionName, int iApplicationID, ReportOptions options, ReportDeliveryTransport deliveryTransport)
		{
			m_iID = iID;
			m_strName = strName;
			m_strDescription = strDescription;
			m_iQueryID = iQueryID;
			m_tableDefinition = tableDefinition;
			m_iReportDefinitionID = iReportDefinitionID;
			m_strReportDefinitionName = strReportDefinitionName;
			m_iApplicationID = iApplicationID;
			m_options = options;
			m_deliveryTransport = deliveryTransport;
		}

		/// <summary>
		/// A new report of a definition (see ReportDefinition.CreateReport).
		/// </summary>
		public Report(string strName, string strDescription, Query query, TableDefinition tableDefinition, int iReportDefinitionID,
			string strReportDefinitionName, Application application, ReportOptions options, Guid appTemplate)
			: this(0, strName, strDescription, query == null ? 0 : query.ID, tableDefinition, iReportDefinitionID, strReportDefinitionName,
				application.ID, options, ReportDeliveryTransport.Email)
		{
			m_query = query;
			AppTemplate = appTemplate;
		}

		#region Properties

		public int ID
		{
			get { return m_iID; }
			set { m_iID = value; }
		}

		public string Name
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		public string Description
		{
			get { return m_strDescription; }
			set { m_strDescription = value; }
		}

		public Type RepresentingBOType
		{
			get { return typeof(ReportWriter); }
		}

		public int ApplicationID
		{
			get { return m_iApplicationID; }
		}

		public int ReportDefinitionID
		{
			get { return m_iReportDefinitionID; }
		}

		public string ReportDefinitionName
		{
			get { return m_strReportDefinitionName; }
		}

		/// <summary>
		/// The query of the report definition.
		/// </summary>
		public Query Query
		{
			get
			{
				if (m_query == null && m_iQueryID > 0)
					m_query = new QueryReader().GetQuery(m_iQueryID);
				return m_query;
			}
		}

		public TableDefinition TableDefinition
		{
			get { return m_tableDefinition; }
		}

		public ReportOptions Options
		{
			get { return m_options; }
		}

		public ReportDeliveryTransport DeliveryTransport
		{
			get { return m_deliveryTransport; }
			set { m_deliveryTransport = value; }
		}

		/// <summary>
		/// Name pattern of the delivered file ([ReportName], [Date], [FileExtension]).
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// A report without data is not sent.
		/// </summary>
		public bool IgnoreSendingBlank { get; set; }

		/// <summary>
		/// Whether the current user may edit the report (set by the web layer).
		/// </summary>
		public bool CanEdit { get; set; }

		/// <summary>
		/// The partial application template of a new report.
		/// </summary>
		public Guid AppTemplate { get; private set; }

		/// <summary>
		/// The queue item of the processing command of the last job, or 0.
		/// </summary>
		public int QueueItemID { get; private set; }

		#endregion

		#region Parameters and recipients

		/// <summary>
		/// Sets a parameter value (replacing one of the same name).
		/// </summary>
		public void AddParameter(string strName, ReportParameter parameter)
		{
			m_parameters.AddParameter(strName, parameter);
		}

		public ReportParameter GetParameter(string strName)
		{
			return m_parameters.ContainsParameter(strName) ? m_parameters[strName] : null;
		}

		public bool ContainsParameter(string strName)
		{
			return m_parameters.ContainsParameter(strName);
		}

		public ParameterValues GetParameters()
		{
			return m_parameters;
		}

		/// <summary>
		/// Adds a recipient (a user tag); a tag is kept once.
		/// </summary>
		public void AddRecipient(int iTagID)
		{
			if (!m_lstRecipients.Contains(iTagID))
				m_lstRecipients.Add(iTagID);
		}

		/// <summary>
		/// The user tags the report is sent to.
		/// </summary>
		public IEnumerable<int> GetRecipients()
		{
			return m_lstRecipients.AsReadOnly();
		}

		#endregion

		#region Generation

		/// <summary>
		/// Runs the query with the report's parameters and lays the result out by the table
		/// definition.
		/// </summary>
		public ReportOutput GenerateReport(ReportGenerationContext ctx)
		{
			if (ctx == null) throw new ArgumentNullException("ctx", "ctx is null.");
			if (Query == null) throw new ReportingException("Report " + Name + " has no query");

			ParameterValues parameters = m_QueryParameters(0);
			ctx.Parameters = parameters;

			DataSet ds = Query.Execute(parameters);
			DataTable dt = ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();

			Table table = new FilteredTableFactory(ctx, TableDefinition ?? TableDefinition.CreateFromQuery(Query)).CreateTable(dt);
			return new ReportOutput(new Table[] { table });
		}

		/// <summary>
		/// The parameters the query runs with: the report's values (period moved by iPeriodOffset)
		/// and the application, typed for data scoping.
		/// </summary>
		private ParameterValues m_QueryParameters(int iPeriodOffset)
		{
			ParameterValues parameters = m_parameters.Copy();
			if (iPeriodOffset != 0 && parameters.ContainsParameter("Period"))
			{
				PeroidicalParameter period = parameters["Period"] as PeroidicalParameter;
				if (period != null)
					parameters.AddParameter("Period", period.AddPeriod(period.PeriodOffset + iPeriodOffset));
			}
			if (!parameters.ContainsParameter("ApplicationID"))
				parameters.AddParameter("ApplicationID", new GenericReportParameter(m_iApplicationID));
			return parameters.WithParameterType(Query);
		}

		/// <summary>
		/// The period of the report (all time when it has no period parameter).
		/// </summary>
		private static void m_GetPeriod(ParameterValues parameters, out DateTime dtFrom, out DateTime dtTo)
		{
			PeroidicalParameter period = parameters.ContainsParameter("Period") ? parameters["Period"] as PeroidicalParameter : null;
			if (period != null)
			{
				dtFrom = period.PeriodStart;
				dtTo = period.PeriodEnd;
			}
			else
			{
				dtFrom = new DateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value.Ticks, DateTimeKind.Utc);
				dtTo = DateTime.UtcNow;
			}
		}

		#endregion

		#region Jobs

		/// <summary>
		/// Starts a job to show the report: data that is not processed yet is processed by the
		/// service; with DoSend Yes the result is also sent, with SendAndSave it is kept as a file.
		/// </summary>
		public JobHandle View(ClientContext context, JobOptions options)
		{
			return m_StartJob("View", context, options, options.DoSend == SendReport.Yes || options.DoSend == SendReport.SendAndSave);
		}

		public JobHandle Send(ClientContext context, JobOptions options)
		{
			return Send(context, options, true);
		}

		/// <summary>
		/// Starts a job that sends the report to its recipients, or to the device in the options,
		/// once its data is processed.
		/// </summary>
		/// <param name="bInteractive">A user asked for it (false for scheduled sends).</param>
		public JobHandle Send(ClientContext context, JobOptions options, bool bInteractive)
		{
			return m_StartJob(bInteractive ? "Send" : "Scheduled", context, options, true);
		}

		/// <summary>
		/// Makes sure the report's data is processed before the caller renders it: with job 0 the
		/// out-of-date providers are processed now; otherwise the job must be ready, and is marked
		/// delivered to the current user.
		/// </summary>
		public void RenderProcessed(ClientContext context, JobOptions options, int iJobID)
		{
			if (iJobID > 0)
			{
				JobHandle job = JobHandle.Get(iJobID);
				if (!job.IsDataReady())
					throw new ReportingException(string.Format("Report with handle {0} is not ready", iJobID));
				if (!string.IsNullOrEmpty(job.LatestError) && job.LatestError != "Aborted")
					throw new ReportingException(job.LatestError);
				if (job.TimeDelivered == DateTime.MinValue)
					job.UpdateDeliveryInfo(m_CurrentUserID(), DateTime.UtcNow, "viewed");
				return;
			}

			ParameterValues parameters = m_QueryParameters(options.PeriodOffset);
			DateTime dtFrom, dtTo;
			m_GetPeriod(parameters, out dtFrom, out dtTo);
			foreach (ReportDataProvider provider in new ReportDataProviderReader().GetByQuery(Query))
			{
				if (provider.IsPeriodDirty(m_iApplicationID, dtFrom, dtTo, parameters).IsDirty)
				{
					provider.Process(new ReportDataProviderContext(new CustomPeriodParameter(dtFrom, dtTo, DaysInWeek.All), parameters, m_iApplicationID));
				}
			}
		}

		private JobHandle m_StartJob(string strJobType, ClientContext context, JobOptions options, bool bDeliver)
		{
			if (options == null) throw new ArgumentNullException("options", "options is null.");
			if (m_iID <= 0) throw new ReportingException("Only a stored report can run as a job");

			int iUserID = m_CurrentUserID();
			JobHandle job = JobHandle.Create(this, strJobType, iUserID, options, 0);

			if (options.ScheduledReportStatusID > 0)
			{
				ScheduledReportStatusWriter statusWriter = new ScheduledReportStatusWriter();
				statusWriter.LoadByID(options.ScheduledReportStatusID);
				statusWriter.JobHandleID = job.ID;
				statusWriter.ReportState = ScheduledReportState.Processing;
				statusWriter.Update();
			}

			ParameterValues parameters = m_QueryParameters(options.PeriodOffset);
			DateTime dtFrom, dtTo;
			m_GetPeriod(parameters, out dtFrom, out dtTo);

			int iDirty = 0;
			foreach (ReportDataProvider provider in new ReportDataProviderReader().GetByQuery(Query))
			{
				if (provider.IsPeriodDirty(m_iApplicationID, dtFrom, dtTo, parameters).IsDirty)
					iDirty++;
			}
			job.SetProcessing(iDirty, iDirty);

			if (bDeliver && job.SendReport != SendReport.SendAndSave)
				job.SetSendReport(SendReport.Yes);

			if (iDirty > 0)
			{
				// The service processes the data and then delivers (see ReportDataProviderProcessCmdExe).
				ReportingCommandSender.Send(new ReportDataProviderProcessCmdBuilder(job.ID));
				QueueItemID = 0;
			}
			else if (bDeliver)
			{
				Deliver(job);
			}
			else if (options.DoSend == SendReport.WaitAndKeep)
			{
				ReportingCommandSender.Send(new RenderReportCmdBuilder(job.ID));
			}
			return job;
		}

		/// <summary>
		/// Renders the report of a ready job and delivers it: kept as a file (SendAndSave) or mailed
		/// (one _SendEmailReport command per recipient device).
		/// </summary>
		internal static void Deliver(JobHandle job)
		{
			Report report = new ReportReader().GetById(job.ReportID);
			job.Parameters.ForEach(delegate(string strName, ReportParameter parameter) { report.AddParameter(strName, parameter); });
			report.m_Deliver(job);
		}

		/// <summary>
		/// Renders the report of a ready job into the site's Reporting/tmp folder (in the service) and
		/// records the file's name as the job's result, which the rendering page shows.
		/// </summary>
		internal static void RenderKept(JobHandle job)
		{
			Report report = new ReportReader().GetById(job.ReportID);
			job.Parameters.ForEach(delegate(string strName, ReportParameter parameter) { report.AddParameter(strName, parameter); });
			ReportRenderer renderer = new ReportRendererReader().GetById(job.RendererID > 0 ? job.RendererID : report.Options.RendererID);
			string strFolder = Path.Combine(Privitix.Configuration.ServerConfiguration.InstallationRootAbsolutePath, "IIS", "Reporting", "tmp");
			System.IO.Directory.CreateDirectory(strFolder);
			string strFile = job.ID + "." + renderer.OutputInfo.FileExtension;
			DateTime dtRenderStart = DateTime.UtcNow;
			using (FileStream fs = new FileStream(Path.Combine(strFolder, strFile), FileMode.Create, FileAccess.Write))
			{
				renderer.Render(new ReportGenerationContext(), fs, report);
			}
			job.SetRendered(dtRenderStart, (int)(DateTime.UtcNow - dtRenderStart).TotalSeconds, strFile);
		}

		private void m_Deliver(JobHandle job)
		{
			ScheduledReportStatusWriter statusWriter = null;
			if (job.ScheduledReportStatusID > 0)
			{
				statusWriter = new ScheduledReportStatusWriter();
				statusWriter.LoadByID(job.ScheduledReportStatusID);
				statusWriter.ReportState = ScheduledReportState.Rendering;
				statusWriter.Update();
			}

			try
			{
				ReportRenderer renderer = new ReportRendererReader().GetById(job.RendererID > 0 ? job.RendererID : Options.RendererID);

				// The job's parameters (the period already moved) are used as they are.
				ReportGenerationContext ctx = new ReportGenerationContext();
				DateTime dtRenderStart = DateTime.UtcNow;
				string strFile = Path.Combine(TempFolder, Guid.NewGuid().ToString("N") + "." + renderer.OutputInfo.FileExtension);

				bool bBlank = false;
				using (FileStream fs = new FileStream(strFile, FileMode.Create, FileAccess.Write))
				{
					if (IgnoreSendingBlank)
					{
						ReportOutput output = GenerateReport(new ReportGenerationContext());
						bBlank = output.IsEmpty;
					}
					if (!bBlank)
						renderer.Render(ctx, fs, this);
				}
				job.SetRendered(dtRenderStart, (int)(DateTime.UtcNow - dtRenderStart).TotalSeconds, job.SendReport == SendReport.SendAndSave ? strFile : null);

				if (bBlank)
				{
					job.UpdateDeliveryInfo(job.UserID, DateTime.UtcNow, "blank, not sent");
					File.Delete(strFile);
				}
				else if (job.SendReport == SendReport.SendAndSave)
				{
					job.UpdateDeliveryInfo(job.UserID, DateTime.UtcNow, "saved");
				}
				else
				{
					string strSubject = m_Subject();
					foreach (KeyValuePair<int, int> recipient in m_RecipientDevices(job, statusWriter, strFile))
					{
						ReportingCommandSender.Send(new SendEmailReportCmdBuilder(job.ID, recipient.Key, strSubject, strFile,
							renderer.OutputInfo.MimeType, renderer.OutputInfo.FileExtension, ID, recipient.Value));
					}
				}

				if (statusWriter != null)
				{
					statusWriter.ReportState = ScheduledReportState.Dispatched;
					statusWriter.Update();
				}
			}
			catch (Exception e)
			{
				m_nlog.ErrorException("Failed to deliver report " + ID, e);
				job.SetError(e.Message);
				if (statusWriter != null)
				{
					statusWriter.ReportState = ScheduledReportState.Failed;
					statusWriter.ErrorMessage = e.Message;
					statusWriter.Update();
				}
				throw;
			}
		}

		/// <summary>
		/// Device ID and scheduled recipient ID (0 when not scheduled) of every recipient: the
		/// job's device, or the e-mail device of each user of the report's recipient tags.
		/// </summary>
		private List<KeyValuePair<int, int>> m_RecipientDevices(JobHandle job, ScheduledReportStatusWriter statusWriter, string strFile)
		{
			List<KeyValuePair<int, int>> lstDevices = new List<KeyValuePair<int, int>>();
			if (job.RecipientDeviceID > 0)
			{
				lstDevices.Add(new KeyValuePair<int, int>(job.RecipientDeviceID, 0));
				return lstDevices;
			}

			List<int> lstUserIDs = new List<int>();
			List<int> lstTagIDs = new List<int>(m_lstRecipients);
			if (lstTagIDs.Count > 0)
			{
				foreach (UserTag tag in new UserTagReader().GetByIDs(lstTagIDs))
				{
					foreach (int iUserID in tag.UsersIDs)
					{
						if (!lstUserIDs.Contains(iUserID))
							lstUserIDs.Add(iUserID);
					}
				}
			}

			foreach (int iUserID in lstUserIDs)
			{
				GateUser user = new GateUser();
				try
				{
					user.LoadByID(iUserID);
				}
				catch (Privitix.DAO.NotFoundException)
				{
					continue;
				}
				if (string.IsNullOrEmpty(user.Email))
					continue;

				Device device = new Device();
				try
				{
					device.LoadByEmail(user.Email);
				}
				catch (Privitix.DAO.NotFoundException)
				{
					device = new Device();
					device.DeviceName = Device.CreateUniqueDevicename(user.Email);
					device.Email = user.Email;
					device.ProtocolID = "Plain";
					device.DeviceOwner = user;
					device.Update();
				}

				int iRecipientID = 0;
				if (statusWriter != null)
				{
					ScheduledReportRecipientWriter recipientWriter = new ScheduledReportRecipientWriter();
					recipientWriter.Add(new ScheduledReportRecipient() { ScheduledReportStatusID = statusWriter.ID, UserID = iUserID, FilePath = strFile, RecipientState = ScheduledReportRecipientState.Scheduled, LastUpdated = DateTime.UtcNow });
					recipientWriter.Update();
					iRecipientID = recipientWriter.ID;
				}
				lstDevices.Add(new KeyValuePair<int, int>(device.ID, iRecipientID));
			}
			return lstDevices;
		}

		/// <summary>
		/// Subject of the mail and name of the attachment (without extension), from FileName.
		/// </summary>
		private string m_Subject()
		{
			string strPattern = string.IsNullOrEmpty(FileName) ? ReportWriter.DefaultReportFileName : FileName;
			Privitix.Localization.TimeZone tz = new Privitix.Localization.TimeZoneManager().GetApplicationResource(m_iApplicationID);
			string strSubject = strPattern
				.Replace(".[FileExtension]", string.Empty)
				.Replace("[FileExtension]", string.Empty)
				.Replace("[ReportName]", Name ?? string.Empty)
				.Replace("[Date]", tz.ToLocalTime(DateTime.UtcNow).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			foreach (char c in Path.GetInvalidFileNameChars())
				strSubject = strSubject.Replace(c, '_');
			return strSubject;
		}

		private static int m_CurrentUserID()
		{
			Session session;
			if (Session.TryGetCurrentSession(out session) && session != null)
				return session.UserID;
			return 0;
		}

		/// <summary>
		/// Folder of rendered results waiting for delivery.
		/// </summary>
		internal static string TempFolder
		{
			get
			{
				string strFolder = Path.Combine(Path.GetTempPath(), "WelmeRelReporting");
				if (!System.IO.Directory.Exists(strFolder))
					System.IO.Directory.CreateDirectory(strFolder);
				return strFolder;
			}
		}

		#endregion

		public override string ToString()
		{
			return string.Format("Report[{0}] {1}", ID, Name);
		}
	}

	/// <summary>
	/// Output options of a report: its renderer (format) and whether users may change its
	/// parameters.
	/// </summary>
	public class ReportOptions
	{
		private readonly int m_iRendererID;
		private readonly bool m_bShowParameters;
		private ReportRenderer m_renderer;

		public ReportOptions(int iRendererID, bool bShowParameters)
		{
			m_iRendererID = iRendererID;
			m_bShowParameters = bShowParameters;
		}

		public int RendererID
		{
			get { return m_iRendererID; }
		}

		public ReportRenderer Renderer
		{
			get
			{
				if (m_renderer == null)
					m_renderer = new ReportRendererReader().GetById(m_iRendererID);
				return m_renderer;
			}
		}

		public bool ShowParameters
		{
			get { return m_bShowParameters; }
		}
	}
}
