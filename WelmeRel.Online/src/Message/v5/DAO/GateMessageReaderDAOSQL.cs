using System;
using System.Data;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Geo;


namespace WelmeRel.Online.Message.v5.DAO
{

	#region GateMessageReaderDAOMSSQL
	/// <summary>
	/// Reader Database Access Object layer for SQL Server.
	/// </summary>
	public class GateMessageReaderDAOMSSQL : GateMessageReaderDAOSQL
	{

	}
	#endregion

	#region GateMessageReaderDAOMySQL
	/// <summary>
	/// Reader Database Access Object layer for MySQL.
	/// </summary>
	public class GateMessageReaderDAOMySQL : GateMessageReaderDAOSQL
	{
		
		
	}
	#endregion


	/// <summary>
	/// Reader Database Access Object layer for SQL.
	/// </summary>
	public abstract class GateMessageReaderDAOSQL : Message.DAO.GateMessageReaderBaseDAOSQL
	{

		/// <summary>
		/// Reads the track points of a track info with their gate message records.
		/// </summary>
		/// <returns>Returns a collection of GateMessages. Or an empty collection if no rows are read.</returns>
		public override IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID)
		{
            // The LEFT JOIN yields one row per record, and one row with null record columns for a
            // point without records. ExecuteReader groups consecutive rows by track_data_id, so
            // each point's rows must arrive together.
            strSQL = "SELECT " +
                        GetTrackDataColumns() + ",\r\n" +
@"		gmr.*,
        ti.owner_id
FROM track_data_v5 td 
        INNER JOIN track_info ti 
        ON ti.track_info_id = td.track_info_id
        LEFT JOIN gate_message_record_v5 gmr 
        ON gmr.track_data_id = td.track_data_id
WHERE td.track_info_id = " + iTrackInfoID + "\r\nORDER BY td.track_data_id";


			

			return ExecuteReader();
		}
		/// <summary>
		/// Returns the track data columns with the prefix td.
		/// </summary>
		/// <returns></returns>
		protected string GetTrackDataColumns()
		{
			return "td.track_info_id, td.track_data_id, td.latitude, td.longitude, td.altitude, td.heading, td.ground_speed, td.time_stamp, td.milliseconds, td.valid";
		}

		/// <summary>
		/// A SQL for filter if to return TrackPoints that are marked as deleted.
		/// </summary>
		/// <param name="bProcessed"></param>
		/// <returns></returns>
		protected string GetFilterDeleted(bool bProcessed)
		{
			// Appends with a leading AND, so it can only follow an existing WHERE condition.
			return bProcessed ? "AND td.deleted_mod != 1" : string.Empty;
		}

		/// <summary>
		/// Executes the data reader and returns the GateMessages read, or
		/// an empty collection if no rows are returned.
		/// </summary>
		protected new IEnumerable<GateMessage> ExecuteReader()
		{
			// A GateMessage is yielded whenever track_data_id changes, holding the records
			// gathered for the previous point; the last point is yielded after the loop. No rows
			// yields nothing.
			long lOldTrackDataId = 0;
			long lCurTrackDataId;
			int iOwnerUserID = 0;
			int iDeviceID = 0;
			int iTrackInfoId = 0;
			DateTime dtGpstimeutc = DateTime.MinValue;
			TrackPoint tpTrackPoint = null;
			List<GateMessageRecord> lstGateMessageRecords = new List<GateMessageRecord>();
			bool bFirst = true;
			
			foreach (IDataReader Reader in Execute())
			{
				lCurTrackDataId = GetLong(Reader, "track_data_id");

                if (lOldTrackDataId != lCurTrackDataId)
                {
                    if (bFirst)
                    {
                        lOldTrackDataId = lCurTrackDataId;
                        dtGpstimeutc = GetUtcDateTimeWithMilliSeconds("time_stamp", "milliseconds");
                        iOwnerUserID = GetInteger("owner_id");
                        iTrackInfoId = GetInteger("track_info_id");
                        // A row with track_info_id 0 takes the device's current position;
                        // iDeviceID is never assigned here, so it is still 0 at this point.
                        if (iTrackInfoId == 0)
                        {
                            Device d = new Device();
                            d.LoadByID(iDeviceID);
                            tpTrackPoint = d.TrackPoint;
                        }
                        else if(lOldTrackDataId!=0)
                            tpTrackPoint= GetTrackPointv5();

                        bFirst = false;
                    }
                    else
                    {
                        yield return new GateMessage(tpTrackPoint, lstGateMessageRecords.ToArray(), dtGpstimeutc, iOwnerUserID, iDeviceID,
                                                    iTrackInfoId);
                        tpTrackPoint = null;
                        lstGateMessageRecords.Clear();
                        dtGpstimeutc = GetUtcDateTimeWithMilliSeconds("time_stamp", "milliseconds");
                        iOwnerUserID = GetInteger("owner_id");
                        iTrackInfoId = GetInteger("track_info_id");
                        if (iTrackInfoId == 0)
                        {
                            Device d = new Device();
                            d.LoadByID(iDeviceID);
                            tpTrackPoint = d.TrackPoint;
                        }
                        else if (lOldTrackDataId != 0)
                            tpTrackPoint = GetTrackPointv5();
                    }
                }

				GateMessageRecord grStruct = ReaderToRecord();
				if(grStruct != null)
					lstGateMessageRecords.Add(grStruct);
				// Updated after the record is added, so the next row's id is compared with this
				// one.
				lOldTrackDataId = lCurTrackDataId;
			}
            if (lOldTrackDataId != 0)
				yield return new GateMessage(0, tpTrackPoint, lstGateMessageRecords.ToArray(), dtGpstimeutc, iOwnerUserID, iDeviceID, iTrackInfoId);
		}

		/// <summary>
		/// Reads the current row in the the Reader and returns a struct.
		/// </summary>
		/// <returns></returns>
		protected GateMessageRecord ReaderToRecord()
		{
			// Rows whose field id is unknown, including null record columns from the LEFT JOIN,
			// return null and are not added.
			MessageField? grOpt = MessageFieldReader.GetReader().FindMessageField(GetInteger("msg_field_id"));

			if (grOpt.HasValue)
			{
				double? dResult = null;
				bool? bResult = null; ;
				DateTime? tResult = null; ;
				int? iResult = null; ;
				string sResult = null;


				Type t = grOpt.Value.FieldType;

				//can't contain more than one way of storing the data.
				if (t.Equals(typeof(double)))
					dResult = GetDouble("data_double");
				else if (t.Equals(typeof(bool)))
					bResult = GetBool("data_bool");
				else if (t.Equals(typeof(string)))
				{
					if(!IsDBNull("data_text"))
					sResult = GetString("data_text");
					else sResult = String.Empty;
				}

				GateMessageRecord grStruct = new OriginalMessageRecord(GetLong("track_data_id"), grOpt.Value, bResult, iResult, dResult, sResult, tResult, true, GetBool("save_changes_only"));
				return grStruct;
			}
			else
				return null;
		}
	}


}
