/*
 * Reads the gate messages of one track by joining each track data row with its optional message
 * and record rows, then folds the flat result rows into one GateMessage per track data id. The
 * rows arrive sorted by track_data_id, so Execute watches for that id to change. At each change it
 * emits the message built so far and starts a new one from the current row's header columns. Each
 * row with a message id and a record id becomes a typed record through ReaderToRecord, which picks
 * the value column from the field definition's type.
 */
namespace WelmeRel.Online.Message.DAO
{
    using Privitix.DAO;
    using Privitix.Geo;
    using Privitix.Message;
    using WelmeRel.Online.Directory;
    using System;
    using System.Collections.Generic;
    using System.Data;

    public abstract class GateMessageReaderDAOSQL : GateMessageReaderBaseDAOSQL
    {
        /// <summary>
        /// The left joins keep track data rows that have no message or no records, so every point
        /// of the track still produces a GateMessage.
        /// </summary>
        public override IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID)
        {
            // The ORDER BY is required, because Execute groups only consecutive rows with equal
            // track_data_id; unsorted rows would split one message into several.
            this.strSQL = "SELECT td.*, ti.owner_id, gm.*, gmr.* FROM track_data td  JOIN track_info ti ON ti.track_info_id = td.track_info_id  LEFT JOIN gate_message gm " + DAOReaderBase.IndexHint(null, true, DAOReaderBase.IndexHintTarget.Both) + " ON td.track_data_id = gm.track_data_id  LEFT JOIN gate_message_record gmr " + DAOReaderBase.IndexHint(null, true, DAOReaderBase.IndexHintTarget.Both) + " ON gmr.msg_id = gm.msg_id WHERE td.track_info_id = " + iTrackInfoID + " ORDER BY td.track_data_id";
            return this.Execute(0L, -1L);
        }

        /// <summary>
        /// A lazy iterator that yields nothing when iCount is zero. Otherwise it turns grouped
        /// reader rows into GateMessage objects; the next group is read only when the caller asks
        /// for the next item.
        /// </summary>
        protected IEnumerable<GateMessage> Execute(long iStartIndex, long iCount)
        {
            if (iCount == 0L)
            {
                yield break;
            }
            long nextMsgID = 0L;
            long nextTrackDataID = 0L;
            int iDeviceID = 0;
            int iOwnerID = 0;
            int nextTrackInfoID = 0;
            TrackPoint prevTrackPoint = null;
            GateMessage prevGateMessage = null;
            DateTime nextServerTimeStamp = DateTime.MinValue;
            List<GateMessageRecord> lstRecords = new List<GateMessageRecord>();
            // The first group has no earlier message to emit, so it only loads header values.
            bool bFirstRead = true;
            long lTrackDataID = 0L;
            foreach (IDataReader reader in base.Execute())
            {
                lTrackDataID = DAOReaderBase.GetLong(reader, "track_data_id");
                // Example: rows with track_data_id 5, 5, 7. Row one starts group 5, and row two
                // only adds its record. Row three emits message 5 and starts group 7, and group 7
                // is emitted after the loop.
                if (nextTrackDataID != lTrackDataID)
                {
                    if (bFirstRead)
                    {
                        nextMsgID = DAOReaderBase.GetLong(reader, "msg_id");
                        nextTrackDataID = lTrackDataID;
                        nextServerTimeStamp = this.GetUtcDateTimeWithMilliSeconds("server_time_stamp", "server_time_stamp_ms");
                        iDeviceID = this.GetInteger("device_id");
                        iOwnerID = this.GetInteger("owner_id");
                        nextTrackInfoID = this.GetInteger("track_info_id");
                        // With a zero track info id the track point comes from the device loaded
                        // by its id, not from the row.
                        if (nextTrackInfoID == 0)
                        {
                            Device dev = new Device();
                            dev.LoadByID(iDeviceID);
                            prevTrackPoint = dev.TrackPoint;
                        }
                        else if (nextTrackDataID != 0L)
                        {
                            prevTrackPoint = this.GetTrackPoint();
                        }
                        bFirstRead = false;
                    }
                    else
                    {
                        // The previous group is emitted before its fields are overwritten; ToArray
                        // gives the message its own array, so the Clear below leaves it intact.
                        yield return new GateMessage(nextMsgID, prevTrackPoint, lstRecords.ToArray(), nextServerTimeStamp, iOwnerID, iDeviceID, nextTrackInfoID);
                        prevTrackPoint = null;
                        prevGateMessage = null;
                        lstRecords.Clear();
                        nextMsgID = DAOReaderBase.GetLong(reader, "msg_id");
                        nextServerTimeStamp = this.GetUtcDateTimeWithMilliSeconds("server_time_stamp", "server_time_stamp_ms");
                        iDeviceID = this.GetInteger("device_id");
                        iOwnerID = this.GetInteger("owner_id");
                        nextTrackInfoID = this.GetInteger("track_info_id");
                        if (nextTrackInfoID == 0)
                        {
                            Device dev = new Device();
                            dev.LoadByID(iDeviceID);
                            prevTrackPoint = dev.TrackPoint;
                        }
                        else if (nextTrackDataID != 0L)
                        {
                            prevTrackPoint = this.GetTrackPoint();
                        }
                    }
                }
                long lRecordId = 0L;
                // Only rows with a nonzero message id and record id add a record, so unmatched
                // join columns contribute nothing.
                if ((nextMsgID > 0L) && ((lRecordId = DAOReaderBase.GetLong(reader, "msg_rec_id")) != 0L))
                {
                    GateMessageRecord result = this.ReaderToRecord(nextMsgID, lRecordId);
                    if (result != null)
                    {
                        lstRecords.Add(result);
                    }
                }
                // Updated after the row is processed, so the next row's comparison sees this row's
                // id.
                nextTrackDataID = lTrackDataID;
            }
            // Emits the last group; if the reader returned no rows the id is still zero and
            // nothing is yielded.
            if (nextTrackDataID != 0L)
            {
                prevGateMessage = new GateMessage(nextMsgID, prevTrackPoint, lstRecords.ToArray(), nextServerTimeStamp, iOwnerID, iDeviceID, nextTrackInfoID);
                yield return prevGateMessage;
            }
            prevTrackPoint = null;
            prevGateMessage = null;
            lstRecords = null;
        }

