using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Reflection;
using WelmeRel.Online.Reporting;
using TimeZone = Privitix.Localization.TimeZone;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// The report period. Named "Period"; the query reads it as [PeriodStart] and [PeriodEnd].
	/// </summary>
	[Loadable(Installable = true, Description = "Report period parameter")]
	public class PeriodReportSqlParameter : ReportSqlParameter
	{
		/// <summary>
		/// The kinds of period a user can pick.
		/// </summary>
		public enum PeriodKind
		{
			Custom,
			Daily,
			Weekly,
			Monthly
		}

		public const string PARAMETER_NAME = "Period";

		public PeriodReportSqlParameter()
			: base(PARAMETER_NAME, false, typeof(PeroidicalParameter))
		{
		}

		public override string VirtualASCXFilePath
		{
			get { return "~/Reporting/Controls/PeriodParameterInstanceControl.ascx"; }
		}

		public override void Load(LoadableType loadableType)
		{
			base.Load(loadableType);
			if (string.IsNullOrEmpty(Name))
			{
				// Older rows have no name; the period is always "Period".
				Name = PARAMETER_NAME;
			}
		}

		/// <summary>
		/// The period kinds, the value being the kind's name.
		/// </summary>
		public override IEnumerable<GenericParameterValue> GetValues(ParameterValues dependencyValues, string strScopeID)
		{
			yield return new GenericParameterValue("Daily", PeriodKind.Daily.ToString());
			yield return new GenericParameterValue("Weekly", PeriodKind.Weekly.ToString());
			yield return new GenericParameterValue("Monthly", PeriodKind.Monthly.ToString());
			yield return new GenericParameterValue("Custom", PeriodKind.Custom.ToString());
		}

		/// <summary>
		/// Builds the period from { kind, offset } or { kind, offset, start, end } (Custom; start and
		/// end as local ticks or text, in the session's time zone). A periodical parameter is
		/// returned as it is.
		/// </summary>
		public override ReportParameter ToStorableParameter(object value)
		{
			if (value is ReportParameter)
				return (ReportParameter)value;

			object[] arr = value as object[];
			if (arr == null || arr.Length < 2)
				throw new ArgumentException("A period value is { kind, offset } or { kind, offset, start, end }", "value");

			PeriodKind kind = arr[0] is PeriodKind ? (PeriodKind)arr[0]
				: (PeriodKind)Enum.Parse(typeof(PeriodKind), Convert.ToString(arr[0], CultureInfo.InvariantCulture), true);
			TimeZone tz = SessionTimeZone();

			if (kind == PeriodKind.Custom)
			{
				DateTime dtStart;
				DateTime dtEnd;
				if (arr.Length >= 4)
				{
					dtStart = ToLocal(arr[2]);
					dtEnd = ToLocal(arr[3]);
				}
				else
				{
					dtStart = ToLocal(arr[arr.Length - 2]);
					dtEnd = ToLocal(arr[arr.Length - 1]);
				}
				return new CustomPeriodParameter2(dtStart, dtEnd, tz);
			}

			int iOffset = Convert.ToInt32(arr[1], CultureInfo.InvariantCulture);
			PeroidicalParameter period;
			switch (kind)
			{
				case PeriodKind.Daily:
					period = new DailyReportParameter();
					break;
				case PeriodKind.Weekly:
					period = new WeeklyReportParameter();
					break;
				default:
					period = new MonthlyReportParameter();
					break;
			}
			return period.ShiftTimeZone(tz).AddPeriod(iOffset);
		}

		private static DateTime ToLocal(object o)
		{
			if (o is DateTime)
				return (DateTime)o;
			if (o is long)
				return new DateTime((long)o);
			string s = Convert.ToString(o, CultureInfo.InvariantCulture);
			long lTicks;
			if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out lTicks))
				return new DateTime(lTicks);
			return DateTime.Parse(s, CultureInfo.InvariantCulture);
		}

		private static TimeZone SessionTimeZone()
		{
			Privitix.Directory.Session session;
			if (Privitix.Directory.Session.TryGetCurrentSession(out session) && session != null)
				return session.Locale.TimeZone;
			return new TimeZone();
		}
	}
}
