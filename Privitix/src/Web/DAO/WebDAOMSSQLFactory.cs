/*
 * Supplies the SQL Server versions of the workspace reader and writer. GetDAOFactory selects it
 * when the database type is "MSSQL", and each call returns a new object.
 */
using Privitix.Web.UI.Workspace.DAO;

namespace Privitix.Web.DAO
{
    public class WebDAOMSSQLFactory : WebDAOFactory
    {
        #region WebDAOFactory Members

        public override WorkspaceWriterDAOSQL GetWorkspaceWriterDAO()
        {
            return new WorkspaceWriterDAOMSSQL();
        }

        public override WorkspaceWriterDAOSQL GetWorkspaceWriterDAO(int iUserID, int iApplicationID)
        {
            return new WorkspaceWriterDAOMSSQL(iUserID, iApplicationID);
        }

        public override WorkspaceReaderDAOSQL GetWorkspaceReaderDAO()
        {
            return new WorkspaceReaderDAOMSSQL();
        }

        #endregion
    }
}
