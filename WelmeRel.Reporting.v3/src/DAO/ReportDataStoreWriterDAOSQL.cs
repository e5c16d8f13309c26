using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Privitix.DAO;
using WelmeRel.Reporting.v3.Provider;

namespace WelmeRel.Reporting.v3.DAO
{
    /// <summary>
    /// SQL of the report data store: rows of reportv3_data_store (with their slots in
    /// reportv3_data_store_ext01 when a provider uses those) and their removal by period.
    /// </summary>
    public abstract class ReportDataStoreWriterDAOSQL : DAOBase
    {
        protected ReportDataStoreWriterDAOSQL()
            : base(ReportDataStoreSchema.TABLE)
        {
        }

        /// <summary>
        /// SQL giving the ID of the row just inserted on this connection.
        /// </summary>
        protected abstract string LastInsertIDSql { get; }

        /// <summary>
        /// Stores a row and returns its ID.
        /// </summary>
        public long Insert(ReportDataStoreWriter.Record record)
        {
            // Columns and values are kept index for index. m_InsertSql writes one placeholder per
            // column, so every column added below must come with exactly one value.
            List<string> lstColumns = new List<string>(new string[] { "report_data_provider_id", "application_id", "data_time_stamp_start", "data_time_stamp_end", "true_break",
                "start_lat", "start_lon", "start_alt", "stop_lat", "stop_lon", "stop_alt" });
            // TrueBreak is stored as 1 or 0. A null position gives null for all three of its
            // coordinates.
            List<object> lstValues = new List<object>(new object[] { record.ProviderID, record.ApplicationID, record.Start, record.End, record.TrueBreak ? 1 : 0,
                m_Lat(record.StartPosition), m_Lon(record.StartPosition), m_Alt(record.StartPosition),
                m_Lat(record.EndPosition), m_Lon(record.EndPosition), m_Alt(record.EndPosition) });
            List<string> lstExtColumns = new List<string>();
            List<object> lstExtValues = new List<object>();

            foreach (KeyValuePair<DbColumn, object> slot in record.Values)
            {
                if (DbColumn.IsEmpty(slot.Key))
                    continue;
                // Slots in the ext table go into a second row keyed by the new ID; all other slots
                // become extra columns of the main row.
                if (slot.Key.SourceTable == ReportDataStoreSchema.EXT_TABLE)
                {
                    lstExtColumns.Add(slot.Key.ColumnName);
                    lstExtValues.Add(m_DbValue(slot.Value));
                }
                else
                {
                    lstColumns.Add(slot.Key.ColumnName);
                    lstValues.Add(m_DbValue(slot.Value));
                }
            }

            long lID;
            // The insert and the ID query both run between resolving and releasing the connection.
            // The ID query reports the row just inserted on this connection, so it has to follow
            // the insert directly.
            DAOConnector conn = DAOFactory.ResolveConnection();
            try
            {
                ExecuteNonQuery(m_InsertSql(ReportDataStoreSchema.TABLE, lstColumns), lstValues.ToArray());
                lID = Convert.ToInt64(ExecuteScalar(LastInsertIDSql), CultureInfo.InvariantCulture);
            }
            finally
            {
                // The connection is released even when the insert or the ID query throws.
                DAOFactory.ReleaseConnection(conn);
            }

            // The ext row needs the new ID, so it can only be written after the main insert.
            // report_data_store_id is put first in both lists to keep columns and values paired.
            if (lstExtColumns.Count > 0)
            {
                lstExtColumns.Insert(0, "report_data_store_id");
                lstExtValues.Insert(0, lID);
                ExecuteNonQuery(m_InsertSql(ReportDataStoreSchema.EXT_TABLE, lstExtColumns), lstExtValues.ToArray());
            }
            return lID;
        }

        public void Delete(long lID)
        {
            // The ext row is removed before the main row it is keyed by.
            ExecuteNonQuery("DELETE FROM " + ReportDataStoreSchema.EXT_TABLE + " WHERE report_data_store_id = ?", lID);
            ExecuteNonQuery("DELETE FROM " + ReportDataStoreSchema.TABLE + " WHERE report_data_store_id = ?", lID);
        }

