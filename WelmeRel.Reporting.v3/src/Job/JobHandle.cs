using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Reporting.v3.DAO;
using WelmeRel.Online.Reporting;

namespace WelmeRel.Reporting.v3.Job
{
	/// <summary>
	/// A report job in the job log: which report runs with which parameters for whom, how far its
	/// data processing is, and where its result went.
	/// </summary>
	public class JobHandle
	{
		private readonly JobLogDAO m_dao;
		private ParameterValues m_parameters;

		private JobHandle(JobLogDAO dao)
		{
			m_dao = dao;
		}

		/// <summary>
		/// The job with the ID; throws NotFoundException when there is none.
		/// </summary>
		public static JobHandle Get(int iID)
		{
			JobLogDAO dao = ReportingDAOFactory.GetDAOFactory().GetJobLogDAO();
			dao.LoadByID(iID);
			return new JobHandle(dao);
		}

		/// <summary>
		/// The jobs a user started, oldest first; with bActiveOnly only those neither delivered
		/// nor failed.
		/// </summary>
		public static IEnumerable<JobHandle> GetByUserID(int iUserID, bool bActiveOnly)
		{
			List<JobHandle> lstHandles = new List<JobHandle>();
			foreach (int iID in ReportingDAOFactory.GetDAOFactory().GetJobLogDAO().GetJobIDsByUser(iUserID, bActiveOnly))
			{
				try
				{
					lstHandles.Add(Get(iID));
				}
				catch (NotFoundException)
				{
				}
			}
			return lstHandles;
		}

		/// <summary>
		/// Writes a new job for the report.
		/// </summary>
		internal static JobHandle Create(Report report, string strJobType, int iUserID, JobOptions options, int iParentID)
		{
			JobLogDAO dao = ReportingDAOFactory.GetDAOFactory().GetJobLogDAO();
			dao.JobType = strJobType;
			dao.ReportID = report.ID;
			dao.ApplicationID = report.ApplicationID;
			dao.UserID = iUserID;
			dao.ParentID = iParentID;
			dao.RendererID = options.RendererID > 0 ? options.RendererID : report.Options.RendererID;
			dao.Parameters = ParameterValuesXml.ToXml(report.GetParameters());
			dao.SendReport = options.DoSend.ToString();
			dao.DeliveryTransport = (int)options.DeliveryTransaport;
			dao.RecipientDeviceID = options.RecipientDeviceID;
			dao.ScheduledReportStatusID = options.ScheduledReportStatusID;
			// A period's offset is not part of its stored XML: the job keeps it.
			PeroidicalParameter period = report.GetParameter("Period") as PeroidicalParameter;
			dao.PeriodOffset = options.PeriodOffset + (period != null ? period.PeriodOffset : 0);
			dao.TimeAdded = DateTime.UtcNow;
			dao.Update();
			return new JobHandle(dao);
		}

		public int ID { get { return m_dao.ID; } }
		public int ParentID { get { return m_dao.ParentID; } }
		public string JobType { get { return m_dao.JobType; } }
		public int ReportID { get { return m_dao.ReportID; } }
		public int UserID { get { return m_dao.UserID; } }
		public int ApplicationID { get { return m_dao.ApplicationID; } }
		public int RendererID { get { return m_dao.RendererID; } }
		public ReportDeliveryTransport DeliveryTransport { get { return (ReportDeliveryTransport)m_dao.DeliveryTransport; } }
		public int RecipientDeviceID { get { return m_dao.RecipientDeviceID; } }
		public int ScheduledReportStatusID { get { return m_dao.ScheduledReportStatusID; } }
		public int PeriodOffset { get { return m_dao.PeriodOffset; } }
		public DateTime TimeDelivered { get { return m_dao.TimeDelivered; } }
		public string LatestError { get { return m_dao.LatestError; } }

		/// <summary>
		/// Path of the rendered result kept for the caller (SendReport.SendAndSave), or null.
		/// </summary>
		public string ResultPath { get { return m_dao.ResultPath; } }

		public SendReport SendReport
		{
			get
			{
				SendReport send;
				return Enum.TryParse(m_dao.SendReport, out send) ? send : SendReport.No;
			}
		}

