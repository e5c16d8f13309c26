/*
 * Buffers gate message records for one track point and writes them to the gate_message_record_v6
 * table through the DataSet inherited from DAOBase. Callers add records with AddRecord or
 * AddOrReplaceRecord, set TrackPointId, then call Update. Update deletes rows for stored records
 * no longer flagged for saving, inserts or updates rows for pending records flagged for saving,
 * and then pushes the changes through base.Update. m_lstOldRecords carries records known to be
 * stored across calls, while m_lstRecords holds the pending set and is emptied only after a
 * successful base update. DataRowToBag turns loaded rows back into records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using Privitix.DAO;
using Privitix.Message;
using Gps = WelmeRel.Tracks;
using WelmeRel.Online.Directory;
using Privitix.Geo;
using Privitix;
using WelmeRel.Online.Track;
using WelmeRel.Online.Track.DAO;



namespace WelmeRel.Online.Message.v6.DAO
{
	/// <summary>
	/// Writes gatemessages to the database.
	/// 
	/// When using methods on this class no standard Begin Commit Rollback is needed. It's built in.
	/// 
	/// </summary>
	public class GateMessageWriterDAOSQLV6 : DAOBase, WelmeRel.Online.Message.DAO.IGateMessageWriterDAOSQL
	{		
		/// <summary>
		/// The same name is registered as a table in the constructor and used for every row lookup,
		/// so the two must stay identical.
		/// </summary>
		private const string m_strRecordTableName = "gate_message_record_v6";

		/// <summary>
		/// Initializes all tables in this class.
		/// </summary>
		public override void Reset()
		{
			// Clears both record lists and the recorder as well, so a reused writer carries no
			// records from a previous track point.
			base.Reset();
			m_lstRecords.Clear();
			m_lstOldRecords.Clear();
            m_trackRec = null;
		}
		/// <summary>
		/// Pending records, kept unique by the pair TrackDataID and Field.ID through
		/// AddOrReplaceRecord.
		/// </summary>
		private List<GateMessageRecord> m_lstRecords = new List<GateMessageRecord>();
		/// <summary>
		/// Records already stored or carried over; Update uses them to find rows that must be
		/// deleted.
		/// </summary>
		private List<GateMessageRecord> m_lstOldRecords = new List<GateMessageRecord>();
		private Gps.TrackRecorder m_trackRec = null;

		public GateMessageWriterDAOSQLV6()
			: base(null)
		{			
			AddTable(m_strRecordTableName);            
		}

		public long TrackPointId { get; set; }
        public int UserID { get; set; }
        public int DeviceID { get; set; }
			
		/// <summary>
		/// Yields stored records first and then pending ones.
		/// </summary>
		public IEnumerable<GateMessageRecord> GateMessageRecords
		{
			get
			{
				foreach (GateMessageRecord grStruct in m_lstOldRecords)
					yield return grStruct;

				foreach (GateMessageRecord grStruct in m_lstRecords)
					yield return grStruct;
			}
		}



        /// <summary>
        /// Adds a gate message record to be written into the database.
        /// It is writing the record with it's gatemetadata.
        /// </summary>
        /// <param name="newRecord">The record to be written.</param>
        public void AddRecord(GateMessageRecord newRecord)
		{
			AddOrReplaceRecord(newRecord);
		}

		public void RemoveRecord(GateMessageRecord record)
		{
			// Only pending records are removed; a record already moved to m_lstOldRecords stays
			// there.
			m_lstRecords.RemoveAll(r => r.TrackDataID == record.TrackDataID && r.Field.ID == record.Field.ID);
		}

		/// <summary>
		/// Adds or replaces Record. </summary>
		/// <param name="newRecord">Record to add or replace</param>
		public void AddOrReplaceRecord(GateMessageRecord newRecord)
		{
			// A record with the same TrackDataID and Field.ID is replaced in place and keeps its
			// list position; otherwise the new record is appended.
			int existing = m_lstRecords.FindIndex(r => r.TrackDataID == newRecord.TrackDataID && r.Field.ID == newRecord.Field.ID);
			if (existing > -1)
			{
				m_lstRecords[existing] = newRecord;
			}
			else
			{
				m_lstRecords.Add(newRecord);
			}
		}

        public Gps.TrackRecorder TrackRecorder { get { return m_trackRec; } set { m_trackRec = value; } }
		
		private DataRow m_FindRecordRow(long lTrackDataId, int iMessageFieldId)
		{
			DataRow rowSelected = null;

			// A non-positive id or field id returns null without scanning the table.
			if (lTrackDataId > 0 && iMessageFieldId > 0)
			{
				// The combined id is split into a track info id and a sequence number, which are
				// the table's key columns together with msg_field_id.
				TPKeyV6 id = TPKeyV6.ParseID(lTrackDataId);

				foreach (DataRow dr in this.DataSet.Tables[m_strRecordTableName].Rows)
				{
					// Rows deleted earlier in the same Update are skipped, so they are never
					// matched again.
					if (dr.RowState != DataRowState.Deleted &&
						GetLong("track_info_id", dr) == id.TrackInfoID &&
						GetInteger("sequence_num", dr) == id.Sequence &&
						GetInteger("msg_field_id", dr) == iMessageFieldId)
					{
						rowSelected = dr;
						break;
					}
				}
			}

			return rowSelected;
		}


        /// <exception cref="InvalidOperationException">Thrown when TrackPointId is not set.</exception>
        public override void Update()
		{
			// Every row key is derived from TrackPointId, so Update cannot run without it.
			if (TrackPointId <= 0)
				throw new InvalidOperationException("TrackPointID is not set.");

			//need to delete all the record that have smd_save_changes and are not saved in current row.
			List<GateMessageRecord> lstTmpRecordsRemove = new List<GateMessageRecord>();
			foreach (GateMessageRecord grStruct in m_lstOldRecords)
			{
				// A stored record whose SaveFlag is false has its row deleted, and it is dropped
				// from m_lstOldRecords even when no row was found.
				if (grStruct.SaveFlag == false)
				{
					//isant in list of current records, delete

					DataRow dr = m_FindRecordRow(grStruct.TrackDataID, grStruct.Field.ID);
					if (dr != null)
						dr.Delete();

					lstTmpRecordsRemove.Add(grStruct);
				}
			}

			m_lstOldRecords.RemoveAll(grStruct => lstTmpRecordsRemove.Contains(grStruct));



			//update or insert all records into the database
			foreach (GateMessageRecord grStruct in m_lstRecords)
			{
				if (grStruct.SaveFlag == true)
				{
					// The lookup uses TrackPointId rather than the record's own TrackDataID, so
					// every pending record is written against the current point and is then
					// rebound to it by SetTrackDataID.
					DataRow dr = m_FindRecordRow(TrackPointId, grStruct.Field.ID);

					if (dr == null)
						dr = this.DataSet.Tables[m_strRecordTableName].NewRow();

					TPKeyV6 id = TPKeyV6.ParseID(TrackPointId);
					SetInteger(dr, "track_info_id", id.TrackInfoID);
					SetInteger(dr, "sequence_num", id.Sequence);
					SetInteger(dr, "msg_field_id", grStruct.Field.ID);
					
					grStruct.SetTrackDataID(TrackPointId);
					grStruct.TrackInfoID = id.TrackInfoID;
					SetBool(dr, "save_changes_only", grStruct.SaveChangesOnly);
					
					// Only bool, double and string values fill a data column; any other type
					// leaves the data columns unset.
					Type t = grStruct.OriginalRecord.RecordData.DataType;
					if (t.Equals(typeof(bool)))
						SetBool(dr, "data_bool", (bool)grStruct.OriginalRecord.RecordData.Data);
					else if (t.Equals(typeof(double)))
						SetDouble(dr, "data_double", (double)grStruct.OriginalRecord.RecordData.Data);
					else if (t.Equals(typeof(string)))
					{
						string v = (string)grStruct.OriginalRecord.RecordData.Data;
						// Text is cut to its first 255 characters, so a 300-character value is
						// stored as characters 0 to 254.
						if (v.Length > 255)
                        {
							SetString(dr, "data_text", v.Substring(0, 255));
                        }
						else SetString(dr, "data_text", v);
					}

					// A detached row is a new one, so it is added to the table and its record is
					// remembered as stored; rows that already existed were tracked before.
					if (dr.RowState == DataRowState.Detached)
					{
						this.DataSet.Tables[m_strRecordTableName].Rows.Add(dr);
						//add it to m_lstOldRecords if it is inserted only. Modified rows are already in the list.
						m_lstOldRecords.Add(grStruct);
					}
				}
				else if(grStruct.Unchanged)
					m_lstOldRecords.Add(grStruct);
                else if(grStruct.Piggybacking)
                    m_lstOldRecords.Add(grStruct);
            }



			try
			{
				base.Update();
			}
			catch (DAOException e)
			{
				// Without an inner exception the code is 0, which matches neither checked code.
				int iErrorCode = e.InnerException != null ? DAOFactory.GetErrorCode(e.InnerException) : 0;

				// One error code is checked when the database type is MySQL and another for any
				// other type; either one triggers FixDirtyCount before the exception is passed on.
				if((iErrorCode == 1062 && DAOFactory.DatabaseType.Equals("MySQL", StringComparison.InvariantCultureIgnoreCase))||
                    (!DAOFactory.DatabaseType.Equals("MySQL", StringComparison.InvariantCultureIgnoreCase) && iErrorCode == 2627))
				{
					FixDirtyCount();   
				}

				throw;
			}
            // Reached only after base.Update succeeds, so a failed write keeps the pending records
            // for another attempt.
            m_lstRecords.Clear();
		}

        /// <summary>
        /// Routine for fixing dirty count in the tracking server database.
        /// After writing of track_point & gate message in the database routine check maximum sequence number 
        /// and write it in track_info table if required
        /// </summary>
		private void FixDirtyCount()
		{
		    TPKeyV6 id = TPKeyV6.ParseID(TrackPointId);
            int trackInfoId = id.TrackInfoID;
            // The work is handed to TransactionDoneHelper as a callback; the callback does not
            // read its transaction or success arguments.
            TransactionDoneHelper.OnTransactionDone((Privitix.DAO.Transaction tran, bool succesful) =>
                {
                    // DirtyCount is only ever raised: with DirtyCount 5 and a maximum sequence of
                    // 8 it becomes 8, while with DirtyCount 9 no update is made.
                    int sequence = Convert.ToInt32(ExecuteScalar(@"SELECT max(sequence_num) FROM gate_message_record_v6 WHERE track_info_id = " + trackInfoId));
                    Gps.TrackInfo ti = new Gps.TrackInfo();
                    ti.LoadByID(trackInfoId);
                    if (ti.DirtyCount < sequence)
                    {
                        ti.DirtyCount = sequence;
                        ti.Update();
                    }
                }
            );
		}
		
		/// <summary>
		/// The empty override means no inserted-row handling from the base class runs for this
		/// writer.
		/// </summary>
		protected override void OnRowInserted(RowUpdatedEventArgs e)
		{

		}

		public static GateMessageRecord DataRowToBag(DataRow drGateRecord, DataRow drMsgField, MessageField? msgField)
		{
			double? dResult = null;
			bool? bResult = null; ;
			DateTime? tResult = null; ;
			int? iResult = null; ;
			string sResult = null;



			// Only the first non-null column is used, in the order double, bool, text; when all
			// three are null the value becomes an empty string.
			if (!DataRowFieldReader.IsDBNull(drGateRecord, "data_double"))
				dResult = DataRowFieldReader.GetDouble("data_double", drGateRecord);
			else if (!DataRowFieldReader.IsDBNull(drGateRecord, "data_bool"))
				bResult = DataRowFieldReader.GetBool("data_bool", drGateRecord);
			else if (!DataRowFieldReader.IsDBNull(drGateRecord, "data_text"))
				sResult = DataRowFieldReader.GetString("data_text", drGateRecord);
			else
				sResult = String.Empty;

			// When no field is passed in, it is built from the columns of drMsgField.
			if(msgField == null)
			msgField = new MessageField(DataRowFieldReader.GetInteger("msg_field_id", drMsgField),
				DataRowFieldReader.GetInteger("msg_ns_id", drMsgField),
				DataRowFieldReader.GetString("name", drMsgField),
				DataRowFieldReader.GetString("description", drMsgField),
				DataRowFieldReader.GetSystemType("type", drMsgField), 
				DataRowFieldReader.GetString("unit_name", drMsgField),
				DataRowFieldReader.GetString("localization_key", drMsgField));


			// The key columns are combined back into one track data id, the reverse of
			// TPKeyV6.ParseID in Update.
			Int64 trackID = TPKeyV6.CreateID(DataRowFieldReader.GetInteger("track_info_id", drGateRecord), DataRowFieldReader.GetInteger("sequence_num", drGateRecord));
			

			GateMessageRecord grBag = new OriginalMessageRecord(trackID, msgField.Value, bResult, iResult, dResult, sResult, tResult, true, DataRowFieldReader.GetBool("save_changes_only", drGateRecord));
			return grBag;
		}

		public TrackVersion TrackVersion {get{return TrackVersion.V6;}}

		static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
	}
}
