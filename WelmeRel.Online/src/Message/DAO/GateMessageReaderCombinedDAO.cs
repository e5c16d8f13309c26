using System;
using System.Data;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Geo;
using Privitix.Functional.Linq;

using WelmeRel.Online.Track.DAO;
using WelmeRel.Tracks.v5;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Message.v5.DAO;
using WelmeRel.Online.Message.v6.DAO;

namespace WelmeRel.Online.Message.DAO
{
	/// <summary>
	/// This dao is a mix of different versions of gate storage tables. This way the track part can be handled by the same dao.
	/// </summary>
	public class GateMessageReaderCombinedDAO : DAOReaderBase
	{
		/// <summary>
		/// Old initial gate dao
		/// </summary>
		private GateMessageReaderBaseDAOSQL m_DaoOld;
		/// <summary>
		/// V5 gate storage dao
		/// </summary>
		private GateMessageReaderBaseDAOSQL m_DaoV5;
		/// <summary>
		/// V6 gate storage dao
		/// </summary>
		private GateMessageReaderBaseDAOSQL m_DaoV6;

		string m_sql;

		/// <summary>
		/// Gets the dao for old initial gate storage
		/// </summary>
		protected IGateMessageReaderDAO OldDAO
		{
			get
			{
				// Created on first use and then reused for this instance.
				return m_DaoOld ?? (m_DaoOld = GateDAOFactory.GetDAOFactory().GetGateMessageReaderDAO());
			}
		}

		/// <summary>
		/// Gets the dao for V5 storage
		/// </summary>
		protected IGateMessageReaderDAO V5DAO
		{
			get
			{
				return m_DaoV5 ?? (m_DaoV5 = GateMessageDAOFactory.GetDAOFactory().GetGateMessageReaderDAO());
			}
		}

		/// <summary>
		/// Gets the dao for V6 storage
		/// </summary>
		protected IGateMessageReaderDAO V6DAO
		{
			get
			{
				return m_DaoV6 ?? (m_DaoV6 = GateMessageDAOFactoryV6.GetDAOFactory().GetGateMessageReaderDAO());
			}
		}

		/// <summary>
		/// Gets the appropriate dao for the supplied version
		/// </summary>
		/// <param name="version">The version of the dao</param>
		/// <returns>An IGateMessageReaderDAO for the supplied version</returns>
		protected IGateMessageReaderDAO GetDAOByVersion(TrackVersion version)
		{
			// An unrecognised version throws instead of falling back to some other storage.
			if (version == TrackVersion.V6)
				return V6DAO;
			else if (version == TrackVersion.V5)
				return V5DAO;
			else if (version == TrackVersion.Old)
				return OldDAO;
			else
				throw new InvalidOperationException("Unknown track version");
		}

		/// <summary>
		/// Gets the appropriate dao for the supplied track
		/// </summary>
		/// <param name="iTrackInfo">Track id to get storage dao for</param>
		/// <returns>An IGateMessageReaderDAO for the supplied track</returns>
		protected IGateMessageReaderDAO GetDAOByTrack(int iTrackInfo)
		{
			// The storage version is looked up per track, so tracks from different versions can be
			// read through one call.
			return GetDAOByVersion(TrackStorageInfo.GetTrackVersion(iTrackInfo));
		}

		/// <summary>
		/// Gets the latest records for the supplied users
		/// </summary>
		/// <param name="arrUserID">User ids to get latest records for</param>
		/// <param name="bFilterNotMapped">Valid only if at least one field matches any field in a users' assigned device definition</param>
		/// <returns>An enumerable containing a GateMessage record</returns>
		public IEnumerable<GateMessage> LoadLatestUniqueRecordsByUser(int[] arrUserID, bool bFilterNotMapped)
		{
			// A null or empty list returns an empty sequence without running a query, since an
			// empty IN list would not be valid SQL.
			if (arrUserID == null || arrUserID.Length == 0)
				return Privitix.Collections.Enumerable.Empty<GateMessage>();

			string strJoinLatestNotMapped = "";
			if (bFilterNotMapped)
			{
				// The inner joins keep only latest values whose field is in the dictionary of a
				// device owned by the user; a user with no matching device gets no rows.
				strJoinLatestNotMapped = "JOIN device d ON d.owner_id = grl.user_id " +
					"JOIN msg_field_dictionary_entry mfde ON mfde.msg_field_dict_id = d.msg_field_dict_id AND mfde.out_msg_field_id = grl.msg_field_id ";
			}
			string joinMatches = bFilterNotMapped ? strJoinLatestNotMapped : string.Empty;

			// ExecuteRecordLatest groups consecutive rows, so rows for one user must come
			// together, ordered by time stamp within a user.
			m_sql = "SELECT grl.* FROM gate_record_latest_v2 grl " + joinMatches +
				"WHERE grl.user_id IN " + DAOBase.BuildWhereInSQLString(arrUserID)
				+ " ORDER by grl.user_id, grl.time_stamp";
		
			return ExecuteRecordLatest();
		}

