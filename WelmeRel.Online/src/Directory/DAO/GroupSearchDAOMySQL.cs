/*
 * Supplies the MySQL forms of the two group listings. Both cap rows with LIMIT 0, iCount and keep
 * the base PublicFieldName.
 */
namespace WelmeRel.Online.Directory.DAO
{
    public class GroupSearchDAOMySQL : GroupSearchDAOSQL
    {        
        public override void LoadGroupsTopMemberByApplicationAndType(int iApplicationId, string strBoType, int iCount)
        {

            // MySQL accepts g.* grouped only by g.group_id, while the SQL Server version lists
            // each column. member_count counts user_groups rows whose right is neither Prospect
            // nor Pending, and LIMIT 0, 5 would return the five largest groups.
            string strSQL = string.Format("SELECT g.*, count(ug.group_id) AS member_count " +
                                        "FROM groups g " +
                                        "JOIN user_groups ug ON ug.group_id = g.group_id " +
                                        "JOIN admin_rights ar on ar.admin_right_id = ug.admin_right_id " +
                                        "WHERE ((ar.admin_right_name != 'Prospect' OR ar.admin_right_name IS NULL) AND " +
                                                "(ar.admin_right_name != 'Pending' OR ar.admin_right_name IS NULL)) AND " +
                                              "g.application_id = {0} " +
                                        "AND g.bo_type = '{1}' " +
                                        "GROUP BY g.group_id " +
                                        "ORDER BY member_count DESC " + 
                                        "LIMIT 0, {2}", iApplicationId, Privitix.DAO.DAOBase.EscapeString(strBoType), iCount);
            Fill(strSQL);
        }

        public override void LoadGroupsLatestCreatedByApplicationAndType(int iApplicationId, string strBoType, int iCount)
        {
            // Sorts newest groups first by created; LIMIT 0, iCount returns at most iCount of them
            // of the given type and application.
            string strSQL = string.Format("SELECT * FROM groups " +
                                          "WHERE bo_type = '{0}' AND application_id = {1} " +
                                          "ORDER BY created DESC " +
                                          "limit 0, {2}", Privitix.DAO.DAOBase.EscapeString(strBoType), iApplicationId, iCount);
            Fill(strSQL);
        }
    }
}
