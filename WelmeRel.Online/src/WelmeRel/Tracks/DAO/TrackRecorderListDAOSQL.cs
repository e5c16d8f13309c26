/*
 * Loads rows of the track_recorder table through the DAOList base, which gets the table name. Each
 * query keeps only rows with recording = 1 and passes its SQL to Fill.
 */
using Privitix.DAO;
using NLog;

namespace WelmeRel.Tracks.DAO
{
	public abstract class TrackRecorderListDAOSQL : DAOList
	{
		#region Constants

		private const string m_strTableName = "track_recorder";

		#endregion

		private Logger m_nlog = LogManager.GetCurrentClassLogger();

		public TrackRecorderListDAOSQL()
			:
			base(m_strTableName)
		{
		}

		/// <summary>
		/// Load all recording track_recorder (recording=true)
		/// </summary>
		public virtual void LoadByRecordingAndOwnerID(int iUserID)
		{
			string strSQL =
				"SELECT tr.* " +
				"FROM track_recorder tr " +
				" WHERE recording = 1 " +
				"AND tr.owner_id = " + iUserID;
			Fill(strSQL);
		}

		/// <summary>
		/// Matches main_recorder_id instead of owner_id, so it returns the recording rows that
		/// point to the given recorder.
		/// </summary>
		public virtual void LoadVirtualRecordersByMainID(int iRecorderID)
		{
			string strSQL =
				"SELECT tr.* " +
				"FROM track_recorder tr " +
				" WHERE recording = 1 " +
				"AND tr.main_recorder_id = " + iRecorderID;
			Fill(strSQL);
		}

	}
}
