/*
 * Holds an ID with an application's ID and name as a serializable view bag; each property only
 * reads or writes its backing field, with no checks.
 */
namespace WelmeRel.Admin.Service.ViewBags
{
  [Privitix.Serialization.Serialize]
  public class EditableInfo : Privitix.Web.ViewBag
  {
    int m_iID;
    int m_iApplicationID;
    string m_strApplicationName;

    /// <summary>
    /// Leaves both IDs at zero and the name null.
    /// </summary>
    public EditableInfo()
    {
    }

    [Privitix.Serialization.Serialize()]
    public int ID
    {
      get { return m_iID; }
      set { m_iID = value; }
    }

    [Privitix.Serialization.Serialize()]
    public int ApplicationID
    {
      get { return m_iApplicationID; }
      set { m_iApplicationID = value; }
    }

    [Privitix.Serialization.Serialize()]
    public string ApplicationName
    {
      get { return m_strApplicationName; }
      set { m_strApplicationName = value; }
    }

  }
}
