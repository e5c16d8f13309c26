/*
 * Pages gate-user queries on SQL Server without a LIMIT offset. Each paged method writes its
 * FROM/JOIN/WHERE text once, with XX standing in for the alias suffix. It then makes two copies,
 * one with aliases ending in 1 for the outer query and one ending in 2 for a subquery. The outer
 * query returns the TOP (iStop - iStart) rows whose user_id is not among the TOP iStart rows of
 * the same query in the same order. The finished SQL goes to Fill. PublicFieldName supplies the
 * SQL Server column name used by the inherited public-group query.
 */
using System;
using Privitix.DAO;
using System.Text.RegularExpressions;

namespace WelmeRel.Online.Directory.DAO
{
    public class GateUserSearchDAOMSSQL : GateUserSearchDAOSQL
    {
        public override void FetchGateUsersByGroupNameAndApplication(string strGroupName, int iAppID, int iStart, int iStop, DateTime dtSince, bool bFilterNotMember)
        {
            // iStop is the exclusive end of the page: iStart 20 and iStop 30 give iCount 10,
            // skipping 20 users and returning up to 10. With iStart 0 the subquery is TOP 0, so
            // NOT IN excludes nothing and the first page is returned.
            int iCount = iStop - iStart;
            // WHERE 1=1 lets the optional time filter start with AND whether or not another
            // condition exists. A dtSince of DateTime.MinValue leaves the time filter out. With
            // bFilterNotMember, the admin_rights join drops users whose right is pending or
            // prospect.
            string sql = " " +
            "FROM users uXX " +
            "INNER JOIN user_groups ugXX ON ugXX.user_id = uXX.user_id " +
            "JOIN groups gXX ON gXX.group_id = ugXX.group_id AND gXX.group_name = '" + EscapeString(strGroupName) + "' AND gXX.application_id = " + iAppID + " " +
            (bFilterNotMember ? "JOIN admin_rights arXX ON arXX.admin_right_id = ugXX.admin_right_id AND (arXX.admin_right_name != 'pending' AND arXX.admin_right_name != 'prospect') " : "") +
            "JOIN gate_user guXX ON guXX.user_id = uXX.user_id " +
            "WHERE 1=1 " +
            (dtSince != DateTime.MinValue ? " AND guXX.time_stamp >= " + BuildDateTimeString(dtSince) + " " : " ");


            // The subquery is nested inside the outer query, so the two copies get separate
            // aliases, for example u1 and u2, that keep their tables apart.
            string sqlFirst = Regex.Replace(sql, "XX", "1");
            string sqlSecond = Regex.Replace(sql, "XX", "2");

            // Both queries are ordered by user_id, so the iStart skipped users follow the same
            // order as the outer query.
            string strCompleteSQL =
            "SELECT TOP " + iCount + " u1.*, gu1.* " +
            sqlFirst +
            " AND u1.user_id NOT IN (SELECT TOP " + iStart + " u2.user_id " + 
            sqlSecond + " ORDER BY u2.user_id)" +
            " ORDER BY u1.user_id";

            Fill(strCompleteSQL);
        }

        /// <summary>
        /// The NOT IN subquery uses DISTINCT, so a user in several groups fills only one of
        /// the iStart skipped slots.
        /// </summary>
        public override void LoadGateUsersByApplication(int iApplicationID, int iStart, int iStop)
        {
            int iCount = iStop - iStart;
            // LEFT JOIN keeps users of the application who have no gate_user row; their gu1
            // columns come back null.
            string sql = " " +
            "FROM users uXX " +
            "JOIN user_groups ugXX ON ugXX.user_id = uXX.user_id " +
            "JOIN groups gXX ON gXX.group_id = ugXX.group_id AND gXX.application_id = "+iApplicationID.ToString()+" "+
            "LEFT JOIN gate_user guXX ON guXX.user_id = uXX.user_id ";

            string sqlFirst = Regex.Replace(sql, "XX", "1");
            string sqlSecond = Regex.Replace(sql, "XX", "2");

            // Unlike the other paged methods, sql carries no WHERE clause, so the NOT IN condition
            // opens it here.
            string strCompleteSQL =
            "SELECT DISTINCT TOP " + iCount + " u1.*, gu1.* " +
            sqlFirst +
            "WHERE u1.user_id NOT IN (SELECT DISTINCT TOP " + iStart + " u2.user_id " + 
            sqlSecond + " ORDER BY u2.user_id)" +
            " ORDER BY u1.user_id";

            Fill(strCompleteSQL);
        }