        /// <summary>
        /// Removes the rows of a provider (in one application, or all with 0) that start in
        /// [from, to), limited to rows whose slots hold the given key values.
        /// </summary>
        public void Clear(int iProviderID, int iApplicationID, DateTime dtFrom, DateTime dtTo, Dictionary<string, object> diDataKeys)
        {
            // The range is half-open on the start time, so a row starting exactly at dtTo is kept.
            StringBuilder sbWhere = new StringBuilder("report_data_provider_id = ? AND data_time_stamp_start >= ? AND data_time_stamp_start < ?");
            List<object> lstValues = new List<object>(new object[] { iProviderID, dtFrom, dtTo });
            // An application ID of 0 or below leaves out this filter, so rows of every application
            // are removed.
            if (iApplicationID > 0)
            {
                sbWhere.Append(" AND application_id = ?");
                lstValues.Add(iApplicationID);
            }
            if (diDataKeys != null)
            {
                foreach (KeyValuePair<string, object> key in diDataKeys)
                {
                    // A key that is not a known slot name is skipped instead of going into the SQL
                    // text, and so it does not narrow the delete.
                    if (!m_IsSlot(key.Key))
                        continue;
                    sbWhere.Append(" AND ").Append(key.Key).Append(" = ?");
                    lstValues.Add(m_DbValue(key.Value));
                }
            }

            string strWhere = sbWhere.ToString();
            // Ext rows are removed first, selected by the same WHERE while their main rows still
            // exist. One values array serves both statements because both carry the same
            // placeholders.
            ExecuteNonQuery("DELETE FROM " + ReportDataStoreSchema.EXT_TABLE + " WHERE report_data_store_id IN (SELECT report_data_store_id FROM " + ReportDataStoreSchema.TABLE + " WHERE " + strWhere + ")", lstValues.ToArray());
            ExecuteNonQuery("DELETE FROM " + ReportDataStoreSchema.TABLE + " WHERE " + strWhere, lstValues.ToArray());
        }

        /// <summary>
        /// Removes at most iMaxRows rows that ended before the date; returns how many were removed.
        /// </summary>
        public int RemoveBefore(int iApplicationID, int iProviderID, DateTime dtBefore, int iMaxRows)
        {
            List<long> lstIDs = new List<long>();
            foreach (Dictionary<string, object> row in new ParameterizedReaderDAO().Rows(
                "SELECT report_data_store_id FROM " + ReportDataStoreSchema.TABLE + " WHERE application_id = ? AND report_data_provider_id = ? AND data_time_stamp_end < ? ORDER BY report_data_store_id",
                iApplicationID, iProviderID, dtBefore))
            {
                lstIDs.Add(Convert.ToInt64(row["report_data_store_id"], CultureInfo.InvariantCulture));
                // The count is checked only after an ID is added. With iMaxRows 0 or below, one
                // row is still removed whenever any row matches.
                if (lstIDs.Count >= iMaxRows)
                    break;
            }
            // Each row goes through Delete, so its ext row is removed with it.
            foreach (long lID in lstIDs)
                Delete(lID);
            return lstIDs.Count;
        }

        public void UpdateSlot(long lID, DbColumn slot, string strValue)
        {
            // A column that is not a known slot is ignored without error.
            if (!m_IsSlot(slot.ColumnName))
                return;
            if (slot.SourceTable == ReportDataStoreSchema.EXT_TABLE)
            {
                // Insert writes an ext row only when a record has ext values, so the row may not
                // exist yet. An update that touches no row is therefore followed by an insert.
                int iRows = ExecuteNonQuery("UPDATE " + ReportDataStoreSchema.EXT_TABLE + " SET " + slot.ColumnName + " = ? WHERE report_data_store_id = ?", strValue, lID);
                if (iRows == 0)
                    ExecuteNonQuery("INSERT INTO " + ReportDataStoreSchema.EXT_TABLE + " (report_data_store_id, " + slot.ColumnName + ") VALUES (?, ?)", lID, strValue);
            }
            else
            {
                // If there is no main row for lID, nothing changes.
                ExecuteNonQuery("UPDATE " + ReportDataStoreSchema.TABLE + " SET " + slot.ColumnName + " = ? WHERE report_data_store_id = ?", strValue, lID);
            }
        }

