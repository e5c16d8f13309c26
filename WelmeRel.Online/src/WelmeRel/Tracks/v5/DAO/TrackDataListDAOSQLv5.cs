using System.Data;
using Privitix.DAO;
using Privitix.Geo;
using WelmeRel.Tracks.DAO;

namespace WelmeRel.Tracks.v5.DAO
{
    #region mssql implementation

    public class TrackDataListDAOMSSQL : TrackDataListDAOSQLv5
    {
        public TrackDataListDAOMSSQL()
        {
        }
    }

    #endregion mssql implementation

    #region mysql impolementation

    public class TrackDataListDAOMySQL : TrackDataListDAOSQLv5
    {
        public TrackDataListDAOMySQL()
        {
        }
    }

    #endregion mysql impolementation

    public abstract class TrackDataListDAOSQLv5 : TrackDataListDAOSQL
    {
        /// <summary>
        /// Decremented for every point, so temporary IDs stay negative and distinct within this DAO
        /// instance (-1, -2, ...).
        /// </summary>
        private long _longTempID = -1;

        public TrackDataListDAOSQLv5() :
            base("track_data_v5")
        {
        }

        /// <summary>
        /// Set the trackpoint values into a datarow.
        /// </summary>
        /// <param name="row">The row to store the trackpoint in.</param>
        /// <param name="tp">The trackpoint with data.</param>
        /// <param name="iSequenceNum">Trackpoint sequence number.</param>
        protected override void SetTrackData(DataRow row, TrackPoint tp, int iSequenceNum)
        {
            // Requires TrackInfoID to be set before points are added.
            SetInteger(row, "track_info_id", this.TrackInfoID);
            SetTrackPointv5(row, tp);
            // Negative IDs cannot collide with database-issued positive ones until the row is
            // saved.
            SetLong(row, "track_data_id", _longTempID--); // Hack to give each TrackPoint a temporary id.
        }

        /// <summary>
        /// Get the track data id from a datarow.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        protected override long GetTrackDataID(DataRow row)
        {
            return GetLong("track_data_id", row);
        }

    }
}
