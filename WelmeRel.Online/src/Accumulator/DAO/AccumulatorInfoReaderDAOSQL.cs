/*
 * Reads accumulator_info rows for one accumulator and turns each into an AccumulatorInfo holding
 * its ID and UTC min and max timestamps. A second overload keeps only rows whose time range
 * overlaps a window. Each public Get stores its query in m_SQL, which GetSqlCommand returns, and
 * hands back the lazy private Get.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Online.Accumulator.DAO
{
    public class AccumulatorInfoReaderDAOSQL : DAOReaderBase
	{
		/// <summary>
		/// Set when a public Get is called, but rows are read lazily, so enumerate each sequence
		/// before calling the next Get on the same instance.
		/// </summary>
		private string m_SQL;

        public AccumulatorInfoReaderDAOSQL()
            : base()
        {
        }

        public IEnumerable<AccumulatorInfo> Get(int iAccumulatorID)
        {
            m_SQL = "SELECT * FROM accumulator_info WHERE accumulator_id = " + iAccumulatorID;
            return Get();
        }

        public IEnumerable<AccumulatorInfo> Get(int iAccumulatorID, DateTime dtFrom, DateTime dtTo)
        {
            // Keeps rows whose range overlaps [dtFrom, dtTo]: a row spanning 10:00 to 11:00
            // matches a 10:30 to 12:00 window, since 11:00 >= 10:30 and 10:00 <= 12:00.
            m_SQL = "SELECT * FROM accumulator_info WHERE accumulator_id = " + iAccumulatorID +
                        " AND max_time_stamp >= " + DAOBase.BuildDateTimeString(dtFrom) +
                        " AND min_time_stamp <= " + DAOBase.BuildDateTimeString(dtTo);
            return Get();
        }

        private IEnumerable<AccumulatorInfo> Get()
        {
			System.Data.IDataReader data = null;

            AccumulatorInfo accumulatorInfo;

            foreach (IDataReader datum in Execute())
            {
                data = datum;

                accumulatorInfo = new AccumulatorInfo();

                accumulatorInfo.ID = GetInteger(data, "accumulator_info_id");
                accumulatorInfo.MinTimestamp = GetUTCDateTime(data, "min_time_stamp");
                accumulatorInfo.MaxTimestamp = GetUTCDateTime(data, "max_time_stamp");
                
                yield return accumulatorInfo;
            }

			data = null;
        }

		protected override string GetSqlCommand()
		{
			return m_SQL;
		}
	}
}
