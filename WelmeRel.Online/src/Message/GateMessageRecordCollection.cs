/*
 * Keeps an ordered list of message records and looks them up by field ID. Add appends without
 * checking for duplicates, while AddOrUpdate keeps one entry per field by replacing a matching
 * entry in place.
 */
using System.Collections;
using System.Collections.Generic;

namespace WelmeRel.Online.Message
{
    public class GateMessageRecordCollection : IEnumerable<GateMessageRecord>
    {
        private List<GateMessageRecord> m_listRecords = new List<GateMessageRecord>();

        public void Add(GateMessageRecord newRecord)
        {
            m_listRecords.Add(newRecord);
        }

        /// <summary>
        /// When the field is already present, the existing record is wrapped by NewRecord with the
        /// new value, so list position and Count stay the same. Example: Speed sits at index 2, and
        /// AddOrUpdate with Speed 12.5 leaves index 2 holding a calculated record of 12.5.
        /// </summary>
        public GateMessageRecord AddOrUpdate(GateMessageRecord newRecord)
        {
            int i = this.FindIndex(newRecord.Field);
            if (i < 0)
            {
                m_listRecords.Add(newRecord);
                return newRecord;
            }
            
            GateMessageRecord recordCalc = GateMessageRecord.NewRecord(m_listRecords[i], newRecord.RecordData.Data);
            m_listRecords[i] = recordCalc;
            return recordCalc;
        }

        public GateMessageRecord Find(Privitix.Message.MessageField mf)
        {
            return m_listRecords.Find(rec => rec.Field.ID == mf.ID);
        }

        public int FindIndex(Privitix.Message.MessageField mf)
        {
            return m_listRecords.FindIndex(rec => rec.Field.ID == mf.ID);
        }

        public int Count
        {
            get { return m_listRecords.Count; }
        }

        #region IEnumerable<GateMessageRecord> Members

        public IEnumerator<GateMessageRecord> GetEnumerator()
        {
            return m_listRecords.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_listRecords.GetEnumerator();
        }

        #endregion
    }
}
