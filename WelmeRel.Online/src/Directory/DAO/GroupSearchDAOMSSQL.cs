/*
 * Supplies the SQL Server forms of two group listings. They cap rows with TOP instead of LIMIT,
 * and PublicFieldName names the public column public_flag for base-class queries.
 */
namespace WelmeRel.Online.Directory.DAO
{
    public class GroupSearchDAOMSSQL : GroupSearchDAOSQL
    {
        public override void LoadGroupsTopMemberByApplicationAndType(int iApplicationId, string strBoType, int iCount)
        {
            // SQL Server needs every non-aggregated selected column in GROUP BY, so the group
            // columns are listed here and reused there instead of g.*. The leading space separates
            // TOP n from the first column.
            string sGroupColumns = " g.group_id, g.group_name, g.group_description, g.bo_type, g.application_id, g.created, g." + PublicFieldName;

            // Counts member rows per group, leaving out Prospect and Pending rights, and keeps the
            // iCount largest: iCount 5 returns the five groups with the most such members.
            string strSQL =
                "SELECT TOP " + iCount + sGroupColumns +
                " , count(ug.group_id) AS member_count " +
                "FROM groups g " +
                "JOIN user_groups ug ON ug.group_id = g.group_id " +
                "JOIN admin_rights ar on ar.admin_right_id = ug.admin_right_id " +
                "WHERE ((ar.admin_right_name != 'Prospect' OR ar.admin_right_name IS NULL) AND " +
                        "(ar.admin_right_name != 'Pending' OR ar.admin_right_name IS NULL)) AND " +
                      "g.application_id = " + iApplicationId + " " +
                "AND g.bo_type = '" + Privitix.DAO.DAOBase.EscapeString(strBoType) + "' " +
                "GROUP BY g.group_id, " +  sGroupColumns +
                " ORDER BY member_count DESC";

            Fill(strSQL);
        }

        public override void LoadGroupsLatestCreatedByApplicationAndType(int iApplicationId, string strBoType, int iCount)
        {
            // LIMIT does not work in MS SQL Server (according to http://stackoverflow.com/q/9706191), using TOP instead.

            string strSQL = string.Format("SELECT TOP {2} * FROM groups WHERE bo_type = '{0}' AND application_id = {1} ORDER BY created DESC", Privitix.DAO.DAOBase.EscapeString(strBoType), iApplicationId, iCount);
            Fill(strSQL);
        }

        protected override string PublicFieldName
        {
            get
            {
                return "public_flag";
            }
        }
    }
}
