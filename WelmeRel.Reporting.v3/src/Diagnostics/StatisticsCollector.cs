using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using NLog;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3.Diagnostics
{
	/// <summary>
	/// Collects the statistics of a provider run (one per worker): times per profiling label and
	/// the checkpoints processed. Begin writes the row in reportv3_statistics, Flush writes the
	/// collected data into it.
	/// </summary>
	public class StatisticsCollector
	{
		/// <summary>
		/// Labels used by the providers.
		/// </summary>
		public static class ProfileLabels
		{
			public const string Load = "Load";
			public const string Clear = "Clear";
		}

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private readonly object m_lock = new object();
		private readonly Dictionary<string, ProfileTime> m_diProfiles = new Dictionary<string, ProfileTime>();
		private readonly Dictionary<string, Stopwatch> m_diRunning = new Dictionary<string, Stopwatch>();
		private readonly List<CheckpointInfo> m_lstCheckpoints = new List<CheckpointInfo>();
		private Statistics m_statistics;

		/// <summary>
		/// Starts a statistics row for the named run and returns its ID.
		/// </summary>
		public int Begin(string strName)
		{
			lock (m_lock)
			{
				m_statistics = new Statistics() { Name = strName, Started = DateTime.UtcNow };
				m_statistics.ID = new StatisticsDAO().Insert(strName, m_statistics.Started);
				return m_statistics.ID;
			}
		}

		public void Profile(string strLabel)
		{
			lock (m_lock)
			{
				Stopwatch sw;
				if (!m_diRunning.TryGetValue(strLabel, out sw))
				{
					sw = new Stopwatch();
					m_diRunning[strLabel] = sw;
				}
				sw.Reset();
				sw.Start();
			}
		}

		public void EndProfile(string strLabel)
		{
			lock (m_lock)
			{
				Stopwatch sw;
				if (!m_diRunning.TryGetValue(strLabel, out sw) || !sw.IsRunning)
					return;
				sw.Stop();
				ProfileTime time;
				if (!m_diProfiles.TryGetValue(strLabel, out time))
				{
					time = new ProfileTime() { Label = strLabel };
					m_diProfiles[strLabel] = time;
				}
				time.Count++;
				time.Milliseconds += sw.Elapsed.TotalMilliseconds;
			}
		}

		/// <summary>
		/// Profiles until the returned object is disposed.
		/// </summary>
		public IDisposable AutoProfile(string strLabel)
		{
			Profile(strLabel);
			return new ProfileScope(this, strLabel);
		}

		public void AddCheckpointInfo(int iUserID, string strName, string strStateKey, DateTime dtPeriodStart, DateTime dtLatestData, DateTime dtLatestProcessed, ProcessCause cause)
		{
			lock (m_lock)
			{
				m_lstCheckpoints.Add(new CheckpointInfo(iUserID, strName, strStateKey, cause, dtPeriodStart, dtLatestData, dtLatestProcessed));
			}
		}

		public void AddCheckpointError(int iUserID, string strStateKey, DateTime dtPeriodStart, Exception e)
		{
			lock (m_lock)
			{
				CheckpointInfo info = m_lstCheckpoints.FindLast(ci => ci.UserID == iUserID && ci.StateKey == strStateKey && ci.Date == dtPeriodStart);
				if (info == null)
				{
					info = new CheckpointInfo(iUserID, null, strStateKey, ProcessCause.Dirty, dtPeriodStart, DateTime.MinValue, DateTime.MinValue);
					m_lstCheckpoints.Add(info);
				}
				info.Error = e == null ? null : e.Message;
			}
		}

		/// <summary>
		/// Writes what was collected into the statistics row (only after Begin).
		/// </summary>
		/// <param name="bFinal">The run has ended.</param>
		public void Flush(bool bFinal)
		{
			Statistics statistics;
			lock (m_lock)
			{
				if (m_statistics == null)
					return;
				statistics = m_statistics;
				statistics.Profiles = new List<ProfileTime>(m_diProfiles.Values);
				statistics.Checkpoints = new List<CheckpointInfo>(m_lstCheckpoints);
				if (bFinal)
					statistics.Ended = DateTime.UtcNow;
			}

			try
			{
				new StatisticsDAO().Save(statistics);
			}
			catch (Exception e)
			{
				m_nlog.ErrorException("Failed to write reporting statistics", e);
			}
		}

		private class ProfileScope : IDisposable
		{
			private readonly StatisticsCollector m_collector;
			private readonly string m_strLabel;

			public ProfileScope(StatisticsCollector collector, string strLabel)
			{
				m_collector = collector;
				m_strLabel = strLabel;
			}

			public void Dispose()
			{
				m_collector.EndProfile(m_strLabel);
			}
		}
	}
}
