/*
 * Carries an event rule's ID, name, description, UI support flag and warning list as a
 * serializable view bag, filled either property by property or all at once through the
 * five-argument constructor.
 */
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{
  [Serialize]
  public class EventRuleBag : Privitix.Web.ViewBag
  {
    int m_iID;
    string m_strName;
    string m_strDescription;
    bool m_bSupportUI;
    System.Collections.Generic.List<string> m_arrWarnings;

    public EventRuleBag()
    {
    }

    /// <summary>
    /// Assigns through the properties; the warnings list is kept as the given reference, so later
    /// changes by the caller show in the bag, and a null list stays null.
    /// </summary>
    public EventRuleBag(int iID, string strName, string strDescription, bool bSupportUI, System.Collections.Generic.List<string> arrWarnings)
    {
      ID = iID;
      Name = strName;
      Description = strDescription;
      SupportUI = bSupportUI;
      Warnings = arrWarnings;
    }

    [Serialize("id")]
    public int ID
    {
      get { return m_iID; }
      set { m_iID = value; }
    }

    [Serialize]
    public string Name
    {
      get { return m_strName; }
      set { m_strName = value; }
    }

    [Serialize]
    public string Description
    {
      get { return m_strDescription; }
      set { m_strDescription = value; }
    }

    [Serialize]
    public bool SupportUI
    {
      get { return m_bSupportUI; }
      set { m_bSupportUI = value; }
    }

    [Serialize]
    public System.Collections.Generic.List<string> Warnings
    {
      get { return m_arrWarnings; }
      set { m_arrWarnings = value; }
    }

  }
}
