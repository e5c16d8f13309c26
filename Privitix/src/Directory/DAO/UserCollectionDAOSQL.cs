/*
 * Loads sets of user rows into the base list, with one query method for each way of choosing
 * users. Each method builds its SQL text and passes it to Fill, usually naming the users table. It
 * then calls m_LoadSubClass, which gathers the user_id of each loaded row and hands the array to
 * the OnLoadCollection hook, so subclasses can load data tied to those users. CreateCollection and
 * GetItemType tell the base list how to build a subset and which item class stands for one row.
 */
using System;
using System.Data;
using Privitix.DAO;


using NLog;

namespace Privitix.Directory.DAO
{
	public class UserCollectionDAOSQL : DAOList
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Passed to the base constructor, used as the FROM target in most queries and given to
		/// Fill as the table name.
		/// </summary>
		private const string m_strUserTableName = "users";
	
		/// <summary>
		/// Constructor
		/// </summary>
		public UserCollectionDAOSQL() : base(m_strUserTableName)
		{

		}
		
		/// <summary>
		/// Load users by group
		/// </summary>
		public virtual void LoadByGroup(int iGroupID)
		{
			// Selects only u.* so the rows carry just the users columns, ordered by user_id like
			// most loaders here.
			String strSQL = "SELECT u.* FROM " + m_strUserTableName + " u " +
                            "INNER JOIN user_groups ur ON ur.user_id = u.user_id " +
                            "WHERE ur.group_id = " + iGroupID +
                            " ORDER BY u.user_id";
			
            // m_LoadSubClass runs after Fill because it reads the ids from the rows Fill has just
            // loaded.
            Fill(strSQL, m_strUserTableName);
            m_LoadSubClass();
		}

        public virtual void LoadByGroupNameAndApplication(string strGroupName, int iAppId)
        {
            // The group is matched by its escaped name in the join and by application in WHERE, so
            // a group name used in several applications is narrowed to iAppId.
            string strSQL = "SELECT u.* FROM " + m_strUserTableName + " u " +
                            "INNER JOIN user_groups ur ON ur.user_id = u.user_id " +
                            "JOIN groups g ON g.group_id = ur.group_id AND g.group_name = '" + DAOBase.EscapeString(strGroupName) + "' WHERE g.application_id = " + iAppId +
                            " ORDER BY u.user_id";

            Fill(strSQL, m_strUserTableName);
            m_LoadSubClass();
        }

		/// <summary>
		/// Select all users in the table
		/// </summary>
		public virtual void LoadAll()
		{
			String strSQL = "SELECT * FROM " + m_strUserTableName + " " +
                            "ORDER BY user_id";
			
            Fill(strSQL, m_strUserTableName);
            m_LoadSubClass();
		}

		/// <summary>
		/// Loads users with specific role
		/// </summary>
		public virtual void LoadByRole(int iRoleID)
		{
			// Unlike LoadByGroup, SELECT * also returns the user_roles columns next to the user
			// columns.
			String strSQL = "SELECT * FROM " + m_strUserTableName + " u " +
                            "INNER JOIN user_roles ur ON ur.user_id = u.user_id " +
                            "WHERE ur.role_id = " + iRoleID +
                            " ORDER BY u.user_id";

            Fill(strSQL, m_strUserTableName);
            m_LoadSubClass();
		}
		
		public virtual void LoadByEmail(string strEmailAddress)
		{
			// Exact, escaped email match with no ORDER BY, so the database decides the row order.
			String strSQL = String.Format("SELECT * FROM users WHERE email = '{0}'",
			                              DAOBase.EscapeString(strEmailAddress));
			
			Fill(strSQL, m_strUserTableName);
			m_LoadSubClass();
		}

        /// <summary>
        /// Loads all users in an application.
        /// </summary>
        public virtual void LoadByApplication(int iAppId)
        {
            // DISTINCT collapses a user who is in several groups of the application into one row;
            // e.g. user 7 in groups 2 and 3 of application 1 is loaded once.
            String strSQL = String.Format("SELECT DISTINCT u.* FROM user_groups ug " +
                                                "JOIN groups g ON ug.group_id = g.group_id AND g.application_id = {0} " +
                                                "JOIN users u ON ug.user_id = u.user_id",
                                          iAppId);

            // Calls the one-argument Fill, whereas the other loaders name the users table.
            Fill(strSQL);
            m_LoadSubClass();
        }
		
		/// <summary>
		/// Loads users with specific group and rights.
		/// </summary>
		public virtual void LoadByGroupAndGroupRight(int iGroupID, int iGroupRightsID)
		{
			// Group and right are tested on the same user_groups row, so the user must hold that
			// right within that group.
			String strSQL = "SELECT u.* FROM " + m_strUserTableName + " u " +
				"INNER JOIN user_groups ug ON ug.user_id = u.user_id " +
				"WHERE ug.group_id = " + iGroupID + " AND ug.group_right_id = " + iGroupRightsID +
				" ORDER BY u.user_id";
			
			Fill(strSQL, m_strUserTableName);
			m_LoadSubClass();
		}

