/*
 * MySQL branch of InstallDBDAOFactory, chosen by GetDAOFactory when DatabaseType is "MySQL". Each
 * getter builds a new MySQL-specific DAO. The class has no access modifier, so it is internal and
 * outside code reaches it only through the base type.
 */
namespace Privitix.Install.DB.DAO
{
   class InstallDBMySQLDAOFactory : InstallDBDAOFactory
   {
      private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

      public override ModuleDAOSQL GetModuleDAO()
      {
         return new ModuleDAOMySQL();
      }

      public override ServerVersionCollectionDAOSQL GetAssemblyVersionCollectionDAO()
      {
         return new ServerVersionCollectionDAOMySQL();
      }

      public override TableExistenceCheckDAOSQL GetTableExistenceCheckDAO()
      {
         return new TableExistenceCheckDAOMySQL();
      }

      public override DatabaseConfigurationDAOSQL GetDatabaseConfigurationDAO()
      {
         return new DatabaseConfigurationDAOMySQL();
      }
   }

}
