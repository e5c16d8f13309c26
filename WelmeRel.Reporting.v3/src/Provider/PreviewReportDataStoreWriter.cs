/*
 * Replaces the update operation and the three clear overloads of ReportDataStoreWriter with empty
 * bodies.
 */
using WelmeRel.Reporting.v3.Provider;

namespace WelmeRel.Reporting.v3.Provider
{
	public class PreviewReportDataStoreWriter : ReportDataStoreWriter
	{
		public override void Update()
		{ }

		/// <summary>
		/// Each overload returns without reading its arguments or changing any stored data.
		/// </summary>
		public override void Clear(int iReportDataProviderID, int iApplicationID, System.DateTime dtFrom, System.DateTime dtTo)
		{
		}
		
		public override void Clear(int iReportDataProviderID, int iApplicationID, System.DateTime dtFrom, System.DateTime dtTo, System.Collections.Generic.Dictionary<string, object> diDataKeys)
		{		
		}

		public override void Clear(int iReportDataProviderID, System.DateTime dtFrom, System.DateTime dtTo)
		{
		}
	}
}
