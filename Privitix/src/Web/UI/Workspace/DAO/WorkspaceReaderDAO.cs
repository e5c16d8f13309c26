/*
 * Reads workspace rows into Workspace objects. The MySQL and MSSQL classes add nothing to the
 * shared SQL base. Each query stores its text in m_strSQL and reads it back through GetSqlCommand,
 * and ExecuteReader maps each row to a Workspace. GetByUserAndApplication materializes its list at
 * once, while GetSharedWorkspaceByApplication stays lazy.
 */
using System.Collections.Generic;
using System.Text;
using System.Data;
using Privitix.DAO;
using Privitix.Web.UI.Workspace;
using NLog;

namespace Privitix.Web.UI.Workspace.DAO
{
    public class WorkspaceReaderDAOMySQL : WorkspaceReaderDAOSQL
    {}

    public class WorkspaceReaderDAOMSSQL : WorkspaceReaderDAOSQL {}

    public abstract class WorkspaceReaderDAOSQL : DAOReaderBase
    {

        private string m_strSQL = null;

        public virtual List<Workspace> GetByUserAndApplication(int iUserID, int iApplicationID)
        {
            // Selects the user's own workspaces in the application plus every shared one there; a
            // shared workspace owned by the user satisfies both conditions but is still a single
            // row. Results are sorted by name, then owner.
            m_strSQL = "SELECT * FROM workspace "
                + "WHERE (user_id = " + iUserID + " AND application_id = " + iApplicationID + ") "
                + "OR (application_id = " + iApplicationID + " AND shared = 1) "
                + "ORDER BY name, user_id, application_id ASC";

            // The List constructor enumerates right away, so the query runs here with the text
            // just set.
            return new List<Workspace>(ExecuteReader());
        }

        public virtual IEnumerable<Workspace> GetSharedWorkspaceByApplication( int iApplicationID )
        {
            m_strSQL = "SELECT * FROM workspace WHERE application_id = "+iApplicationID+" AND shared = 1";
            // Nothing runs until the caller enumerates, and the text in m_strSQL at that moment is
            // what executes.
            return ExecuteReader();
        }

        protected IEnumerable<Workspace> ExecuteReader()
        {
            foreach (IDataReader dr in Execute())
            {
                int iID = dr.GetInt32( dr.GetOrdinal("workspace_id") );
                string strName = dr.GetString( dr.GetOrdinal( "name" ) );
                string strState = dr.GetString(dr.GetOrdinal("state"));
                // Only a stored value of exactly 1 counts as shared, so 0 or 2 both give false.
                bool bShared = dr.GetInt32( dr.GetOrdinal("shared") ) == 1;
                // The owner column is read through the GetInteger helper, while the other columns
                // use the reader directly.
                int iOwner = GetInteger( dr, "user_id");

                Workspace workspace = new Workspace(iID, strName, strState, bShared, iOwner);
                yield return workspace;
            }
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
    }
}
