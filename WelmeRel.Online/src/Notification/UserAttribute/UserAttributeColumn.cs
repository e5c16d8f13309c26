/*
 * An immutable, serializable record of one user attribute column: its display header, its type and
 * its attribute key, each set once through the constructor.
 */
using Privitix.Serialization;

namespace WelmeRel.Online.Notification.UserAttribute
{
  [Serialize]
  public class UserAttributeColumn
  {
    private string m_strHeader;
    private string m_strType;
    private string m_strKey;

    [Serialize]
    public string Header
    {
      get
      {
        return this.m_strHeader;
      }
    }

    [Serialize]
    public string Type
    {
      get
      {
        return this.m_strType;
      }
    }

    [Serialize]
    public string Key
    {
      get
      {
        return this.m_strKey;
      }
    }

    /// <summary>
    /// The values are stored as given, null included; no property has a setter.
    /// </summary>
    public UserAttributeColumn(string strHeader, string strType, string strKey)
    {
      this.m_strHeader = strHeader;
      this.m_strType = strType;
      this.m_strKey = strKey;
    }
  }
}
