/*
 * Totals the sent counts in the message_quota table for one application and message type from a
 * given time onward. GetSentCount stores the SQL text in m_strSQL, and the base reader gets it
 * back through GetSqlCommand when Execute runs.
 */
using System;
using System.Data;
using System.Data.Common;
using Privitix.DAO;
using Privitix.Nmea;

namespace WelmeRel.Online.MessageLimitations.DAO
{
    internal class QuotaHistoryReaderSQLDAO : DAOReaderBase
    {
        const string TABLE_NAME = "message_quota";

        internal int GetSentCount(int iAppID, string strMessageType, DateTime dtSince)
        {
            // dtSince is converted to UTC before it is formatted into the query. The message type
            // text is escaped before it is quoted.
            m_strSQL = @"SELECT SUM(sent_count) as totalCount FROM message_quota WHERE application_id = " + iAppID
                    + " AND message_type = '" + DAOBase.EscapeString(strMessageType) + "'"
                    + " AND timestamp >= " + DAOBase.BuildDateTimeString(dtSince.ToUniversalTime());

            // Only the first result row is read. If the query yields no row at all, the method
            // returns 0.
            foreach (IDataReader reader in Execute())
            {
                return GetInteger(reader, "totalCount");
            }
            return 0;
        }

        private string m_strSQL = null;
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
