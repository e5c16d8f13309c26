/*
 * Settings bound to one application. The constructor installs the application-settings DAO, and
 * LoadByNamespaceAndAppID fills the settings for one namespace and application ID, as
 * Application.Remove does before clearing them.
 */
using System.Xml.Serialization;

using Privitix.Serialization;
using Privitix.Directory.Security;
using Privitix.DAO;
using Privitix.Directory.DAO;



namespace Privitix.Directory
{
    [Serialize()]
    public class ApplicationSettings : Settings
    {
        public ApplicationSettings() {
            SetDaoObject(DirDAOFactory.GetDAOFactory().GetApplicationSettingsDAO());
        }

        public virtual void LoadByNamespaceAndAppID(string strNameSpace, int iAppID)
        {
            m_DAO.LoadByNamespaceAndApplicationID(strNameSpace, iAppID);
        }

        ApplicationSettingsDAOSQL m_DAO { get { return (ApplicationSettingsDAOSQL)DaoBaseObject; } }
    }
}
