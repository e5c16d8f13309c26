/*
 * Creates a single factory for the install-time DAOs that matches the configured database type, so
 * callers get MySQL or MSSQL objects without naming either. GetDAOFactory builds that instance
 * under a lock and caches it in a static field, and the subclasses return a new DAO on each call.
 */
using Privitix.DAO;
using Privitix.Threading;

namespace Privitix.Install.DB.DAO
{

   public abstract class InstallDBDAOFactory : DAOFactory
   {
      private static InstallDBDAOFactory m_daoFactory = null;
      private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

      private static object m_daoLock = new object();

      public abstract ModuleDAOSQL GetModuleDAO();
      public abstract ServerVersionCollectionDAOSQL GetAssemblyVersionCollectionDAO();
      public abstract TableExistenceCheckDAOSQL GetTableExistenceCheckDAO();
      public abstract DatabaseConfigurationDAOSQL GetDatabaseConfigurationDAO();

      protected NLog.Logger Logger
      {
         get
         {
            return m_nlog;
         }
      }

      /// <summary>
      /// Double-checked: the outer null test skips the lock once a factory exists, and the inner
      /// test stops two threads that both waited on the lock from each creating one. A DatabaseType
      /// other than "MySQL" or "MSSQL" leaves the field null, so null is returned and the next call
      /// checks again.
      /// </summary>
      public static InstallDBDAOFactory GetDAOFactory()
      {
         if (m_daoFactory == null)
         {
            using (TimedLock.Lock(m_daoLock, "InstallDBDAOFactory"))
            {
               if (m_daoFactory == null)
               {
                  string strDB = DAOFactory.DatabaseType;
                  switch (strDB)
                  {
                     case "MySQL":
                        {
                           m_daoFactory = new InstallDBMySQLDAOFactory();
                           break;
                        }

                     case "MSSQL":
                        {
                           m_daoFactory = new InstallDBMSSQLDAOFactory();
                           break;
                        }
                  }
               }
            }
         }
         return m_daoFactory;
      }
   }
}