        public override void LoadGateUsersByRangeAndGroup(int iStart, int iStop, int iGroupID)
        {
            int iCount = iStop - iStart;
            // The group filter sits in the user_groups join condition. The inner joins on
            // gate_user and admin_rights drop users lacking either row.
            string sql = " " +
            "FROM users uXX " +
            "INNER JOIN user_groups ugXX ON uXX.user_id = ugXX.user_id AND ugXX.group_id = " + iGroupID + " " +  
            " INNER JOIN gate_user guXX ON uXX.user_id = guXX.user_id " +
            "INNER JOIN admin_rights arXX ON ugXX.admin_right_id = arXX.admin_right_id";

            string sqlFirst = Regex.Replace(sql, "XX", "1");
            string sqlSecond = Regex.Replace(sql, "XX", "2");

            // Both queries are sorted by username, so the skipped set and the returned page
            // are taken from the same ordering.
            string strCompleteSQL =
            "SELECT TOP " + iCount + " u1.*, gu1.*, ar1.admin_right_name " +
            sqlFirst +
            " WHERE u1.user_id NOT IN (SELECT TOP " + iStart + " u2.user_id " +
            sqlSecond + " ORDER BY u2.username)" + 
            " ORDER BY u1.username";

            Fill(strCompleteSQL);
        }

        public override void LoadGateUserByRangeTimeSpanAndGroup(int iStart, int iStop, int iTimeSpan, int iGroupID)
        {
            int iCount = iStop - iStart;
            // The cutoff comes from this machine's UTC clock. iTimeSpan 300 keeps users whose
            // server_time_stamp is later than five minutes before now.
            DateTime dtCriticaleTime = DateTime.UtcNow - new TimeSpan(0, 0, iTimeSpan);
            string strMySQLUTCDateTime = BuildDateTimeString(dtCriticaleTime);

            string sql = "" +
            " FROM user_groups ugXX " +
            "JOIN users uXX ON uXX.user_id = ugXX.user_id " +
            "JOIN gate_user guXX ON guXX.user_id = ugXX.user_id " +
            "JOIN admin_rights arXX ON ugXX.admin_right_id = arXX.admin_right_id " +
            "WHERE group_id = " + iGroupID + " AND guXX.server_time_stamp > " + strMySQLUTCDateTime + " ";

            string sqlFirst = Regex.Replace(sql, "XX", "1");
            string sqlSecond = Regex.Replace(sql, "XX", "2");

            // sql already ends in a WHERE clause, so the paging condition is appended with AND.
            // Only the listed identity, position and right columns are returned.
            string strCompleteSQL =
            "SELECT TOP " + iCount + " u1.user_id, name, description, username, ground_speed, heading, longitude, " +
            "latitude, altitude, time_stamp, admin_right_name " +
            sqlFirst +
            "AND gu1.user_id NOT IN (SELECT TOP " + iStart + " u2.user_id " +
            sqlSecond + " ORDER BY u2.username)" +
            " ORDER BY u1.username";

            Fill(strCompleteSQL);
        }

        /// <summary>
        /// Supplies the column name that the inherited LoadGateUserByPublicGroupAndApplication
        /// tests against 1, in place of the base value.
        /// </summary>
        protected override string PublicFieldName
        {
            get
            {
                return "public_flag";
            }
        }
    }
}
