using System;
using System.Collections.Generic;
using Privitix.Functional.Linq;
using NLog;
using Privitix.DAO;
using WelmeRel.Online.Accumulator.DAO;
using WelmeRel.Online.Message;

namespace WelmeRel.Online.Accumulator 
{
	/// <summary>
	/// Class used to read data from the accumulator value tables
	/// </summary>
	public class AccumulatorDataReader : BOReaderBase
	{
		/// <summary>
		/// Create a new accumulator data reader instance
		/// </summary>
		public AccumulatorDataReader()
		{
			DaoBaseObject = new AccumulatorDataReaderDAOSQL();
		}

		/// <summary>
		/// Standard typed property that returns the DAO as an AccumulatorDataReaderDAOSQL object
		/// </summary>
		protected virtual AccumulatorDataReaderDAOSQL DAO
		{
			get { return (AccumulatorDataReaderDAOSQL)DaoBaseObject; }
		}

		/// <summary>
		/// Types that are not known are skipped, so a user can get an empty list; each record's
		/// value is the latest value plus the accumulated delta.
		/// </summary>
		public Dictionary<int, List<KeyValuePair<GateMessageRecord, DateTime>>> GetLatestValuesAsGateMessageRecords(IEnumerable<int> lstUserIDs)
		{
			AccumulatorTypeReader reader = new AccumulatorTypeReader();
			Dictionary<int, AccumulatorType> dicAccTypeMap = new Dictionary<int, AccumulatorType>();
			Dictionary<int, List<KeyValuePair<GateMessageRecord, DateTime>>> dicRecords = new Dictionary<int, List<KeyValuePair<GateMessageRecord, DateTime>>>();
			
			foreach (AccumulatorType type in reader.GetAll().ToList())
			{
				dicAccTypeMap[type.ID] = type;
			}

			foreach (KeyValuePair<int, List<PartialAccumulatorData>> kvp in this.DAO.GetLatestValues(lstUserIDs))
			{
				int iUserID = kvp.Key;
				List<KeyValuePair<GateMessageRecord, DateTime>> lstRecordsForUser = new List<KeyValuePair<GateMessageRecord, DateTime>>();
				foreach (var partialData in kvp.Value)
				{
					if (dicAccTypeMap.ContainsKey(partialData.AccumulatorTypeID))
					{
						AccumulatorType typeObject = dicAccTypeMap[partialData.AccumulatorTypeID];
						lstRecordsForUser.Add(new KeyValuePair<GateMessageRecord, DateTime>(GateMessageRecord.NewRecord(typeObject.MessageField, partialData.LatestValue + partialData.AccumulatedDelta), partialData.TimeStamp));
					}
				}

				dicRecords[iUserID] = lstRecordsForUser;
			}

			return dicRecords;
		}

		/// <summary>
		/// Gets the next correction of the given kind
		/// </summary>
		/// <param name="iAccumulatorID"></param>
		/// <param name="from"></param>
		/// <returns></returns>
		public AccumulatorData GetNextCorrection(int iAccumulatorID, DateTime from, CorrectionKind kind)
		{
			return DAO.GetNextCorrection(iAccumulatorID, from, kind);
		}

		public AccumulatorCorrection GetNextRawCorrection(int iAccumulatorID, DateTime from, CorrectionKind kind)
		{
			return DAO.GetNextRawCorrection(iAccumulatorID, from, kind);
		}

		/// <summary>
		/// Gets the previous correction of the given kind
		/// </summary>
		/// <param name="iAccumulatorID"></param>
		/// <param name="time"></param>
		/// <returns></returns>
		public AccumulatorData GetPreviousCorrection(int iAccumulatorID, DateTime time, CorrectionKind kind)
		{
			return DAO.GetPreviousCorrection(iAccumulatorID, time, kind);
		}

		/// <summary>
		/// Gets the latest accumulator value i.e. the value where TimeStamp is the lastest TimeStamp that is
		/// less than or equal to the time specified.
		/// </summary>
		public AccumulatorData GetValue(int iUserID, string strAccumulatorName, DateTime time)
		{
			return DAO.Get(iUserID, strAccumulatorName, time);
		}

