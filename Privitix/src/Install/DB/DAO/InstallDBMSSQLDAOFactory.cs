/*
 * MSSQL branch of InstallDBDAOFactory: each getter returns a fresh MSSQL-specific DAO, so no DAO
 * state is shared between callers.
 */
namespace Privitix.Install.DB.DAO
{

   public class InstallDBMSSQLDAOFactory : InstallDBDAOFactory
   {

      public override ModuleDAOSQL GetModuleDAO()
      {
         return new ModuleDAOMSSQL();
      }

      public override ServerVersionCollectionDAOSQL GetAssemblyVersionCollectionDAO()
      {
         return new ServerVersionCollectionDAOMSSQL();
      }

      public override TableExistenceCheckDAOSQL GetTableExistenceCheckDAO()
      {
         return new TableExistenceCheckDAOMSSQL();
      }

      public override DatabaseConfigurationDAOSQL GetDatabaseConfigurationDAO()
      {
         return new DatabaseConfigurationDAOMSSQL();
      }
   }

}
