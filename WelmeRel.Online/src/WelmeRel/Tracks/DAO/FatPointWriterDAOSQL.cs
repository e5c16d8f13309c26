/*
 * Turns FatPoint objects into new rows of the fat_point table held in the DAOList base table, one
 * row per Add call. Each row gets a negative fat_point_id that is distinct within this instance,
 * and the rest of its columns copy the point's track, data ids, position, times, error radius and
 * build dots.
 */
using System.Data;
using Privitix.DAO;
using Privitix.Geo;
using NLog;

namespace WelmeRel.Tracks.DAO
{
    /// <summary>
    /// Writes fat points using SQL.
    /// </summary>
    public abstract class FatPointWriterDAOSQL : DAOList
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Next id to hand out; it is decremented after each Add, so ids run -1, -2, -3 within one
        /// writer.
        /// </summary>
        private long m_longTempID = -1;

        public FatPointWriterDAOSQL() : base("fat_point")
        {
        }

        public override int Add(object value)
        {
            // A value that is not a FatPoint fails here with InvalidCastException, before any row
            // is created.
            FatPoint fp = (FatPoint)value;
            DataRow row = this.BaseTable.NewRow();
            SetLong(row, "fat_point_id", m_longTempID--);
            SetInteger(row, "track_info_id", fp.TrackInfoID);
            SetLong(row, "start_track_data_id", fp.StartTrackDataID);
            SetLong(row, "end_track_data_id", fp.EndTrackDataID);
            SetDouble(row, "longitude", fp.Position.Longitude);
            SetDouble(row, "latitude", fp.Position.Latitude);
            SetDouble(row, "altitude", fp.Position.Altitude);
            SetUtcDateTimeWithMilliseconds(row, "start_time", "start_time_ms", fp.StartTime);
            SetUtcDateTimeWithMilliseconds(row, "end_time", "end_time_ms", fp.EndTime);
            SetDouble(row, "error_radius", fp.ErrorRadius);
            SetInteger(row, "build_dots", fp.BuildDots);
            this.BaseTable.Rows.Add(row);
            return this.Count - 1;
        }
    }
}
