/*
 * Fills track_data rows for the track data list. Each row gets the list's TrackInfoID, the point's
 * fields, and a negative track_data_id counting down from -1. GetTrackDataID reads that column
 * back from a given row.
 */
using System.Data;
using Privitix.Geo;

namespace WelmeRel.Tracks.DAO
{
    public abstract class TrackDataListDAOSQLv4 : TrackDataListDAOSQL
    {
        private long _longTempID = -1;

        public TrackDataListDAOSQLv4() : base("track_data")
        {
        }

        protected override void SetTrackData(DataRow row, TrackPoint tp, int iSequenceNum)
        {
            SetInteger(row, "track_info_id", this.TrackInfoID);
            SetTrackPoint(row, tp);
            SetLong(row, "track_data_id", _longTempID--);
        }

        protected override long GetTrackDataID(DataRow row)
        {
            return GetLong("track_data_id", row);
        }

    }
}
