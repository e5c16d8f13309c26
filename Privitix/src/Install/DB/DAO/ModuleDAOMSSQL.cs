/*
 * MSSQL form of the module version table: CreateVersionTable issues the CREATE TABLE that
 * ModuleDAOSQL runs when the table seems missing.
 */
using System;
using System.Data.SqlClient;

namespace Privitix.Install.DB.DAO
{
   public class ModuleDAOMSSQL : ModuleDAOSQL
   {
      protected override void CreateVersionTable()
      {
         // The key spans the name and all four version parts, so a module can be recorded once for
         // each distinct version. There is no IF NOT EXISTS, so running this against an existing
         // table makes SQL Server raise an error.
         string sql = "CREATE TABLE version (" +
                      "module_name varchar(50) NOT NULL," +
                      "module_ver_maj int NOT NULL," +
                      "module_ver_min int NOT NULL," +
                      "module_ver_build int NOT NULL," +
                      "module_ver_rev int NOT NULL," +
                      "module_description varchar(50)," +
                      "created DATETIME," +
         // Create primary key
                      "PRIMARY KEY  (module_name, module_ver_maj, module_ver_min,module_ver_build, module_ver_rev));";
         ExecuteNonQuery(sql);
      }

      public override void LoadByID(int iID)
      {
         throw new NotImplementedException("The method or operation is not implemented.");
      }
   }
}
