/*
 * Static helpers the setup page uses to read install state from the database. They check whether
 * it is reachable, whether tables, module versions, the SiteAdmin application and its group
 * members exist, and whether the hard-coded server version is recorded. Several of them swallow
 * exceptions and fall back to false, null or no action, so a missing or half-built schema reads as
 * not installed instead of failing. The nested DatabaseSetup class wraps one lazily created
 * PackageManager, built from the DatabaseType and PackagePath app settings. It lists pending
 * database packages and installs them one at a time.
 */
using System;
using System.Configuration;

using DirDAO = Privitix.Directory.DAO;
using Privitix.DAO;
using Privitix.Install.DB;
using Privitix.Install.DB.DAO;

using NLog;

namespace WelmeRel.SiteAdmin.WebUI
{
    using SiteAdminApplication = WelmeRel.SiteAdminApplication.SiteAdminApplication;

    public class InstallUtils
    {
        public static bool IsDatabaseOnline
        {
            get { return DAOFactory.DatabaseOnline; }
        }

        /// <summary>
        /// Delegates to the install DAO factory; exceptions from it are not caught here.
        /// </summary>
        public static bool TableExists(string strTableName)
        {
            return InstallDBDAOFactory.GetDAOFactory().GetTableExistenceCheckDAO().TableExists(strTableName);
        }

        /// <summary>
        /// Opens a new connection only to capture why connecting fails. It returns null when the
        /// open succeeds.
        /// </summary>
        public static Exception GetDatabaseError()
        {
            Exception exp = null;
            try
            {
                DAOConnector conn = DAOFactory.ResolveConnection();
                conn.Connection.Open();
            }
            catch (Exception e)
            {
                exp = e;
            }

            return exp;
        }

        /// <summary>
        /// True when no module versions are recorded, or they cannot be read.
        /// </summary>
        public static bool IsVirgin
        {
            // Queries the database on every access; nothing is cached.
            get  	
            { 
                ModuleVersionCollection mvc = InstallUtils.DatabaseSetup.GetInstalledModules();
                return mvc == null || mvc.Count == 0;
            }
        }

        /// <summary>
        /// True when the package manager reports no packages available for installation.
        /// </summary>
        public static bool IsDatabaseUpToDate
        {
            get
            {
                return InstallUtils.DatabaseSetup.GetAvailablePackages().Length == 0;
            }
        }

        /// <summary>
        /// Counts application rows whose bo_type equals the full type name of SiteAdminApplication.
        /// On a database with no module versions it returns false without running the query.
        /// </summary>
        public static bool HasSiteAdminApplication
        {
            get
            {
                bool found = false;
                if (!IsVirgin)
                {
                    string sql = "SELECT COUNT(*) FROM applications a WHERE a.bo_type = '" + typeof(SiteAdminApplication).FullName + "'";
                    DAOItem appDAO = DirDAO.DirDAOFactory.GetDAOFactory().GetApplicationDAO();
                    found = (System.Convert.ToInt64(appDAO.ExecuteScalar(sql)) > 0);
                }
                return found;
            }
        }

        /// <summary>
        /// Counts user-group memberships across all groups of the SiteAdmin application, so a
        /// member of any of its groups makes this true. It is false without querying when no module
        /// versions exist.
        /// </summary>
        public static bool HasAdminUser
        {
            get
            {
                bool found = false;
                if (!IsVirgin)
                {
                    string sql = "SELECT COUNT(*) FROM applications a JOIN groups g ON a.application_id = g.application_id JOIN user_groups ug ON g.group_id = ug.group_id WHERE a.bo_type = '" + typeof(SiteAdminApplication).FullName + "'";
                    DAOItem appDAO = DirDAO.DirDAOFactory.GetDAOFactory().GetApplicationDAO();
                    found = (System.Convert.ToInt64(appDAO.ExecuteScalar(sql)) > 0);
                }
                return found;
            }
        }

        /// <summary>
        /// Returns null only if the constructor throws. If Load throws, the unloaded instance is
        /// still returned.
        /// </summary>
        public static SiteAdminApplication GetSiteAdminApplication()
        {
            SiteAdminApplication app = null;
            try
            {
                app = new SiteAdminApplication();
                app.Load();
            }
            catch
            {
            }
            return app;
        }

