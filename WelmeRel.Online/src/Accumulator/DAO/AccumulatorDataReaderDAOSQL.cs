/*
 * Reads accumulator values and corrections from the database. Each public method writes its query
 * into m_SQL, and the base reader gets it through GetSqlCommand when Execute runs, so a query must
 * be assigned before its Execute. Several lookups funnel into Get by accumulator id, which finds
 * the latest stored value at or before a time and adds the summed correction deltas up to that
 * time. The raw methods stream rows one by one, and GetLatestValues groups accumulator rows per
 * user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Online.Accumulator.DAO
{
	public class AccumulatorDataReaderDAOSQL : DAOReaderBase
	{
		/// <summary>
		/// Holds the query for the current call and is read by GetSqlCommand. Every method
		/// overwrites it before executing.
		/// </summary>
		private string m_SQL;
		
		public AccumulatorDataReaderDAOSQL()
		{
		}

		/// <summary>
		/// Resolves the user's accumulator by type name and returns its value at the given time
		/// with all correction kinds summed. If no row matches, the id stays 0 and is passed on as
		/// 0.
		/// </summary>
		public AccumulatorData Get(int iUserID, string strAccumulatorName, DateTime time)
		{
			m_SQL = "SELECT a.accumulator_id " +
				"FROM accumulator a " +
				"JOIN accumulator_type at ON a.accumulator_type_id = at.accumulator_type_id " +
				"WHERE a.user_id = " + iUserID +
				" AND at.name = '" + EscapeString(strAccumulatorName) +
				"'";
			int iAccumulatorID = 0;

			foreach(IDataReader dr in Execute())
			{
				iAccumulatorID = GetInteger(dr, "accumulator_id");
				break;
			}

			return Get(iAccumulatorID, time, CorrectionKind.Any);
		}

		/// <summary>
		/// A table-less DAOBase, used only to run the scalar query in Get.
		/// </summary>
		private class ScalarExecuter : DAOBase
		{
			public ScalarExecuter()
				: base(null)
			{ }
		}

		/// <summary>
		/// First picks a reference time for choosing the accumulator_info row. Among info rows that
		/// start at or before the time, it takes the latest max_time_stamp, and uses it only when
		/// it is earlier than the time. For example, with the time at 12:00 and info rows spanning
		/// 08:00–10:00 and 11:00–13:00, the max is 13:00, so 12:00 is kept. With only the
		/// 08:00–10:00 row, the max is 10:00, which becomes the reference.
		/// </summary>
		public AccumulatorData Get(int iAccumulatorID, DateTime time, CorrectionKind kind)
		{
			//Get latest accumulator info
			string sTime = BuildDateTimeString(time);
			var sqlExecuter = new ScalarExecuter();
			object timeStampMaxMin = sqlExecuter.ExecuteScalar("SELECT MAX(max_time_stamp) FROM accumulator_info WHERE accumulator_id = " + iAccumulatorID +
				" AND min_time_stamp <= " + BuildDateTimeString(time));
			DateTime latestAccInfoTime = time;
			if (timeStampMaxMin != null && timeStampMaxMin is DateTime && ((DateTime)timeStampMaxMin < time))
				//SQL server returns unspecified DateTime object
				latestAccInfoTime = DateTime.SpecifyKind((DateTime)timeStampMaxMin, DateTimeKind.Utc);
			string sMaxAccInfoTime = BuildDateTimeString(latestAccInfoTime);

			// Q1 finds, for each info row covering the reference time, the latest data timestamp
			// at or before the time. It is joined back to get the full data row. Q2 sums the
			// correction deltas up to the time, restricted to one delta_type unless kind is Any.
			// The LEFT JOIN leaves delta NULL when there are no corrections, and
			// ReadAccumulatorData reads that as 0.
			m_SQL = "SELECT ad.*," +
				" Q2.delta, at.name, mf.localization_key AS measure_key" +
				" FROM accumulator_data ad" +
				" JOIN (SELECT ad.accumulator_info_id, MAX(ad.time_stamp) AS time_stamp" +
				" FROM accumulator_data ad" +
				" JOIN accumulator_info ai ON ai.accumulator_info_id = ad.accumulator_info_id" +
				" WHERE ai.max_time_stamp >= " + sMaxAccInfoTime + " AND ai.min_time_stamp <= " + sMaxAccInfoTime + 
				" AND ai.accumulator_id = " + iAccumulatorID + " AND ad.time_stamp <= " + sTime +
				" GROUP BY ad.accumulator_info_id) AS Q1" +
				" ON Q1.accumulator_info_id = ad.accumulator_info_id AND ad.time_stamp = Q1.time_stamp" +
				" LEFT JOIN" +
				" (SELECT ac.accumulator_id, SUM(delta) AS delta" +
				" FROM accumulator_correction ac" +
				" WHERE ac.accumulator_id = " + iAccumulatorID + " AND ac.time_stamp <= " + sTime + " " +
				(kind != CorrectionKind.Any ? "AND delta_type = " + (int)kind + " " : "") +
				"GROUP BY ac.accumulator_id) AS Q2" +
				" ON Q2.accumulator_id = ad.accumulator_id" +
				" JOIN accumulator a ON a.accumulator_id = ad.accumulator_id JOIN accumulator_type at ON a.accumulator_type_id = at.accumulator_type_id" +
				" JOIN msg_field mf ON mf.msg_field_id = at.msg_field_id";
			return ReadAccumulatorData();
		}

		/// <summary>
		/// Finds the earliest correction strictly after from, optionally of one kind. It returns
		/// the accumulator state at that moment with every correction kind summed.
		/// </summary>
		public AccumulatorData GetNextCorrection(int iAccumulatorID, DateTime from, CorrectionKind kind)
		{

			m_SQL = "SELECT MIN(time_stamp) AS time_stamp" +
				" FROM accumulator_correction" +
				" WHERE time_stamp > " + BuildDateTimeString(from) +
				" AND accumulator_id = " + iAccumulatorID + " " +
				(kind != CorrectionKind.Any ? "AND delta_type = " + (int)kind + " " : "");

			DateTime min = DateTime.MinValue;
			foreach (IDataReader dr in Execute())
			{
				min = GetUTCDateTime(dr, "time_stamp");
			}
			// An empty AccumulatorData is returned when the value read stays DateTime.MinValue.
			if (min == DateTime.MinValue)
				return new AccumulatorData();
			else
				return Get(iAccumulatorID, min, CorrectionKind.Any);
		}

        /// <summary>
        /// Returns every accumulator row for the given users, keyed by user id, with one list entry
        /// per accumulator.
        /// </summary>
        public Dictionary<int, System.Collections.Generic.List<PartialAccumulatorData>> GetLatestValues(IEnumerable<int> lstUserIDs)
        {
            Dictionary<int, System.Collections.Generic.List<PartialAccumulatorData>> dicAccs =
                new System.Collections.Generic.Dictionary<int, List<PartialAccumulatorData>>();

            m_SQL = "SELECT a.* FROM accumulator a WHERE a.user_id IN " + BuildWhereInSQLString<int>(lstUserIDs) + " ORDER by a.user_id";
            List<PartialAccumulatorData> lstData;
            foreach (IDataReader dr in Execute())
            {
                int iUserId = GetInteger(dr, "user_id");
                PartialAccumulatorData acc = new PartialAccumulatorData(
                    iUserId,
                    GetInteger(dr, "accumulator_id"),
                    GetInteger(dr, "accumulator_type_id"),
                    GetDouble(dr, "latest_value"),
                    GetDouble(dr, "current_accumulated_delta"),
                    GetUTCDateTime(dr, "time_stamp"));

                if (dicAccs.TryGetValue(iUserId, out lstData))
                {
                    lstData.Add(acc);
                }
                else
                {
                    dicAccs[iUserId] = new List<PartialAccumulatorData>(1) { acc };
                }

            }

            return dicAccs;

        }

		/// <summary>
		/// Returns AccumulatorData at the time of the latest correction before the given time, if any.
		/// </summary>
		public AccumulatorData GetPreviousCorrection(int iAccumulatorID, DateTime from, CorrectionKind kind)
		{
			// A strict less-than, so a correction exactly at from is not taken as the previous
			// one.
			m_SQL = "SELECT MAX(time_stamp) AS time_stamp" +
				" FROM accumulator_correction" +
				" WHERE time_stamp < " + BuildDateTimeString(from) +
				" AND accumulator_id = " + iAccumulatorID + " " +
				(kind != CorrectionKind.Any ? "AND delta_type = " + (int)kind + " " : "");

			DateTime max = DateTime.MinValue;
			foreach (IDataReader dr in Execute())
			{
				max = GetUTCDateTime(dr, "time_stamp");
			}

			if (max == DateTime.MinValue)
				return new AccumulatorData();

			return Get(iAccumulatorID, max, CorrectionKind.Any);
		}


		/// <summary>
		/// Treats kind as flags. Every enum value sharing a bit with kind goes into the delta_type
		/// IN list. For example, ScheduledReset | VariableTriggeredReset gives both values. A kind
		/// of 0 applies no type filter.
		/// </summary>
		public AccumulatorCorrection GetNextRawCorrection(int iAccumulatorID, DateTime from, CorrectionKind kind)
		{
			List<int> listKinds = new List<int>();
			foreach (CorrectionKind correctionKind in Enum.GetValues(typeof(CorrectionKind)))
			{
				if ((kind & correctionKind) != 0)
					listKinds.Add((int)correctionKind);
			}


			// The inner query finds the earliest matching correction time after from. The join
			// returns the correction rows at that exact time.
			m_SQL = "SELECT ac2.accumulator_data_id, ac2.delta, ac2.time_stamp, ac2.delta_type FROM " +
				"(" +
				"SELECT MIN(ac1.time_stamp) as time_stamp " +
					"FROM accumulator_correction ac1 " +
					"WHERE ac1.accumulator_id = " + iAccumulatorID + " AND ac1.time_stamp > " + BuildDateTimeString(from) + " " +
					(kind != 0 ? "AND ac1.delta_type IN " + BuildWhereInSQLString<int>(listKinds) + " " : " ") + 
				") AS q1 " +
				"JOIN accumulator_correction ac2 ON ac2.accumulator_id = " + iAccumulatorID +
					" AND q1.time_stamp = ac2.time_stamp " +
					(kind != 0 ? "AND ac2.delta_type IN " + BuildWhereInSQLString<int>(listKinds) + " " : " ");



			foreach (IDataReader dr in Execute())
			{
			// Only the first row is returned. If nothing matches, the result is null.
			return new AccumulatorCorrection(GetLong(dr, "accumulator_data_id"), //accumulator_data id
					 GetDouble(dr, "delta"), //delta
					 GetUTCDateTime(dr, "time_stamp"), //time_stamp
					 (CorrectionKind) GetInteger(dr, "delta_type")); //kind
					
			}

			return null;
		}
		/// <summary>
		/// The range is exclusive at the start and inclusive at the end, ordered by time. Each
		/// correction becomes an AccumulatorData with data id 0, no name, a value of 0 and the
		/// delta set. As an iterator, it only builds and runs the SQL once enumeration starts.
		/// </summary>
		public IEnumerable<AccumulatorData> GetRawCorrections(int iAccumulatorID, DateTime dtExclusiveStart, DateTime dtEnd)
		{
			m_SQL = "SELECT ac.accumulator_id, ac.delta, ac.time_stamp " +
					"FROM accumulator_correction ac " +
					"WHERE ac.accumulator_id = " + iAccumulatorID + " " +
					"AND ac.time_stamp > " + BuildDateTimeString(dtExclusiveStart) + " " +
					"AND ac.time_stamp <= " + BuildDateTimeString(dtEnd) + " " +
					"ORDER BY ac.time_stamp";
			foreach (IDataReader dr in Execute())
			{
				AccumulatorData ad =
                    new AccumulatorData(
                        0,
					    GetInteger(dr, "accumulator_id"),
					    null,
					    0d,
					    GetDouble(dr, "delta"),
					    GetUTCDateTime(dr, "time_stamp"),
					    null);

				yield return ad;
			}
		}

		public IEnumerable<AccumulatorData> GetRawValues(int iAccumulatorID, DateTime dtExclusiveStart, DateTime dtEnd)
		{
			// The accumulator_info bounds narrow the search to info rows overlapping the range.
			// The data timestamps then apply the exact (start, end] range.
			m_SQL = "SELECT ad.accumulator_data_id, ad.accumulator_id, ad.data," +
					" ad.time_stamp, at.name, mf.localization_key AS measure_key" +
					" FROM accumulator_data ad" +
					" JOIN accumulator_info ai ON ai.accumulator_info_id = ad.accumulator_info_id" +
					" JOIN accumulator a ON a.accumulator_id = ad.accumulator_id" +
					" JOIN accumulator_type at ON a.accumulator_type_id = at.accumulator_type_id" +
					" JOIN msg_field mf ON mf.msg_field_id = at.msg_field_id" +
					" WHERE ai.accumulator_id = " + iAccumulatorID +
					" AND ai.max_time_stamp >= " + BuildDateTimeString(dtExclusiveStart) +
					" AND ai.min_time_stamp <= " + BuildDateTimeString(dtEnd) +
					" AND ad.time_stamp > " + BuildDateTimeString(dtExclusiveStart) + 
					" AND ad.time_stamp <= " + BuildDateTimeString(dtEnd) +
					" ORDER BY ad.time_stamp";
			foreach (IDataReader dr in Execute())
			{
				AccumulatorData ad =
					new AccumulatorData(
						GetLong(dr, "accumulator_data_id"),
						GetInteger(dr, "accumulator_id"),
						GetString(dr, "name"),
						GetDouble(dr, "data"),
						0,
						GetUTCDateTime(dr, "time_stamp"),
						GetString(dr, "measure_key"));

				yield return ad;
			}
		}

		/// <summary>
		/// Reads only the first row. If it has a NULL accumulator_id, AccumulatorData.Empty() is
		/// kept, and a NULL delta becomes 0.
		/// </summary>
		protected virtual AccumulatorData ReadAccumulatorData()
		{
			AccumulatorData accumulatorData = AccumulatorData.Empty();

			foreach (IDataReader dr in Execute())
			{
				if (!IsDBNull(dr, "accumulator_id"))
				{
					accumulatorData = new AccumulatorData(
						GetLong(dr, "accumulator_data_id"),
						GetInteger(dr, "accumulator_id"),
						GetString(dr, "name"),
						GetDouble(dr, "data"),
						IsDBNull(dr, "delta") ? 0d : GetDouble(dr, "delta"),
						GetUTCDateTime(dr, "time_stamp"),
						GetString(dr, "measure_key"));
				}
				break;
			}
			return accumulatorData;
		}

		/// <summary>
		/// Returns the number of data rows attached to one info row, or 0 if the reader yields
		/// nothing.
		/// </summary>
		public int GetCountByAccumulatorInfo(int iAccumulatorInfoId)
		{
			m_SQL = @"SELECT COUNT(*) AS data_count
				  FROM   accumulator_data
				  WHERE  accumulator_info_id = " + iAccumulatorInfoId;


			foreach (IDataReader dr in Execute())
			{
				return GetInteger(dr, "data_count");
			}

			return 0;

		}
		protected override string GetSqlCommand()
		{
			return m_SQL;
		}
	}
}
