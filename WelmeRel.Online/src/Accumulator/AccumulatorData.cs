using System;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using NLog;
using Privitix.Serialization;


namespace WelmeRel.Online.Accumulator
{

	/// <summary>
	/// Structure used to hold a recorded value
	/// </summary>
	[Serialize]
	public struct AccumulatorData
	{
		private long m_lID;
		private int m_iAccumulatorID;
		private double m_dblValue;
		private double m_dblCorrection;
		private DateTime m_dtTime;
		private string m_strMeasureKey;
		private string m_strAccumulatorName;

		/// <summary>
		/// Constructor for the recorded value
		/// </summary>
		/// <param name="lID"></param>
		/// <param name="iAccumulatorID"></param>
		/// <param name="strAccumulatorName"></param>
		/// <param name="value"></param>
		/// <param name="correction"></param>
		/// <param name="time"></param>
		public AccumulatorData(long lID, int iAccumulatorID, string strAccumulatorName, double value, double correction, DateTime time, string strMeasureKey)
		{
			// Null keys and names become empty strings, so only the default Empty() record holds
			// null strings.
			m_lID = lID;
			m_iAccumulatorID = iAccumulatorID;
			m_dblValue = value;
			m_dblCorrection = correction;
			m_dtTime = time;
			m_strMeasureKey = strMeasureKey ?? string.Empty;
			m_strAccumulatorName = strAccumulatorName ?? string.Empty;
		}

		/// <summary>
		/// Returns an emtpy, invalid record
		/// </summary>
		/// <returns></returns>
		public static AccumulatorData Empty()
		{
			return new AccumulatorData();
		}

		/// <summary>
		/// IF of the accumulator data object
		/// </summary>
		[Serialize("id")]
		public long ID
		{
			get { return m_lID; }
		}

		/// <summary>
		/// ID of the accumulator that this record was recorded for.
		/// </summary>
		[Serialize("accumulatorId")]
		public int AccumulatorID
		{
			get { return m_iAccumulatorID; }
		}

		/// <summary>
		/// Name of the accumulator that this recorded value was recorded for
		/// </summary>
		[Serialize]
		public string AccumulatorName
		{
			get { return m_strAccumulatorName; }
		}

		/// <summary>
		/// The value of the accumulator (RawValue + Corrections)
		/// </summary>
		[Serialize]
		public double Value
		{
			// The sum of the raw reading and the total correction. For example, raw 500 and
			// correction -20 give 480.
			get { return m_dblValue + m_dblCorrection; }
		}

		/// <summary>
		/// The raw, uncorrected value of the accumulator
		/// </summary>
		[Serialize]
		public double RawValue
		{
			get { return m_dblValue; }
		}

		/// <summary>
		/// The total calibration for the value
		/// </summary>
		[Serialize]
		public double Correction
		{
			get { return m_dblCorrection; }
		}


		/// <summary>
		/// The time the accumulator was updated
		/// </summary>
		[Serialize]
		public DateTime TimeStamp
		{
			get { return m_dtTime; }
		}

		/// <summary>
		/// The measure key that the value was calculated in.
		/// </summary>
		[Serialize("localeKey")]
		public string MeasureKey
		{
			get { return m_strMeasureKey; }
		}

		/// <summary>
		/// ToString()
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Format("{0}: {1}", AccumulatorName, Value);
		}
	}
}
