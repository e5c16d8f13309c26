using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
    /// <summary>
    /// Reads the processing log of the report data providers (reportv3_data_provider_log).
    /// </summary>
    public abstract class ReportDataProviderLogReaderDAOSQL
    {
        /// <summary>
        /// End of the newest run of the provider in the application that finished without error,
        /// or MinValue.
        /// </summary>
        public DateTime GetLastRunTimeStamp(int iProviderID, int iApplicationID)
        {
            object o = new ParameterizedReaderDAO().Scalar(
                "SELECT MAX(exec_end) FROM reportv3_data_provider_log WHERE report_data_provider_id = ? AND application_id = ? AND exec_end IS NOT NULL AND message = 'ok'",
                iProviderID, iApplicationID);
            return o is DateTime ? DateTime.SpecifyKind((DateTime)o, DateTimeKind.Utc) : DateTime.MinValue;
        }

        /// <summary>
        /// Start of the newest run that finished without error and covered the whole period, or
        /// MinValue when no run processed it.
        /// </summary>
        public DateTime GetPeriodRunTimeStamp(int iProviderID, int iApplicationID, DateTime dtFrom, DateTime dtTo)
        {
            object o = new ParameterizedReaderDAO().Scalar(
                "SELECT MAX(exec_start) FROM reportv3_data_provider_log WHERE report_data_provider_id = ? AND application_id = ? AND exec_end IS NOT NULL AND message = 'ok' AND period_start <= ? AND period_end >= ?",
                iProviderID, iApplicationID, dtFrom, dtTo);
            return o is DateTime ? DateTime.SpecifyKind((DateTime)o, DateTimeKind.Utc) : DateTime.MinValue;
        }

        /// <summary>
        /// The newest runs of a provider: (period start, period end, execution start, end, message).
        /// </summary>
        public List<Dictionary<string, object>> GetLog(int iProviderID, int iApplicationID, int iMaxRows)
        {
            List<Dictionary<string, object>> lstRows = new ParameterizedReaderDAO().Rows(
                "SELECT * FROM reportv3_data_provider_log WHERE report_data_provider_id = ? AND application_id = ? ORDER BY report_data_provider_log_id DESC",
                iProviderID, iApplicationID);
            if (lstRows.Count > iMaxRows)
                lstRows.RemoveRange(iMaxRows, lstRows.Count - iMaxRows);
            return lstRows;
        }
    }

    public class ReportDataProviderLogReaderDAOMySQL : ReportDataProviderLogReaderDAOSQL
    {
    }

    public class ReportDataProviderLogReaderDAOMSSQL : ReportDataProviderLogReaderDAOSQL
    {
    }
}
