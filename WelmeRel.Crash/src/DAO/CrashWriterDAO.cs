using Privitix.DAO;

namespace WelmeRel.Crash.DAO
{
    /// <summary>
    /// Writes crash records (crash) and their samples (crash_data_item).
    /// </summary>
    public class CrashWriterDAO : DAOBase
    {
        public CrashWriterDAO()
            : base(null)
        {
        }

        /// <summary>
        /// Inserts the record and returns its ID.
        /// </summary>
        public int InsertCrash(CrashWriter crash)
        {
            // Status is stored as its int value; LoadCrash casts it back.
            ExecuteNonQuery("INSERT INTO crash (user_id, crash_time_stamp, start_milis, end_milis, longitude, latitude, total_packets, last_packet, status) " +
                "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)",
                crash.UserID, crash.Timestamp, crash.StartMilis, crash.EndMilis, crash.Longitude, crash.Latitude,
                crash.TotalPackets, crash.LastPacket, (int)crash.Status);
            // The new ID is read back as the highest crash_id with this user and crash time.
            return new CrashReaderDAO().GetCrashID(crash.Timestamp, crash.UserID);
        }

        /// <summary>
        /// User and crash time stay unchanged; they are the keys LoadCrash and GetCrashID look up
        /// by.
        /// </summary>
        public void UpdateCrash(int iCrashID, CrashWriter crash)
        {
            ExecuteNonQuery("UPDATE crash SET start_milis = ?, end_milis = ?, longitude = ?, latitude = ?, total_packets = ?, last_packet = ?, status = ? " +
                "WHERE crash_id = ?",
                crash.StartMilis, crash.EndMilis, crash.Longitude, crash.Latitude, crash.TotalPackets, crash.LastPacket,
                (int)crash.Status, iCrashID);
        }

        public void InsertItem(int iCrashID, CrashDataItem item)
        {
            ExecuteNonQuery("INSERT INTO crash_data_item (crash_id, item_index, x, y, z) VALUES (?, ?, ?, ?, ?)",
                iCrashID, item.Index, item.X, item.Y, item.Z);
        }
    }
}
