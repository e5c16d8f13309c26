/*
 * Pairs an object's ID and name with a checked flag, as a serializable view bag that PrivilegeBag
 * collects in its Objects list.
 */
using Privitix.Serialization;
using WelmeRel.Admin.Service.ViewBags;

namespace WelmeRel.Admin.Service.ViewBags
{
  [Serialize]
  public class ObjectPrivilegeBag : Privitix.Web.ViewBag
  {
    int m_iID;
    string m_strName;
    bool m_bChecked;

    public ObjectPrivilegeBag()
    {
    }

    /// <summary>
    /// Sets all three values through the properties; the parameterless constructor leaves Checked
    /// false and Name null.
    /// </summary>
    public ObjectPrivilegeBag(int iID, string strName, bool bChecked)
    {
      ID = iID;
      Name = strName;
      Checked = bChecked;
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

    [Serialize()]
    public bool Checked
    {
      get { return m_bChecked; }
      set { m_bChecked = value; }
    }

  }

}
