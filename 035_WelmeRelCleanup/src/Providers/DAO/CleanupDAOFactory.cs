using Privitix.DAO;
using System.Threading;
using WelmeRel.Cleanup.Providers.Session.DAO;
using Privitix.Threading;

namespace WelmeRel.Cleanup.Providers.DAO
{
  public class CleanupMySQLDAOFactory : CleanupDAOFactory
  {
    public override SessionDAO GetSessionDAO()
    {
      return new SessionDAOMySQL();
    }
  }

  public class CleanupMSSQLDAOFactory : CleanupDAOFactory
  {
    public override SessionDAO GetSessionDAO()
    {
      return new SessionDAOMSSQL();
    }
  }

  public abstract class CleanupDAOFactory : DAOFactory
  {
    private static CleanupDAOFactory m_daoFactory = null;

    public abstract SessionDAO GetSessionDAO();

    /// <summary>
    /// Double-checked locking creates the factory once per process.
    /// </summary>
    public static CleanupDAOFactory GetDAOFactory()
    {
      if( m_daoFactory == null )
      {
        using( TimedLock.Lock( typeof( CleanupDAOFactory ) ) )
        {
          if( m_daoFactory == null )
          {
            // Any database type other than MySQL or MSSQL leaves the factory null, and it is
            // checked again on the next call.
            switch( DatabaseType )
            {
              case "MySQL":
                m_daoFactory = new CleanupMySQLDAOFactory();
                break;
              case "MSSQL":
                m_daoFactory = new CleanupMSSQLDAOFactory();
                break;
              default:
                break;
            }
          }
        }
      }

      return m_daoFactory;
    }
  }
}
