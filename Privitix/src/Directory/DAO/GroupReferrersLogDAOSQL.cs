/*
 * Keeps one row per group and referrer URL in group_referrer_log, counting hits. The load methods
 * fill the list sorted by hits, highest first. The indexer and ReferrerInfo turn rows into
 * ReferrerLogInfo values. LogUrl looks up one group and URL, then either starts a new row or
 * increments the loaded one before calling Update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    public abstract class GroupReferrersLogDAOSQL : DAOList
    {
        private const string m_strTableName = "group_referrer_log";

        public GroupReferrersLogDAOSQL()
            : base(m_strTableName)
        {
        }

        /// <summary>
        /// Gets index item in list
        /// </summary>
        /// <param name="index"></param>
        public override object this[int index]
        {
            // Builds a new ReferrerLogInfo from the row at that position on each call; an index
            // outside the loaded rows throws from the row collection.
            get
            {
                DataRow row = DataSet.Tables[m_strTableName].Rows[index];
                Uri uri = GetUri(row, "ref_url");
                long hits = GetLong("hits", row);
                DateTime dateTime = GetUtcDateTime("time_stamp", row);
                return new ReferrerLogInfo(uri, hits, dateTime);
            }
            set
            {
                // Entries are read-only through the indexer.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Load by GroupId
        /// 
        /// </summary>
        /// <param name="iGroupId"></param>
        public virtual void LoadGroupId(int iGroupId)
        {
            string sql = "SELECT * FROM " + m_strTableName + " ";
            sql += "WHERE";
            sql += " group_id = " + iGroupId;
            // Sorting by hits descending puts the most frequent referrer at index 0; for group 7,
            // the query ends with WHERE group_id = 7 ORDER BY hits DESC.
            sql += " ORDER BY hits DESC";

            Fill(sql);
        }

        /// <summary>
        /// Load the GroupReferrersLog datafrom db
        /// </summary>
        /// <param name="strGroupName">group_name</param>
        /// <param name="iAppId">application_id</param>
        public virtual void LoadByGroupNameAndAppId(string strGroupName, int iAppId)
        {
            // Group name and application are matched in the join condition, and SELECT * also
            // returns the groups columns alongside the log columns.
            string sql = "SELECT * FROM " + m_strTableName + " grl " +
                " JOIN groups g" +
                " on grl.group_id = g.group_id" +
                " AND g.group_name = '" + EscapeString(strGroupName) + "'" +
                " AND g.application_id = " + iAppId +
                " ORDER BY grl.hits DESC";
            Fill(sql);
        }


        #region extensions to the DB

        /// <summary>
        /// Enumerate all named referrers
        /// </summary>
        public virtual IEnumerable<ReferrerLogInfo> ReferrerInfo
        {
            get
            {
                // Lazy: rows are read only while the caller enumerates, so changing the table
                // mid-enumeration makes the row enumerator throw.
                foreach (DataRow row in DataSet.Tables[m_strTableName].Rows)
                {
                    Uri uri = GetUri(row, "ref_url");
                    long hits = GetLong("hits", row);
                    DateTime dateTime = GetUtcDateTime("time_stamp", row);

                    yield return new ReferrerLogInfo(uri, hits, dateTime);
                }
            }
        }

        #endregion
        /// <summary>
        /// Will log the referrer's uri (IF the uri is something else than nothing)
        /// </summary>
        /// <param name="iGroupID">which group</param>
        /// <param name="uriRef">uri, with full host+</param>
        public virtual void LogUrl(int iGroupID, Uri uriRef)
        {
            if (uriRef == null)
            {
                return;
            }
            // The URL is matched by its exact string form, so two spellings of the same address
            // count as separate rows.
            string strSQL = "SELECT * FROM " + m_strTableName + " WHERE group_id = " + iGroupID +
                " AND ref_url = '" + EscapeString(uriRef.ToString()) + "'";
            Fill(strSQL);

            DateTime dtStamp = DateTime.UtcNow;
            // No row exists for this group and URL, so one is started at 1 hit, with created and
            // time_stamp set to the same moment.
            if (IsBaseEmpty)
            {
                SetInteger("group_id", iGroupID);
                SetString("ref_url", uriRef.ToString());
                SetLong("hits", 1);
                SetUtcDateTime("time_stamp", dtStamp);
                SetUtcDateTime("created", dtStamp);
                SetInteger("ref_id", 0);
                }
            else
            {
                // Example: a stored count of 41 becomes 42, and the time stamp moves to now.
                long lCurrent = GetLong("hits") + 1;
                SetLong("hits", lCurrent);
                SetUtcDateTime("time_stamp", dtStamp);
            }
            Update();
        }




    }
}
