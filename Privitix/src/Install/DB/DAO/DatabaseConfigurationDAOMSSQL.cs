using System;

namespace Privitix.Install.DB.DAO
{
   public class DatabaseConfigurationDAOMSSQL : DatabaseConfigurationDAOSQL
   {
      /// <summary>
      /// DoSetup 
      /// </summary>
      /// <param name="oldVersion">The version of the server before the upgrade. Null if installing</param>
      /// <param name="newVersion">The version of the server being installed</param>
      /// <remarks></remarks>
      public override void DoSetup(Version oldVersion, Version newVersion)
      {
         // Runs only when upgrading from version 3.0.0.2725 or older.
         if (oldVersion <= new Version("3.0.0.2725"))
         {
            // Double quotes inside the name are doubled so the quoted identifier stays intact.
            string strDatabaseName = GetDatabaseName() ?? string.Empty;
            // ROLLBACK IMMEDIATE ends other open transactions so the option can be applied.
            ExecuteNonQuery(
               "ALTER DATABASE \"" + strDatabaseName.Replace("\"", "\"\"") + "\" SET READ_COMMITTED_SNAPSHOT ON WITH ROLLBACK IMMEDIATE;");
         }
      }
   }
}
