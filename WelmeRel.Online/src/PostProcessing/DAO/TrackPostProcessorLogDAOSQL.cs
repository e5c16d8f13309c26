/*
 * Keeps one track_post_processor_log row per track and post processor, recording when processing
 * started and finished. It uses dirty_count to tell whether a track changed since it was
 * processed. WriteStartProcessingEntry creates or reuses the pair's row and stamps the start time
 * and the track's max time. WriteEndProcessingEntry then requires exactly that row, stamps the
 * done time and copies the bag's dirty count into it. IsTrackInfoProcessed counts a track as done
 * while the logged dirty_count equals the track's current one. OnRowInserted remembers the key of
 * the last inserted log row, which m_IsTableDirty compares with the newest stored row.
 */
using System;
using System.Data;
using NLog;
using Privitix.DAO;
using WelmeRel.Tracks;

namespace WelmeRel.Online.PostProcessing.DAO
{
    abstract class TrackPostProcessorLogDAOSQL : DAOBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        private const string LOG_TABLE_NAME = "track_post_processor_log";

        /// <summary>
        /// Set once in the constructor and used in every query, so one instance serves a single
        /// post processor.
        /// </summary>
        private int m_iPostProcId = -1;
        /// <summary>
        /// -1 until this instance has inserted a log row.
        /// </summary>
        private long m_lLastInsertedId = -1;

        public TrackPostProcessorLogDAOSQL(int iPostProcId)
            : base(LOG_TABLE_NAME)
        {
            m_iPostProcId = iPostProcId;
        }

        // Call this to check if a track have been completely processed by this post processor.
        public virtual bool IsTrackInfoProcessed(TrackInfoProcessBag tipBag)
        {
            // The log row is joined to the live track_info row, so the logged count is compared
            // with the current one. A log count of 3 against a track count of 3 means processed;
            // once the track's count becomes 4 it does not. The code treats a null scalar as no
            // matching row.
            int iTrackId = tipBag.TrackInfoBag.ID;
            string strSQL = "SELECT tpp.track_post_processor_log_id FROM " + LOG_TABLE_NAME + " tpp"
                        + " INNER JOIN track_info ti ON ti.track_info_id = tpp.track_info_id" + " WHERE tpp.track_info_id = " + iTrackId
                        + " AND tpp.dirty_count = ti.dirty_count" + " AND post_processor_id = " + m_iPostProcId;

            object result = ExecuteScalar(strSQL);
            return result != null; // True if this track_info has been processed
        }

        public virtual void WriteStartProcessingEntry(TrackInfoProcessBag tipBag)
        {
            int iTrackId = tipBag.TrackInfoBag.ID;

            string strSQL = "SELECT * FROM " + LOG_TABLE_NAME + " WHERE post_processor_id = " + m_iPostProcId + " AND track_info_id = " + iTrackId;

            // Loads the pair's existing row, if any, into the dataset table.
            Fill(strSQL, LOG_TABLE_NAME);

            // No track_info exisits. This is a new track_info -> add a new row to the database.
            DataRow newRow = null;
            bool bIsNewRow = false;

            // An empty result means the track has not been logged for this processor, so a new row
            // is created.
            if (DataSet.Tables[LOG_TABLE_NAME].Rows.Count == 0)
            {
                newRow = DataSet.Tables[LOG_TABLE_NAME].NewRow();
                bIsNewRow = true;
            }
            else
            {
                newRow = DataSet.Tables[LOG_TABLE_NAME].Rows[0];
            }

            // Set the fields in the row
            SetInteger(newRow, "post_processor_id", m_iPostProcId);
            SetInteger(newRow, "track_info_id", iTrackId);
            SetUtcDateTimeWithMilliseconds(newRow, "time_stamp_started", "time_stamp_started_ms", DateTime.UtcNow);
            SetUtcDateTimeWithMilliseconds(newRow, "track_info_max_time", "track_info_max_time_ms", tipBag.TrackInfoBag.BoundingBox.MaxTime);
            SetInteger("dirty_count", 0);

            // Update/Add the row to the datatable
            if (bIsNewRow)
                DataSet.Tables[LOG_TABLE_NAME].Rows.Add(newRow);

            // Update the physical database.
            Update();
        }

        public virtual void  WriteEndProcessingEntry(TrackInfoProcessBag tipBag)
        {
            int iTrackId = tipBag.TrackInfoBag.ID;

            string strSQL = "SELECT * FROM " + LOG_TABLE_NAME + " WHERE post_processor_id = " + m_iPostProcId + " AND track_info_id = " + iTrackId;

            Fill(strSQL, LOG_TABLE_NAME);

            // Exactly one row must exist. If WriteStartProcessingEntry was not called first, the
            // method logs the error and throws InvalidOperationException.
            if (DataSet.Tables[LOG_TABLE_NAME].Rows.Count == 1)
            {
                System.Data.DataRow row = DataSet.Tables[LOG_TABLE_NAME].Rows[0];
                SetUtcDateTimeWithMilliseconds(row, "time_stamp_done", "time_stamp_done_ms", DateTime.UtcNow);
                // The count comes from the bag, i.e. as read before processing. An edit that
                // raises track_info.dirty_count in the meantime makes IsTrackInfoProcessed return
                // false again.
                SetInteger(row, "dirty_count", tipBag.TrackInfoBag.DirtyCount);
                Update();
            }
            else
            {
                m_nlog.Error("track_info and proc_id is UNIQUE in db, so this means that no one have write the start entry");
                throw new InvalidOperationException("track_info and proc_id is UNIQUE in db, so this means that no one have write the start entry");
            }
        }

        /// <summary>
        /// Follows the same exactly-one-row rule as WriteEndProcessingEntry and throws when the row
        /// is absent.
        /// </summary>
        public virtual void RemoveTrackInfoEntry(int iTrackInfoId)
        {
            string strSQL = "SELECT * FROM " + LOG_TABLE_NAME + " WHERE post_processor_id = " + m_iPostProcId + " AND track_info_id = " + iTrackInfoId;

            Fill(strSQL, LOG_TABLE_NAME);

            if (DataSet.Tables[LOG_TABLE_NAME].Rows.Count == 1)
            {
                DataSet.Tables[LOG_TABLE_NAME].Rows[0].Delete();
                Update();
            }
            else
            {
                m_nlog.Error("track_info and proc_id is UNIQUE in db, so this means that no one have write the start entry");
                throw new InvalidOperationException("track_info and proc_id is UNIQUE in db, so this means that no one have write the start entry");
            }
        }

        /// <summary>
        /// Returns true only when the newest log row for this pair has the key this instance last
        /// inserted. It returns false when there is no row or nothing has been inserted yet.
        /// </summary>
        private bool m_IsTableDirty(int iTrackInfoId)
        {
            bool result = false;

            string strSQL = "SELECT track_post_processor_log_id FROM " + LOG_TABLE_NAME + 
                    " WHERE track_info_id = " + iTrackInfoId + " AND post_processor_id = " + m_iPostProcId +
                    " ORDER BY track_post_processor_log_id DESC LIMIT 0,1";
            // The cast below expects the key to come back as a boxed long.
            object autoInc = ExecuteScalar(strSQL);

            if (autoInc != null)
            {
                result = ((long)autoInc == m_lLastInsertedId);
            }

            return result;
        }

        /// <summary>
        /// After each insert, column 0 of a log table row is read as its generated key and kept in
        /// m_lLastInsertedId.
        /// </summary>
        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);

            if (e.Row.Table.TableName == LOG_TABLE_NAME)
            {
                m_lLastInsertedId = (long)e.Row[0];
            }
        }
    }
}
