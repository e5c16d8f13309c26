/*
 * Reads a JSON object that holds a "period" member and turns it into a report period parameter,
 * exposed through ReportParameter. Import walks the tokens with a Jayrock reader and collects
 * kind, startIsoTs, endIsoTs and offset from inside "period", matching member names in any letter
 * case. After reading, it maps the kind onto a daily, monthly, weekly or custom parameter. Only
 * the custom kind uses the dates, and it first converts them through the current session's time
 * zone.
 */
using System;
using System.Web;
using Privitix.Directory;
using Privitix.Directory.Security;
using WelmeRel.Reporting.v3;
using WelmeRel.Reporting.v3.Rendering;
using WelmeRel.Reporting.v3.Job;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using Privitix.Serialization;
using Jayrock.Json.Conversion;
using Jayrock.Json;
using NLog;
using Privitix.DAO;

namespace WelmeRel.Reporting.Web.v3.Rendering
{
	[Serialize]
	public class QueryStringReportPeriodParameter : IJsonImportable
	{
		/// <summary>
		/// Stays null when kind is missing, is not an exact enum member name, or names a kind other
		/// than the four handled below.
		/// </summary>
		private WelmeRel.Online.Reporting.ReportParameter m_reportParameter = null;

		public WelmeRel.Online.Reporting.ReportParameter ReportParameter 
		{
			get {return m_reportParameter;}
		}

		public void Import(ImportContext context, JsonReader reader)
		{
			string kind = null;
			string offset = null;
			DateTime start = DateTime.MinValue;
			DateTime end = DateTime.MinValue;
		
			// The depth of this value; the period's own closing token lies one level deeper.
			int iNumObjectsToRead = reader.Depth;
			while ( reader.TokenClass != JsonTokenClass.EndObject )
			{
				reader.Read();
				// Member names are lower-cased before comparing, so "Period" and "PERIOD" both
				// match.
				if (reader.TokenClass == JsonTokenClass.Member && reader.Text.ToLower() == "period")
				{
					while ( reader.TokenClass != JsonTokenClass.EndObject )
					{
						if (reader.TokenClass == JsonTokenClass.Member && reader.Text.ToLower() == "kind")
						{
							// The first Read moves onto the value and the second moves past it, so
							// the loop tests the next member.
							reader.Read();
							kind = reader.Text;
							reader.Read();
						}
						else if (reader.TokenClass == JsonTokenClass.Member && reader.Text.ToLower() == "startisots")
						{
							reader.Read();
							object s = Json.ConvertObj(reader, typeof(DateTime));
							// A null conversion leaves start at DateTime.MinValue.
							if (s != null)
							{
								start = (DateTime)s;
							}
						}
						else if (reader.TokenClass == JsonTokenClass.Member && reader.Text.ToLower() == "endisots")
						{
							reader.Read();
							object e = Json.ConvertObj(reader, typeof(DateTime));
							if (e != null)
							{
								end = (DateTime)e;
							}
						}
						else if (reader.TokenClass == JsonTokenClass.Member && reader.Text.ToLower() == "offset")
						{
							reader.Read();
							offset = reader.Text;
							reader.Read();
						}
						else
						{
							// Tokens not matched above are stepped over one at a time.
							reader.Read();
						}
					}		
					// The inner loop stops on the period's closing token; stepping past it keeps
					// the outer loop from ending on that token instead of on the enclosing
					// object's close.
					if (reader.Depth > iNumObjectsToRead)
						reader.Read();
				}
			}
			// Moves past the enclosing object's closing token, so the reader is left on the token
			// after this value.
			reader.Read();

			// Enum.IsDefined compares a string case-sensitively: "Daily" passes, but "daily"
			// leaves ReportParameter null.
			if (kind != null && Enum.IsDefined(typeof(PeriodReportSqlParameter.PeriodKind), kind))
			{
				PeriodReportSqlParameter.PeriodKind periodKind = (PeriodReportSqlParameter.PeriodKind)Enum.Parse(typeof(PeriodReportSqlParameter.PeriodKind), kind);
				if (periodKind == PeriodReportSqlParameter.PeriodKind.Daily)
				{
					m_reportParameter = new WelmeRel.Online.Reporting.DailyReportParameter();
				}
				else if (periodKind == PeriodReportSqlParameter.PeriodKind.Monthly)
				{
					m_reportParameter = new WelmeRel.Online.Reporting.MonthlyReportParameter();
				}
				else if (periodKind == PeriodReportSqlParameter.PeriodKind.Weekly)
				{
					m_reportParameter = new WelmeRel.Online.Reporting.WeeklyReportParameter();
				}
				else if (periodKind == PeriodReportSqlParameter.PeriodKind.Custom)
				{
					// Custom periods get both bounds converted through the session locale's time
					// zone, and the same zone is passed to the parameter.
					DateTime startLocal = Session.CurrentSession.Locale.TimeZone.ToLocalTime(start);
					DateTime endLocal = Session.CurrentSession.Locale.TimeZone.ToLocalTime(end);

					m_reportParameter = new WelmeRel.Reporting.v3.CustomPeriodParameter2(startLocal, endLocal, Session.CurrentSession.Locale.TimeZone);
				}
			}
		}
	}
}