		/// <summary>
		/// Gets the simplified changed unique records for the supplied users
		/// </summary>
		/// <param name="arrUserIDs">User ids to get records for</param>
		/// <param name="bFilterNotMapped">Valid only if at least one field matches any field in a users' assigned device definition</param>
		/// <returns>An dictionary where userid is the key and the message is stored in a list</returns>
		public Dictionary<int, List<GateMessage>> LoadSimplifiedChangedUniqueRecordsByUserRange(int[] arrUserIDs, bool bFilterNotMapped)
		{
			Dictionary<int, List<GateMessage>> dictMessages = new Dictionary<int, List<GateMessage>>();

			// ToList runs the query once before grouping begins.
			foreach (GateMessage message in LoadLatestUniqueRecordsByUser(arrUserIDs, bFilterNotMapped).ToList())
			{
				if (!dictMessages.ContainsKey(message.UserID))
					dictMessages[message.UserID] = new List<GateMessage>();

				dictMessages[message.UserID].Add(message);
			}

			return dictMessages;
		}

		/// <summary>
		/// Turns consecutive rows with the same user and time stamp into one GateMessage with no
		/// position and an invalid track point.
		/// </summary>
		private IEnumerable<GateMessage> ExecuteRecordLatest()
		{
			int iUserId = 0;
			DateTime dtUTCTimeStamp = DateTime.MinValue;
			bool bFirst = true;
			List<GateMessageRecord> lstMessageRecord = new List<GateMessageRecord>();

			foreach (IDataReader reader in Execute())
			{
				if (bFirst)
				{
					dtUTCTimeStamp = GetUTCDateTime(reader, "time_stamp");
					iUserId = GetInteger(reader, "user_id");
					bFirst = false;
				}

				//IF time_stamp changes OR user_id changes THEN
				else if (dtUTCTimeStamp != GetUTCDateTime(reader, "time_stamp") || iUserId != GetInteger("user_id"))
				{
					yield return new GateMessage(new TrackPoint(new Position(), new Velocity(), dtUTCTimeStamp, false), lstMessageRecord.ToArray(), dtUTCTimeStamp, iUserId, 0, 0);
					dtUTCTimeStamp = GetUTCDateTime(reader, "time_stamp");
					iUserId = GetInteger(reader, "user_id");
					lstMessageRecord = new List<GateMessageRecord>();
				}

				// Rows whose field id is not known are skipped but still count toward grouping.
				MessageField? msgField = MessageFieldReader.GetReader().FindMessageField(GetInteger(reader, "msg_field_id"));
				if (msgField == null)
					continue;

				object value = null;
				// Takes the first non-null column in the order bool, double, text.
				if (!IsDBNull( reader, "data_bool" ))
					value = GetBool(reader, "data_bool");
				else if (!IsDBNull( reader, "data_double" ))
					value = GetDouble(reader, "data_double");
				else
					value = GetString(reader, "data_text");

				if (value == null)
					continue;

				lstMessageRecord.Add(GateMessageRecord.NewRecord( msgField.Value, value, GetBool(reader, "save_changes_only")));
			}

			// Sends out the final group; when no row was read, nothing is returned.
			if (lstMessageRecord.Count > 0)
			{
				yield return new GateMessage(new TrackPoint(new Position(), new Velocity(), dtUTCTimeStamp, false), lstMessageRecord.ToArray(), dtUTCTimeStamp, iUserId, 0, 0);
			}
		}

		public IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID, DateTime dtUtcStart, DateTime dtUtcStop, bool bValid)
		{
			// Time bounds are inclusive on both ends; when bValid is true only valid points are
			// kept.
			List<GateMessage> tracks = GetDAOByTrack(iTrackInfoID).GetGateMessageByTrackInfo(iTrackInfoID).
				Where(message => message.TrackPoint.UTC >= dtUtcStart && message.TrackPoint.UTC <= dtUtcStop && (!bValid || message.TrackPoint.Valid == bValid)).ToList();

			// Sorted by UTC after filtering, because the order from the storage readers is not
			// relied on.
			tracks.Sort((left, right) => left.TrackPoint.UTC.CompareTo(right.TrackPoint.UTC));

			return tracks;
		}

		protected override string GetSqlCommand()
		{
			return m_sql;
		}
	}
}
