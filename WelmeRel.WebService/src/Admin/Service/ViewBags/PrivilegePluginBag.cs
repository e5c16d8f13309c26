/*
 * Adds an ID and checked flag to a privilege category, for a plugin that carries its own
 * privileges list.
 */
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{
  [Serialize()]
  public class PrivilegePluginBag : PrivilegeCategoryBag
  {
    int m_iID;
    bool m_bChecked;

    public PrivilegePluginBag()
    {
    }

    /// <summary>
    /// Chains to the three-argument constructor with Checked false, which in turn gets an empty
    /// Privileges list from the base name constructor.
    /// </summary>
    public PrivilegePluginBag(int id, string name) : this(id, name, false)
    {
    }

    public PrivilegePluginBag(int id, string name, bool bChecked) : base(name)
    {
      ID = id;
      Checked = bChecked;
    }

    [Serialize("id")]
    public int ID
    {
      get { return m_iID; }
      set { m_iID = value; }
    }

    [Serialize()]
    public bool Checked
    {
      get { return m_bChecked; }
      set { m_bChecked = value; }
    }
    
  }
}
