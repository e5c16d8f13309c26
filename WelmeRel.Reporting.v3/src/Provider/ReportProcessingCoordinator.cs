using System;
using System.Collections.Generic;
using System.Threading;
using WelmeRel.Online.Directory;

namespace WelmeRel.Reporting.v3.Provider
{
	/// <summary>
	/// Shares one processing run of a provider between worker threads: each worker walks the
	/// days of its plan and takes the next unprocessed user of that day, so every user is
	/// processed once per day. It also holds the first error of any worker.
	/// </summary>
	public class ReportProcessingCoordinator : IDisposable
	{
		private readonly object m_lock = new object();
		private readonly List<GateUserBag> m_lstUsers;
		private readonly Dictionary<DateTime, int> m_diNextUser = new Dictionary<DateTime, int>();
		private readonly Dictionary<DateTime, Dictionary<string, int>> m_diCheckpoints = new Dictionary<DateTime, Dictionary<string, int>>();
		private readonly Dictionary<DateTime, Dictionary<int, GateMessageReportDataProvider.TrackDataDirtyStatus>> m_diTrackStatus = new Dictionary<DateTime, Dictionary<int, GateMessageReportDataProvider.TrackDataDirtyStatus>>();
		private readonly ThreadLocal<ExecutionPlan> m_plan = new ThreadLocal<ExecutionPlan>();
		private readonly List<Exception> m_lstExceptions = new List<Exception>();
		private readonly int m_iThreads;
		private bool m_bDisposed;

		private ReportProcessingCoordinator(List<GateUserBag> lstUsers, int iThreads)
		{
			m_lstUsers = lstUsers;
			m_iThreads = iThreads;
		}

		/// <summary>
		/// A coordinator for the users of the run: the users in the parameters, or else every user
		/// of the application.
		/// </summary>
		public static ReportProcessingCoordinator BuildCoordinator(ReportDataProvider provider, ReportDataProviderContext context, int iNumberOfThreads)
		{
			List<int> lstUserIDs = context.Parameters.GetUsersInParameters();
			List<GateUserBag> lstUsers;
			if (lstUserIDs.Count > 0)
				lstUsers = new List<GateUserBag>(new GateUserReader().GetUsersByIDs(lstUserIDs, 0, -1));
			else
				lstUsers = new List<GateUserBag>(new GateUserReader().GetGateUserByApplication(context.ApplicationID));
			return new ReportProcessingCoordinator(lstUsers, Math.Max(1, iNumberOfThreads));
		}

		public int NumberOfUsersToProcess
		{
			get { return m_lstUsers.Count; }
		}

		public int NumberOfThreads
		{
			get { return m_iThreads; }
		}

		/// <summary>
		/// The plan of the calling worker.
		/// </summary>
		public ExecutionPlan ExecutionPlan
		{
			get { return m_plan.Value; }
		}

		internal void SetExecutionPlan(ExecutionPlan plan)
		{
			m_plan.Value = plan;
		}

		/// <summary>
		/// Extends the calling worker's plan by one day (data of a later day became dirty).
		/// </summary>
		public void IncrementExecutionPlan()
		{
			if (m_plan.Value != null)
				m_plan.Value = m_plan.Value.Increment(1);
		}

		/// <summary>
		/// The next user of the worker's current day not taken by any worker; false when none is
		/// left.
		/// </summary>
		public bool NextUser(out GateUserBag user, out int iIndex)
		{
			user = default(GateUserBag);
			iIndex = 0;
			ExecutionPlan plan = m_plan.Value;
			if (plan == null || m_bDisposed)
				return false;
			lock (m_lock)
			{
				int iNext;
				m_diNextUser.TryGetValue(plan.Start, out iNext);
				if (iNext >= m_lstUsers.Count)
					return false;
				m_diNextUser[plan.Start] = iNext + 1;
				user = m_lstUsers[iNext];
				iIndex = iNext;
				return true;
			}
		}

		/// <summary>
		/// Claims a checkpoint (state key) of the worker's current day; false when another worker
		/// already has it (the worker that claimed it may ask again).
		/// </summary>
		public bool RunCheckpoint(string strKey)
		{
			ExecutionPlan plan = m_plan.Value;
			if (plan == null)
				return true;
			lock (m_lock)
			{
				Dictionary<string, int> keys;
				if (!m_diCheckpoints.TryGetValue(plan.Start, out keys))
				{
					keys = new Dictionary<string, int>();
					m_diCheckpoints[plan.Start] = keys;
				}
				int iWorker;
				if (keys.TryGetValue(strKey, out iWorker))
					return iWorker == Thread.CurrentThread.ManagedThreadId;
				keys[strKey] = Thread.CurrentThread.ManagedThreadId;
				return true;
			}
		}

		/// <summary>
		/// Track data status of a user on the worker's current day (read once for all users of the
		/// day); null when the user has no track that day.
		/// </summary>
		public GateMessageReportDataProvider.TrackDataDirtyStatus GetTrackStatus(int iUserID)
		{
			ExecutionPlan plan = m_plan.Value;
			if (plan == null)
				return null;

			Dictionary<int, GateMessageReportDataProvider.TrackDataDirtyStatus> diStatus;
			lock (m_lock)
			{
				if (!m_diTrackStatus.TryGetValue(plan.Start, out diStatus))
				{
					diStatus = new Dictionary<int, GateMessageReportDataProvider.TrackDataDirtyStatus>();
					List<int> lstIDs = m_lstUsers.ConvertAll(u => u.Id);
					foreach (GateMessageReportDataProvider.DetailedTrackDirtyStatus status in new GateMessageReportDataProvider.TrackDataDirtyStatusReader().GetBatchTrackDirtyStatus(lstIDs, plan.Start, plan.End))
					{
						diStatus[status.UserID] = status;
					}
					m_diTrackStatus[plan.Start] = diStatus;
				}
			}
			GateMessageReportDataProvider.TrackDataDirtyStatus result;
			return diStatus.TryGetValue(iUserID, out result) ? result : null;
		}

		public void RegisterException(Exception e)
		{
			lock (m_lock)
			{
				m_lstExceptions.Add(e);
			}
		}

		/// <summary>
		/// The first error a worker registered, or null.
		/// </summary>
		public Exception GetProcessingException()
		{
			lock (m_lock)
			{
				return m_lstExceptions.Count > 0 ? m_lstExceptions[0] : null;
			}
		}

		public void Dispose()
		{
			m_bDisposed = true;
		}
	}
}
