/*
 * Holds settings scoped to both a user and an application. The constructor attaches the
 * user-and-app settings DAO, and the load method forwards its namespace, user and application
 * filters to it.
 */
using Privitix.Directory.DAO;
using Privitix.Serialization;

namespace Privitix.Directory
{
  [Serialize]
  public class UserAndAppSettings : Settings
  {
    public UserAndAppSettings()
    {
      SetDaoObject(DirDAOFactory.GetDAOFactory().GetUserAndAppSettingsDAO());
    }

    public virtual void LoadByUserAndApp(string strNameSpace, int iUserID, int iApplicationID)
    {
      DAO.LoadByUserAndApp(strNameSpace, iUserID, iApplicationID);
    }

    protected UserAndAppSettingsDAOSQL DAO
    {
      get { return (UserAndAppSettingsDAOSQL)DaoBaseObject; }
    }
  }
}
