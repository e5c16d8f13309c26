/*
 * Pairs a version string with its install time; the one-argument constructor stamps the current
 * UTC time.
 */
using System;

namespace Privitix.Install.DB
{
   public struct ServerVersion
   {
      public ServerVersion(string strVersion) : this(strVersion, DateTime.UtcNow)
      {

      }

      public ServerVersion(string strVersion, DateTime dtInstalled)
      {
         Version = strVersion;
         Installed = dtInstalled;
      }

      public string Version;
      public DateTime Installed;
   }
}
