/*
 * MySQL form of the module version table, which ModuleDAOSQL creates on demand.
 */
namespace Privitix.Install.DB.DAO
{
   public class ModuleDAOMySQL : ModuleDAOSQL
   {
      protected override void CreateVersionTable()
      {
         // IF NOT EXISTS turns a repeat call into a no-op. This matters because ModuleDAOSQL calls
         // this after any failed Fill or Update, not only when the table is absent. The table uses
         // InnoDB with latin1 text.
         string sql = "CREATE TABLE IF NOT EXISTS `version` (" +
                                "module_name varchar(50) NOT NULL," +
                                "module_ver_maj int(11) NOT NULL," +
                                "module_ver_min int(11) NOT NULL," +
                                "module_ver_build int(11) NOT NULL," +
                                "module_ver_rev int(11) NOT NULL," +
                                "module_description varchar(50)," +
                                "created DATETIME," +
           // Create primary key
                                "PRIMARY KEY  (`module_name`, `module_ver_maj`, `module_ver_min`,`module_ver_build`, `module_ver_rev`)" +
                      ") ENGINE=InnoDB DEFAULT CHARSET=latin1;";

         ExecuteNonQuery(sql);
      }

      public override void LoadByID(int iID)
      {
         throw new System.NotImplementedException("The method or operation is not implemented.");
      }
   }
}
