using Privitix.DAO;

namespace WelmeRel.Tracks.DAO
{
    internal abstract class TrackDataWriterDAOBase : DAOBase
	{
        /// <summary>
        /// Rows removed per DELETE; BatchSleep is the pause in milliseconds between batches.
        /// </summary>
        protected const int BatchSize = 250;
        protected const int BatchSleep = 10;

        public TrackDataWriterDAOBase() : base(null)
        {
        }

        /// <summary>
        /// Clears all points for a trackinfo database table.
        /// </summary>
        /// <param name="iTrackInfoID">the table to clean up</param>
        public abstract void CleanTrackInfo(int iTrackInfoID);
	}
}
