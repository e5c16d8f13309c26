/*
 * Checks whether a table exists in MySQL with SHOW TABLES LIKE; a failed query counts as no table.
 */
using Privitix.DAO;

namespace Privitix.Install.DB.DAO
{
   public class TableExistenceCheckDAOMySQL : TableExistenceCheckDAOSQL
   {
      public override bool TableExists(string strTableName)
      {
         bool bExists = false;
         // The name goes through EscapeLike because LIKE treats _ and % as wildcards.
         string sql = "SHOW TABLES LIKE '" + DAOBase.EscapeLike(strTableName) + "'";
         object obj = null;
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
