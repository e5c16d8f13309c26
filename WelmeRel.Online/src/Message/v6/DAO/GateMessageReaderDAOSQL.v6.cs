using System;
using System.Data;
using Privitix.Message;
using System.Data.Common;
using Privitix.Geo;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.DAO;
using System.Linq;

namespace WelmeRel.Online.Message.v6.DAO
{
	public class GateMessageReaderDAOMSSQLV6 : GateMessageReaderDAOSQLV6 {}

	public class GateMessageReaderDAOMySQLV6 : GateMessageReaderDAOSQLV6 {}

	public abstract class GateMessageReaderDAOSQLV6 : WelmeRel.Online.Message.DAO.GateMessageReaderBaseDAOSQL
	{
		/// <summary>
		/// Gets messages for the track info.
		/// </summary>
		public override IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID)
		{
			// The LEFT JOIN yields one row per stored field value, and still one row for a track
			// point that has no field values. Rows are ordered by key so rows for one track point come back
			// next to each other, because ExecuteReader groups rows by a change of key.
			strSQL = @"SELECT " + GetTrackDataColumns() + @",
						gmr.*,
						ti.owner_id
				FROM track_data_v6 td 
						INNER JOIN track_info ti 
						ON ti.track_info_id = td.track_info_id
						LEFT JOIN gate_message_record_v6 gmr 
						ON gmr.track_info_id = td.track_info_id AND gmr.sequence_num = td.sequence_num 
				WHERE td.track_info_id = " + iTrackInfoID + @"
				ORDER BY td.track_info_id, td.sequence_num";

			return ExecuteReader();
		}

		protected string GetTrackDataColumns ()
		{
			return @"td.track_info_id, td.sequence_num, td.latitude, td.longitude, td.altitude, td.heading, td.ground_speed, td.time_stamp, td.milliseconds, td.valid";
		}

		/// <summary>
		/// Groups consecutive rows that share the same track_info_id and sequence_num into one
		/// GateMessage. A message is yielded when the key changes, and once more after the last
		/// row.
		/// </summary>
		protected IEnumerable<GateMessage> ExecuteReader()
		{
			long previousTrackDataId = 0;
			long trackDataID = 0;
			// iDeviceID is never read from a row, so it stays 0 in every message and in the device
			// lookup.
			int iUserID = 0, iDeviceID = 0, iTrackInfoID = 0;
			DateTime dateSent = DateTime.MinValue;
			TrackPoint tpInRecord = null;
			List<GateMessageRecord> recordList = new List<GateMessageRecord>();
			
			bool firstRowNonConst = true;
			foreach (IDataReader currentRow in Execute())
			{
				// The key combines track_info_id and sequence_num, so the key 0 is treated as "no
				// previous row".
				trackDataID = TPKeyV6.CreateID(GetInteger("track_info_id"), GetInteger("sequence_num"));

				if (previousTrackDataId != trackDataID)
				{
					if (firstRowNonConst)
					{
						previousTrackDataId = trackDataID;
						dateSent = GetUtcDateTimeWithMilliSeconds("time_stamp", "milliseconds");
							
						iUserID = GetInteger("owner_id");
						iTrackInfoID = GetInteger("track_info_id");
						// iTrackInfoID of 0 means there is no track row, so the device's current
						// track point is used instead.
						if (iTrackInfoID == 0) // create a constant context from device table
						{
							Device device = new Device();
							device.LoadByID(iDeviceID);
							tpInRecord = device.TrackPoint;
						}
						else if(previousTrackDataId != 0)
						{
							tpInRecord = GetTrackPointV6 ();
						}
						firstRowNonConst = false;
					}
					else
					{
						// The message is built from the previous group before the state is reset
						// for the current row.
						yield return new GateMessage(tpInRecord, recordList.ToArray(), dateSent, iUserID, iDeviceID, iTrackInfoID);

						// The list is cleared, not replaced, which is safe because ToArray above
						// already copied the records.
						tpInRecord = null;
						recordList.Clear();

						dateSent = GetUtcDateTimeWithMilliSeconds("time_stamp", "milliseconds");
						iUserID = GetInteger("owner_id");

						iTrackInfoID = GetInteger("track_info_id");
						if (iTrackInfoID == 0) // create a constant context from device table
						{
							Device device = new Device();
							device.LoadByID(iDeviceID);
							tpInRecord = device.TrackPoint;
						}
						else if(previousTrackDataId != 0)
						{
							tpInRecord = GetTrackPointV6 ();
						}
					}
				}

				// Add record.
				GateMessageRecord recordNew = ReaderToRecord();
				// Rows with no field value, or with an unknown field id, add no record.
				if (recordNew != null)
				{
					recordList.Add(recordNew);
				}

				// Get ready for next loop.
				previousTrackDataId = trackDataID;
				recordNew = null;
			}
			
			// No rows found.
			if (previousTrackDataId == 0)
				yield break;
						
			yield return new GateMessage(tpInRecord, recordList.ToArray(), dateSent, iUserID, iDeviceID, iTrackInfoID);
		}

		protected GateMessageRecord ReaderToRecord()
		{
			var nullableField = MessageFieldReader.GetReader().FindMessageField(GetInteger("msg_field_id"));

			if (!nullableField.HasValue)
			{
				return null;
			}

			double? data_double = null;
			bool? data_bool = null;
			DateTime? data_timestamp = null;
			int? data_integer = null;
			string data_text = null;
			
			// Only double, bool and string values are read. Other field types get a record whose
			// data values are all null.
			Type fieldType = nullableField.Value.FieldType;
			if (fieldType.Equals(typeof(Double)))
				data_double = GetDouble("data_double");
			else if (fieldType.Equals(typeof(Boolean)))
				data_bool = GetBool("data_bool");
			else if (fieldType.Equals(typeof(String)))
				data_text = IsDBNull("data_text") ? string.Empty : GetString("data_text");

			// Create an original record. The tp id is special for the original field record.
			long trackDataId = TPKeyV6.CreateID(GetInteger("track_info_id"), GetInteger("sequence_num"));
			GateMessageRecord recordNew = new OriginalMessageRecord(trackDataId, nullableField.Value, data_bool, data_integer, data_double, data_text, data_timestamp, true /* always piggyback original records */, GetBool("save_changes_only"));
			
			return recordNew;
		}
	}
}
