/*
 * Writes one gate_message row and its gate_message_record child rows, keyed by a long msg_id, so
 * the int-based LoadByID and ID throw. Records are held in two lists. m_listOldRecords holds
 * records already in the data set and is filled lazily from gate_message_record joined with
 * msg_field. m_listRecords holds records added since the last Update, at most one per message
 * field. Update deletes the stored rows of old records whose SaveFlag is off, turns new SaveFlag
 * records into rows, moves kept records into the old list, saves, then empties the new list.
 * During the save, OnRowInserted back-fills msg_id and the generated record IDs.
 */
namespace WelmeRel.Online.Message.DAO
{
	using System;
	using System.Collections.Generic;

	using Privitix.DAO;
	using Privitix.Message;
	using WelmeRel.Online.Message;
	using WelmeRel.Online.Track.DAO;

	
	using WelmeRel.Tracks;
	using System.Data;
	using System.Data.Common;
	using System.Data.SqlClient;

	public abstract class GateMessageWriterDAOSQL : DAOItem, IGateMessageWriterDAOSQL
	{
		const string m_strMessageTableName = "gate_message";
		const string m_strRecordTableName = "gate_message_record";
		const string m_strMessageFieldTableName = "msg_field";

		/// <summary>
		/// Set by m_loadContentChildTable; Reset clears it so the next enumeration reloads.
		/// </summary>
		bool m_bRecLoaded = false;
		/// <summary>
		/// Records pending since the last Update; AddOrReplaceRecord keeps at most one per message
		/// field ID.
		/// </summary>
		List<GateMessageRecord> m_listRecords = new List<GateMessageRecord>();
		/// <summary>
		/// Records already in the data set or moved in by Update; they are enumerated before
		/// pending ones.
		/// </summary>
		List<GateMessageRecord> m_listOldRecords = new List<GateMessageRecord>();
		/// <summary>
		/// OnRowInserted reads TrackRecorder.TrackInfo.ID, so this must be set before an Update
		/// that inserts a record row matching a pending record.
		/// </summary>
		TrackRecorder m_trackRec = null;

		public GateMessageWriterDAOSQL()
			: base(m_strMessageTableName)
		{
			AddTable(m_strRecordTableName);

			// A negative auto-increment (-1, -2, ...) gives new record rows temporary keys that
			// cannot collide with positive database IDs; m_findRecordRow ignores IDs <= 0 for the
			// same reason.
			DataSet.Tables[m_strRecordTableName].Columns["msg_rec_id"].AutoIncrement = true;
			DataSet.Tables[m_strRecordTableName].Columns["msg_rec_id"].AutoIncrementSeed = -1;
			DataSet.Tables[m_strRecordTableName].Columns["msg_rec_id"].AutoIncrementStep = -1;

			// Stamps the message with the UTC time at which the writer was built, split across a
			// seconds column and a milliseconds column.
			SetUtcDateTimeWithMilliseconds("server_time_stamp", "server_time_stamp_ms", System.DateTime.UtcNow);
		}

		public override void LoadByID(int iID)
		{
			throw new NotSupportedException("Use LoadByLongID() instead");
		}

		/// <summary>
		/// Fills only gate_message; record rows are loaded later, on the first enumeration of
		/// GateMessageRecords.
		/// </summary>
		public void LoadByLongID(long lngID)
		{
			base.Fill(String.Concat("SELECT * FROM gate_message WHERE msg_id = ", lngID), m_strMessageTableName);
		}

		public override int ID { get { throw new NotSupportedException("Use LongID instead"); } }

		public virtual long LongID
		{
			get
			{
				// An unsaved message reports 0, which makes m_loadContentChildTable skip its
				// database query.
				return IsBaseNew ? 0 : GetLong("msg_id");
			}
		}

		#region TrackPointID
		public long TrackPointId
		{
			get { return GetLong(m_strMessageTableName, "track_data_id"); }
			set { SetLong(m_strMessageTableName, "track_data_id", value); }
		}
		#endregion

		#region UserID
		public int UserID
		{
			get { return GetInteger(m_strMessageTableName, "user_id"); }
			set { SetInteger(m_strMessageTableName, "user_id", value); }
		}
		#endregion