        /// <summary>
        /// Runs only when the users table is empty, and then deletes every group and every
        /// application. Groups go first because they refer to applications through application_id.
        /// Errors are ignored.
        /// </summary>
        public static void CleanUpOrphanApplications()
        {
            try
            {
                if (!IsVirgin)
                {
                    DAOItem appDAO = DirDAO.DirDAOFactory.GetDAOFactory().GetApplicationDAO();
                    if (System.Convert.ToInt64(appDAO.ExecuteScalar("SELECT COUNT(*) FROM users")) == 0)
                    {
                        appDAO.ExecuteNonQuery("DELETE FROM groups");
                        appDAO.ExecuteNonQuery("DELETE FROM applications");
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any failure loading the version list reads as not installed.
        /// </summary>
        public static bool IsServerVersionInstalled(ServerVersion version)
        {
            bool isInstalled = false;
            try
            {
                ServerVersionCollection serverVersionList = new ServerVersionCollection();
                serverVersionList.LoadAll();
                isInstalled = serverVersionList.Contains(version);
            }
            catch
            {
            }
            return isInstalled;
        }

        /// <summary>
        /// Adds the hard-coded version only if it is absent. It must be the same string that
        /// Index.aspx.cs checks. If this fails silently, the version stays missing and the setup
        /// wizard runs again on the next visit.
        /// </summary>
        public static void UpdateInstalledVersion()
        {
            ServerVersion version = new ServerVersion("3.0.0.2583");
            try
            {
                ServerVersionCollection serverVersionList = new ServerVersionCollection();
                serverVersionList.LoadAll();
                if (!serverVersionList.Contains(version))
                {
                    serverVersionList.AddVersion(version);
                    serverVersionList.Update();
                }
            }
            catch
            {
            }
        }

        #region DatabaseSetup

        /// <summary>
        /// Static state shared by every request in the application domain.
        /// </summary>
        public static class DatabaseSetup
        {
            /// <summary>
            /// Read from configuration on every access; null when the setting is absent.
            /// </summary>
            private static string m_dbType
            {
                get
                {
                    return ConfigurationManager.AppSettings["DatabaseType"];
                }
            }

            /// <summary>
            /// Empty string when PackagePath is not configured.
            /// </summary>
            private static string m_pkgPath
            {
                get
                {
                    string pkgPath = string.Empty;
                    if (ConfigurationManager.AppSettings["PackagePath"] != null)
                    {
                        pkgPath = ConfigurationManager.AppSettings["PackagePath"];
                    }
                    return pkgPath;
                }
            }

            static private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
            private static PackageManager m_pkgMgr = null;
            /// <summary>
            /// Queue of packages still to install, used by InstallNext and shared by every caller.
            /// </summary>
            private static Package[] m_pkgInDepScope;

            /// <summary>
            /// Created on first use and then kept, so configuration changes after that point do not
            /// reach it.
            /// </summary>
            private static PackageManager PkgMgr
            {
                get
                {
                    if (m_pkgMgr == null)
                    {
                        m_pkgMgr = new PackageManager(m_pkgPath, m_dbType);
                    }
                    return m_pkgMgr;
                }
            }

            public static Package[] GetAvailablePackages()
            {
                return PkgMgr.GetAvailablePackages();
            }

            /// <summary>
            /// Sum of the manager's unavailable and available package counts; each call queries the
            /// manager twice.
            /// </summary>
            public static int TotalPkgCount()
            {
                return PkgMgr.GetUnavailablePackages().Length + PkgMgr.GetAvailablePackages().Length;
            }

            /// <summary>
            /// Returns null when loading fails, which IsVirgin treats as no modules recorded.
            /// </summary>
            public static ModuleVersionCollection GetInstalledModules()
            {
                ModuleVersionCollection mvc = null;
                try
                {
                    mvc = new ModuleVersionCollection();
                    mvc.LoadLatestUniqueVersions();
                }
                catch
                {
                }
                return mvc;
            }

            /// <summary>
            /// Install the next unresolved package
            /// </summary>
            /// <returns><c>null</c> if no more packages are to be installed.</returns>
            public static Package InstallNext()
            {
                Package pkg = null;

                // Refills the queue from the available list only when it is empty. Example: with
                // A, B and C available, three calls install A, B and C. A fourth call finds no
                // packages and returns null.
                if (m_pkgInDepScope == null || m_pkgInDepScope.Length == 0)
                {
                    m_pkgInDepScope = GetAvailablePackages();
                }

                if (m_pkgInDepScope.Length == 0 || m_pkgInDepScope == null)
                {
                    return null;
                }

                // If Install throws, the exception reaches the caller and the package stays at the
                // head of the queue. The next call tries it again.
                m_pkgInDepScope[0].Install();
                pkg = m_pkgInDepScope[0];

                if (m_pkgInDepScope.Length == 1)
                {
                    m_pkgInDepScope = null;
                }
                else
                {
                    // Create new array and remove the current package
                    Package[] newPkgInDepScope = new Package[m_pkgInDepScope.Length - 1];
                    // Copies every entry except the first into the shorter array. Example: [A, B,
                    // C] becomes [B, C].
                    for (int i = 0; i < m_pkgInDepScope.Length - 1; i++)
                    {
                        newPkgInDepScope[i] = m_pkgInDepScope[i + 1];
                    }
                    m_pkgInDepScope = newPkgInDepScope;
                }

                return pkg;
            }
        }
        #endregion
    }
}
