/*
 * Supplies the MySQL versions of the workspace reader and writer. GetDAOFactory selects it when
 * the database type is "MySQL", and each call returns a new object.
 */
using Privitix.Web.DAO;
using Privitix.Web.UI.Workspace.DAO;

namespace Privitix.Web.DAO
{
    public class WebDAOMySQLFactory : WebDAOFactory
    {
        #region WebDAOFactory Members

        public override WorkspaceWriterDAOSQL GetWorkspaceWriterDAO()
        {
            return new WorkspaceWriterDAOMySQL();
        }

        public override WorkspaceWriterDAOSQL GetWorkspaceWriterDAO(int iUserID, int iApplicationID)
        {
            return new WorkspaceWriterDAOMySQL(iUserID, iApplicationID);
        }

        public override WorkspaceReaderDAOSQL GetWorkspaceReaderDAO()
        {
            return new WorkspaceReaderDAOMySQL();
        }

        #endregion
    }
}