		#region DeviceId
		public int DeviceID
		{
			get { return GetInteger(m_strMessageTableName, "device_id"); }
			set { SetInteger(m_strMessageTableName, "device_id", value); }
		}
		#endregion

		//reading all gate message records in database,and unassigned GateMessageRecords
		public IEnumerable<GateMessageRecord> GateMessageRecords
		{
			get
			{
				// Because this is an iterator, loading happens on the first MoveNext rather than
				// when the property is read. Stored records come first, then pending ones.
				if (!m_bRecLoaded)
					m_loadContentChildTable();

				foreach (GateMessageRecord grStruct in m_listOldRecords)
				{
                    yield return grStruct;
				}

				foreach (GateMessageRecord grStruct in m_listRecords)
				{
                    yield return grStruct;
				}
			}
		}

        public void AddRecord(GateMessageRecord newRecord)
        {
			// Delegates to AddOrReplaceRecord, so adding a record for a field that already has a
			// pending record replaces it.
			AddOrReplaceRecord(newRecord);
        }

		public void RemoveRecord(GateMessageRecord record)
		{
			// Affects only pending records, matched by record ID; entries in m_listOldRecords
			// stay.
			m_listRecords.RemoveAll(x => x.ID == record.ID);
		}

        public void AddOrReplaceRecord(GateMessageRecord newRecord)
        {
            // See if there is an equal msg field
            int index = m_listRecords.FindIndex(delegate(GateMessageRecord r)
            {
                return r.Field.ID == newRecord.Field.ID;
            });

            // Overwrite if found, otherwise add
            if (index > -1)
                m_listRecords[index] = newRecord;
            else
                m_listRecords.Add(newRecord);
        }

		public TrackRecorder TrackRecorder
		{
			get { return m_trackRec; }
			set { m_trackRec = value; }
		}

		public TrackVersion TrackVersion
		{
			get { return TrackVersion.Old; }
		}

		/// <summary>
		/// For a saved message, the query joins msg_field so that each row carries both the record
		/// columns and its field definition, which lets DataRowToBag read both from one row.
		/// m_listOldRecords is rebuilt from every row now in the record table.
		/// </summary>
		void m_loadContentChildTable()
		{
			if (LongID != 0)
			{
				string strSQL =
					String.Concat(
						"SELECT * FROM gate_message_record gmr ",
						"JOIN msg_field mf ON mf.msg_field_id = gmr.msg_field_id ",
						"WHERE msg_id = ", LongID);

				base.Fill(strSQL, m_strRecordTableName);
			}
			// The flag is set even when no query ran, so an unsaved message is not queried again.
			m_bRecLoaded = true;

			m_listOldRecords.Clear();
			foreach (DataRow drRow in DataSet.Tables[m_strRecordTableName].Rows)
			{
				GateMessageRecord grStruct = DataRowToBag(drRow, drRow, null);
				m_listOldRecords.Add(grStruct);
			}
		}

		/// <summary>
		/// Linear scan that returns null for IDs &lt;= 0 (temporary or unsaved) or when no row has
		/// that msg_rec_id.
		/// </summary>
		private DataRow m_findRecordRow(long iRecId)
		{
			DataRow result = null;
			if (iRecId > 0)
			{
				foreach (DataRow drRow in DataSet.Tables[m_strRecordTableName].Rows)
				{
					if (GetLong("msg_rec_id", drRow) == iRecId)
					{
						result = drRow;
						break;
					}
				}
			}
			return result;
		}
		
