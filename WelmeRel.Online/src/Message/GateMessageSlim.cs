/*
 * Flattens a GateMessage into a compact serializable shape holding the track point's position,
 * velocity, time and validity, plus record values keyed by field ID.
 */
using System;
using System.Collections.Generic;
using Privitix.Geo;
using Privitix.Serialization;
using WelmeRel.Online.Track.DAO;

namespace WelmeRel.Online.Message
{
	[Serialize()]
	public class GateMessageSlim
	{
		[Serialize("pos")]
		public Position Position { get; set; }
		[Serialize("trackId")]
		public int TrackInfoID { get; set; }
		[Serialize("utc")]
		public DateTime UTC { get; set; }
		[Serialize()]
		public bool Valid { get; set; }
		[Serialize("vel")]
		public Velocity Velocity { get; set; }
		[Serialize()]
		public Dictionary<int, object> RecordData { get; set; }

		/// <summary>
		/// The track info ID comes from the caller, not from the message. Records that share a
		/// field ID overwrite each other through the indexer, so the last one in msg.Records wins.
		/// </summary>
		public static GateMessageSlim ToSlim(GateMessage msg, int iTrackInfoID)
		{
			Dictionary<int, object> records = new Dictionary<int, object>();
			foreach (GateMessageRecord r in msg.Records)
			{
				records[r.Field.ID] = r.RecordData.Data;
			}
			GateMessageSlim rslt = new GateMessageSlim();
			rslt.Position = msg.TrackPoint.Position;
			rslt.TrackInfoID = iTrackInfoID;
			rslt.Velocity = msg.TrackPoint.Velocity;
			rslt.UTC = msg.TrackPoint.UTC;
			rslt.Valid = msg.TrackPoint.Valid;
			rslt.RecordData = records;
			return rslt;
		}


	}

}