        /// <summary>
        /// Loads users with specific group and group and admin rights.
        /// </summary>
        public virtual void LoadByGroupAndRights(int iGroupId, int iGroupRightId, int iAdminRightId)
        {
            // With iGroupId 5, iGroupRightId 2 and iAdminRightId 1, the query requires ug.group_id
            // = 5 AND ug.group_right_id = 2 AND ug.admin_right_id = 1 on one membership row.
            String strSQL = String.Format("SELECT u.* FROM {0} u " +
                                          "INNER JOIN user_groups ug ON ug.user_id = u.user_id " +
                                          "WHERE ug.group_id = {1} AND ug.group_right_id = {2} AND ug.admin_right_id = {3} " +
                                          "ORDER BY u.user_id", m_strUserTableName, iGroupId, iGroupRightId, iAdminRightId);

            Fill(strSQL, m_strUserTableName);
            m_LoadSubClass();
        }
		
        public virtual void LoadActiveUsers()
        {
        	// now() is evaluated by the database server, so its clock decides which sessions still
        	// count as unexpired.
        	String strSQL = "SELECT u.* FROM " + m_strUserTableName + " u " +
            				"JOIN sessions s ON s.user_id = u.user_id " +
            				"WHERE s.expire >= now() " +
            				"ORDER BY u.user_id";
      
        	Fill(strSQL, m_strUserTableName);
        	m_LoadSubClass();
        }

        /// <summary>
        /// Loads users who are not in any group.
        /// </summary>
        public virtual void LoadUsersMissingGroup()
        {
            // The LEFT JOIN leaves the ug columns NULL for users with no user_groups row, and the
            // IS NULL test keeps just those users.
            String strSQL = "SELECT DISTINCT u.* " +
                            " FROM " + m_strUserTableName + " u " +
                            "LEFT JOIN user_groups ug ON u.user_id = ug.user_id " +
                            "WHERE ug.user_id IS NULL;";

            Fill(strSQL, m_strUserTableName);
            m_LoadSubClass();
        }

        /// <summary>
        /// Searches for users starting with the specified search string.
        /// </summary>
        public virtual void SearchUserByUsername(string strSearchString)
        {
            // Prefix match: % follows the escaped text, and ESCAPE '!' makes ! the escape
            // character, which must agree with EscapeLikeString; e.g. jo finds john and joan.
            String strSQL = "SELECT * FROM " + m_strUserTableName + " WHERE username LIKE '" + EscapeLikeString(strSearchString) + "%' ESCAPE '!' ORDER BY user_id";

            Fill(strSQL, m_strUserTableName);
            m_LoadSubClass();
        }

        public virtual void SearchExactMatch(string strSearchString)
        {
            // Exact match on either email or username, limited to rows whose active column is 1.
            String strSQL = "SELECT * FROM " + m_strUserTableName + " WHERE (email = '" + EscapeString(strSearchString) + "' OR username = '" + EscapeString(strSearchString) + "') AND active = 1  ORDER BY user_id";

            Fill(strSQL, m_strUserTableName);
            m_LoadSubClass();
        }

        /// <summary>
        /// Searches for users whose email contains the specified text.
        /// </summary>
        public virtual void SearchByEmail(string strEmail)
        {
            // Substring match with % on both sides, so ann matches any email that contains ann.
            String strSQL = "SELECT * FROM " + m_strUserTableName + " WHERE email LIKE '%" + EscapeLikeString(strEmail) + "%' ESCAPE '!' ORDER BY user_id";

            Fill(strSQL, m_strUserTableName);
            m_LoadSubClass();
        }

        public virtual void Search(String strSearchString)
        {
            // For active users, email may contain the text anywhere, but username must start with
            // it; e.g. ann matches username anna but not joann.
            String strSQL = "SELECT * FROM " + m_strUserTableName + " WHERE (email LIKE '%" + EscapeLikeString(strSearchString) + "%' ESCAPE '!' OR username LIKE '" + EscapeLikeString(strSearchString) + "%') AND active = 1  ORDER BY user_id";

            Fill(strSQL, m_strUserTableName);
            m_LoadSubClass();
        }

        /// <summary>
        /// Creates a new collection from a row collection.
        /// </summary>
        protected override DAOList CreateCollection(DataRow[] dataRows)
        {
            // The factory supplies the new collection, so its class follows the configured
            // database, and DataTable.ImportRow copies each given row into its table.
            UserCollectionDAOSQL users = DirDAOFactory.GetDAOFactory().GetUserCollectionDAO();

            for (int i = 0; i < dataRows.Length; i++)
            {
                users.BaseTable.ImportRow(dataRows[i]);
            }

            return users;
        }

        protected virtual void OnLoadCollection(int[] arrID)
        {
            return;
        }
        
        /// <summary>
        /// Builds the ids in table row order, and an empty result still calls the hook with an
        /// empty array. The (int) unboxing throws InvalidCastException if user_id is not a boxed
        /// int, such as DBNull.
        /// </summary>
        private void m_LoadSubClass()
        {
        	int iCount = BaseTable.Rows.Count;
        	int[] arrID = new int[iCount];
        	
        	for (int i = 0; i < iCount; i++)
        	{
        		DataRow datRow = BaseTable.Rows[i];
        		arrID[i] = (int)datRow["user_id"];
        	}
        	
        	OnLoadCollection(arrID);
        }

        protected override Type GetItemType()
        {
            return typeof(UserDAOSQL);
        }
	}
}
