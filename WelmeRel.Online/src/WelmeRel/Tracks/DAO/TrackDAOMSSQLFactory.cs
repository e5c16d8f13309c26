/*
 * Pairs every abstract getter inherited from TrackDAOFactory with the class carrying the MSSQL
 * suffix, so code holding only a TrackDAOFactory reference gets SQL Server DAOs without naming
 * them. The factory keeps no fields, so any two instances behave the same and the getters can be
 * called in any order.
 */
namespace WelmeRel.Tracks.DAO
{
	/// <summary>
	/// Supplies the SQL Server variant of every DAO; each call returns a new instance.
	/// </summary>
	public class TrackDAOMSSQLFactory : TrackDAOFactory
	{
        /// <summary>
        /// Each getter returns the concrete class through its shared SQL-level base type, so
        /// callers depend only on that base.
        /// </summary>
        public override TrackRecorderDAOSQL GetTrackRecorderDAO()
        {
            return new TrackRecorderDAOMSSQL();
        }

        public override TrackInfoDAOSQL GetTrackInfoDAO()
        {
            return new TrackInfoDAOMSSQL();
        }

        public override TrackDataListDAOSQL GetTrackDataListDAO()
        {
            return new TrackDataListDAOMSSQL();
        }

        public override TrackCategoryDAOSQL GetTrackCategoryDAO()
        {
            return new TrackCategoryDAOMSSQL();
        }

		public override TrackRecorderListDAOSQL GetTrackRecorderListDAO()
		{
			return new TrackRecorderListDAOMSSQL();
		}

        public override TrackInfoReaderDAOSQL GetTrackInfoReaderDAO()
        {
            return new TrackInfoReaderDAOMSSQL();
        }

        public override FatPointWriterDAOSQL GetFatPointWriterDAO()
        {
            return new FatPointWriterDAOMSSQL();
        }

        public override FatPointReaderDAOSQL GetFatPointReaderDAO()
        {
            return new FatPointReaderDAOMSSQL();
        }

        /// <summary>
        /// This getter alone is internal and typed to TrackDataWriterDAOBase rather than a
        /// SQL-named base, so only code in the same assembly can get the writer here.
        /// </summary>
        internal override TrackDataWriterDAOBase GetTrackDataWriterDAO()
        {
            return new TrackDataWriterDAOMSSQL();
        }

        public override TrackDataReaderDAOSQL GetTrackDataReaderDAO()
        {
            return new TrackDataReaderDAOMSSQL();
        }

	}
}
