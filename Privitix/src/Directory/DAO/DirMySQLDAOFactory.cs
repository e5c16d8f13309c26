/*
 * Supplies the MySQL flavour of each directory DAO, one new object per call. It mirrors the SQL
 * Server factory member for member: it returns the same ten shared base classes where no dialect
 * differs, and MySQL-specific subclasses everywhere else. Unlike the SQL Server factory, this
 * class is public, so outside code can construct it directly. Doing so yields a separate factory
 * instead of the one cached by DirDAOFactory.GetDAOFactory.
 */
using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory.DAO
{
    public class DirMySQLDAOFactory : DirDAOFactory
    {
        #region IDAOFactory Members

        /// <summary>
        /// Shared class: the same UserDAOSQL type serves both databases.
        /// </summary>
        public override UserDAOSQL GetUserDAO()
        {
            return new UserDAOSQL();
        }

        /// <summary>
        /// Session handling is dialect-specific, so the MySQL subclass is returned behind the
        /// SessionDAOSQL type.
        /// </summary>
        public override SessionDAOSQL GetSessionDAO()
        {
            return new SessionDAOMySQL();
        }

        public override UserCollectionDAOSQL GetUserCollectionDAO()
        {
            return new UserCollectionDAOSQL();
        }

        public override GroupRightsCollectionDAOSQL GetGroupRightsCollectionDAO()
        {
            return new GroupRightsCollectionDAOMySQL();
        }

        /// <summary>
        /// GroupDAOMySQL adds no members, so IsPublic reads and writes the base class's public
        /// column rather than SQL Server's public_flag.
        /// </summary>
        public override GroupDAOSQL GetGroupDAO()
        {
            return new GroupDAOMySQL();
        }

        /// <summary>
        /// Its GetItemType names GroupDAOMySQL, so list items match the single-group DAO above.
        /// </summary>
        public override GroupCollectionDAOSQL GetGroupCollectionDAO()
        {
            return new GroupCollectionDAOMySQL();
        }

        public override GroupRightsDAOSQL GetGroupRightsDAO()
        {
            return new GroupRightsDAOMySQL();
        }

        /// <summary>
        /// Unlike the other getters, this one is named GetStatDAOSQL; it returns the MySQL
        /// statistics DAO.
        /// </summary>
        public override StatDAOSQL GetStatDAOSQL()
        {
            return new StatDAOMySQL();
        }

        public override ApplicationDAOSQL GetApplicationDAO()
        {
            return new ApplicationDAOSQL();
        }

        public override AppTemplateDAOSQL GetAppTemplateDAO()
        {
            return new AppTemplateDAOMySQL();
        }

        public override AdminRightsDAOSQL GetAdminRightsDAO()
        {
            return new AdminRightsDAOSQL();
        }

        public override GroupSettingsDAOSQL GetGroupSettingsDAO()
        {
            return new GroupSettingsDAOSQL();
        }

        public override ApplicationSettingsDAOSQL GetApplicationSettingsDAO()
        {
            return new ApplicationSettingsDAOSQL();
        }

        public override UserSettingsDAOSQL GetUserSettingsDAO()
        {
            return new UserSettingsDAOSQL();
        }

        public override UserAndAppSettingsDAOSQL GetUserAndAppSettingsDAO()
        {
            return new UserAndAppSettingsDAOSQL();
        }

        public override SiteSettingsDAOSQL GetSiteSettingsDAO()
        {
            return new SiteSettingsDAOSQL();
        }

        public override ApplicationSearchDAOSQL GetApplicationSearchDAO()
        {
            return new ApplicationSearchDAOSQL();
        }

        /// <summary>
        /// GroupReferrersDAOMySQL only inherits from GroupReferrersDAOSQL, where all the
        /// referrer-to-group logic lives.
        /// </summary>
        public override GroupReferrersDAOSQL GetGroupReferrersDAO()
        {
            return new GroupReferrersDAOMySQL();
        }

        /// <summary>
        /// Returns the per-group referrer hit log used by LogUrl and the ReferrerInfo enumeration.
        /// </summary>
        public override GroupReferrersLogDAOSQL GetGroupReferrersLogDAO()
        {
            return new GroupReferrersLogDAOMySQL();
        }

        /// <summary>
        /// The attribute and tag DAOs below come as separate reader and writer objects.
        /// </summary>
        public override UserAttributeWriterDAOSQL GetUserAttributeWriterDAO()
        {
            return new UserAttributeWriterDAOMySQL();
        }

        public override UserAttributeReaderDAOSQL GetUserAttributeReaderDAO()
        {
            return new UserAttributeReaderDAOMySQL();
        }

        public override TemporaryCredentialsDAOSQL GetTemporaryCredentialsDAO()
        {
            return new TemporaryCredentialsDAOMySQL();
        }

        public override ApplicationReaderDAOSQL GetApplicationReaderDAO()
        {
            return new ApplicationReaderDAOMySQL();
        }

        public override UserTagWriterDAOSQL GetUserTagWriterDAO()
        {
            return new UserTagWriterDAOMySQL();
        }

        public override UserTagReaderDAOSQL GetUserTagReaderDAO()
        {
            return new UserTagReaderDAOMySQL();
        }

        /// <summary>
        /// Role tags come from the Security.DAO namespace, hence the full type names.
        /// </summary>
        public override Privitix.Directory.Security.DAO.RoleTagWriterDAOSQL GetRoleTagWriterDAO()
        {
            return new Privitix.Directory.Security.DAO.RoleTagWriterDAOMySQL();
        }

        public override PropertyItemReaderDAO GetPropertyItemReaderDAO()
        {
            return new PropertyItemReaderDAOMySQL();
        }

        public override PropertyItemWriterDAO GetPropertyItemWriterDAO()
        {
            return new PropertyItemWriterDAOMySQL();
        }

        public override PropertyMetaReaderDAO GetPropertyMetaReaderDAO()
        {
            return new PropertyMetaReaderDAOMySQL();
        }

        public override PropertyMetaWriterDAO GetPropertyMetaWriterDAO()
        {
            return new PropertyMetaWriterDAOMySQL();
        }

        /// <summary>
        /// Activity reader and writer come from the Activity.DAO namespace, and each is built new
        /// per call.
        /// </summary>
        public override Privitix.Directory.Activity.DAO.ActivityWriterDAOSQL GetActivityWriterDAO()
        {
            return new Privitix.Directory.Activity.DAO.ActivityWriterDAOMySQL();
        }

        public override Privitix.Directory.Activity.DAO.ActivityReaderDAOSQL GetActivityReaderDAO()
        {
            return new Privitix.Directory.Activity.DAO.ActivityReaderDAOMySQL();
        }

        /// <summary>
        /// Internal override that keeps the access of the abstract member; only this assembly can
        /// call it.
        /// </summary>
        internal override ApplicationTagWriterDAO GetApplicationTagWriterDAO()
        {
            return new ApplicationTagWriterDAOMySQL();
        }

        internal override ApplicationTagReaderDAO GetApplicationTagReaderDAO()
        {
            return new ApplicationTagReaderDAOMySQL();
        }

        public override CommandTagWriterDAOSQL GetCommandTagWriterDAO()
        {
            return new CommandTagWriterDAOMySQL();
        }

        public override CommandTagReaderDAOSQL GetCommandTagReaderDAO()
        {
            return new CommandTagReaderDAOMySQL();
        }
        #endregion
    }
}
