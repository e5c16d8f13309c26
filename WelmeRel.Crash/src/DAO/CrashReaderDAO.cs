using System;
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;

namespace WelmeRel.Crash.DAO
{
    /// <summary>
    /// Reads crash records (crash) and their samples (crash_data_item).
    /// </summary>
    public class CrashReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Each query method sets this before Execute, and GetSqlCommand returns it, so an instance
        /// runs one query at a time.
        /// </summary>
        private string m_strSQL = null;

        /// <summary>
        /// Fills crash from the record of the user with this crash time; false when there is none.
        /// </summary>
        public bool LoadCrash(DateTime dtTimestamp, int iUserID, CrashWriter crash)
        {
            // Several records can share user and crash time. Ordered newest ID first, only the
            // first row fills crash; the rest are read and skipped.
            bool bFound = false;
            m_strSQL = "SELECT crash_id, user_id, crash_time_stamp, start_milis, end_milis, longitude, latitude, total_packets, last_packet, status " +
                "FROM crash WHERE user_id = ? AND crash_time_stamp = ? ORDER BY crash_id DESC";
            foreach (IDataReader reader in Execute(iUserID, dtTimestamp))
            {
                if (!bFound)
                {
                    crash.SetID(GetInteger("crash_id"));
                    crash.UserID = GetInteger("user_id");
                    crash.Timestamp = GetUtcDateTime("crash_time_stamp");
                    crash.StartMilis = GetInteger("start_milis");
                    crash.EndMilis = GetInteger("end_milis");
                    crash.Longitude = GetDouble("longitude");
                    crash.Latitude = GetDouble("latitude");
                    crash.TotalPackets = GetInteger("total_packets");
                    crash.LastPacket = GetInteger("last_packet");
                    crash.Status = (CrashStatus)GetInteger("status");
                    bFound = true;
                }
            }
            return bFound;
        }

        public IEnumerable<CrashDataItem> GetItems(int iCrashID)
        {
            // This is an iterator, so the SQL is set only when enumeration begins, not when
            // GetItems is called.
            m_strSQL = "SELECT item_index, x, y, z FROM crash_data_item WHERE crash_id = ? ORDER BY item_index";
            foreach (IDataReader reader in Execute(iCrashID))
            {
                yield return new CrashDataItem(GetInteger("item_index"), GetDouble("x"), GetDouble("y"), GetDouble("z"));
            }
        }

        /// <summary>
        /// The newest record ID of the user with this crash time, or 0.
        /// </summary>
        public int GetCrashID(DateTime dtTimestamp, int iUserID)
        {
            int iID = 0;
            // MAX yields one row; it is NULL when nothing matches, which leaves 0.
            m_strSQL = "SELECT MAX(crash_id) AS crash_id FROM crash WHERE user_id = ? AND crash_time_stamp = ?";
            foreach (IDataReader reader in Execute(iUserID, dtTimestamp))
            {
                if (!IsDBNull("crash_id"))
                {
                    iID = GetInteger("crash_id");
                }
            }
            return iID;
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
