using System;
using System.Collections.Generic;
using System.Data;
using Privitix.Configuration;
using Privitix.DAO;

namespace WelmeRel.Online.Reporting.DAO
{
    /// <summary>
    /// Lists saved reports for an application. The SQL is kept in a field and read back by
    /// GetSqlCommand, so a query method must set it before execution starts.
    /// </summary>
    public abstract class StoredReportReaderDAOSQL : DAOReaderBase
    {
        private String m_strSQL;

        public IEnumerable<StoredReportBag> GetByApplication(int iApplicationID)
        {
            m_strSQL = "SELECT * FROM report WHERE application_id = " + iApplicationID;
            // The result is lazy: the query runs only when the caller enumerates it.
            return ExecuteReportReader();
        }
        /// <summary>
        /// Retrieves all reports based on current SQL command.
        /// </summary>
        /// <returns>An enumeration of <see cref="StoredReportBag"/> requested.</returns>
        protected virtual IEnumerable<StoredReportBag> ExecuteReportReader()
        {
            IDataReader dataReader;
            foreach (Object obj in this.Execute())
            {
                dataReader = (IDataReader)obj;
                // The third StoredReportBag argument is always -1 here.
                yield return new StoredReportBag(GetInteger(dataReader, "report_id"), GetInteger(dataReader, "report_viewer_id"), -1, GetString(dataReader, "report_name"));
            }
        }
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
    public class StoredReportReaderDAOMSSQL : StoredReportReaderDAOSQL
    {
    }
    public class StoredReportReaderDAOMySQL : StoredReportReaderDAOSQL
    {
    }
}
