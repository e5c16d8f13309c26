/*
 * Reports whether a table exists in the current SQL Server database (DB_NAME()) by querying
 * INFORMATION_SCHEMA.TABLES.
 */
using Privitix.DAO;

namespace Privitix.Install.DB.DAO
{
   public class TableExistenceCheckDAOMSSQL : TableExistenceCheckDAOSQL
   {
      public override bool TableExists(string strTableName)
      {
         bool bExists = false;
         string sql = "SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE table_name = '" + DAOBase.EscapeString(strTableName) + "' AND table_catalog=DB_NAME()";
         object obj = null;
         // Any exception leaves obj null, so a failed query reads as "table does not exist".
         try
         {
            obj = ExecuteScalar(sql);
         }
         catch
         {

         }

         if (obj != null)
         {
            bExists = true;
         }

         return bExists;
      }
   }

}
