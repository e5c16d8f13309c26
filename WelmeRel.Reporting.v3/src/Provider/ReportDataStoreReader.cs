using System;
using System.Collections.Generic;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3.Provider
{
	/// <summary>
	/// Reads the start and stop positions of stored report data rows.
	/// </summary>
	public class ReportDataStoreReader
	{
		/// <summary>
		/// Two bags (Start, Stop) per row of the provider in the application starting in the
		/// period, limited by the event rule slot (when its IDs are given) and the user slot.
		/// </summary>
		public IEnumerable<ReportDataStoreBag> GetRecords(int iApplicationID, int iProviderID, DateTime dtFrom, DateTime dtTo,
			KeyValuePair<string, List<int>> eventRuleKey, KeyValuePair<string, int> userKey)
		{
			return ReportingDAOFactory.GetDAOFactory().GetReportDataStoreWriterDAO().GetPositions(iApplicationID, iProviderID, dtFrom, dtTo, eventRuleKey, userKey);
		}
	}
}
