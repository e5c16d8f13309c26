/*
 * Describes one privilege for a view: ID, name, description, kind, instance-level support and a
 * checked flag, plus a list of per-object entries. Both filling constructors chain to the
 * parameterless one first, so Objects always starts as an empty list before they copy values
 * either from a Privilege or from separate arguments.
 */
using System.Collections.Generic;
using Privitix.Serialization;
using WelmeRel.Admin.Service.ViewBags;
using Privitix.Directory.Security;

namespace WelmeRel.Admin.Service.ViewBags
{
  [Serialize()]
  public class PrivilegeBag: Privitix.Web.ViewBag
  {
    int m_iID;
    string m_strName;
    string m_strDescription;
    PrivilegeKind m_iKind;
    bool m_bSupportInstanceLevelAccess;
    bool m_bChecked;

    public PrivilegeBag()
    {
      Objects = new List<ObjectPrivilegeBag>();
    }

    /// <summary>
    /// Reads ID, name, description, kind and instance-level support from priv without a null check;
    /// the checked state comes from the caller, not from the privilege.
    /// </summary>
    public PrivilegeBag(Privitix.Directory.Security.Privilege priv, bool bChecked) : this()
    {
      ID = priv.ID;
      Name = priv.Name;
      Description = priv.Description;
      Kind = priv.Kind;
      SupportInstanceLevelAccess = priv.SupportInstanceLevelAccess;
      Checked = bChecked;
    }

    public PrivilegeBag(int id, string name, string description, PrivilegeKind kind, bool supportInstanceLevelAccess, bool bChecked) : this()
    {
      ID = id;
      Name = name;
      Description = description;
      Kind = kind;
      SupportInstanceLevelAccess = supportInstanceLevelAccess;
      Checked = bChecked;
    }
    [Serialize("id")]
    public int ID
    {
      get { return m_iID; }
      set { m_iID = value; }
    }

    [Serialize()]
    public string Name
    {
      get { return m_strName; }
      set { m_strName = value; }
    }

    [Serialize()]
    public string Description
    {
      get { return m_strDescription; }
      set { m_strDescription = value; }
    }

    [Serialize()]
    public PrivilegeKind Kind
    {
      get { return m_iKind; }
      set { m_iKind = value; }
    }

    [Serialize()]
    public bool SupportInstanceLevelAccess
    {
      get { return m_bSupportInstanceLevelAccess; }
      set { m_bSupportInstanceLevelAccess = value; }
    }
    [Serialize()]
    public bool Checked
    {
      get { return m_bChecked; }
      set { m_bChecked = value; }
    }

    /// <summary>
    /// The setter is private, so code outside the class adds entries to the list made in the
    /// constructor instead of replacing it.
    /// </summary>
    List<ObjectPrivilegeBag> m_arrObjects;
    [Serialize()]
    public List<ObjectPrivilegeBag> Objects
    {
      get { return m_arrObjects; }
      private set { m_arrObjects = value; }
    }

  }

}
