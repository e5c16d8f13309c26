using System;
using NLog;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Scheduling;
using Privitix.Scheduling.Parameters;
using WelmeRel.Online;
using WelmeRel.Online.Reporting;

namespace WelmeRel.Reporting.v3.Provider
{
	/// <summary>
	/// Nightly processing of a provider for an application: the days since the previous run
	/// (at most a week back), as the system user.
	/// </summary>
	public class ReportDataProviderScheduledTask : IScheduledTask
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public void Execute(ITaskExecutionContext context)
		{
			// The round trip starts before the try, so the finally ends it even when the task
			// fails.
			DAOFactory.StartRoundTrip(DAOFactory.PoolID.SharedBatch);
			try
			{
				// The casts throw unless both parameters hold ints; that failure is logged below
				// like any other.
				int iProviderID = (int)((GenericParameter)context.TaskDescription.GetParameter("ReportDataProviderID")).Value;
				int iApplicationID = (int)((GenericParameter)context.TaskDescription.GetParameter("ApplicationID")).Value;

				// Processing runs as the system user, in a session bound to the task's
				// application.
				GateUser user = new GateUser();
				user.LoadByUsername(User.SYSTEM_USERNAME);
				Session session = new AuthenticationManager().CreateSession(user, null);
				session.ApplicationID = iApplicationID;

				ReportDataProvider provider = new ReportDataProviderReader().GetByID(iProviderID);
				DateTime dtTo = DateTime.UtcNow;
				DateTime dtFrom = provider.GetLastRunTimeStamp(iApplicationID);
				// The period is capped at seven days: a last run ten days ago still gives a period
				// from seven days ago to now.
				if (dtFrom < dtTo.AddDays(-7))
					dtFrom = dtTo.AddDays(-7);

				ReportDataProviderContext providerContext = new ReportDataProviderContext(new CustomPeriodParameter(dtFrom, dtTo, DaysInWeek.All), new ParameterValues(), iApplicationID);
				providerContext.IsBatch = true;
				provider.Process(providerContext);
			}
			catch (Exception e)
			{
				// Errors are logged and not rethrown, so the scheduler does not see a failed run.
				m_nlog.ErrorException("Scheduled report data processing failed", e);
			}
			finally
			{
				Session.EndSessionRoundTrip();
				DAOFactory.EndRoundTrip(GetType().ToString());
			}
		}
	}
}