        /// <summary>
        /// Looks up the field definition by msg_field_id and returns null for an unknown field,
        /// which Execute skips. At most one typed value is set, chosen by the field's type; any
        /// other type leaves all values null.
        /// </summary>
        protected GateMessageRecord ReaderToRecord(long lMsgID, long lRecordID)
        {
            MessageField? messageField = MessageFieldReader.GetReader().FindMessageField(this.GetInteger("msg_field_id"));
            if (messageField.HasValue)
            {
                double? nullable = null;
                bool? nullable2 = null;
                DateTime? nullable3 = null;
                int? nullable4 = null;
                string str = null;
                Type fieldType = messageField.Value.FieldType;
                if (fieldType.Equals(typeof(double)))
                {
                    nullable = new double?(this.GetDouble("data_double"));
                }
                else if (fieldType.Equals(typeof(bool)))
                {
                    nullable2 = new bool?(this.GetBool("data_bool"));
                }
                else if (fieldType.Equals(typeof(DateTime)))
                {
                    // Date values combine data_datetime with data_int as the millisecond part, as
                    // server_time_stamp does with its _ms column.
                    nullable3 = new DateTime?(this.GetUtcDateTimeWithMilliSeconds("data_datetime", "data_int"));
                }
                else if (fieldType.Equals(typeof(int)))
                {
                    nullable4 = new int?(this.GetInteger("data_int"));
                }
                else if (fieldType.Equals(typeof(string)))
                {
                    // A null text column becomes an empty string, so string fields always carry a
                    // non-null value.
                    if (!base.IsDBNull("data_text"))
                    {
                        str = this.GetString("data_text");
                    }
                    else
                    {
                        str = string.Empty;
                    }
                }
                return new OriginalMessageRecord(lRecordID, lMsgID, messageField.Value, nullable2, nullable4, nullable, str, nullable3, true, this.GetBool("save_changes_only"));
            }
            return null;
        }
    }
}
