using System.Collections.Generic;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3.Job
{
	/// <summary>
	/// Changes to the job log that are not about one job.
	/// </summary>
	public class JobLog
	{
		/// <summary>
		/// Links the processing statistics of a provider run to a job.
		/// </summary>
		public void AttachStatistics(int iJobID, int iStatisticsID)
		{
			ReportingDAOFactory.GetDAOFactory().GetJobLogDAO().AttachStatistics(iJobID, iStatisticsID);
		}

		/// <summary>
		/// Removes every job of a report.
		/// </summary>
		public void DeleteByReport(int iReportID)
		{
			JobLogDAO dao = ReportingDAOFactory.GetDAOFactory().GetJobLogDAO();
			List<int> lstIDs = dao.GetJobIDsByReport(iReportID);
			dao.DeleteJobs(lstIDs);
		}
	}
}