		public override void Update()
		{
			// A deleted message is saved as is, and its record lists are left untouched.
			if (IsBaseDataRowDeleted)
			{
				base.Update();
				return;
			}

			// For an unsaved message this is not the final ID; OnRowInserted rewrites msg_id on
			// record rows still in Added state once the message row is inserted.
			long lngMsgID = GetLong("msg_id", this.BaseDataRow);

			#region m_listOldRecords
			// Stored records with SaveFlag off have their rows marked deleted when found and leave
			// the list. Their removal is collected first because a List cannot be changed while it
			// is being enumerated.
			List<GateMessageRecord> tmpRecordsRemove = new List<GateMessageRecord>();
			foreach (GateMessageRecord grStruct in m_listOldRecords)
			{
				if (!grStruct.SaveFlag)
				{
					DataRow drRecordForDelete = m_findRecordRow(grStruct.ID);
					if (drRecordForDelete != null)
					{
						drRecordForDelete.Delete();
					}
					tmpRecordsRemove.Add(grStruct);
				}
			}
			m_listOldRecords.RemoveAll(grStruct => tmpRecordsRemove.Contains(grStruct));
			#endregion



			#region m_listRecords
			// Pending records with SaveFlag become new rows; Unchanged or Piggybacking ones only
			// move to the old list; any other record is dropped by the Clear below.
			foreach (GateMessageRecord grStruct in m_listRecords)
			{
				if (grStruct.SaveFlag)
				{
					DataRow drRecord = this.DataSet.Tables[m_strRecordTableName].NewRow();
					
					SetLong(drRecord, "msg_id", lngMsgID);
					grStruct.SetGateMessageID(lngMsgID);
					SetInteger(drRecord, "msg_field_id", grStruct.Field.ID);
					SetBool(drRecord, "save_changes_only", grStruct.SaveChangesOnly);
					
					// The value column is chosen by the original record's data type; a type other
					// than bool, int, double, string or DateTime writes no value column.
					Type recordDataType = grStruct.OriginalRecord.RecordData.DataType;
					
					if (recordDataType.Equals(typeof(bool)))
					{
						SetBool(drRecord, "data_bool", (bool)grStruct.OriginalRecord.RecordData.Data);
					}   
					else if (recordDataType.Equals(typeof(int)))
					{
						SetInteger(drRecord, "data_int", (int)grStruct.OriginalRecord.RecordData.Data);
					}   
					else if (recordDataType.Equals(typeof(double)))
					{
						SetDouble(drRecord, "data_double", (double)grStruct.OriginalRecord.RecordData.Data);
					}   
					else if (recordDataType.Equals(typeof(string)))
					{
						string stringValue = (string)grStruct.OriginalRecord.RecordData.Data;
						
						// Strings longer than 255 characters are cut; a 300-character value keeps
						// characters 0 to 254.
						if (stringValue.Length > 255)
						{
							SetString(drRecord, "data_text", stringValue.Substring(0, 255));
						}
						else
						{
							SetString(drRecord, "data_text", stringValue);
						}
							
					}   
					else if (recordDataType.Equals(typeof(DateTime)))
					{
						// DateTime values store their milliseconds in data_int, which DataRowToBag
						// reads back through the matching getter.
						SetUtcDateTimeWithMilliseconds(drRecord, "data_datetime", "data_int", (DateTime)grStruct.OriginalRecord.RecordData.Data);
					}

					DataSet.Tables[m_strRecordTableName].Rows.Add(drRecord);
					
					m_listOldRecords.Add(grStruct);
				}
				else if (grStruct.Unchanged)
				{
					this.m_listOldRecords.Add(grStruct);
				}
				else if (grStruct.Piggybacking)
				{
					m_listOldRecords.Add(grStruct);
				}
			}

			// The save fires OnRowInserted while m_listRecords still holds the pending records, so
			// it must run before Clear.
			base.Update();
			m_listRecords.Clear();
			#endregion
			
		}

		public override string BOType
		{
			get
			{
				// Always null, and the setter ignores its value.
				return null;
			}
			set
			{
			}
		}

		protected override void OnRowInserted(RowUpdatedEventArgs e)
		{
			base.OnRowInserted(e);

			// Manually push inserted gate message records to the list with inserted
			// gate messages.
			if (e.Row.Table.TableName == m_strMessageTableName)
			{
				long lngMsgID = GetLong("msg_id", e.Row);

				foreach (DataRow drRow in DataSet.Tables[m_strRecordTableName].Rows)
				{
					if (drRow.RowState == DataRowState.Added)
					{
						this.SetLong(drRow, "msg_id", lngMsgID);
					}
				}
			}

			// The inserted row is matched to the first pending SaveFlag, non-piggybacking record
			// with the same field ID; AddOrReplaceRecord keeps one per field, so at most one can
			// match. That record then receives the generated ID, the message ID, the track info ID
			// and the track point.
			if (e.Row.Table.TableName == m_strRecordTableName)
			{
				//to set gate message record ID after database generates
				//it for a new added gate message record
				foreach (GateMessageRecord grStruct in m_listRecords)
				{
					if (grStruct.SaveFlag && !grStruct.Piggybacking &&
						grStruct.Field.ID == this.GetInteger("msg_field_id", e.Row))
					{
						grStruct.SetID(GetLong("msg_rec_id", e.Row));
						grStruct.SetGateMessageID(LongID);
						grStruct.TrackInfoID = TrackRecorder.TrackInfo.ID;
						grStruct.SetTrackDataID(TrackPointId);
						break;
					}
				}
			}
		}

