using Privitix.Geo;
using Privitix.Serialization;

namespace WelmeRel.Online.Message
{
	/// <summary>
	/// Represents a Gate message created by a WelmeRel GateServer, i.e in a ruleChain
	/// Do not set ID
	/// </summary>
	public class GhostGateMessage : GateMessage
	{

		/// <summary>
		/// Initializes a new instance of GhostGateMessage
		/// </summary>
		/// <param name="tp"></param>
		/// <param name="arrRecords"></param>
		/// <param name="dtUTC"></param>
		/// <param name="iUserID"></param>
		/// <param name="iDeviceID"></param>
		public GhostGateMessage(TrackPoint tp, GateMessageRecord[] arrRecords, System.DateTime dtUTC, int iUserID, int iDeviceID)
			: base(0, tp, arrRecords, dtUTC, iUserID, iDeviceID, 0) { }

		/// <summary>
		/// Initializes a new instance of GhostGateMessage
		/// </summary>
		/// <param name="longID"></param>
		/// <param name="tp"></param>
		/// <param name="arrRecords"></param>
		/// <param name="dtUTC"></param>
		/// <param name="iUserID"></param>
		/// <param name="iDeviceID"></param>
		public GhostGateMessage(long longID, TrackPoint tp, GateMessageRecord[] arrRecords, System.DateTime dtUTC, int iUserID, int iDeviceID)
			: base(longID, tp, arrRecords, dtUTC, iUserID, iDeviceID, 0) { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="longID">ID in database</param>
		/// <param name="tp">Track point included in GateMessage</param>
		/// <param name="arrRecords">Records included in GateMessage</param>
		/// <param name="dtUTC">Date that the posting server recieved in UTC</param>
		/// <param name="iUserID">Database ID of owner of GateMessage</param>
		/// <param name="iDeviceID">Database ID of device that created GateMessage</param>
		/// <param name="iTrackInfoID"></param>
		public GhostGateMessage(long longID, TrackPoint tp, GateMessageRecord[] arrRecords, System.DateTime dtUTC, int iUserID, int iDeviceID, int iTrackInfoID)
			: base(longID, tp, arrRecords, dtUTC, iUserID, iDeviceID, iTrackInfoID)
		{
			// The base constructor already sets these fields; setting them again here gives the
			// same values.
			this.m_longID = longID;
			this.m_tp = tp;
			this.m_arrRecords = arrRecords;
			this.m_dtUtc = dtUTC;
			this.m_iUserID = iUserID;
			this.m_iDeviceID = iDeviceID;
			this.m_iTrackInfoID = iTrackInfoID;
		}
	}
}