        public List<ReportDataStoreBag> GetPositions(int iApplicationID, int iProviderID, DateTime dtFrom, DateTime dtTo,
            KeyValuePair<string, List<int>> eventRuleKey, KeyValuePair<string, int> userKey)
        {
            StringBuilder sbSQL = new StringBuilder("SELECT report_data_store_id, start_lat, start_lon, start_alt, stop_lat, stop_lon, stop_alt FROM " + ReportDataStoreSchema.TABLE +
                " WHERE application_id = ? AND report_data_provider_id = ? AND data_time_stamp_start >= ? AND data_time_stamp_start < ?");
            List<object> lstValues = new List<object>(new object[] { iApplicationID, iProviderID, dtFrom, dtTo });
            // The filter is added only for a known slot with at least one value; an empty list
            // leaves it out rather than writing IN ().
            if (eventRuleKey.Key != null && m_IsSlot(eventRuleKey.Key) && eventRuleKey.Value != null && eventRuleKey.Value.Count > 0)
            {
                sbSQL.Append(" AND ").Append(eventRuleKey.Key).Append(" IN (");
                for (int i = 0; i < eventRuleKey.Value.Count; i++)
                {
                    sbSQL.Append(i == 0 ? "?" : ", ?");
                    lstValues.Add(eventRuleKey.Value[i]);
                }
                sbSQL.Append(")");
            }
            if (userKey.Key != null && m_IsSlot(userKey.Key))
            {
                sbSQL.Append(" AND ").Append(userKey.Key).Append(" = ?");
                lstValues.Add(userKey.Value);
            }

            List<ReportDataStoreBag> lstBags = new List<ReportDataStoreBag>();
            foreach (Dictionary<string, object> row in new ParameterizedReaderDAO().Rows(sbSQL.ToString(), lstValues.ToArray()))
            {
                long lID = Convert.ToInt64(row["report_data_store_id"], CultureInfo.InvariantCulture);
                lstBags.Add(new ReportDataStoreBag() { ReportDataStoreID = lID, Column = "Start", Latitude = m_Double(row["start_lat"]), Longitude = m_Double(row["start_lon"]), Altitude = m_Double(row["start_alt"]) });
                lstBags.Add(new ReportDataStoreBag() { ReportDataStoreID = lID, Column = "Stop", Latitude = m_Double(row["stop_lat"]), Longitude = m_Double(row["stop_lon"]), Altitude = m_Double(row["stop_alt"]) });
            }
            return lstBags;
        }

        /// <summary>
        /// One ? per column, e.g. columns a, b, c give INSERT INTO t (a, b, c) VALUES (?, ?, ?).
        /// </summary>
        private static string m_InsertSql(string strTable, List<string> lstColumns)
        {
            StringBuilder sb = new StringBuilder("INSERT INTO ").Append(strTable).Append(" (");
            sb.Append(string.Join(", ", lstColumns.ToArray())).Append(") VALUES (");
            for (int i = 0; i < lstColumns.Count; i++)
                sb.Append(i == 0 ? "?" : ", ?");
            return sb.Append(")").ToString();
        }

        /// <summary>
        /// Only known slot names go into SQL text.
        /// </summary>
        private static bool m_IsSlot(string strColumn)
        {
            foreach (DbColumn column in ReportDataStoreSchema.Columns)
            {
                if (column.ColumnName == strColumn)
                    return true;
            }
            return false;
        }

        private static object m_DbValue(object value)
        {
            // A TimeSpan is stored as total seconds, e.g. 1 min 30 s gives 90. A bool is stored as
            // 1 or 0, and a string is cut to its first 255 characters.
            if (value is TimeSpan)
                return ((TimeSpan)value).TotalSeconds;
            if (value is bool)
                return (bool)value ? 1 : 0;
            if (value is string && ((string)value).Length > 255)
                return ((string)value).Substring(0, 255);
            return value;
        }

        private static object m_Lat(Privitix.Geo.Position pos) { return pos == null ? (object)null : pos.Latitude; }
        private static object m_Lon(Privitix.Geo.Position pos) { return pos == null ? (object)null : pos.Longitude; }
        private static object m_Alt(Privitix.Geo.Position pos) { return pos == null ? (object)null : pos.Altitude; }

        private static double m_Double(object o)
        {
            return o == null ? 0 : Convert.ToDouble(o, CultureInfo.InvariantCulture);
        }
    }

    public class ReportDataStoreWriterDAOMySQL : ReportDataStoreWriterDAOSQL
    {
        protected override string LastInsertIDSql
        {
            get { return "SELECT LAST_INSERT_ID()"; }
        }
    }

    public class ReportDataStoreWriterDAOMSSQL : ReportDataStoreWriterDAOSQL
    {
        protected override string LastInsertIDSql
        {
            get { return "SELECT SCOPE_IDENTITY()"; }
        }
    }
}
