using System;

namespace Privitix.Install.DB.DAO
{
   /// <summary>
   /// MySQL needs no extra database settings during setup.
   /// </summary>
   public class DatabaseConfigurationDAOMySQL : DatabaseConfigurationDAOSQL
   {
      /// <summary>
      /// DoSetup 
      /// </summary>
      /// <param name="oldVersion">The version of the server before the upgrade. Null if installing</param>
      /// <param name="newVersion">The version of the server being installed</param>
      /// <remarks></remarks>
      public override void DoSetup(Version oldVersion, Version newVersion)
      {

      }
   }
}
