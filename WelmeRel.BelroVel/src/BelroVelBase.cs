using System.Collections.Generic;
using Privitix.Geo;

namespace WelmeRel.BelroVel
{
	/// <summary>
	/// A decoded TZ-AVL text report: the unit ID (IMEI), a track point and status values.
	/// </summary>
	public abstract class BelroVelBase
	{
		private string m_strID = null;
		private TrackPoint m_trackPoint = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		protected BelroVelBase(BelroVelSentence sentence)
		{
			Parse(sentence);
		}

		protected abstract void Parse(BelroVelSentence sentence);

		public string ID
		{
			get { return m_strID; }
		}

		protected void SetID(string strID)
		{
			m_strID = strID;
		}

		public TrackPoint TrackPoint
		{
			get { return m_trackPoint; }
		}

		protected void SetTrackPoint(TrackPoint trackPoint)
		{
			m_trackPoint = trackPoint;
		}

		public Dictionary<string, object> Status
		{
			get { return m_dicStatus; }
		}

		/// <summary>
		/// A repeated name overwrites the earlier value.
		/// </summary>
		protected void AddStatus(string strName, object oValue)
		{
			m_dicStatus[strName] = oValue;
		}
	}
}
