/*
 * Holds per-user settings. Its loads go to the user settings DAO, filtered by namespace and user
 * ID and, when asked, by one or more keys.
 */
using Privitix.Directory.DAO;
using Privitix.Serialization;

namespace Privitix.Directory
{
  [Serialize]
  public class UserSettings : Settings
  {
    public UserSettings()
    {
      SetDaoObject(DirDAOFactory.GetDAOFactory().GetUserSettingsDAO());
    }

    public virtual void LoadByNamespaceAndUserID(string strNameSpace, int iUserID)
    {
      m_DAO.LoadByNamespaceAndUserID(strNameSpace, iUserID);
    }

    public virtual void LoadByKey(string strNamespace, int iUserID, string strKey)
    {
      // The single key is wrapped in a one-element array, so both overloads share the DAO's
      // array-based query.
      m_DAO.LoadByKey(strNamespace, iUserID, new string[] { strKey });
    }

    public virtual void LoadByKey(string strNamespace, int iUserID, string[] strArrKeys)
    {
      m_DAO.LoadByKey(strNamespace, iUserID, strArrKeys);
    }

    private UserSettingsDAOSQL m_DAO
    {
      get { return (UserSettingsDAOSQL)DaoBaseObject; }
    }
  }
}
