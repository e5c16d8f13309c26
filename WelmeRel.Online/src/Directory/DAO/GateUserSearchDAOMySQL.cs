/*
 * Implements the same paged gate-user queries for MySQL, where paging needs no subquery. Each
 * method builds one SELECT ending in LIMIT iStart, iStop - iStart and passes the text to Fill. The
 * inherited PublicFieldName is used unchanged.
 */
using System;

namespace WelmeRel.Online.Directory.DAO
{
    public class GateUserSearchDAOMySQL : GateUserSearchDAOSQL
    {
        public override void FetchGateUsersByGroupNameAndApplication(string strGroupName, int iAppID, int iStart, int iStop, DateTime dtSince, bool bFilterNotMember)
        {            
            // Stays empty when dtSince is DateTime.MinValue, so neither the time filter nor the
            // WHERE keyword is emitted.
            string strWhereFilter = string.Empty;

            if (dtSince != DateTime.MinValue)
            {
                strWhereFilter = "WHERE gu.time_stamp >= " + Privitix.DAO.DAOBase.BuildDateTimeString(dtSince) + " ";
            }                

            // LIMIT takes offset and count: iStart 40 and iStop 50 end the query with LIMIT 40,10.
            string strSQL = "SELECT u.*, gu.*" +
                 "FROM users u " +
                 "INNER JOIN user_groups ug ON ug.user_id = u.user_id " +
                 "JOIN groups g ON g.group_id = ug.group_id AND g.group_name = '" + Privitix.DAO.DAOBase.EscapeString(strGroupName) + "' AND g.application_id = " + iAppID + " " +
                 (bFilterNotMember ? "JOIN admin_rights ar ON ar.admin_right_id = ug.admin_right_id AND (ar.admin_right_name != 'pending' AND ar.admin_right_name != 'prospect') " : "") +
                 "JOIN gate_user gu ON gu.user_id = u.user_id " +
                 strWhereFilter +
                 "LIMIT " + iStart + "," + (iStop - iStart);

            Fill(strSQL);
        }

        public override void LoadGateUsersByApplication(int iApplicationID, int iStart, int iStop)
        {
            //LEFT JOIN: Proper handling of users in several user groups
            //DISTINCT: Remove duplicate due to join

            string strSQL =
            "SELECT DISTINCT u.*, gu.* " +
            "FROM users u " +
            "JOIN user_groups ug ON ug.user_id = u.user_id " +
            "JOIN groups g ON g.group_id = ug.group_id AND g.application_id = " + iApplicationID + " " +
            "LEFT JOIN gate_user gu ON gu.user_id = u.user_id " + 
            "LIMIT " + iStart + "," + (iStop - iStart);


            Fill(strSQL);
        }

        public override void LoadGateUsersByRangeAndGroup(int iStart, int iStop, int iGroupID)
        {
            // Format arguments are {0} group id, {1} offset iStart and {2} row count. Ordering by
            // username before LIMIT makes successive pages walk the same username order.
            string strSQL =
                string.Format("SELECT u.*, gu.*, ar.admin_right_name " +
                              "FROM users u " +
                              "INNER JOIN user_groups ug ON u.user_id = ug.user_id " +
                              "AND ug.group_id = {0} " +
                              "INNER JOIN gate_user gu ON u.user_id = gu.user_id " +
                              "INNER JOIN admin_rights ar ON ug.admin_right_id = ar.admin_right_id " +
                              "ORDER BY u.username LIMIT {1},{2}", iGroupID, iStart, (iStop - iStart));
            Fill(strSQL);
        }

        public override void LoadGateUserByRangeTimeSpanAndGroup(int iStart, int iStop, int iTimeSpan, int iGroupID)
        {
            // MySQL evaluates the time window itself: rows qualify when server_time_stamp is
            // within the last iTimeSpan seconds before UTC_TIMESTAMP(). The inner query is wrapped
            // as derived table a, so the outer select names its columns unqualified and sorts by
            // username before LIMIT. Arguments are {0} offset, {1} count, {2} seconds and {3}
            // group id.
            string sql = string.Format("SELECT user_id, name, description, username, ground_speed, heading, longitude," +
                                        "latitude, altitude, time_stamp, admin_right_name " + 
                                        "FROM (SELECT u.name, u.description, u.username, gu.*, ar.admin_right_name " +
                                                "from user_groups ug JOIN users u ON u.user_id = ug.user_id " +
                                                "JOIN gate_user gu on gu.user_id = ug.user_id " + 
                                                "JOIN admin_rights ar ON ug.admin_right_id = ar.admin_right_id " +
                                                " WHERE group_id = {3} " +
                                                "AND gu.server_time_stamp > UTC_TIMESTAMP() - interval {2} second) as a " +
                                        "ORDER BY username " +
                                        "LIMIT {0} , {1}", iStart, (iStop - iStart), iTimeSpan, iGroupID);

            Fill(sql);
        }
    }
}
