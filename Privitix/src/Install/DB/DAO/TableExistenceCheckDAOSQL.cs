/*
 * Shared base for the database-specific table existence checks that InstallDBDAOFactory returns.
 */
using Privitix.DAO;

namespace Privitix.Install.DB.DAO
{
   public abstract class TableExistenceCheckDAOSQL : DAOBase
   {
      public TableExistenceCheckDAOSQL() : base(null)
      {

      }

      public abstract override bool TableExists(string strTableName);
   }

}
