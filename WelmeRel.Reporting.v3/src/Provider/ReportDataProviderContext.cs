using System;
using WelmeRel.Online.Message;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3.Diagnostics;
using TimeZone = Privitix.Localization.TimeZone;

namespace WelmeRel.Reporting.v3.Provider
{
	/// <summary>
	/// Values of the message being processed, for columns and resolutions.
	/// </summary>
	public class ReportDataProviderVariables
	{
		public GateMessage CurrentMessage { get; set; }
		public GateMessage NextMessage { get; set; }
		public GateMessage PreviousMessage { get; set; }
		public bool IsFirstMessage { get; set; }
		public bool IsReprocessing { get; set; }
		public State State { get; set; }
	}

	/// <summary>
	/// One processing run of a provider: the period (while processing, the current day of the
	/// plan), parameters and application, and what columns and resolutions may read.
	/// </summary>
	public class ReportDataProviderContext
	{
		private PeroidicalParameter m_period;
		private readonly ParameterValues m_parameters;
		private readonly int m_iApplicationID;
		private StatisticsCollector m_statistics;
		private readonly ReportDataProviderVariables m_variables = new ReportDataProviderVariables();
		private TimeZone m_timeZone;

		public ReportDataProviderContext(PeroidicalParameter period, ParameterValues parameters, int iApplicationID)
		{
			m_period = period;
			m_parameters = parameters ?? new ParameterValues();
			m_iApplicationID = iApplicationID;
		}

		/// <summary>
		/// The period processed; during processing the current segment (day) of the plan.
		/// </summary>
		public PeroidicalParameter Period
		{
			get { return m_period; }
			internal set { m_period = value; }
		}

		public ParameterValues Parameters
		{
			get { return m_parameters; }
		}

		public int ApplicationID
		{
			get { return m_iApplicationID; }
		}

		/// <summary>
		/// Run by the scheduler (nightly) rather than for a report job.
		/// </summary>
		public bool IsBatch { get; set; }

		/// <summary>
		/// The days the run processes.
		/// </summary>
		public ExecutionPlan Plan { get; internal set; }

		public StatisticsCollector Statistics
		{
			get
			{
				if (m_statistics == null)
					m_statistics = new StatisticsCollector();
				return m_statistics;
			}
		}

		public ReportDataProviderVariables Variables
		{
			get { return m_variables; }
		}

		/// <summary>
		/// The application's time zone.
		/// </summary>
		public TimeZone TimeZone
		{
			get
			{
				if (m_timeZone == null)
					m_timeZone = new Privitix.Localization.TimeZoneManager().GetApplicationResource(m_iApplicationID);
				return m_timeZone;
			}
		}

		/// <summary>
		/// Distance from the previous message to the current one.
		/// </summary>
		public ExposedDistanceColumn Distance { get; set; }

		public bool FirstInDay { get; set; }
		public bool LastInDay { get; set; }
		public bool FirstValidInDay { get; set; }
		public bool LastValidInDay { get; set; }

		/// <summary>
		/// Where processed rows go; null for the data store itself (a preview sets its own).
		/// </summary>
		public ReportDataStoreWriter DataStoreWriter { get; set; }
	}
}
