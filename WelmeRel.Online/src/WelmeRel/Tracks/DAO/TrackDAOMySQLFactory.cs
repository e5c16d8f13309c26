/*
 * Pairs each getter inherited from TrackDAOFactory with the matching class carrying the MySQL
 * suffix, giving callers that hold only the base factory a MySQL backend. With no fields and no
 * shared state, nothing depends on which getter runs first or how many factories exist.
 */
namespace WelmeRel.Tracks.DAO
{
	/// <summary>
	/// Supplies the MySQL variant of every DAO; each call returns a new instance.
	/// </summary>
	public class TrackDAOMySQLFactory : TrackDAOFactory
	{
        /// <summary>
        /// The declared return type is the common SQL base, so a switch between the two factories
        /// changes no calling code.
        /// </summary>
        public override TrackRecorderDAOSQL GetTrackRecorderDAO()
        {
            return new TrackRecorderDAOMySQL();
        }

        public override TrackInfoDAOSQL GetTrackInfoDAO()
        {
            return new TrackInfoDAOMySQL();
        }

        public override TrackDataListDAOSQL GetTrackDataListDAO()
        {
            return new TrackDataListDAOMySQL();
        }

        public override TrackCategoryDAOSQL GetTrackCategoryDAO()
        {
            return new TrackCategoryDAOMySQL();
        }

		public override TrackRecorderListDAOSQL GetTrackRecorderListDAO()
		{
			return new TrackRecorderListDAOMySQL();
		}

        public override TrackInfoReaderDAOSQL GetTrackInfoReaderDAO()
        {
            return new TrackInfoReaderDAOMySQL();
        }

        public override FatPointWriterDAOSQL GetFatPointWriterDAO()
        {
            return new FatPointWriterDAOMySQL();
        }

        public override FatPointReaderDAOSQL GetFatPointReaderDAO()
        {
            return new FatPointReaderDAOMySQL();
        }

        /// <summary>
        /// The writer is the one product exposed only inside the assembly and typed to
        /// TrackDataWriterDAOBase instead of a SQL-named base.
        /// </summary>
        internal override TrackDataWriterDAOBase GetTrackDataWriterDAO()
        {
            return new TrackDataWriterDAOMySQL();
        }

        public override TrackDataReaderDAOSQL GetTrackDataReaderDAO()
        {
            return new TrackDataReaderDAOMySQL();
        }
    }
}