		/// <summary>
		/// Gets the latest accumulator value i.e. the value where TimeStamp is the lastest TimeStamp that is
		/// less than or equal to the time specified.
		/// </summary>
		public AccumulatorData GetValue(int iAccumulatorID, DateTime time)
		{
			return DAO.Get(iAccumulatorID, time, CorrectionKind.Any);
		}

		/// <summary>
		/// Gets the latest accumulator value i.e. the value where TimeStamp is the lastest TimeStamp that is
		/// less than or equal to the time specified.
		/// </summary>
		public AccumulatorData GetValue(int iAccumulatorID, DateTime time, CorrectionKind kind)
		{
			return DAO.Get(iAccumulatorID, time, kind);
		}

		/// <summary>
		/// Get all records (values as well as correction) that match this date interval, sorted
		/// by date, including both the start and end timespan
		/// </summary>
		public IEnumerable<AccumulatorData> GetValues(int iAccumulatorID, DateTime dtStart, DateTime dtEnd)
		{
			// Lazy iterator: this check and all reads run only when enumeration starts.
			if (dtStart > dtEnd)
				throw new ArgumentException("dtStart is bigger than dtEnd.");

			// The value in effect at the start is yielded first, so callers get the starting state
			// even with no change in the range.
			AccumulatorData lastKnownValue = DAO.Get(iAccumulatorID, dtStart, CorrectionKind.Any);

			if (AccumulatorData.Empty().Equals(lastKnownValue) == false)
				yield return lastKnownValue;

			AccumulatorData lastKnownData = lastKnownValue;

			List<AccumulatorData> lstCorrections = new List<AccumulatorData>(DAO.GetRawCorrections(iAccumulatorID, dtStart, dtEnd));
			List<AccumulatorData> lstAccData = new List<AccumulatorData>(DAO.GetRawValues(iAccumulatorID, dtStart, dtEnd));

			// Merges the two time-sorted lists in order; on equal times the reading and the
			// correction are combined into one record.
			while (lstCorrections.Count > 0 || lstAccData.Count > 0)
			{
				//Find next record and next correction to handle
				AccumulatorData nextCorrection = AccumulatorData.Empty();
				AccumulatorData nextData = AccumulatorData.Empty();

				if (lstAccData.Count == 0 && lstCorrections.Count > 0 ||
					lstAccData.Count > 0 && lstCorrections.Count > 0 && lstCorrections[0].TimeStamp < lstAccData[0].TimeStamp)
				{
					nextCorrection = lstCorrections[0];
					lstCorrections.RemoveAt(0);
				}
				else if (lstCorrections.Count == 0 && lstAccData.Count > 0 ||
					lstAccData.Count > 0 && lstCorrections.Count > 0 && lstAccData[0].TimeStamp < lstCorrections[0].TimeStamp)
				{
					nextData = lstAccData[0];
					lstAccData.RemoveAt(0);
				}
				else // Same time stamp.
				{
					nextData = lstAccData[0];
					lstAccData.RemoveAt(0);
					nextCorrection = lstCorrections[0];
					lstCorrections.RemoveAt(0);
				}

				//Return new AccumulatorData
				AccumulatorData returnValue = new AccumulatorData(
					nextData.Equals(AccumulatorData.Empty()) ? lastKnownData.ID : nextData.ID,
					lastKnownData.AccumulatorID > 0 ? lastKnownData.AccumulatorID : nextData.AccumulatorID,
					string.IsNullOrEmpty(lastKnownData.AccumulatorName) ? nextData.AccumulatorName : lastKnownData.AccumulatorName,
					nextData.Equals(AccumulatorData.Empty()) ? lastKnownData.RawValue : nextData.RawValue,
					lastKnownData.Correction + nextCorrection.Correction,
					nextData.TimeStamp < nextCorrection.TimeStamp ? nextCorrection.TimeStamp : nextData.TimeStamp,
					string.IsNullOrEmpty(lastKnownData.MeasureKey) ? nextData.MeasureKey : lastKnownData.MeasureKey);

				lastKnownData = returnValue;

				yield return returnValue;
			}
		}

		/// <summary>
		/// Get the amount of records for a specific accumulator. 
		/// </summary>
		/// <param name="iAccumulatorInfoId"></param>
		/// <returns></returns>
		public int GetCountByAccumulatorInfo(int iAccumulatorInfoId)
		{
			return DAO.GetCountByAccumulatorInfo(iAccumulatorInfoId);
		}
	}
}
