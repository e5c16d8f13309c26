/*
 * Reads tags attached to users through the tag_users link table. The overrides give the base tag
 * reader its reference table and column and turn row values into UserTag objects. Each query is
 * placed in the inherited m_strSQL before the base read runs.
 */
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    public class UserTagReaderDAOSQL : TagReaderDAOSQL<UserTag>
    {
        public UserTagReaderDAOSQL() { }

        public IEnumerable<UserTag> GetByUserAndApplication(int iUserID, int iApplicationID)
        {
            // Only tags whose bo_type equals the full name of UserTagWriter are returned.
            m_strSQL = "SELECT * FROM tag t JOIN tag_users tu ON tu.tag_id = t.tag_id "
                     + "WHERE tu.user_id = " + iUserID + " AND t.application_id = " + iApplicationID
                     + " AND t.bo_type = '" + typeof(Privitix.Directory.UserTagWriter).FullName + "'";
            return ExecuteTagReader();
        }

        /// <summary>
        /// As an iterator, it sets and runs the query only when enumerated; GROUP BY returns each
        /// id once, even for a user in several of the application's groups.
        /// </summary>
        public IEnumerable<int> GetUserIDForAllTag(int iApplicationID)
        {
            // Gets all users in the application, as the application's all-users tag by default holds every user in the application.
            m_strSQL = "SELECT u.user_id FROM users u JOIN user_groups ug ON ug.user_id = u.user_id JOIN groups g ON g.group_id = ug.group_id "
                     + "WHERE g.application_id = " + iApplicationID + " GROUP BY u.user_id";
            foreach (IDataReader reader in Execute())
            {
                yield return DAOReaderBase.GetInteger(reader, "user_id");
            }
        }

        protected override string GetReferenceTable()
        {
            return "tag_users";
        }

        protected override string GetReferenceColumn()
        {
            return "user_id";
        }

        protected override UserTag CreateTag(int iID, string strName, string strDescription, int iApplicationID, int kind, List<int> listRefIDs)
        {
            return new UserTag(iID, strName, strDescription, iApplicationID, (UserTagKind)kind, listRefIDs);
        }
    }
}
