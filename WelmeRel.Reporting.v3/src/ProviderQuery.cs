/*
 * Narrows the SQL text of a provider query with values from a ParameterValues set. ApplyKeys takes
 * the query text, parses its select list and, when the column aliased 'UserID' or 'EventRuleID'
 * comes from int_01 or int_02, adds an IN filter built from the user or event-rule IDs in the
 * parameters. It then may add a true_break filter and a period filter. Each filter is inserted
 * just before the first "AND application_id =" after "FROM reportv3_data_store"; if either marker
 * is missing, the text is returned as it came.
 */
using System;
using System.Collections;
using Privitix.Reflection;
using WelmeRel.Online.Reporting;
using Privitix.Configuration;
using WelmeRel.Reporting.v3.Provider;
using Privitix.DAO;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace WelmeRel.Reporting.v3
{
	[Loadable(Installable = true)]
	public sealed class ProviderQuery : SystemQuery
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:ProviderQuery"/> class.
		/// </summary>
		public ProviderQuery() : base()
		{

		}

		public ProviderQuery(int iID, string strName, Query.QueryTexts queryText, bool bInternal, IEnumerable<ReportSqlParameter> param)
			: base(iID, strName, queryText, param, bInternal)
		{
		}

		public string ApplyKeys(ParameterValues parameters)
		{

			string strSQL = QueryText.GetText();
			QuerySqlParser.SelectList lstSelectList = QuerySqlParser.ParseSelectList(this);
			// Apply UsersKeys, if they exists in select list and in users parameters.
			QuerySqlParser.SelectList.SelectField fieldUserID = lstSelectList.Fields.Find(delegate(QuerySqlParser.SelectList.SelectField field) { return field.FieldAlias == "'UserID'"; });
			// The aliases are matched with their quotes included, so a column aliased UserID
			// without quotes gets no filter.
			if (fieldUserID != null && m_isIndexed(fieldUserID.SourceFiledName))
			{
				strSQL = m_PatchKeyColumn(strSQL, fieldUserID.SourceFiledName, WelmeRel.Reporting.v3.Provider.ReportDataProvider.StateKey.User, parameters);
			}

			// Apply EventRulesKeys, if they exists in select list and in users parameters.
			QuerySqlParser.SelectList.SelectField fieldEventRuleID = lstSelectList.Fields.Find(delegate(QuerySqlParser.SelectList.SelectField field) { return field.FieldAlias == "'EventRuleID'"; });
			if (fieldEventRuleID != null && m_isIndexed(fieldEventRuleID.SourceFiledName))
			{
				strSQL = m_PatchKeyColumn(strSQL, fieldEventRuleID.SourceFiledName, WelmeRel.Reporting.v3.Provider.ReportDataProvider.StateKey.EventRule, parameters);
			}

			// Apply False Break
			try
			{
				// Any exception here is swallowed and leaves the SQL without this filter. This
				// covers a FalseBreak that is not a GenericReportParameter (the cast gives null)
				// or a value Convert.ToBoolean rejects.
				if (parameters.ContainsParameter("FalseBreak"))
				{
					strSQL = m_SetFalseBreak(strSQL, Convert.ToBoolean((parameters["FalseBreak"] as GenericReportParameter).Value));	
				}
			}
			catch{ }

			// Apply Match Period
			try
			{
				if (parameters.ContainsParameter("PeriodSettings"))
				{
					strSQL = m_SetPeriod(strSQL, Convert.ToString((parameters["PeriodSettings"] as GenericReportParameter).Value));
				}
			}
			catch { }

			return strSQL;
		}

		private static bool m_isIndexed(string field)
		{
            // Only these two source columns take key filters; any other column leaves the query
            // unfiltered for that key.
            return field == "int_01" || field == "int_02";
		}

		static string m_PatchKeyColumn(string strSQL, string fieldName, WelmeRel.Reporting.v3.Provider.ReportDataProvider.StateKey key, ParameterValues parameters)
		{
			if (strSQL == null || fieldName == null || key == ReportDataProvider.StateKey.Undefined || parameters == null)
				return strSQL;

			int iPatch = 0;

			// Each filter is placed before the anchor, so filters added later end up between
			// earlier ones and the anchor.
			if ((iPatch = strSQL.IndexOf("FROM reportv3_data_store")) > -1)
			{
				int iIndex = 0;
				if ((iIndex = strSQL.IndexOf("AND application_id =", iPatch)) > -1)
				{
					if (key == ReportDataProvider.StateKey.User)
					{
						List<int> lstIDs = parameters.GetUsersInParameters();

						// This list is the one cached inside ParameterValues, so adding 0 also
						// changes what later GetUsersInParameters calls return. Example: a Tags
						// parameter whose tags hold no users gives an empty list, and the filter
						// becomes IN with 0.
						if (lstIDs.Count == 0 && parameters.ContainsEmptyTypedParameters())
						{
							// Reports that have environments but no users now result in empty data instead of restricted.
							lstIDs.Add(0);
						}

						if (lstIDs.Count > 0)
						{
							strSQL = strSQL.Insert(iIndex, " AND " + fieldName + " IN " + DAOBase.BuildWhereInSQLString(lstIDs) + " ");
						}
					}
					else if (key == ReportDataProvider.StateKey.EventRule)
					{
						List<int> lstIDs = parameters.GetEventRulesInParameters();
						// ContainsEmptyTypedParameters checks users and tags first, so empty user
						// parameters can also put the 0 filter on the event-rule column.
						if (lstIDs.Count == 0 && parameters.ContainsEmptyTypedParameters())
						{
							// Reports that have environments but no users now result in empty data instead of restricted.
							lstIDs.Add(0);
						}

						if (lstIDs.Count > 0)
						{
							strSQL = strSQL.Insert(iIndex, " AND " + fieldName + " IN " + DAOBase.BuildWhereInSQLString(lstIDs) + " ");
						}
					}
				}
			}


			return strSQL;
		}

		private string m_SetFalseBreak(string strSQL, bool bIncludeFalseBreaks)
		{
			// Only a false value adds the filter, keeping rows with true_break = 1.
			if (strSQL == null || bIncludeFalseBreaks)
				return strSQL;

			int iPatch = 0;

			if ((iPatch = strSQL.IndexOf("FROM reportv3_data_store")) > -1)
			{
				int iIndex = 0;
				if ((iIndex = strSQL.IndexOf("AND application_id =", iPatch)) > -1)
				{
					strSQL = strSQL.Insert(iIndex, " AND true_break = 1 ");
				}
			}

			return strSQL;
		}

		private string m_SetPeriod(string strSQL, string strPeriodSettings)
		{
			// Only the exact value "MatchEnd" adds the filter. The bracketed period placeholders
			// are left in the text as they are.
			if (strSQL == null || strPeriodSettings!="MatchEnd")
				return strSQL;

			int iPatch = 0;

			if ((iPatch = strSQL.IndexOf("FROM reportv3_data_store")) > -1)
			{
				int iIndex = 0;
				if ((iIndex = strSQL.IndexOf("AND application_id =", iPatch)) > -1)
				{
					strSQL = strSQL.Insert(iIndex, " AND data_time_stamp_end BETWEEN [PeriodStart] AND [PeriodEnd] ");
				}
			}

			return strSQL;
		}


	}
}
