/*
 * Presents a stored message record with replacement data of the same data type. RecordData returns
 * the supplied calculated data. The field, the IDs, SaveChangesOnly and the Piggybacking,
 * SaveFlag, Unchanged, TrackInfoID and FromMessage flags are read from the wrapped record, and
 * settable ones are written through to it. OriginalRecord hands back the wrapped record, which the
 * delta filter and the latest-value store in this document read when they compare or persist raw
 * values. Only ScriptGenerated lives on the wrapper itself.
 */
namespace WelmeRel.Online.Message
{
    using System;
    using Privitix.DAO;
    using Privitix.Message;
    using Privitix.Serialization;

    /// <summary>
    /// Serialized under the same element name as its base type; among the serialized members only
    /// RecordData differs from the wrapped record.
    /// </summary>
    [Serialize("gateMessageRecord")]
    internal class CalculatedMessageRecord : GateMessageRecord
    {
        private RecordData m_calculatedRecordData;
        /// <summary>
        /// Every other member reads and writes through this record, so flags changed via the
        /// wrapper show on the original and on anything else holding it.
        /// </summary>
        private GateMessageRecord m_originalRecord;
        private bool m_bScriptGenerated = false;

        /// <summary>
        /// Both arguments are required, and the calculated data must have the record's own
        /// DataType. For example, Double data over an Int32 record throws
        /// InvalidOperationException, so readers of RecordData still see the expected type.
        /// </summary>
        internal CalculatedMessageRecord(GateMessageRecord record, RecordData calculatedData)
        {
            if(record == null)
                throw new ArgumentNullException("record");
            if(calculatedData == null)
                throw new ArgumentNullException("calculated data");
            if(!calculatedData.DataType.Equals(record.RecordData.DataType))
            {
                throw new InvalidOperationException("Type mismatch " + calculatedData.DataType + " " + record.RecordData.DataType);
            }
            m_calculatedRecordData = calculatedData;
            m_originalRecord = record;
        }

        #region GateMessageRecord Members

        [Obsolete]
        public override long ID
        {
            get { return m_originalRecord.ID; }
        }

        [Obsolete]
        internal override void SetID(long lngID)
        {
            m_originalRecord.SetID(lngID);
        }

        [Obsolete("New track storage refers to TrackDataID property.")]
        public override long GateMessageID
        {
            get { return m_originalRecord.GateMessageID; }
        }

        [Obsolete("New track storage refers to TrackDataID property.")]
        internal override void SetGateMessageID(long lngID)
        {
            m_originalRecord.SetGateMessageID(lngID);
        }

        public override long TrackDataID
        {
            get { return m_originalRecord.TrackDataID; }
        }

        internal override void SetTrackDataID(long lngTrackDataID)
        {
            m_originalRecord.SetTrackDataID(lngTrackDataID);
        }

        [Serialize]
        public override MessageField Field
        {
            get { return m_originalRecord.Field; }
        }

        [Serialize]
        public override bool SaveChangesOnly
        {
            get { return m_originalRecord.SaveChangesOnly; }
        }

        /// <summary>
        /// The only value that differs from the wrapped record; the raw data stays reachable
        /// through OriginalRecord.
        /// </summary>
        [Serialize]
        public override RecordData RecordData
        {
            get { 
				return m_calculatedRecordData;
			}
        }

        public override GateMessageRecord OriginalRecord
        {
            get { return m_originalRecord; }
        }

        public override bool Piggybacking
        {
            get { return m_originalRecord.Piggybacking; }
            set { m_originalRecord.Piggybacking = value; }
        }

        public override bool SaveFlag
        {
            get { return m_originalRecord.SaveFlag; }
            set { m_originalRecord.SaveFlag = value; }
        }

        public override bool Unchanged
        {
            get { return m_originalRecord.Unchanged; }
            set { m_originalRecord.Unchanged = value; }
        }

        public override int TrackInfoID
        {
            get { return m_originalRecord.TrackInfoID; }
            internal set { m_originalRecord.TrackInfoID = value; }
        }

        /// <summary>
        /// Kept on the wrapper alone and false until set, so marking a calculated record as
        /// script-generated leaves the original record's flag untouched.
        /// </summary>
        public override bool ScriptGenerated
        {
            get
            {
                return m_bScriptGenerated;
            }
            internal set
            {
                m_bScriptGenerated = value;
            }
        }

        public override bool FromMessage
        {
            get
            {
                return m_originalRecord.FromMessage;
            }
            set
            {
                m_originalRecord.FromMessage = value;
            }
        }

        #endregion GateMessageRecord Members    
    }
}
