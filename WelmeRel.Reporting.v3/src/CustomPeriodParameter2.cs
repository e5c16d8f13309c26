using System;
using System.Xml.Serialization;
using Privitix.Localization;
using Privitix.Serialization;
using WelmeRel.Online.Reporting;
using TimeZone = Privitix.Localization.TimeZone;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// A custom period given in local time of a time zone. Unlike CustomPeriodParameter it keeps
	/// the time zone (by name) when stored, so PeriodStart/PeriodEnd come back in UTC the same way
	/// after a report is loaded again.
	/// </summary>
	[XmlRoot]
	[Serialize]
	public class CustomPeriodParameter2 : CustomPeriodParameter
	{
		private string m_strTimeZoneName;
		[NonSerialized]
		private TimeZone m_timeZone;

		/// <summary>
		/// Today (local in the session's time zone, or UTC without a session), as a whole day.
		/// </summary>
		public CustomPeriodParameter2()
			: this(DefaultZone().ToLocalTime(DateTime.UtcNow).Date, DefaultZone().ToLocalTime(DateTime.UtcNow).Date.AddDays(1), DefaultZone())
		{
		}

		/// <param name="dtLocalStart">Start, local time of timeZone.</param>
		/// <param name="dtLocalEnd">End, local time of timeZone.</param>
		/// <param name="timeZone">The time zone of both times.</param>
		public CustomPeriodParameter2(DateTime dtLocalStart, DateTime dtLocalEnd, TimeZone timeZone)
			: this(dtLocalStart, dtLocalEnd, 0, timeZone)
		{
		}

		private CustomPeriodParameter2(DateTime dtLocalStart, DateTime dtLocalEnd, int iPeriodOffset, TimeZone timeZone)
			: base(dtLocalStart, dtLocalEnd, new TimeSpan(0, 0, 0, 0), new TimeSpan(0, 23, 59, 59, 999), DaysInWeek.All, iPeriodOffset, timeZone ?? new TimeZone())
		{
			m_timeZone = timeZone ?? new TimeZone();
			m_strTimeZoneName = m_timeZone.Name;
		}

		/// <summary>
		/// Name of the time zone (e.g. "Europe/Oslo"), stored with the parameter.
		/// </summary>
		[XmlElement]
		public string TimeZoneName
		{
			get { return m_strTimeZoneName; }
			set
			{
				m_strTimeZoneName = value;
				m_timeZone = null;
			}
		}

		protected override TimeZone TimeZone
		{
			get
			{
				if (m_timeZone == null)
				{
					TimeZone tz = null;
					if (!string.IsNullOrEmpty(m_strTimeZoneName))
					{
						try
						{
							tz = new TimeZoneManager().GetResource(m_strTimeZoneName);
						}
						catch (Exception)
						{
						}
					}
					m_timeZone = tz ?? new TimeZone();
				}
				return m_timeZone;
			}
		}

		public override PeroidicalParameter ShiftTimeZone(TimeZone timeZone)
		{
			return new CustomPeriodParameter2(m_dtStart, m_dtEnd, PeriodOffset, timeZone);
		}

		public override PeroidicalParameter AddPeriod(int iOffset)
		{
			return new CustomPeriodParameter2(m_dtStart, m_dtEnd, iOffset, TimeZone);
		}

		private static TimeZone DefaultZone()
		{
			Privitix.Directory.Session session;
			if (Privitix.Directory.Session.TryGetCurrentSession(out session) && session != null)
				return session.Locale.TimeZone;
			return new TimeZone();
		}
	}
}
