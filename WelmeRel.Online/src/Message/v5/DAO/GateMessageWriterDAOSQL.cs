/*
 * Collects gate message records for one track point and writes them as rows of
 * gate_message_record_v5. Callers add records, set TrackPointId, and then call Update. Update
 * deletes rows for earlier records whose SaveFlag has been cleared, writes rows for pending
 * flagged records, moves kept records into the old list, and empties the pending list.
 * GateMessageRecords yields old records followed by pending ones. DataRowToBag converts a stored
 * row back into a record. Reset empties both lists and the recorder so the instance can be reused.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Privitix.DAO;
using System.Data;
using WelmeRel.Tracks;
using Privitix.Message;
using WelmeRel.Online.Track.DAO;
using WelmeRel.Online.Message.DAO;

namespace WelmeRel.Online.Message.v5.DAO
{
    public abstract class GateMessageWriterDAOSQL : DAOBase, IGateMessageWriterDAOSQL
    {
        private const string m_strRecordTableName = "gate_message_record_v5";
        public override void Reset()
        {
            base.Reset();
            m_lstRecords.Clear();
            m_lstOldRecords.Clear();
            m_trackRec = null;
        }
        public GateMessageWriterDAOSQL()
            : base((string)null)
        {
            // This registers the table so that the DataSet.Tables lookups in Update and
            // m_FindRecordRow resolve.
            AddTable(m_strRecordTableName);
        }
        /// <summary>
        /// This must be above zero before Update, and every flagged record is stamped with it
        /// there.
        /// </summary>
        public long TrackPointId
        {
            get;
            set;
        }

        public int UserID
        {
            get;
            set;
        }

        public int DeviceID
        {
            get;
            set;
        }
        /// <summary>
        /// The iterator is lazy, so it reflects the lists at the moment of enumeration, not when
        /// the property was read.
        /// </summary>
        public IEnumerable<GateMessageRecord> GateMessageRecords
        {
            get
            {
                foreach (GateMessageRecord message in m_lstOldRecords) { yield return message; }
                foreach (GateMessageRecord message in m_lstRecords) { yield return message; }
            }
        }
        public void AddRecord(GateMessageRecord newRecord)
        {
            AddOrReplaceRecord(newRecord);
        }
        /// <summary>
        /// This removes only from the pending list, matched on track data id plus field id; records
        /// already moved to the old list stay there.
        /// </summary>
        public void RemoveRecord(GateMessageRecord record)
        {
            m_lstRecords.RemoveAll(delegate(GateMessageRecord r) { return r.TrackDataID == record.TrackDataID && r.Field.ID == record.Field.ID; });
        }

        public void AddOrReplaceRecord(GateMessageRecord newRecord)
        {
            // The key is the pair (TrackDataID, Field.ID). For example, adding field 7 for track
            // data 100 when such a record is pending replaces it in place and keeps its position.
            int iFindIdx = m_lstRecords.FindIndex(delegate(GateMessageRecord r) { return r.TrackDataID == newRecord.TrackDataID && r.Field.ID == newRecord.Field.ID; });
            if (iFindIdx > -1)
            {
                m_lstRecords[iFindIdx] = newRecord;
            }
            else
            {
                m_lstRecords.Add(newRecord);
            }
        }
        /// <summary>
        /// Pending records added since the last Update; Update clears this list at its end.
        /// </summary>
        List<GateMessageRecord> m_lstRecords = new List<GateMessageRecord>();
        /// <summary>
        /// Records written or kept by earlier Update calls; later calls delete their rows once
        /// SaveFlag is cleared.
        /// </summary>
        List<GateMessageRecord> m_lstOldRecords = new List<GateMessageRecord>();
        public bool IsAnyNewRecordFlagged
        {
            get
            {
                bool bFlagged = false;
                foreach (GateMessageRecord record in m_lstRecords)
                {
                    if (record.SaveFlag)
                    {
                        bFlagged = true;
                        break;
                    }
                }
                return bFlagged;
            }
        }
        TrackRecorder m_trackRec = null;
        public TrackRecorder TrackRecorder
        {
            get { return m_trackRec; }
            set { m_trackRec = value; }
        }
        /// <summary>
        /// This is a linear scan of the loaded rows. It returns null when either id is zero or
        /// negative, or when no row matches.
        /// </summary>
        private DataRow m_FindRecordRow(long iTrackDataId, int iMessageFieldId)
        {
            DataRow retRow = null;
            if (iTrackDataId > 0 && iMessageFieldId > 0)
            {
                foreach (DataRow row in DataSet.Tables[m_strRecordTableName].Rows)
                {
                    if (GetLong("track_data_id", row) == iTrackDataId && GetInteger("msg_field_id", row) == iMessageFieldId)
                    {
                        retRow = row;
                        break;
                    }
                }
            }
            return retRow;
        }
        
        public override void Update()
        {
            if (TrackPointId <= 0)
            {
                throw new InvalidOperationException("TrackPointID is not set.");
            }

            // Removals are collected first and applied afterwards, because m_lstOldRecords cannot
            // be modified while it is being enumerated.
            List<GateMessageRecord> lstTmpRecordsRemove = new List<GateMessageRecord>();
            foreach (GateMessageRecord grStruct in m_lstOldRecords)
            {
                if (!grStruct.SaveFlag)
                {
                    // An unflagged record is dropped from the old list even when its row is not
                    // found in the loaded table.
                    DataRow drStruct = m_FindRecordRow(grStruct.TrackDataID, grStruct.Field.ID);
                    if (drStruct != null)
                    {
                        drStruct.Delete();
                    }
                    lstTmpRecordsRemove.Add(grStruct);
                }
            }
            m_lstOldRecords.RemoveAll(delegate(GateMessageRecord grStruct) { return lstTmpRecordsRemove.Contains(grStruct); });

            foreach (GateMessageRecord record in m_lstRecords)
            {
                if (record.SaveFlag)
                {
                    // The lookup uses the current TrackPointId rather than the record's own
                    // TrackDataID. If no row is found, a new detached row is created.
                    DataRow drStruct = FindRow(m_strRecordTableName, delegate(DataRow r) { return GetLong("track_data_id", r) == TrackPointId && GetInteger("msg_field_id", r) == record.Field.ID; });
                    if (drStruct == null)
                    {
                        drStruct = DataSet.Tables[m_strRecordTableName].NewRow();
                    }

                    // This overwrites the record's track data id before it is copied into the row,
                    // so the record and the row agree.
                    record.SetTrackDataID(TrackPointId);
                    SetLong(drStruct, "track_data_id", record.TrackDataID);
                    SetInteger(drStruct, "msg_field_id", record.Field.ID);
                    SetBool(drStruct, "save_changes_only", record.SaveChangesOnly);

                    // Only bool, double and string values are stored; for any other data type the
                    // data columns are left as they are.
                    Type dtType = record.OriginalRecord.RecordData.DataType;
                    if (dtType.Equals(typeof(bool)))
                    {
                        SetBool(drStruct, "data_bool", (bool)record.OriginalRecord.RecordData.Data);
                    }
                    else if (dtType.Equals(typeof(double)))
                    {
                        SetDouble(drStruct, "data_double", (double)record.OriginalRecord.RecordData.Data);
                    }
                    else if (dtType.Equals(typeof(string)))
                    {
                        string tempString = (string)record.OriginalRecord.RecordData.Data;
                      
                        // Text is cut to its first 255 characters, so a 300-character string
                        // stores characters 0–254.
                        if (tempString.Length > 255)
                        {
                            SetString(drStruct, "data_text", tempString.Substring(0, 255));
                        }
                        else
                        {
                            SetString(drStruct, "data_text", tempString);
                        }
                    }

                    // Only newly created rows are added to the table and moved to the old list. A
                    // record that edited an existing row is not added to the old list here.
                    if (drStruct.RowState == DataRowState.Detached)
                    {
                        DataSet.Tables[m_strRecordTableName].Rows.Add(drStruct);
                        m_lstOldRecords.Add(record);
                    }
                }
                else if (record.Unchanged)
                {
                    // Unchanged and piggybacking records are not written, but they join the old
                    // list so that later Update calls can delete their rows.
                    m_lstOldRecords.Add(record);
                }
                else if (record.Piggybacking)
                {
                    m_lstOldRecords.Add(record);
                }
            }
            // After the base saves the rows, the pending list is cleared, which discards records
            // that were unflagged, changed and not piggybacking.
            base.Update ();
            m_lstRecords.Clear();
        }



        /// <summary>
        /// The override is empty, so the base class's OnRowInserted is not called for rows this
        /// class inserts.
        /// </summary>
        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {

        }

        /// <summary>
        /// Exactly one value is read, in the order data_double, then data_bool, then data_text,
        /// falling back to an empty string when all are null. A row with both data_double 3.5 and
        /// data_bool set yields only 3.5. The integer and time values always stay null.
        /// </summary>
        public static GateMessageRecord DataRowToBag(DataRow drGateRecord, DataRow drMsgField, MessageField? msgField)
        {
            double? dbVal = null;
            bool? blVal = null;
            DateTime? tmValProc = null;
            int? iVal = null;
            string strVal = null;
            if(DataRowFieldReader.IsDBNull(drGateRecord, "data_double") == false)
            {
                dbVal = DataRowFieldReader.GetDouble("data_double", drGateRecord);
            }
            else if (DataRowFieldReader.IsDBNull(drGateRecord, "data_bool") == false)
            {
                blVal = DataRowFieldReader.GetBool("data_bool", drGateRecord);
            }
            else if (DataRowFieldReader.IsDBNull(drGateRecord, "data_text") == false)
            {
                strVal = DataRowFieldReader.GetString("data_text", drGateRecord);
            }
            else
            {
                strVal = string.Empty;
            }

            // When no field is supplied, one is built from drMsgField's columns, so drMsgField
            // must be non-null in that case.
            if (msgField == null)
            {
                msgField = new MessageField(DataRowFieldReader.GetInteger("msg_field_id", drMsgField), DataRowFieldReader.GetInteger("msg_ns_id", drMsgField), DataRowFieldReader.GetString("name", drMsgField), DataRowFieldReader.GetString("description", drMsgField), DataRowFieldReader.GetSystemType("type", drMsgField), DataRowFieldReader.GetString("unit_name", drMsgField), DataRowFieldReader.GetString("localization_key", drMsgField));
            }


            GateMessageRecord record = new OriginalMessageRecord(DataRowFieldReader.GetLong ("track_data_id", drGateRecord),
                msgField.Value,
                blVal,
                iVal,
                dbVal,
                strVal,
                tmValProc,
                true,
                DataRowFieldReader.GetBool("save_changes_only", drGateRecord));
     
            return record;
        }


        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();


        /// <summary>
        /// This always reports V5, matching the v5 record table.
        /// </summary>
        public TrackVersion TrackVersion
        {
            get
            {
                return TrackVersion.V5;
            }
        }
    }
}
