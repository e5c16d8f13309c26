/*
 * Holds one user's latest value per message field, read from gate_record_latest joined with the
 * field table and with either old gate records or v5 records. LoadByUser fills the DataSet table
 * and then builds a list of GateMessageRecord objects, one per row. AddGateRecord keeps the table
 * rows and that list in step, so the list stays one entry per field. Each row points at either an
 * old record ID or a v5 track data ID. Rows are turned back into records by one of two writer
 * DAOs, built once and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.Message;
using WelmeRel.Online.DAO;
using Privitix.DAO;
using Privitix.Threading;
using WelmeRel.Online.Message.v5.DAO;
using System.Collections.ObjectModel;
using WelmeRel.Tracks.v5;

namespace WelmeRel.Online.Message.DAO
{
    public abstract class GateMessageRecordLatestDAOSQL : DAOList
    {
        private const string TABLE_NAME = "gate_record_latest";

        private static volatile MsgDAOs m_msgDAOs;
        private static object m_oLock = new object();

        protected int UserId { get; set; }

        private List<GateMessageRecord> m_lstInternalContainer = new List<GateMessageRecord>();

        /// <summary>
        /// Creates a new instance of the dao-class.
        /// </summary>
        public GateMessageRecordLatestDAOSQL()
            : base(TABLE_NAME)
        {
            // Seed and step of -1 number locally added rows -1, -2, -3 and so on, so their keys
            // never clash with positive keys loaded from the table.
            DataSet.Tables[TABLE_NAME].Columns["rec_last_id"].AutoIncrement = true;
            DataSet.Tables[TABLE_NAME].Columns["rec_last_id"].AutoIncrementSeed = -1;
            DataSet.Tables[TABLE_NAME].Columns["rec_last_id"].AutoIncrementStep = -1;
        }

        public virtual void LoadByUser(int iUserId)
        {
            // Each COALESCE takes the v5 value when a v5 record joins on both track data ID and
            // field ID, and the old record's value otherwise. data_int, data_longtext,
            // data_datetime and msg_id come only from the old record. The INNER JOIN drops latest
            // rows that have no matching msg_field.
            string strSQL =
                "SELECT grl.*, mf.*, " +
                    "COALESCE(gmr5.save_changes_only, gmr.save_changes_only) as save_changes_only, " +
                    "COALESCE(gmr5.data_bool, gmr.data_bool) as data_bool, " +
                    "COALESCE(gmr5.data_double, gmr.data_double) as data_double, " +
                    "COALESCE(gmr5.data_text, gmr.data_text) as data_text, " +
                    "gmr.data_int, " +
                    "gmr.data_longtext, " +
                    "gmr.data_datetime, " +
                    // The grl.track_data_v5_id is not always set.
                    "COALESCE(grl.track_data_v5_id, gm.track_data_id) as track_data_id, " +
                    "gmr.msg_id " +
                "FROM gate_record_latest grl " +
                    "INNER JOIN msg_field mf ON mf.msg_field_id = grl.msg_field_id " +
                    "LEFT JOIN gate_message_record gmr ON gmr.msg_rec_id = grl.msg_rec_id " +
                    "LEFT JOIN gate_message gm ON gm.msg_id = gmr.msg_id " +
                    "LEFT JOIN gate_message_record_v5 gmr5 ON " +
                            "gmr5.track_data_id = grl.track_data_v5_id AND " +
                            "gmr5.msg_field_id = grl.msg_field_id " +
                "WHERE grl.user_id = " + iUserId;

            Fill(strSQL, TABLE_NAME);
            LoadInternalList();
            // UserId is set only here, and SetRecord writes it into every row. Calling
            // AddGateRecord before LoadByUser therefore stores user_id 0.
            UserId = iUserId;
        }

        internal virtual void AddGateRecord(GateMessageRecord record, int iDeviceId)
        {
            // Rows are matched on field ID through m_FindRow, so a field that already has a row is
            // updated in place rather than given a second row.
            DataRow drRec = m_FindRow(record.Field);
            if (drRec == null)
            {
                drRec = DataSet.Tables[TABLE_NAME].NewRow();
                SetRecord(record, iDeviceId, drRec);
                DataSet.Tables[TABLE_NAME].Rows.Add(drRec);
            }
            else
            {
                SetRecord(record, iDeviceId, drRec);

                // Om vi uppdaterar det aktuella fältet ska vi
                // ta bort gamla bagen.
                GateMessageRecord bag = this.FindRecord(record.Field);
                // The list is matched with Field.Equals, not by ID. When no entry matches,
                // FindRecord returns null and Remove does nothing.
                m_lstInternalContainer.Remove(bag);
            }

            // New records go to the end, so the list order is load order followed by additions.
            m_lstInternalContainer.Add(record);
        }

        internal virtual GateMessageRecord FindRecord(MessageField field)
        {
            // List.Find returns the first match, or null when no entry matches.
            return m_lstInternalContainer.Find(bag => bag.Field.Equals(field));
        }
        internal virtual GateMessageRecord FindRecord(int iNamespaceID, string strName)
        {
            return m_lstInternalContainer.Find(bag => (bag.Field.NamespaceId == iNamespaceID && bag.Field.Name == strName));
        }

        /// <summary>
        /// Writes exactly one of the two reference columns. Any version other than Old stores
        /// TrackDataID in track_data_v5_id and passes msg_rec_id to SetIntegerNull, while Old does
        /// the reverse with rec.ID. m_CreateBag later picks its DAO by whether track_data_v5_id is
        /// null, so the two methods must stay consistent.
        /// </summary>
        protected void SetRecord(GateMessageRecord rec, int iDeviceId, DataRow drRec)
        {
            // Avgör om det är v5-protokollet eller gamla objekt i databasen.
            if (TrackStorageInfo.GetPointVersion(rec.TrackDataID) != WelmeRel.Online.Track.DAO.TrackVersion.Old)
            {
                SetIntegerNull(drRec, "msg_rec_id", 0);
                SetLong(drRec, "track_data_v5_id", rec.TrackDataID);
                SetInteger(drRec, "msg_field_id", rec.Field.ID);
                SetInteger(drRec, "device_id", iDeviceId);
                SetInteger(drRec, "user_id", this.UserId);
            }
            else
            {
                SetLong(drRec, "msg_rec_id", rec.ID);
                SetIntegerNull(drRec, "track_data_v5_id", 0);
                SetInteger(drRec, "msg_field_id", rec.Field.ID);
                SetInteger(drRec, "device_id", iDeviceId);
                SetInteger(drRec, "user_id", this.UserId);
            }
        }

        /// <summary>
        /// A linear scan over all rows that returns the first row whose msg_field_id equals the
        /// field's ID, or null when none does.
        /// </summary>
        private DataRow m_FindRow(MessageField msgField)
        {
            DataRow drRes = null;
            foreach (DataRow dr in DataSet.Tables[TABLE_NAME].Rows)
            {
                if (GetInteger("msg_field_id", dr) == msgField.ID)
                {
                    drRes = dr;
                    break;
                }
            }
            return drRes;
        }

        #region Bags

        /// <summary>
        /// Class to be able to use both types of records.
        /// </summary>
        private class MsgDAOs
        {
            public IGateMessageWriterDAOSQL Old { get; private set; }
            public IGateMessageWriterDAOSQL New { get; private set; }

            public MsgDAOs()
            {
                // Old comes from GateDAOFactory and New from GateMessageDAOFactory. m_CreateBag
                // picks between them per row.
                Old = GateDAOFactory.GetDAOFactory().GetGateMessageWriterDAO();
                New = GateMessageDAOFactory.GetDAOFactory().GetGateMessageWriterDAO();
            }
        }

        private GateMessageRecord m_CreateBag(DataRow drGateRecord)
        {
            // Double-checked locking builds the static pair once for all instances. The volatile
            // field makes other threads read the field again rather than rely on a stale value.
            if (m_msgDAOs == null)
                using (TimedLock.Lock(m_oLock, "m_CreateBag"))
                    if (m_msgDAOs == null)
                        m_msgDAOs = new MsgDAOs();

            // A null track_data_v5_id marks a row from the old storage. Any other value selects
            // the v5 DAO.
            IGateMessageWriterDAOSQL gmDAO = IsDBNull(drGateRecord, "track_data_v5_id") ? m_msgDAOs.Old : m_msgDAOs.New;

            // The joined row carries both the msg_field columns and the record columns, so the
            // same row is passed as both row arguments.
            GateMessageRecord bag = gmDAO is v5.DAO.GateMessageWriterDAOSQL
                ? v5.DAO.GateMessageWriterDAOSQL.DataRowToBag(drGateRecord, drGateRecord, null)
                : GateMessageWriterDAOSQL.DataRowToBag(drGateRecord, drGateRecord, null);

            // TrackDataID behövs i beräkningarna och finns inte med i DataRowToBag.
            bag.SetTrackDataID(GetLong("track_data_id", drGateRecord));
            bag.SetGateMessageID(GetLong("msg_id", drGateRecord));

            return bag;
        }

        /// <summary>
        /// Creates the internal bag.
        /// </summary>
        protected void LoadInternalList()
        {
            // Clearing first makes a second load replace the list instead of appending to it.
            m_lstInternalContainer.Clear();
            
            foreach (DataRow drGateRecord in DataSet.Tables[TABLE_NAME].Rows)
            {
                m_lstInternalContainer.Add(m_CreateBag(drGateRecord));
            }
        }

        /// <summary>
        /// Gets the BAGs collection.
        /// </summary>
        /// <returns>The BAG collection.</returns>
        public ReadOnlyCollection<GateMessageRecord> GetRecords()
        {
            // AsReadOnly wraps the live list, so later AddGateRecord calls show through in a
            // collection already returned.
            return m_lstInternalContainer.AsReadOnly();
        }
        #endregion

        #region DAOList methods
        public override object this[int index]
        {
            get
            {
                // Reads come from the record list, but writes go to the base DAOList indexer. A
                // value set here does not appear in the record list.
                return m_lstInternalContainer[index];
            }
            set
            {
                base[index] = value;
            }
        }
        #endregion
        #region DAOList abstract methods
        /// <summary>
        /// Gives the type of bags (Option) in collection
        /// </summary>
        /// <returns>Type of BAGs in collection</returns>
        protected override Type GetItemType()
        {
            // Always throws, for every instance.
            throw new NotSupportedException("GateMessageRecordLatestDAOSQL.GetItemType() The method or operation is not supported.");
        }
        #endregion
    }

    /// <summary>
    /// This subclass and the next add nothing, so both run the same SQL text.
    /// </summary>
    public class GateMessageRecordLatestDAOMSSQL : GateMessageRecordLatestDAOSQL
    {
    }
    public class GateMessageRecordLatestDAOMySQL : GateMessageRecordLatestDAOSQL
    {
    }
}
