/*
 * Concrete track data list that keeps the v4 track_data row layout.
 */
namespace WelmeRel.Tracks.DAO
{
	public class TrackDataListDAOMSSQL : TrackDataListDAOSQLv4
	{
        public TrackDataListDAOMSSQL() : base() { }
	}
}
