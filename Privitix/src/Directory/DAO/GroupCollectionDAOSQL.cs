/*
 * Loads sets of rows from the groups table into a list DAO. Each Load method builds a SELECT
 * string and, in most cases, appends the output of BuildSQLfromBOfilter with the connective that
 * fits the SQL built so far; it then fills the groups table. Integer ids are concatenated
 * directly, and string arguments go through DAOBase.EscapeString. The two dialect subclasses
 * differ only in the item DAO type they report.
 */
using System;
using System.Data;

using Privitix.DAO;

namespace Privitix.Directory.DAO
{
	public abstract class GroupCollectionDAOSQL : DAOList
	{		
        private const string m_strTableName = "groups";

        protected GroupCollectionDAOSQL() : base(m_strTableName) { }

        /// <summary>
        /// Joins user_groups so that only groups the user belongs to are returned; the filter is
        /// appended with AND because a WHERE already exists.
        /// </summary>
        public virtual void LoadByUser(int iUserID)
        {
            string strSQL = "SELECT groups.* FROM groups JOIN user_groups ON groups.group_id = user_groups.group_id WHERE user_groups.user_id = " + iUserID + this.BuildSQLfromBOfilter("AND");
            this.Fill(strSQL, m_strTableName);
        }

        /// <summary>
        /// No business-object filter is appended here, unlike LoadByUser.
        /// </summary>
        public void LoadByBOType(string strBOType)
        {
            string strSQL = "SELECT * FROM groups WHERE bo_type = '" + DAOBase.EscapeString(strBOType) + "'";
            this.Fill(strSQL, m_strTableName);

        }

        /// <summary>
        /// Returns the application's groups that have no membership row at all, for any user; no
        /// business-object filter is applied.
        /// </summary>
        public virtual void LoadEmptyGroupsByApplication(int iAppID)
        {
            string strSQL = "SELECT * FROM groups g WHERE g.application_id = " + iAppID + " AND g.group_id NOT IN (SELECT group_id from user_groups)";
            this.Fill(strSQL, m_strTableName);
        }

        public void LoadByBOTypeAndApplication(string strBOType, int iApplicationID)
        {
            string strSQL = string.Format("SELECT * FROM groups WHERE bo_type = '{0}' AND application_id = {1}", DAOBase.EscapeString(strBOType), iApplicationID);
            this.Fill(strSQL, m_strTableName);
        }
        public void LoadByApplication(int iApplicationID)
        {
            string strSQL = string.Format("SELECT * FROM groups WHERE application_id = {0}", iApplicationID);
            strSQL += BuildSQLfromBOfilter("AND");
            this.Fill(strSQL, m_strTableName);
        }
        /// <summary>
        /// The application and user conditions sit in the join's ON clause, so the filter appended
        /// with AND extends that clause; for this inner join, that filters the same way a WHERE
        /// would.
        /// </summary>
        public void LoadByUserAndApplication(int iUserId, int iApplicationID)
        {
            string strSQL = "SELECT g.* FROM groups g JOIN user_groups ug ON ug.group_id = g.group_id AND g.application_id = "+iApplicationID+" AND ug.user_id = "+iUserId + BuildSQLfromBOfilter("AND");
            this.Fill(strSQL, m_strTableName);
        }

        /// <summary>
        /// The filter is given WHERE as its connective because no WHERE precedes it.
        /// </summary>
        public virtual void LoadAll()
        {
            string strSQL = "SELECT * FROM groups " + BuildSQLfromBOfilter("WHERE");
            this.Fill(strSQL, m_strTableName);

        }

        /// <summary>
        /// Example: user 5 with group right 2 gives WHERE user_id = 5 AND group_right_id = 2,
        /// followed by any filter text.
        /// </summary>
        public virtual void LoadByUserAndGroupRights(int iUserID, int iGroupRightsID)
        {
            string strSQL = "SELECT gr.* FROM groups gr JOIN user_groups ug ON ug.group_id = gr.group_id WHERE user_id = " + iUserID + " AND group_right_id = " + iGroupRightsID + BuildSQLfromBOfilter("AND");
            this.Fill(strSQL, m_strTableName);
        }
        /// <summary>
        /// Like LoadByUserAndGroupRights, but the membership must also carry the given admin right.
        /// </summary>
        public virtual void LoadByUserAndRights(int iUserID, int iGroupRightsID, int iAdminRightsID)
        {
            string strSQL = String.Format("SELECT gr.* FROM groups gr JOIN user_groups ug ON ug.group_id = gr.group_id WHERE user_id = {0} AND group_right_id = {1} AND admin_right_id = {2}", iUserID, iGroupRightsID, iAdminRightsID);
            strSQL += BuildSQLfromBOfilter("AND");
            this.Fill(strSQL, m_strTableName);
        }
        public virtual void LoadByUserAndRightsAndApplication(int iUserID, int iGroupRightsID, int iAdminRightsID, int iApplicationID)
        {
            string strSQL = String.Format("SELECT gr.* FROM groups gr JOIN user_groups ug ON ug.group_id = gr.group_id WHERE user_id = {0} AND group_right_id = {1} AND admin_right_id = {2} AND gr.application_id = {3}", iUserID, iGroupRightsID, iAdminRightsID, iApplicationID );
            strSQL += BuildSQLfromBOfilter("AND");
            this.Fill(strSQL, m_strTableName);
        }

        /// <summary>
        /// Builds the sub-list through the factory, so its dialect follows the configured database
        /// type rather than this object's class; ImportRow copies each row with its values and row
        /// state.
        /// </summary>
        protected override DAOList CreateCollection(DataRow[] dataRows)
        {
            GroupCollectionDAOSQL dao = DirDAOFactory.GetDAOFactory().GetGroupCollectionDAO();
            for (int i = 0; i < dataRows.Length; i++)
            {
                dao.BaseTable.ImportRow(dataRows[i]);
            }

            return dao;
        }

    }
    public class GroupCollectionDAOMySQL : GroupCollectionDAOSQL
    {
        public GroupCollectionDAOMySQL()
        {
        }

        protected override Type GetItemType()
        {
            return typeof(GroupDAOMySQL);
        }
    }

    public class GroupCollectionDAOMSSQL : GroupCollectionDAOSQL
    {
        public GroupCollectionDAOMSSQL()
        {
        }

        protected override Type GetItemType()
        {
            return typeof(GroupDAOMSSQL);
        }
    }
}
