/*
 * Supplies the SQL Server flavour of each directory DAO. Every override constructs a new object
 * per call. Most return an MSSQL-specific subclass, while ten return the shared concrete base
 * classes, such as UserDAOSQL or SiteSettingsDAOSQL, which the MySQL factory returns too. The
 * class is internal, so in the shown code it is reached only through DirDAOFactory.GetDAOFactory
 * when DatabaseType is "MSSQL".
 */
using System.Data.SqlClient;
using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory.DAO
{
    internal class DirMSSQLDAOFactory : DirDAOFactory
    {

        #region DirDACFactory Members

        /// <summary>
        /// Shared class: the MySQL factory returns the same AdminRightsDAOSQL type, so any SQL it
        /// issues serves both databases.
        /// </summary>
        public override AdminRightsDAOSQL GetAdminRightsDAO()
        {
            return new AdminRightsDAOSQL();
        }

        public override UserDAOSQL GetUserDAO()
        {
            return new UserDAOSQL();
        }

        /// <summary>
        /// Dialect-specific session DAO returned behind SessionDAOSQL, so callers written against
        /// the base type stay portable.
        /// </summary>
        public override SessionDAOSQL GetSessionDAO()
        {
            return new SessionDAOMSSQL();
        }
        /// <summary>
        /// GroupDAOMSSQL maps IsPublic to the public_flag column instead of the base class's public
        /// column, so the two databases differ in that column name.
        /// </summary>
        public override GroupDAOSQL GetGroupDAO()
        {
            return new GroupDAOMSSQL();
        }

        /// <summary>
        /// The collection's GetItemType names GroupDAOMSSQL, which keeps list items in the same
        /// dialect as the single-group DAO above.
        /// </summary>
        public override GroupCollectionDAOSQL GetGroupCollectionDAO()
        {
            return new GroupCollectionDAOMSSQL();
        }
        /// <summary>
        /// Shared class, identical for both databases.
        /// </summary>
        public override UserCollectionDAOSQL GetUserCollectionDAO()
        {
            return new UserCollectionDAOSQL();
        }
        public override GroupRightsCollectionDAOSQL GetGroupRightsCollectionDAO()
        {
            return new GroupRightsCollectionDAOMSSQL();
        }
        public override GroupRightsDAOSQL GetGroupRightsDAO()
        {
            return new GroupRightsDAOMSSQL();
        }
        public override StatDAOSQL GetStatDAOSQL()
        {
            return new StatDAOMSSQL();
        }
        public override ApplicationDAOSQL GetApplicationDAO()
        {
            return new ApplicationDAOSQL();
        }
        public override AppTemplateDAOSQL GetAppTemplateDAO()
        {
            return new AppTemplateDAOMSSQL();
        }
        public override GroupSettingsDAOSQL GetGroupSettingsDAO()
        {
            return new GroupSettingsDAOSQL();
        }
        public override ApplicationSearchDAOSQL GetApplicationSearchDAO()
        {
            return new ApplicationSearchDAOSQL();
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

        public override GroupReferrersDAOSQL GetGroupReferrersDAO()
        {
            return new GroupReferrersDAOMSSQL();
        }

        /// <summary>
        /// Returns the list of per-group referrer hit counts that LogUrl increments.
        /// </summary>
        public override GroupReferrersLogDAOSQL GetGroupReferrersLogDAO()
        {
            return new GroupReferrersLogDAOMSSQL();
        }

        public override UserAttributeWriterDAOSQL GetUserAttributeWriterDAO()
        {
            return new UserAttributeWriterDAOMSSQL();
        }

        public override UserAttributeReaderDAOSQL GetUserAttributeReaderDAO()
        {
            return new UserAttributeReaderDAOMSSQL();
        }


        public override TemporaryCredentialsDAOSQL GetTemporaryCredentialsDAO()
        {
            return new TemporaryCredentialsDAOMSSQL();
        }

        public override ApplicationReaderDAOSQL GetApplicationReaderDAO()
        {
            return new ApplicationReaderDAOMSSQL();
        }

        public override UserTagWriterDAOSQL GetUserTagWriterDAO()
        {
            return new UserTagWriterDAOMSSQL();
        }

        public override UserTagReaderDAOSQL GetUserTagReaderDAO()
        {
            return new UserTagReaderDAOMSSQL();
        }

        /// <summary>
        /// Role tags live in the Security.DAO namespace, so the full name is spelled out both here
        /// and in the return type.
        /// </summary>
        public override Privitix.Directory.Security.DAO.RoleTagWriterDAOSQL GetRoleTagWriterDAO()
        {
            return new Privitix.Directory.Security.DAO.RoleTagWriterDAOMSSQL();
        }
        
        public override PropertyItemReaderDAO GetPropertyItemReaderDAO()
        {
            return new PropertyItemReaderDAOMSSQL();
        }

        
        public override PropertyItemWriterDAO GetPropertyItemWriterDAO()
        {
            return new PropertyItemWriterDAOMSSQL();
        }

        public override PropertyMetaReaderDAO GetPropertyMetaReaderDAO()
        {
            return new PropertyMetaReaderDAOMSSQL();
        }

        public override PropertyMetaWriterDAO GetPropertyMetaWriterDAO()
        {
            return new PropertyMetaWriterDAOMSSQL();
        }

       /// <summary>
       /// Activity DAOs come from the Activity.DAO namespace; reader and writer are separate
       /// objects, and each is built new.
       /// </summary>
       public override Privitix.Directory.Activity.DAO.ActivityWriterDAOSQL GetActivityWriterDAO()
        {
            return new Privitix.Directory.Activity.DAO.ActivityWriterDAOMSSQL();
        }

       public override Privitix.Directory.Activity.DAO.ActivityReaderDAOSQL GetActivityReaderDAO()
       {
           return new Privitix.Directory.Activity.DAO.ActivityReaderDAOMSSQL();
       }

        /// <summary>
        /// Internal override matching the internal abstract member; callers outside this assembly
        /// cannot reach it.
        /// </summary>
        internal override ApplicationTagWriterDAO GetApplicationTagWriterDAO()
        {
            return new ApplicationTagWriterDAOMSSQL();
        }

        internal override ApplicationTagReaderDAO GetApplicationTagReaderDAO()
        {
            return new ApplicationTagReaderDAOMSSQL();
        }

        /// <summary>
        /// Command tag reader and writer are likewise separate dialect classes.
        /// </summary>
        public override CommandTagWriterDAOSQL GetCommandTagWriterDAO()
        {
            return new CommandTagWriterDAOMSSQL();
        }

        public override CommandTagReaderDAOSQL GetCommandTagReaderDAO()
        {
            return new CommandTagReaderDAOMSSQL();
        }
        #endregion        
    }
}
