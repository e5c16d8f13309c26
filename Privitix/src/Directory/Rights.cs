using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory {
	/// <summary>
	/// This class contains both <see cref="Group"/> relation rights and the administrative rights.
	/// </summary>
	public class Rights : BOItem
	{
		/// <summary>
		/// Both stay null until set or until LoadByUserAndGroup creates them.
		/// </summary>
		private AdminRights m_adminRights = null;
		private GroupRights m_groupRights = null;

    #region Public

    virtual public AdminRights AdminRights
    {
      get { return m_adminRights; }
      set { m_adminRights = value; }
    }

    virtual public GroupRights DataRights
    {
      get { return m_groupRights; }
      set { m_groupRights = value; }
    }

    /// <summary>
    /// Load rights for a certain <see cref="User">Users</see> membership in a certain <see cref="Group">Group</see>. 
    /// </summary>
    /// <param name="user">The <see cref="User"/></param>
    /// <param name="group">The <see cref="Group"/></param>
    /// <exception cref="RightsNotFoundException">If any underlying rights are not found, this excpetion is thrown.</exception>
    virtual public void LoadByUserAndGroup(User user, Group group)
    {
      if (m_adminRights == null)
        m_adminRights = new AdminRights();
      if (m_groupRights == null)
        m_groupRights = new GroupRights();
      try
      {
        // Group rights load before admin rights; if admin rights are missing, group rights may
        // already be loaded.
        m_groupRights.LoadByUserAndGroup(user, group);
        m_adminRights.LoadByUserAndGroup(user, group);
      }
      catch (GroupRightsNotFoundException)
      {
        // Either missing kind is reported as RightsNotFoundException with the same message.
        throw new RightsNotFoundException(string.Format("Rights missing for User: {0} in Group {1}", user, group));
      }
      catch (AdminRightsNotFoundException)
      {
        throw new RightsNotFoundException(string.Format("Rights missing for User: {0} in Group {1}", user, group));
      }
    }

    public override void Update()
    {
      // Both parts must be set, since a null part throws NullReferenceException here.
      m_adminRights.Update();
      m_groupRights.Update();
    }

    public override string ToString()
    {
      return (this.AdminRights != null ? this.AdminRights.ToString() : "null") 
        + ", " + (DataRights != null ? DataRights.ToString() : "null");
    }
    #endregion
  }
}
