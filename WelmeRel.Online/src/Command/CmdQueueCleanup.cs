/*
 * Deletes at most a given number of command queue rows in which a user is either the client or the
 * sender, and returns how many were removed. The public method creates its nested data access
 * object on first use and reuses it after that.
 */
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Message;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Command
{
    public class CmdQueueCleanup
    {
        class CleanupDAO : DAOBase
        {
            public CleanupDAO() : base(null) { }

            public int RemoveCommandsByUser(int iUserID, int iCount)
            {
                // The match ignores case, so "mssql" also picks the TOP form; every other database
                // type gets the LIMIT form.
                if (string.Compare("MSSQL", DAOFactory.DatabaseType, true) == 0)
                {
                    return ExecuteNonQuery("DELETE TOP(" + iCount + ") FROM cmd_queue_item WHERE client_user_id = " + iUserID + " OR sender_user_id = " + iUserID);
                }
                else
                {
                    return ExecuteNonQuery("DELETE FROM cmd_queue_item WHERE client_user_id = " + iUserID + " OR sender_user_id = " + iUserID + " LIMIT " + iCount);
                }
            }
        }

        private CleanupDAO m_dao = null;

        public int RemoveCommandsByUser(int iUser, int iCount)
        {
            if (m_dao == null) m_dao = new CleanupDAO();
            return m_dao.RemoveCommandsByUser(iUser, iCount);
        }
    }
}
