using System;
using System.Threading;
using System.Security;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Threading;
using Privitix.Directory.DAO;

namespace Privitix.Directory {
	/// <summary>
	/// Class containing data concerning <see cref="User">Users'</see> rights applied to <see cref="Group">Groups</see> 
	/// and <see cref="Content">Content objects</see>. The rights contain information concerning the user's rights of 
	/// reading, creating, editing and deleting resources in the <see cref="Group">Groups</see>. Rights to read and 
	/// modify information regarding a <see cref="Group">Group</see>'s members are also stored here. 
	/// </summary>
	/// <remarks>
	/// <p>
	/// This class also serves as a caching measure concerning Namespace and Name queries.
  /// Use <see cref="GroupRights.GetRights"/> to retrieve a read-only cached version.
	/// </p>
	/// <p>
	/// Note that although the retrieved rights object is read-only, the underlying GroupSettings objects are still 
	/// writeable.
	/// </p>
  /// </remarks>
  public class GroupRights : BOItem
  {
    /// <summary>
    /// Cache key is the namespace length, a colon, the namespace and the name, so distinct pairs
    /// get distinct entries.
    /// </summary>
    private static Dictionary<string, GroupRights> m_cachedRights = new Dictionary<string, GroupRights>();
    private bool m_bReadOnly = false;
    /// <summary>
    /// Guards m_cachedRights; reads take the reader lock, inserts and clears take the writer lock.
    /// </summary>
    private static ReaderWriterLock m_rwLockRights = new ReaderWriterLock();

 		#region Public

    /// <summary>
    /// Clear <see cref="GroupRights.GetRights">Cached GroupRights</see>. GroupRights are only cached 
    /// if the retrieving functions are called with read only argument.
    /// </summary>
    public static void ClearCache()
    {
      // Only drops cached read-only objects; instances already handed out keep their loaded state.
      using(TimedReaderWriterLock.WriterLock(m_rwLockRights, "GroupRights.ClearCache"))
        m_cachedRights.Clear();
    }

    /// <summary>
    /// Get read only GroupRights.
    /// </summary>
    /// <param name="strNamespace">Namespace to get.</param>
    /// <param name="strName">Name to get.</param>
    /// <returns>Cached <see cref="GroupRights"/> object</returns>
    public static GroupRights GetRights(string strNamespace, string strName)
    {
      GroupRights gr = null;
      string strKey = (strNamespace ?? "").Length + ":" + strNamespace + strName;

      using(TimedReaderWriterLock.ReaderLock(m_rwLockRights, "GroupRights.GetRights"))
      {
        // Only the lookup runs under the reader lock, so two threads that both miss may each build
        // and store an object; the last store wins.
        if (m_cachedRights.ContainsKey(strKey))//Test if it's cached
          gr = m_cachedRights[strKey];
      
      }
      // A miss takes the writer lock and loads from storage while holding it, so every other
      // reader waits for that load.
      if (gr == null)
      {
        //need to refetch
        using(TimedReaderWriterLock.WriterLock(m_rwLockRights, "GroupRights.GetRights"))
        {
          //Load rights, create if they don't exist
           GroupRights ret_gr = new GroupRights(strNamespace, strName, true);
          // Overwrites any entry another thread stored after this thread released the reader lock.
          m_cachedRights[strKey] = ret_gr;//Add to cache
          gr = ret_gr;
        }
      }
      
      return gr;
    }
    #endregion

 		#region Private
    /// <summary>
    /// The object is loaded, or created and saved, before m_bReadOnly is set, because every load
    /// and setter throws once the flag is set.
    /// </summary>
    private GroupRights(string strNamespace,string strName,bool bReadOnly)
      : this()
    {
      m_createLoadGroupRights(strNamespace, strName);
      m_bReadOnly = bReadOnly;
    }
    /// <summary>
    /// Creates and persists a new GroupRights when none exists for the pair, so GetRights never
    /// returns an unsaved object.
    /// </summary>
    private void m_createLoadGroupRights(string strNamespace, string strName)
    {
      try
      {
        LoadByNamespaceAndName(strNamespace, strName);
      }
      catch (GroupRightsNotFoundException)
      {
        //create new grouprights
           Name = strName;
           Namespace = strNamespace;

           // Update also clears the AdminRights cache.
           Update();
      }
    }
		#endregion

		#region	Constructors

    /// <summary>
    /// Default constructor
    /// </summary>
    public GroupRights()
    {
      DirDAOFactory factory = DirDAOFactory.GetDAOFactory();
      SetDaoObject(factory.GetGroupRightsDAO());
    }

    /// <summary>
    /// Wraps an existing DAO, as the collection indexer does, so no new DAO is taken from the
    /// factory.
    /// </summary>
    public GroupRights(GroupRightsDAOSQL GroupRightsDAO)
    {
      SetDaoObject(GroupRightsDAO);
    }
			#endregion


    /// <summary>
    /// Load GroupRights by ID. Not allowed on read only objects returned by GetRights().
    /// </summary>
    /// <exception cref="InvalidOperationException">If the object is read only.</exception>
    public override void LoadByID(System.Int32 iID)
    {
      // Every load and setter repeats this check so a cached shared object cannot be changed
      // through this class.
      if (m_bReadOnly)
        throw new InvalidOperationException("Read only object. You cannot modify objects returned from GetRights()");

      base.LoadByID(iID);
    }


			/// <summary>
			/// Load GroupRights for a specific <see cref="User"/>'s membership  of a <see cref="Group"/>.
			/// </summary> 
			virtual
			public void LoadByUserAndGroup(User user, Group group)
			{
        if (m_bReadOnly)
          throw new InvalidOperationException("Object is read only. You cannot modify objects returned by GetRights()");

        m_DAO.LoadByUserAndGroup(user.ID, group.ID);
			}

