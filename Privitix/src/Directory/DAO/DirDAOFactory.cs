/*
 * Chooses and caches the database-specific factory for every directory data-access object.
 * GetDAOFactory reads DAOFactory.DatabaseType on first use, builds the MySQL or SQL Server
 * subclass, and keeps it in a static field so that later calls return the same factory. Callers
 * then use the abstract Get methods to obtain DAOs of the matching dialect. Creation is guarded by
 * a check, a TimedLock on the type object and a second check, so threads racing on first use end
 * up sharing one instance.
 */
using Privitix.Threading;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    public abstract class DirDAOFactory : DAOFactory
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared factory for the whole process; it stays null until GetDAOFactory sees a
        /// recognized database type.
        /// </summary>
        private static DirDAOFactory m_daoFactory = null;

        /// <summary>
        /// Each abstract getter returns a DAO typed by its common base class; both shown subclasses
        /// build a new object on every call, so callers never share DAO state through the factory.
        /// </summary>
        public abstract GroupSettingsDAOSQL GetGroupSettingsDAO();

        public abstract ApplicationSettingsDAOSQL GetApplicationSettingsDAO();

        public abstract UserSettingsDAOSQL GetUserSettingsDAO();

        public abstract UserAndAppSettingsDAOSQL GetUserAndAppSettingsDAO();

        public abstract SiteSettingsDAOSQL GetSiteSettingsDAO();

        public abstract ApplicationDAOSQL GetApplicationDAO();

        public abstract AppTemplateDAOSQL GetAppTemplateDAO();

        public abstract ApplicationSearchDAOSQL GetApplicationSearchDAO();

        public abstract UserDAOSQL GetUserDAO();

        public abstract SessionDAOSQL GetSessionDAO();

        public abstract UserCollectionDAOSQL GetUserCollectionDAO();

        public abstract GroupDAOSQL GetGroupDAO();

        public abstract GroupCollectionDAOSQL GetGroupCollectionDAO();

        public abstract GroupRightsCollectionDAOSQL GetGroupRightsCollectionDAO();

        public abstract GroupRightsDAOSQL GetGroupRightsDAO();

        public abstract AdminRightsDAOSQL GetAdminRightsDAO();

        public abstract StatDAOSQL GetStatDAOSQL();

        public abstract GroupReferrersDAOSQL GetGroupReferrersDAO();

        public abstract GroupReferrersLogDAOSQL GetGroupReferrersLogDAO();

        public abstract UserAttributeWriterDAOSQL GetUserAttributeWriterDAO();

        public abstract UserAttributeReaderDAOSQL GetUserAttributeReaderDAO();

        public abstract TemporaryCredentialsDAOSQL GetTemporaryCredentialsDAO();

        public abstract ApplicationReaderDAOSQL GetApplicationReaderDAO();

        public abstract UserTagWriterDAOSQL GetUserTagWriterDAO();

        public abstract UserTagReaderDAOSQL GetUserTagReaderDAO();

        public abstract Privitix.Directory.Security.DAO.RoleTagWriterDAOSQL GetRoleTagWriterDAO();

        public abstract CommandTagReaderDAOSQL GetCommandTagReaderDAO();

        public abstract CommandTagWriterDAOSQL GetCommandTagWriterDAO();

        public abstract PropertyItemReaderDAO GetPropertyItemReaderDAO();

        public abstract PropertyItemWriterDAO GetPropertyItemWriterDAO();

        public abstract PropertyMetaReaderDAO GetPropertyMetaReaderDAO();

        public abstract PropertyMetaWriterDAO GetPropertyMetaWriterDAO();

        public abstract Privitix.Directory.Activity.DAO.ActivityWriterDAOSQL GetActivityWriterDAO();

        public abstract Privitix.Directory.Activity.DAO.ActivityReaderDAOSQL GetActivityReaderDAO();

        /// <summary>
        /// Internal, so only code in this assembly can ask for application tag DAOs; overrides must
        /// keep the same access.
        /// </summary>
        abstract internal ApplicationTagWriterDAO GetApplicationTagWriterDAO();

        abstract internal ApplicationTagReaderDAO GetApplicationTagReaderDAO();

        public static DirDAOFactory GetDAOFactory()
        {
            // Fast path: once the factory exists, no lock is taken.
            if (m_daoFactory == null)
            {
                using (TimedLock tl = TimedLock.Lock(typeof(DirDAOFactory)))
                {
                    // Checked again inside the lock because another thread may have created the
                    // factory while this one waited.
                    if (m_daoFactory == null)
                    {
                        // Exact, case-sensitive string match on "MySQL" or "MSSQL"; any other
                        // value, such as "mysql", falls to default.
                        switch (Privitix.DAO.DAOFactory.DatabaseType)
                        { 
                            case "MySQL":
                                m_daoFactory = new DirMySQLDAOFactory();
                                break;
                            case "MSSQL":
                                m_daoFactory = new DirMSSQLDAOFactory();
                                break;
                            // Nothing is created here, so the method returns null and every later
                            // call repeats the lock and the switch.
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
