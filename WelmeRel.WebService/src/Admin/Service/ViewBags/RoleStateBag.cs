/*
 * Reports a role's ID, name and a summary state, one of four enum values, as a serializable view
 * bag.
 */
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{
  [Serialize()]
  public class RoleStateBag: Privitix.Web.ViewBag
  {
    /// <summary>
    /// Unknown is the first member, so it is the value State holds when the parameterless
    /// constructor is used.
    /// </summary>
    public enum RoleState
    {
      Unknown,
      AllEnabled,
      AllDisabled,
      Mixed
    }


    int m_iID;
    string m_strName;
    RoleState m_State;

    [Serialize(Name="id")]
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
    public RoleState State
    {
      get { return m_State; }
      set { m_State = value; }
    }

    public RoleStateBag()
    {
    }

    public RoleStateBag(int iRoleID, string strRoleName, RoleState state)
    {
      ID = iRoleID;
      Name = strRoleName;
      State = state;
    }

  }

}
