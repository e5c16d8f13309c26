using System;
using System.Data;
using Privitix.DAO;
using NLog;

namespace WelmeRel.Reporting.v3.DAO
{
    /// <summary>
    /// The table name is passed to the base class, and subclasses add no behaviour of their own.
    /// </summary>
    public abstract class ReportDataProviderLogWriterDAOSQL : DAOBase
    {
        protected static readonly String TABLE = "reportv3_data_provider_log";

        public ReportDataProviderLogWriterDAOSQL()
            : base(TABLE)
        {
        }


        /// <summary>
        /// Writes a record to data_provider_log at start. Please, make sure you call
        /// WriteEnd() later on.
        /// </summary>
        /// <param name="iApplicationID">Relates to the reports_data table's ID.</param>
        /// <param name="iProviderID">Relates to the reports_data_provider's ID.</param>
        /// <param name="dtPeriodStart">Start time of reporting period.</param>
        /// <param name="dtPeriodEnd">End time of reporting period.</param>
        /// <param name="dtTimeStampBegin">Time when execution has started.</param>
        /// <param name="bDirty">Simple boolean to specify whether this log is dirty.</param>
        public int WriteBegin(int iApplicationID, int iProviderID, DateTime dtPeriodStart,
            DateTime dtPeriodEnd, DateTime dtTimeStampBegin, bool bDirty)
        {
            // DateTime.MinValue (year 1) is below the SQL Server datetime floor of 1753-01-01, so
            // an unset period start is replaced by that floor, marked as UTC, before it is stored.
            if (dtPeriodStart == DateTime.MinValue)
                dtPeriodStart = new DateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value.Ticks, DateTimeKind.Utc);

            // The same substitution for an unset period end keeps the row within the datetime
            // range.
            if (dtPeriodEnd == DateTime.MinValue)
                dtPeriodEnd = new DateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value.Ticks, DateTimeKind.Utc);

            DataRow r = DataSet.Tables[TABLE].NewRow();

            SetInteger(r, "application_id", iApplicationID);
            SetInteger(r, "report_data_provider_id", iProviderID);
            SetUtcDateTime(r, "period_start", dtPeriodStart);
            SetUtcDateTime(r, "period_end", dtPeriodEnd);
            // The execution start is split into a timestamp column and a separate milliseconds
            // column.
            SetUtcDateTimeWithMilliseconds(r, "exec_start", "exec_start_ms", dtTimeStampBegin);
            SetBool(r, "dirty", bDirty);

            DataSet.Tables[TABLE].Rows.Add(r);
            // The id is read back after Update(), so the new row must be saved before the id is
            // taken from it.
            Update();

            return GetInteger("report_data_provider_log_id", r);
        }

        /// <summary>
        /// Writes a record to data_provider_log at end.
        /// </summary>
        /// <param name="iLogID">ID of the log.</param>
        /// <param name="dtTimeStampEnd">Timestamp when ended. </param>
        /// <param name="strMessage">Status message.</param>
        /// <param name="bDirty">Simple boolean to specify whether this log is dirty.</param>
        public void WriteEnd(int iLogID, DateTime dtTimeStampEnd, String strMessage, bool bDirty)
        {
            DataRow r = GetLogRow(iLogID);
            if (r != null)
            {
                SetUtcDateTimeWithMilliseconds(r, "exec_end", "exec_end_ms", dtTimeStampEnd);
                SetString(r, "message", strMessage);
                SetBool(r, "dirty", bDirty);
                this.Update();
            }
            else
                throw new InvalidOperationException("Cannot call ReportDataProviderLog.WriteEnd() before ReportDataProviderLog.WriteStart()");
        }

        private DataRow GetLogRow(int iLogID)
        {
            // The row is looked for first among rows already in the DataSet, such as one added by
            // WriteBegin on this same instance.
            DataRow r = FindRow(TABLE, delegate(DataRow dr) { return GetInteger("report_data_provider_log_id", dr) == iLogID; });

            if (r == null)
            {
                // If the row is not held locally, only the row with this id is loaded from the
                // database; when none is found, null is returned.
                Fill("SELECT * FROM " + TABLE + " WHERE report_data_provider_log_id = " + iLogID);
                r = DataSet.Tables[TABLE].Rows.Count > 0 ? DataSet.Tables[TABLE].Rows[0] : null;
            }

            return r;
        }
    }

    public class ReportDataProviderLogWriterDAOMySQL : ReportDataProviderLogWriterDAOSQL
    {
        public ReportDataProviderLogWriterDAOMySQL() : base() { }
    }

    public class ReportDataProviderLogWriterDAOMSSQL : ReportDataProviderLogWriterDAOSQL
    {
        public ReportDataProviderLogWriterDAOMSSQL() : base() { }
    }
}
