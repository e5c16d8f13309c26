/*
 * Groups privilege bags under a category name, as a serializable view bag that PrivilegePluginBag
 * extends.
 */
using System.Collections.Generic;
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{
  [Serialize()]
  public class PrivilegeCategoryBag : Privitix.Web.ViewBag
  {
    string m_strName;
    System.Collections.Generic.List<PrivilegeBag> m_arrPrivileges;

    /// <summary>
    /// Leaves Privileges null; only the name constructor creates an empty list, so callers using
    /// this one must set Privileges before adding to it.
    /// </summary>
    public PrivilegeCategoryBag()
    {
    }

    public PrivilegeCategoryBag(string name)
    {
      Name = name;
      Privileges = new List<PrivilegeBag>();
    }

    [Serialize()]
    public string Name
    {
      get { return m_strName; }
      set { m_strName = value; }
    }

    [Serialize()]
    public System.Collections.Generic.List<PrivilegeBag> Privileges
    {
      get { return m_arrPrivileges; }
      set { m_arrPrivileges = value; }
    }

  }
}
