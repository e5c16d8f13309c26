/*
 * Settings collection bound to the site settings DAO from the directory DAO factory, with a typed
 * view of that DAO.
 */
using Privitix.Directory.DAO;
using Privitix.Serialization;

namespace Privitix.Directory
{
    [Serialize]
    public class SiteSettings : Settings
    {
        public SiteSettings()
        {
            SetDaoObject(DirDAOFactory.GetDAOFactory().GetSiteSettingsDAO());
        }

        private SiteSettingsDAOSQL m_DAO
        {
            get { return (SiteSettingsDAOSQL)DaoBaseObject; }
        }
    }
}