    /// <summary>
    /// When creating a new user group membership, you need to set the rights for the <see cref="User"/>'s membership 
    /// in the <see cref="Group"/>.To set all thoose rights, you need to supply a fully defined/updated GroupRights 
    /// object. 
    /// </summary>
    /// <param name="user">The user to become a member</param>
    /// <param name="group">The group to become a member of</param>
    virtual public void AddToUserInGroup(User user, Group group)
    {
      if (m_bReadOnly)
        throw new InvalidOperationException("Object is read only. You cannot modify objects returned by GetRights()");
      // User, group and this object must all have been saved first, since only their IDs are
      // passed to storage.
      if(user.IsNew)
        throw new IsNewException("Argument 'user' needs to be updated before calling this method.");
      if(group.IsNew)
        throw new IsNewException("Argument 'group' needs to be updated before calling this method.");
      if(m_DAO.IsBaseNew)
        throw new IsNewException("Update needs to be called before calling this method.");

      m_DAO.AddToUserInGroup(user.ID, group.ID);
    }

    /// <summary>
    /// When creating a new user group membership, you need to set the rights for the <see cref="User"/>'s membership 
    /// in the <see cref="Group"/>.To set all thoose rights, you need to supply a fully defined/updated GroupRights 
    /// object. 
    /// </summary>
    /// <param name="user">The user to become a member</param>
    /// <param name="group">The group to become a member of</param>
    /// <param name="bTrackVisibility">value of Track Visibility</param>
    virtual public void AddTrackPrivacyToUser(User user, Group group, bool bTrackVisibility)
    {
      if (m_bReadOnly)
        throw new InvalidOperationException("Object is read only. You cannot modify objects returned by GetRights()");
      if(user.IsNew)
        throw new IsNewException("Argument 'user' needs to be updated before calling this method.");
      if(group.IsNew)
        throw new IsNewException("Argument 'group' needs to be updated before calling this method.");
      if(m_DAO.IsBaseNew)
        throw new IsNewException("Update needs to be called before calling this method.");

      m_DAO.AddTrackPrivacyToUser(user.ID, group.ID, bTrackVisibility);
    }

			/// <summary>
			/// Load GroupRights defined by a specific name.
			/// </summary>  
			virtual
			public void LoadByName(System.String strName)
			{
        if (m_bReadOnly)
          throw new InvalidOperationException("Object is read only. You cannot modify objects returned by GetRights()");

        m_DAO.LoadByName(strName);
			}

			/// <summary>
			/// Load GroupRights within a specific namespace defined by a specific name.
			/// </summary>  
			virtual
			public void LoadByNamespaceAndName(System.String strNamespace, System.String strName)
			{
        if (m_bReadOnly)
          throw new InvalidOperationException("Object is read only. You cannot modify objects returned by GetRights()");

        m_DAO.LoadByNamespaceAndName(strNamespace, strName);
			}

      /// <summary>
      /// Update the GroupRights object
      /// </summary> 
      public override void Update()
      {
        // After saving, AdminRights.ClearCache runs, so cached admin rights are rebuilt on the
        // next read.
        if (m_bReadOnly)
          throw new InvalidOperationException("Object is read only. You cannot modify objects returned by GetRights()");
        base.Update();
        AdminRights.ClearCache();
      }

    virtual public string Name 
		{
			get
			{
				return m_DAO.Name;
			}
			set
			{
        if (m_bReadOnly)
          throw new InvalidOperationException("Object is read only. You cannot modify objects returned by GetRights()");
        m_DAO.Name = value;
			}
		}

		virtual public string Namespace 
		{
			get
			{
				return m_DAO.Namespace;
			}
			set
			{
        if (m_bReadOnly)
          throw new InvalidOperationException("Object is read only. You cannot modify objects returned by GetRights()");
        m_DAO.Namespace = value;
			}
		}

    public override string ToString()
    {
      // Falls back to the base text while no name has been set, for example on an object not yet
      // loaded.
      if (m_DAO.Name!=null)
        return Name;
      else
        return base.ToString();
    }

		private GroupRightsDAOSQL m_DAO
		{
			get { return (GroupRightsDAOSQL)DaoBaseObject; }
		}
	}

	public class GroupRightsCollection : BOList
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public GroupRightsCollection()
		{
      DirDAOFactory factory = DirDAOFactory.GetDAOFactory();
      SetDaoObject(factory.GetGroupRightsCollectionDAO());
		}

		virtual public void LoadAll()
		{
			m_groupRightsCollectionDAOSQL.LoadAll();
		}

		/// <summary>
		/// Each item is cast to GroupRights; items of another type raise InvalidCastException during the
		/// loop.
		/// </summary>
		public string[] ToStringArr()
		{
			string[] strArr = new string[Count];
			int i=0;
			foreach (GroupRights item in this)
			{
				strArr[i++] = item.Name;
			}
			return strArr;
		}

    override public object this[int index]
    {
      // Each read wraps the DAO row in a new GroupRights, so two reads of one index return
      // different objects.
      get { return new GroupRights((GroupRightsDAOSQL)m_groupRightsCollectionDAOSQL[index]); }
      set { throw new Exception("The method or operation is not implemented."); }
    }

    private GroupRightsCollectionDAOSQL m_groupRightsCollectionDAOSQL
    {
      get { return (GroupRightsCollectionDAOSQL)DaoBaseObject; }
    }
    protected override Type GetItemType()
    {
      return typeof(GroupRights);
    }
  }
}