		/// <summary>
		/// The parameter values the job runs with.
		/// </summary>
		public ParameterValues Parameters
		{
			get
			{
				if (m_parameters == null)
				{
					m_parameters = ParameterValuesXml.FromXml(m_dao.Parameters);
					PeroidicalParameter period = m_parameters.ContainsParameter("Period") ? m_parameters["Period"] as PeroidicalParameter : null;
					if (period != null && PeriodOffset != 0)
						m_parameters.AddParameter("Period", period.AddPeriod(PeriodOffset));
				}
				return m_parameters;
			}
		}

		/// <summary>
		/// True when no report data provider of the job still has to process data.
		/// </summary>
		public bool IsDataReady()
		{
			m_Reload();
			return m_dao.ProviderDirtyCount == 0;
		}

		public IEnumerable<JobHandle> GetChildJobs()
		{
			List<JobHandle> lstHandles = new List<JobHandle>();
			foreach (int iID in m_dao.GetChildJobIDs(ID))
				lstHandles.Add(Get(iID));
			return lstHandles;
		}

		internal void SetProcessing(int iSteps, int iDirtyProviders)
		{
			m_Reload();
			m_dao.Steps = iSteps;
			m_dao.CurrentStep = 0;
			m_dao.ProviderDirtyCount = iDirtyProviders;
			m_dao.Update();
		}

		internal void SetProcessingStarted()
		{
			m_Reload();
			m_dao.ProcessingStarted = DateTime.UtcNow;
			m_dao.Update();
		}

		/// <summary>
		/// One more provider is done (the job's data is ready when none is left).
		/// </summary>
		internal void SetStepDone(int iProcessingSeconds)
		{
			m_Reload();
			m_dao.CurrentStep = Math.Min(m_dao.Steps, m_dao.CurrentStep + 1);
			m_dao.ProviderDirtyCount = Math.Max(0, m_dao.ProviderDirtyCount - 1);
			m_dao.ProcessingTime = m_dao.ProcessingTime + iProcessingSeconds;
			m_dao.Update();
		}

		internal void SetRendered(DateTime dtStarted, int iRenderingSeconds, string strResultPath)
		{
			m_Reload();
			m_dao.RenderStarted = dtStarted;
			m_dao.RenderingTime = iRenderingSeconds;
			if (strResultPath != null)
				m_dao.ResultPath = strResultPath;
			m_dao.Update();
		}

		internal void SetCommandID(long lCommandID)
		{
			m_Reload();
			m_dao.CommandID = lCommandID;
			m_dao.Update();
		}

		/// <summary>
		/// Marks the job as aborted: it is no longer waited for.
		/// </summary>
		public void SetAborted()
		{
			m_Reload();
			m_dao.ProviderDirtyCount = 0;
			m_dao.LatestError = "Aborted";
			m_dao.ErrorTime = DateTime.UtcNow;
			m_dao.Update();
		}

		/// <summary>
		/// The result is to be sent when the data is ready.
		/// </summary>
		public void SetSendReport()
		{
			SetSendReport(SendReport.Yes);
		}

		public void SetSendReport(SendReport send)
		{
			m_Reload();
			m_dao.SendReport = send.ToString();
			m_dao.Update();
		}

		public void SetError(string strError)
		{
			m_Reload();
			m_dao.LatestError = strError;
			m_dao.ErrorTime = DateTime.UtcNow;
			m_dao.ProviderDirtyCount = 0;
			m_dao.Update();
		}

		/// <summary>
		/// Records a delivery of the job's result to a user.
		/// </summary>
		public void UpdateDeliveryInfo(int iUserID, DateTime dtDelivered, string strStatus)
		{
			m_dao.AddDelivery(ID, iUserID, dtDelivered, strStatus);
			m_Reload();
			m_dao.TimeDelivered = dtDelivered;
			m_dao.Update();
		}

		/// <summary>
		/// Removes the job with its deliveries.
		/// </summary>
		public void Delete()
		{
			m_dao.DeleteJobs(new List<int>(new int[] { ID }));
		}

		private void m_Reload()
		{
			m_dao.LoadByID(m_dao.ID);
		}

		public override string ToString()
		{
			return string.Format("Job[{0}] report {1}", ID, ReportID);
		}
	}
}
