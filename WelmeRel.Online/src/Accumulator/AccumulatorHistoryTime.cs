/*
 * Caches the latest known timestamp for each accumulator ID in one static hashtable shared by the
 * whole process. GetAccHistory hands out one shared instance per ID. UpdateTime only ever moves
 * that time forward. On first use, GetTime loads the time from the database and caches it.
 */
using System.Collections;

namespace WelmeRel.Online.Accumulator
{
	using System;
	using System.Runtime.Remoting.Contexts;

	using Privitix.Threading;


	public class AccumulatorHistoryTime
	{
		#region Private static
		/// <summary>
		/// Key:	AccumulatorID
		/// Value:	AccumulatorHistoryTime
		/// </summary>
		private static Hashtable _accHistoryCache = new Hashtable();

		public static void Clear()
		{
			using (TimedLock.Lock(_accHistoryCache, "AccumulatorInfoDirty.Clear()"))
			{
				_accHistoryCache.Clear();
			}
		}

		/// <summary>
		/// Get _accHistoryCache item, with locks.
		/// </summary>
		/// <param name="iAccumulatorID"></param>
		/// <returns></returns>
		public static AccumulatorHistoryTime GetAccHistory(int iAccumulatorID)
		{
			// Reads without the lock first. The second lookup under the lock keeps two threads
			// from storing different instances for the same ID.
			AccumulatorHistoryTime his = _accHistoryCache[iAccumulatorID] as AccumulatorHistoryTime;
			if (his == null)
			{
				AccumulatorHistoryTime hisNew = new AccumulatorHistoryTime(iAccumulatorID);

				using (TimedLock.Lock(_accHistoryCache))
				{
					his = _accHistoryCache[iAccumulatorID] as AccumulatorHistoryTime;
					if (his == null)
					{
						his = hisNew;
						_accHistoryCache[iAccumulatorID] = his;
					}
				}
			}
			return his;
		}
		#endregion

		private int _id;
		private DateTime? _timeStamp = null;

		public AccumulatorHistoryTime(int iAccumulatorID)
		{
			_id = iAccumulatorID;
		}

		public void UpdateTime(DateTime dt)
		{
			if (_timeStamp == null)
				_timeStamp = dt;
			else if (_timeStamp < dt)
				_timeStamp = dt;
		}

		public DateTime GetTime()
		{
			if (_timeStamp != null) return _timeStamp.Value;

			try
			{
				//Load info from DB
				AccumulatorWriter accW = new AccumulatorWriter();
				accW.LoadByID(_id);

				AccumulatorInfo info = new AccumulatorInfo();
				info.LoadByID(accW.AccumulatorInfoID);

				//Check correctionTimestamp
				AccumulatorCorrection cor = new AccumulatorDataReader().GetNextRawCorrection(_id, info.MaxTimestamp, CorrectionKind.Any);

				// Takes the later of the two times. With an info max of 10:00 and a correction at
				// 12:00, the result is 12:00; with no correction, it is 10:00.
				_timeStamp = (cor != null && cor.Timestamp > info.MaxTimestamp) ? cor.Timestamp : info.MaxTimestamp;
				return _timeStamp.Value;
			}
			catch
			{
				// Nothing is cached on failure, so the next call tries the load again.
				return DateTime.MinValue;
			}
		}
	}
}
