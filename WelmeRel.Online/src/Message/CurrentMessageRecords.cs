/*
 * Keeps, per user, the latest stored value of each message field together with when it last
 * changed and when it was last sent. On construction every existing row for the user is read into
 * a map keyed by field ID. AddGateRecord then routes each qualifying record to a per-field writer,
 * which updates the row only when the value changes and is not older than what is stored.
 * FindRecord answers from the in-memory map. Update, ShutDown and Dispose flush the writers;
 * Update writes only rows known to be modified.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;
using Privitix.Message;
using Privitix.Functional.Linq;
using Privitix.Functional;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// Helper class collected info about message record's last changed and last sent time stamps.
    /// </summary>
    public class CurrentMessageRecordInfo
    {
        /// <summary>
        /// Gets or sets message record.
        /// </summary>
        public GateMessageRecord Record { get; set; }

        /// <summary>
        /// Gets or sets LastSentTime.
        /// </summary>
        public DateTime LastSentTime { get; set; }

        /// <summary>
        /// Gets or sets LastChangedTime.
        /// </summary>
        public DateTime LastChangedTime { get; set; }
    }

    internal class CurrentMessageRecords : IDisposable
    {
        private int _iUserID;
        /// <summary>
        /// One writer per field ID, created on first use and reused, so each field's row is loaded
        /// from the database only once.
        /// </summary>
        private Dictionary<int, CurrentMessageRecordWriterDAO> _recordWriterMap;
        /// <summary>
        /// In-memory view of the latest value per field ID, seeded from the database and refreshed
        /// only when a writer reports a change or a message confirms a send.
        /// </summary>
        private Dictionary<int, CurrentMessageRecordInfo> _recordMap;

        internal CurrentMessageRecords(int iUserID)
        {
            _iUserID = iUserID;
            _recordWriterMap = new Dictionary<int, CurrentMessageRecordWriterDAO>();
            _recordMap = new Dictionary<int, CurrentMessageRecordInfo>();
            // ToList runs the lazy reader to completion here; rows with an unknown field ID are
            // dropped by the reader, and a repeated field ID keeps the last row read.
            foreach (CurrentMessageRecordInfo r in new CurrentMessageRecordReaderDAO().GetRecords(iUserID).ToList())
                _recordMap[r.Record.Field.ID] = r;
        }

        internal virtual void AddGateRecord(GateMessageRecord record, DateTime timeStamp)
        {
            // We only want to save records if:
            //  * Not piggybacking,
            //  * Save flag set to true, or
            //  * From message
            if ((record.SaveFlag || record.FromMessage) && !record.Piggybacking)
            {
                CurrentMessageRecordWriterDAO writer;
                if (!_recordWriterMap.TryGetValue(record.Field.ID, out writer))
                {
                    writer = new CurrentMessageRecordWriterDAO(_iUserID, record.Field.ID);
                    _recordWriterMap[record.Field.ID] = writer;
                }
                // Yields a fresh record only when a value was stored; null means an older time
                // stamp, a null value, an unsupported data type or an unchanged value.
                GateMessageRecord changedRecord = writer.SetValue(record, timeStamp);
                // On a change, both times move to timeStamp. Otherwise a record from a message
                // only refreshes LastSentTime of a field already in the map; a field absent from
                // the map stays absent.
                if (changedRecord != null)
                {
                    if (!_recordMap.ContainsKey(record.Field.ID))
                        _recordMap[record.Field.ID] = new CurrentMessageRecordInfo();
                    _recordMap[record.Field.ID].Record = changedRecord;
                    _recordMap[record.Field.ID].LastSentTime = timeStamp;
                    _recordMap[record.Field.ID].LastChangedTime = timeStamp;
                }
                else if (record.FromMessage)
                {
                    // Only update sent time if it's from a message since delta filter might have removed a record that was result from interpolation processing
                    if (_recordMap.ContainsKey(record.Field.ID))
                        _recordMap[record.Field.ID].LastSentTime = timeStamp;
                }
            }
        }

        /// <summary>
        /// Returns null for a field with no stored value.
        /// </summary>
        internal virtual GateMessageRecord FindRecord(int fieldID)
        {
            CurrentMessageRecordInfo info = FindRecordInfo(fieldID);
            return info == null ? null : info.Record;
        }

        internal CurrentMessageRecordInfo FindRecordInfo(int fieldID)
        {
            CurrentMessageRecordInfo result;
            if (_recordMap.TryGetValue(fieldID, out result))
                return result;
            else
                return null;
        }

        internal void Update()
        {
            foreach (CurrentMessageRecordWriterDAO writer in _recordWriterMap.Values)
                writer.Update();
        }

        internal void ShutDown()
        {
            foreach (CurrentMessageRecordWriterDAO writer in _recordWriterMap.Values)
                writer.ShutDown();
        }

        #region IDisposable Members

        public void Dispose()
        {
            foreach (CurrentMessageRecordWriterDAO writer in _recordWriterMap.Values)
                writer.Dispose();
        }

        #endregion

        /// <summary>
        /// Wraps the single gate_record_latest_v2 row for one user and field; if no row exists, a
        /// new one is prepared and keyed by the two IDs.
        /// </summary>
        internal class CurrentMessageRecordWriterDAO : DAOBase
        {
            /// <summary>
            /// Set only when a value change is written, so Update skips rows where nothing but the
            /// sent time moved.
            /// </summary>
            private bool _modified = false;

            /// <summary>
            /// Seeds CurrentMessageRecordWriterDAO with user ID and gate message field ID.
            /// </summary>
            /// <param name="iUserID">User ID.</param>
            /// <param name="iMessageFieldID">Message field ID.</param>
            public CurrentMessageRecordWriterDAO(int iUserID, int iMessageFieldID)
                : base("gate_record_latest_v2", PoolingMode.SingleRow)
            {
                Fill("SELECT * FROM gate_record_latest_v2 WHERE user_id = " + iUserID + " AND msg_field_id = " + iMessageFieldID,
                    "gate_record_latest_v2");

                if (IsBaseNew)
                {
                    SetInteger("user_id", iUserID);
                    SetInteger("msg_field_id", iMessageFieldID);
                }
            }

            public GateMessageRecord SetValue(GateMessageRecord record, DateTime timeStamp)
            {
                // With 10:05 stored as last sent, a record stamped 10:04 returns null and nothing
                // in the row is touched.
                if (GetUtcDateTime("time_stamp_last_sent") > timeStamp)
                {
                    // Don't save any older records than what is already in the database.
                    return null;
                }
                else
                {
                    // The sent time is set before the change check, so an unchanged message record
                    // still advances it in memory. That change reaches the database only on
                    // ShutDown, on Dispose, or on an Update after a later value change.
                    if (record.FromMessage)
                    {
                        // Setting here instead of in IsBaseNew to that we also store sent time if record is interpolated (see method caller for info).
                        SetUtcDateTime("time_stamp_last_sent", timeStamp);
                    }

                    Type recordType = record.OriginalRecord.RecordData.DataType;
                    Object value = record.OriginalRecord.RecordData.Data;
                    if (value == null)
                        return null;
                    else if (!SetRecordData(value, recordType))
                        return null;
                    else
                    {
                        SetBool("save_changes_only", record.OriginalRecord.SaveChangesOnly);
                        SetUtcDateTime("time_stamp", timeStamp);
                        SetUtcDateTime("time_stamp_last_sent", timeStamp);
                        _modified = true;
                        // The returned record carries the raw original data with SaveFlag true,
                        // and the outer map stores it as the field's latest value.
                        GateMessageRecord changedRecord = GateMessageRecord.NewRecord(record.Field, value, record.OriginalRecord.SaveChangesOnly);
                        changedRecord.SaveFlag = true;
                        return changedRecord;
                    }
                }
            }

            /// <summary>
            /// Picks the column by data type: bool to data_bool, Double and Int32 to data_double,
            /// String to data_text. Any other type returns false, so nothing is stored for it. In
            /// each setter a null column counts as changed, so the first value of a new row is
            /// always written.
            /// </summary>
            private bool SetRecordData(Object value, Type valueType)
            {
                if (valueType.Equals(typeof(bool)))
                    return SetBoolIfNullOrChanged(value);
                else if (valueType.Equals(typeof(Double)) || valueType.Equals(typeof(Int32)))
                    return SetNumberIfNullOrChanged(value);
                else if (valueType.Equals(typeof(String)))
                    return SetStringIfChangedOrNull(value);
                else
                    return false;
            }

            private bool SetBoolIfNullOrChanged(Object value)
            {
                String name = "data_bool";
                bool newValue = (bool)value;
                if (IsDBNull(name) || !GetBool(name).Equals(newValue))
                {
                    SetBool(name, newValue);
                    return true;
                }
                else
                    return false;
            }

            private bool SetNumberIfNullOrChanged(Object value)
            {
                String name = "data_double";
                // Int32 values are widened, so 5 is stored and later read back as the double 5.0.
                Double valueD = Convert.ToDouble(value);
                if (IsDBNull(name) || !GetDouble(name).Equals(valueD))
                {
                    SetDouble(name, valueD);
                    return true;
                }
                else
                    return false;
            }

            private bool SetStringIfChangedOrNull(Object value)
            {
                String fieldName = "data_text";
                String stringValue = (String)value;
                // Text longer than 255 characters is cut to its first 255 before comparing, so two
                // values that differ only after that point count as unchanged.
                stringValue = stringValue.Length <= 255 ? stringValue : stringValue.Substring(0, 255);
                if (IsDBNull(fieldName) || !GetString(fieldName).Equals(stringValue))
                {
                    SetString(fieldName, stringValue);
                    return true;
                }
                else
                    return false;
            }

            protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
            {
            }

            #region Update-method handling

            /// <summary>
            /// Writes only when a value changed since the last Update, then clears the flag either
            /// way.
            /// </summary>
            public override void Update()
            {
                if (_modified)
                {
                    base.Update();
                }
                _modified = false;
            }

            // Needed for when gateServer closes down.
            public void ShutDown()
            {
                // Writes unconditionally, so a pending sent-time change is persisted even when no
                // value changed.
                base.Update();
            }

            // Needed for when gateServer closes down.
            public override void Dispose()
            {
                // Flushes with the same unconditional write as ShutDown before releasing the
                // underlying resources.
                base.Update();
                base.Dispose();
            }

            #endregion
        }

        internal class CurrentMessageRecordReaderDAO : DAOReaderBase
        {
            private String _SQL;

            /// <summary>
            /// Gets all records for a user.
            /// </summary>
            /// <param name="iUserID">The user ID.</param>
            /// <returns>All the records for the user.</returns>
            public IEnumerable<CurrentMessageRecordInfo> GetRecords(int iUserID)
            {
                _SQL = "SELECT * FROM gate_record_latest_v2 WHERE user_id = " + iUserID; 
                // The query runs only as the caller enumerates; rows whose msg_field_id has no
                // known message field are skipped.
                foreach (IDataReader e in Execute())
                {
                    MessageField? mf = MessageFieldReader.GetReader().FindMessageField(GetInteger(e, "msg_field_id"));
                    if (mf.HasValue)
                    {
                        // Records rebuilt from the database are flagged for saving, matching what
                        // the writer produces on a change.
                        GateMessageRecord record = GateMessageRecord.NewRecord(mf.Value, _ReadValue(e), GetBool(e, "save_changes_only"));
                        record.SaveFlag = true;
                        yield return new CurrentMessageRecordInfo
                        {
                            Record = record,
                            LastChangedTime = GetUTCDateTime(e, "time_stamp"),
                            LastSentTime = GetUTCDateTime(e, "time_stamp_last_sent")
                        };
                    }
                }
            }

            /// <summary>
            /// Returns the first non-null column in the order data_bool, data_double, data_text, so
            /// a row written for an Int32 field yields a double.
            /// </summary>
            private Object _ReadValue(IDataReader reader)
            {
                if (!IsDBNull(reader, "data_bool"))
                    return GetBool(reader, "data_bool");
                else if (!IsDBNull(reader, "data_double"))
                    return GetDouble(reader, "data_double");
                else
                    return GetString(reader, "data_text");
            }

            /// <summary>
            /// Returns the query text that GetRecords sets before it calls Execute.
            /// </summary>
            protected override string GetSqlCommand()
            {
                return _SQL;
            }
        }
    }
}
