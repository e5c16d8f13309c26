using Privitix.DAO;

namespace WelmeRel.Tracks.DAO
{
    /// <summary>
    /// Thrown when track_info_id not is not found in the table track_info.
    /// </summary>
	public class TrackInfoNotFoundException : NotFoundException
	{
		/// <summary>
		/// Raised when a track_info_id has no row in track_info.
		/// </summary>
		public TrackInfoNotFoundException(string strMessage) : base(strMessage)
		{}
	}

	/// <summary>
	/// Thrown when a track_recorder id is not found in the table track_recorder.
	/// </summary>
	public class TrackRecorderNotFoundException : NotFoundException
	{
		/// <summary>
		/// Raised when a track_recorder ID has no row in track_recorder.
		/// </summary>
		public TrackRecorderNotFoundException(string strMessage) : base(strMessage)
		{}
	}

	/// <summary>
	/// Thrown when a track_category id is not found in the table track_category.
	/// </summary>
	public class TrackCategoryNotFoundException : NotFoundException
	{
		/// <summary>
		/// Raised by TrackCategoryDAOSQL.LoadByID when the category key has no row.
		/// </summary>
		public TrackCategoryNotFoundException(string strMessage) : base(strMessage)
		{}
	}

	/// <summary>
	/// Thrown when a new track could not be created with the current settings.
	/// </summary>
	public class CreateNewTrackException : DAOException
	{
		/// <summary>
		/// Derives from DAOException rather than NotFoundException, since it signals a failed
		/// create, not a missing row.
		/// </summary>
		public CreateNewTrackException(string strMessage) : base(strMessage)
		{}
	}
}
