/*
 * Read-only snapshot of one user's accumulator: its latest raw value, its accumulated correction
 * delta, and the time. AccumulatorDataReader.GetLatestValuesAsGateMessageRecords adds LatestValue
 * and AccumulatedDelta to get the reported value. It uses AccumulatorTypeID to find the message
 * field and skips rows whose type it does not know.
 */
using System;

namespace WelmeRel.Online.Accumulator
{
	/// <summary>
	/// Latest value and accumulated delta of an accumulator for a user
	/// </summary>
	public struct PartialAccumulatorData
	{
		private readonly int _iUserId;
		private readonly int _iAccumulatorID;
		private readonly int _iAccTypeID;
		private readonly double _dblLatestValue;
		private readonly double _dblAccumulatedDelta;
		private readonly DateTime _timeStamp;

		public PartialAccumulatorData(int iUserID, int iAccumulatorID, int iAccTypeID, double dblLatestValue, double dblAccumulatedDelta, DateTime timeStamp)
		{
			_iUserId = iUserID;
			_iAccTypeID = iAccTypeID;
			_dblLatestValue = dblLatestValue;
			_dblAccumulatedDelta = dblAccumulatedDelta;
			_iAccumulatorID = iAccumulatorID;
			_timeStamp = timeStamp;
		}

		public int UserID
		{
			get { return _iUserId; }
		}

		public int AccumulatorID
		{
			get { return _iAccumulatorID; }
		}

		public int AccumulatorTypeID
		{
			get { return _iAccTypeID; }
		}

		public double LatestValue
		{
			get { return _dblLatestValue; }
		}

		/// <summary>
		/// Example: a LatestValue of 100 and an AccumulatedDelta of -2.5 are reported as 97.5.
		/// </summary>
		public double AccumulatedDelta
		{
			get { return _dblAccumulatedDelta; }
		}

		public DateTime TimeStamp
		{
			get { return _timeStamp; }
		}
	}
}
