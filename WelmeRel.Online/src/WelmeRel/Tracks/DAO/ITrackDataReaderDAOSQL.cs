namespace WelmeRel.Tracks.DAO
{
	/// <summary>
	/// The track point reader as a DAO: implemented by the reader DAO of each track storage
	/// version (track_data, track_data_v5, track_data_v6) and by the combined readers that pick
	/// the version per track.
	/// </summary>
	public interface ITrackDataReaderDAOSQL : ITrackDataReader
	{
	}
}
