/*
 * Reads gate views and their tag IDs through left-joined queries and folds the rows into View
 * objects. Each query method writes its SQL into a shared field that GetSqlCommand returns, then
 * hands off to ExecuteViewReader, which runs lazily when enumerated. The queries cover all views
 * of an application, views by ID list, both combined, and the views a given user may see through
 * the tags they hold.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Online.Directory.DAO
{
    public abstract class ViewReaderDAOSQL : DAOReaderBase
    {
        private string m_strSQL;

        public IEnumerable<View> GetByApplication(int iApplicationID) 
        {
            m_strSQL = "SELECT * FROM gate_view v LEFT JOIN gate_view_tags vt ON v.gate_view_id = vt.gate_view_id " +
                "WHERE v.application_id = " + iApplicationID;

            return ExecuteViewReader();
        }

        public IEnumerable<View> GetByID(IEnumerable<int> arrViewID) 
        {
            // When BuildWhereInSQLString gives null, the query gets WHERE 1 = 2 and returns no
            // rows rather than every view.
            string idList = BuildWhereInSQLString(arrViewID);
            m_strSQL = "SELECT * FROM gate_view v LEFT JOIN gate_view_tags vt ON v.gate_view_id = vt.gate_view_id " + (idList != null ? "WHERE v.gate_view_id IN " + idList : "WHERE 1 = 2 ");

            return ExecuteViewReader();
        }

        public IEnumerable<View> GetByApplicationAndID(int iApplicationID, IEnumerable<int> arrViewID) 
        {
            string idList = BuildWhereInSQLString(arrViewID);
            // With no ID list the clause becomes WHERE 1 = 2 AND the application test, which still
            // matches nothing.
            m_strSQL = "SELECT * FROM gate_view v LEFT JOIN gate_view_tags vt ON v.gate_view_id = vt.gate_view_id " +
                (idList != null ? "WHERE v.gate_view_id IN " + idList : "WHERE 1 = 2 ") + 
                " AND v.application_id = " + iApplicationID;

            return ExecuteViewReader();
        }

        /// <summary>
        /// Get all views (by application ID) that the user is allowed to see.
        /// </summary>
        /// <param name="iApplicationID">Application id</param>
        /// <param name="iUserID">User id</param>
        /// <returns></returns>
        public IEnumerable<View> GetByApplicationAndUser(int iApplicationID, int iUserID)
        {
            // Counts those of a view's tags that the user holds, since tbu.tag_id is null for each
            // tag the user lacks.
            string noTagSumSql = " sum(CASE WHEN tbu.tag_id IS NULL THEN 0 ELSE 1 END) ";

            // A view passes if it has no tags, if it matches all tags and the user holds every
            // one, or if it matches any tag and the user holds at least one. Example: for tags 5
            // and 7 with the user holding only 5, the count is 2 and the sum is 1, so a match-all
            // view is hidden and a match-any view is shown.
            m_strSQL = "SELECT gate_view.*, vt.* FROM gate_view " +
            "JOIN ( " +
                "SELECT v.gate_view_id, v.match_all_tags" +
                " FROM gate_view v" +
                " LEFT JOIN gate_view_tags gvt ON v.gate_view_id = gvt.gate_view_id" +
                " LEFT JOIN ( " +
                    "SELECT tu.tag_id" +
                    " FROM tag_users tu" +
                    " WHERE tu.user_id = " + iUserID +
                " ) tbu" +
                " ON gvt.tag_id = tbu.tag_id" +
                " WHERE v.application_id = " + iApplicationID +
                " GROUP BY v.gate_view_id, v.match_all_tags" +
                " HAVING count(gvt.tag_id) = 0" +
                " OR (v.match_all_tags = 1 AND " + noTagSumSql + " = count(gvt.tag_id))" +
                " OR (v.match_all_tags = 0 AND " + noTagSumSql + " > 0)" +
            " ) sv" +
            " ON gate_view.gate_view_id = sv.gate_view_id " +
            "LEFT JOIN gate_view_tags vt ON gate_view.gate_view_id = vt.gate_view_id ";

            return ExecuteViewReader();
        }

        /// <summary>
        /// Rows are folded into one View per run of equal gate_view_id, so the rows of each view
        /// must be adjacent. An iViewID of 0 marks that no view has started yet.
        /// </summary>
        protected virtual IEnumerable<View> ExecuteViewReader()
        {
            int iViewID = 0;
            int iApplicationID = 0;
            string strViewName = string.Empty;
            string strViewDescription = string.Empty;
            int iViewStatusFilter = 0;
            bool bMatchAllTags = true;
            List<int> listTagIDs = new List<int>();

            foreach (IDataReader record in Execute())
            {
                if (iViewID == 0)
                {
                    iViewID = GetInteger(record, "gate_view_id");
                    strViewName = GetString(record, "view_name");
                    strViewDescription = GetString(record, "view_description");
                    iViewStatusFilter = GetInteger(record, "status_filter");
                    bMatchAllTags = GetBool(record, "match_all_tags");
                    iApplicationID = GetInteger(record, "application_id");
                }
                else if (iViewID != GetInteger("gate_view_id"))
                {
                    yield return new View(iViewID, strViewName, strViewDescription, iViewStatusFilter, listTagIDs, bMatchAllTags, iApplicationID);

                    listTagIDs.Clear();
                    iViewID = GetInteger(record, "gate_view_id");
                    iApplicationID = GetInteger(record, "application_id");
                    strViewName = GetString(record, "view_name");
                    strViewDescription = GetString(record, "view_description");
                    iViewStatusFilter = GetInteger(record, "status_filter");
                    bMatchAllTags = GetBool(record, "match_all_tags");
                }
                int TagID = GetInteger(record, "tag_id");
                // Zero tag IDs and repeats are skipped, so a view without tags ends with an empty
                // list.
                if (TagID != 0 && !listTagIDs.Contains(TagID))
                    listTagIDs.Add(TagID);
            }
            // Emits the last view. With no rows, nothing is returned.
            if (iViewID != 0)
            {
                yield return new View(iViewID, strViewName, strViewDescription, iViewStatusFilter, listTagIDs, bMatchAllTags, iApplicationID);
            }
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
