/*
 * Base for the configuration steps run at setup, where each subclass supplies DoSetup for a given
 * old and new server version. It also gives subclasses GetDatabaseName, which resolves a
 * connection from DAOFactory, reads the name of its database and keeps that name for later calls.
 */
using System;
using Privitix.DAO;

namespace Privitix.Install.DB.DAO
{

   public abstract class DatabaseConfigurationDAOSQL : DAOBase
   {

      private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

      private string m_strDatabaseName = null;

      /// <summary>
      /// DoSetup 
      /// </summary>
      /// <param name="oldVersion">The version of the server before the upgrade. Null if installing</param>
      /// <param name="newVersion">The version of the server being installed</param>
      /// <remarks></remarks>
      public abstract void DoSetup(Version oldVersion, Version newVersion);

      public DatabaseConfigurationDAOSQL() : base(null)
      {

      }

      /// <summary>
      /// The name is cached only after a successful read. If resolving the connection fails, the
      /// error is logged, null is returned and the next call tries again. A connection that was
      /// obtained is always released in finally.
      /// </summary>
      protected string GetDatabaseName()
      {
         if (m_strDatabaseName == null)
         {
            DAOConnector dbConn = null;
            try
            {
               dbConn = DAOFactory.ResolveConnection();
               m_strDatabaseName = dbConn.Connection.Database;
            }
            catch (Exception ex)
            {
               m_nlog.ErrorException(ex.GetType().ToString(), ex);
               m_nlog.Error("Error finding database name. Message = {0}", ex.Message);
            }
            finally
            {
               if (dbConn != null)
               {
                  DAOFactory.ReleaseConnection(dbConn);
               }
            }
         }
         return m_strDatabaseName;
      }
   }

}
