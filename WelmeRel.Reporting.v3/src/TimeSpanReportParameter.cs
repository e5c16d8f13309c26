using System;
using System.Xml.Serialization;
using Privitix.Serialization;
using WelmeRel.Online.Reporting;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// A report's value of a time-of-day parameter (TimeSpanReportSqlParameter).
	/// </summary>
	[XmlRoot]
	[Serialize]
	public class TimeSpanReportParameter : ReportParameter
	{
		private long m_lTicks;

		public TimeSpanReportParameter()
		{
		}

		public TimeSpanReportParameter(TimeSpan timeOfDay)
		{
			m_lTicks = timeOfDay.Ticks;
		}

		/// <summary>
		/// The time of day as ticks (XmlSerializer does not write TimeSpan values).
		/// </summary>
		[XmlElement]
		public long Ticks
		{
			get { return m_lTicks; }
			set { m_lTicks = value; }
		}

		[XmlIgnore]
		[Serialize]
		public TimeSpan TimeOfDay
		{
			get { return new TimeSpan(m_lTicks); }
		}

		public override string ToString()
		{
			return TimeOfDay.ToString();
		}
	}
}
