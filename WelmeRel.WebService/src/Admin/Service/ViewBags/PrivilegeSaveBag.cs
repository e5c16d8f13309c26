/*
 * Holds an ID and checked flag plus a list of bags of the same type, so entries can nest to any
 * depth; the constructor starts Objects empty.
 */
using System.Collections.Generic;
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{
  [Serialize()]
  public class PrivilegeSaveBag : Privitix.Web.ViewBag
  {
    int m_iID;
    bool m_bChecked;

    public PrivilegeSaveBag()
    {
      Objects = new List<PrivilegeSaveBag>();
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

    /// <summary>
    /// Unlike PrivilegeBag, the setter is public, so Objects can be replaced or set to null.
    /// </summary>
    List<PrivilegeSaveBag> m_arrObjects;
    [Serialize()]
    public List<PrivilegeSaveBag> Objects
    {
      get { return m_arrObjects; }
      set { m_arrObjects = value; }
    }

  }

}
