using System;

namespace WelmeRel.Online.Accumulator
{
	/// <summary>
	/// Resolve Accumulator values for multiple messages
	/// </summary>
	public class AccumulatorBatchResolver
	{
		private int m_iUserID;
		private int m_iApplicationID;

		/// <summary>
		/// Default contructor
		/// </summary>
		public AccumulatorBatchResolver()
		{
		}
		/// <summary>
		/// Current set UserID. Default 0
		/// </summary>
		public int UserID
		{
			get { return m_iUserID; }
		}
		/// <summary>
		/// Current set ApplicationID. Default 0
		/// </summary>
		public int ApplicationID
		{
			get { return m_iApplicationID; }
		}

		/// <summary>
		/// Set the context for resolving accumulator values
		/// </summary>
		/// <param name="iApplicationID"></param>
		/// <param name="iUserID"></param>
		public void SetContext(int iApplicationID, int iUserID)
		{
			// A context change drops every cache, because field-to-accumulator mapping and loaded
			// values depend on application and user.
			if (m_iApplicationID != iApplicationID ||
				m_iUserID != iUserID)
			{
				m_iUserID = iUserID;
				m_iApplicationID = iApplicationID;
				m_dicFieldAcc = null;
				m_dicAccData = null;
				m_dicAccMaxLoadedTime = null;
				m_dicAccMinLoadedTime = null;
			}
		}

		/// <summary>
		/// How many hours forward should we cache?
		/// </summary>
		public static readonly TimeSpan MaxLookAhead = TimeSpan.FromHours(12);

		#region Resolve value

		/// <summary>
		/// Resolve Accumulator value based on timestamp.
		/// If ApplicationID and UserID is 0 no context / grouping will be applied. 
		/// </summary>
		/// <param name="iMessageFieldID">MessageFieldId for the Accumulator (Map to Accumulator.AccumulatorTypeID.MessageFieldID</param>
		/// <param name="dtTimeStamp">Timestamp</param>
		/// <returns></returns>
		public AccumulatorData ResolveValue(int iMessageFieldID, DateTime dtTimeStamp)
		{
			if (m_dicAccData == null)
			{
				m_dicAccData = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<AccumulatorData>>();
				m_dicAccMaxLoadedTime = new System.Collections.Generic.Dictionary<int, DateTime>();
				m_dicAccMinLoadedTime = new System.Collections.Generic.Dictionary<int, DateTime>();
			}


			// Returns the empty record when the field maps to no accumulator or no record is at or
			// before the time.
			AccumulatorData accDataReturn = AccumulatorData.Empty();
			int accumulatorID = m_GetAccumulator(iMessageFieldID);
			if (accumulatorID != 0)
			{
				//Load new values if cache is cleared or if data is not in the current cached interval.
				if ((!m_dicAccData.ContainsKey(accumulatorID)) ||
					(m_dicAccMinLoadedTime[accumulatorID] > dtTimeStamp) ||
					(dtTimeStamp > m_dicAccMaxLoadedTime[accumulatorID]))
				{
					DateTime dtTimeStampMax = dtTimeStamp + AccumulatorBatchResolver.MaxLookAhead;
					m_dicAccData[accumulatorID] = new System.Collections.Generic.List<AccumulatorData>(new AccumulatorDataReader().GetValues(accumulatorID, dtTimeStamp, dtTimeStampMax));
					m_dicAccMinLoadedTime[accumulatorID] = dtTimeStamp;
					m_dicAccMaxLoadedTime[accumulatorID] = dtTimeStampMax;
				}

				// Relies on the list being sorted by time; the last entry at or before the time is
				// kept.
				foreach (AccumulatorData accData in m_dicAccData[accumulatorID])
				{
					if (accData.TimeStamp <= dtTimeStamp)
					{
						accDataReturn = accData;
					}
					else
					{
						//Found the first point after timeStamp
						break;
					}
				}
			}
			return accDataReturn;
		}

		private System.Collections.Generic.Dictionary<int, int> m_dicFieldAcc = null;
		private System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<AccumulatorData>> m_dicAccData = null;
		private System.Collections.Generic.Dictionary<int, DateTime> m_dicAccMaxLoadedTime = null;
		private System.Collections.Generic.Dictionary<int, DateTime> m_dicAccMinLoadedTime = null;

		private int m_GetAccumulator(int iMessageFieldID)
		{
			if (m_dicFieldAcc == null)
			{
				m_dicFieldAcc = new System.Collections.Generic.Dictionary<int, int>();
				AccumulatorReader reader = new AccumulatorReader();
				// Loads field info for this application and for type 0 together.
				int [] arTypeIDs = new int[] {this.m_iApplicationID, 0};
				foreach (AccumulatorFieldInfo info in reader.GetFieldInfo(this.m_iUserID, arTypeIDs))
				{
					m_dicFieldAcc[info.MsgFieldID] = info.AccumulatorID;
				}
			}

			int iAccumulatorID;
			if (m_dicFieldAcc.TryGetValue(iMessageFieldID, out iAccumulatorID))
			{
				return iAccumulatorID;
			}
			// Zero means the field has no accumulator in this context.
			return 0;
		}
		#endregion
	}
}