		static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        // DataRow drGateRecord = "gate_message_record"
        // DataRow drMsgField = "msg_field"
		public static GateMessageRecord DataRowToBag(DataRow drGateRecord, DataRow drMsgField, MessageField? msgField)
		{
			double? dblData = null;
			bool? bolData = null;
			DateTime? dtData = null;
			int? iData = null;
			string strData = null;

			if (!DAOBase.DataRowFieldReader.IsDBNull(drGateRecord, "data_double"))
			{
				dblData = DAOBase.DataRowFieldReader.GetDouble("data_double", drGateRecord);
			}
			else if (!DAOBase.DataRowFieldReader.IsDBNull(drGateRecord, "data_bool"))
			{
				bolData = DAOBase.DataRowFieldReader.GetBool("data_bool", drGateRecord);
			}
			else if (!DAOBase.DataRowFieldReader.IsDBNull(drGateRecord, "data_datetime"))
			{
				dtData = DAOBase.DataRowFieldReader.GetUtcDateTimeWithMilliSeconds("data_datetime", "data_int", drGateRecord);
			}
			else if (!DAOBase.DataRowFieldReader.IsDBNull(drGateRecord, "data_int"))
			{
				iData = DAOBase.DataRowFieldReader.GetInteger("data_int", drGateRecord);
			}
			else if (!DAOBase.DataRowFieldReader.IsDBNull(drGateRecord, "data_text"))
			{
				strData = DAOBase.DataRowFieldReader.GetString("data_text", drGateRecord);
			}
			else
			{
				strData = String.Empty;
			}
			
			// Without a given field, the field is built from drMsgField; m_loadContentChildTable
			// passes the same joined row for both arguments.
			if (msgField == null)
			{
                msgField = new MessageField(DAOBase.DataRowFieldReader.GetInteger("msg_field_id", drMsgField),
					DAOBase.DataRowFieldReader.GetInteger("msg_ns_id", drMsgField),
					DAOBase.DataRowFieldReader.GetString("name", drMsgField),
					DAOBase.DataRowFieldReader.GetString("description", drMsgField),
					DAOBase.DataRowFieldReader.GetSystemType("type", drMsgField),
					DAOBase.DataRowFieldReader.GetString("unit_name", drMsgField),
                    DAOBase.DataRowFieldReader.GetString("localization_key", drMsgField));
			}

			OriginalMessageRecord grStruct =
				new OriginalMessageRecord(DAOBase.DataRowFieldReader.GetLong("msg_rec_id", drGateRecord),
											DAOBase.DataRowFieldReader.GetLong("msg_id", drGateRecord),
											msgField.Value,
											bolData,
											iData,
											dblData,
											strData,
											dtData,
											true,
											DAOBase.DataRowFieldReader.GetBool("save_changes_only", drGateRecord));

			return grStruct;
		}

        /// <summary>
        /// Clears both record lists, the load flag and the recorder, so the next enumeration
        /// reloads the stored records.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_bRecLoaded = false;
            m_listRecords.Clear();
            m_listOldRecords.Clear();
            m_trackRec = null;
        }

		/// <summary>
		/// Implemented by each SQL variant; each method returns an int count.
		/// </summary>
		public abstract int RemoveGateMessages(int iUserID, int iCount);
		public abstract int RemoveGateMessageRecords(int iMsgFieldID, int iCount);
		public abstract int RemoveGateMessagesByPeriod(List<long> lstTrackDataIDs, DateTime dtPeriod, int iCount);

	}
}
