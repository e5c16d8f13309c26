using System;
using System.Globalization;
using Privitix.Reflection;
using WelmeRel.Online.Reporting;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// A parameter that takes a time of day; the query gets it as 'hh:mm:ss'.
	/// </summary>
	[Loadable(Installable = true, Description = "Report parameter that takes a time of day")]
	public class TimeSpanReportSqlParameter : ReportSqlParameter
	{
		public TimeSpanReportSqlParameter()
		{
		}

		public TimeSpanReportSqlParameter(string strName)
			: base(strName, false, typeof(TimeSpan))
		{
		}

		public override string VirtualASCXFilePath
		{
			get { return "~/Reporting/Controls/TimeSpanParameterInstanceControl.ascx"; }
		}

		public override ReportParameter ToStorableParameter(object value)
		{
			// An existing parameter is returned as it is. A DateTime keeps only its time of day.
			if (value is TimeSpanReportParameter)
				return (TimeSpanReportParameter)value;
			if (value is TimeSpan)
				return new TimeSpanReportParameter((TimeSpan)value);
			if (value is DateTime)
				return new TimeSpanReportParameter(((DateTime)value).TimeOfDay);
			TimeSpan ts;
			// For example, "08:30" gives 8 h 30 min.
			if (value != null && TimeSpan.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out ts))
				return new TimeSpanReportParameter(ts);
			// A null or unparsable value gives zero rather than an error.
			return new TimeSpanReportParameter(TimeSpan.Zero);
		}
	}
}
