/*
 * Holds a list of User objects filled by the user collection DAO. Each Load and Search method
 * forwards its criteria to that DAO, taking IDs from the Group, GroupRights or Rights objects it
 * is given. Copies made by the base list are wrapped in a new UserCollection, and equality is
 * decided item by item.
 */
using System;
using Privitix.DAO;
using Privitix.Directory.DAO;
using NLog;

namespace Privitix.Directory
{
  public class UserCollection : BOList
  {
    private static Logger m_nlog = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The DAO is recast on each access, so it follows whatever DAO SetDaoObject attached last,
    /// including the list given in CreateCopy.
    /// </summary>
    private UserCollectionDAOSQL m_userCollectionDAOSQL { get { return (UserCollectionDAOSQL)DaoBaseObject; } }

    public UserCollection() : base()
    {
      DirDAOFactory daoFactory = DirDAOFactory.GetDAOFactory();
      this.SetDaoObject(daoFactory.GetUserCollectionDAO());
    }


    public virtual void LoadByGroup(Group group)
    {
      // Only the group's ID is passed on, so a null group throws NullReferenceException here.
      m_userCollectionDAOSQL.LoadByGroup(group.ID);
    }

    public virtual void LoadByGroupNameAndApplication(string strGroupName, int iAppId)
    {
      m_userCollectionDAOSQL.LoadByGroupNameAndApplication(strGroupName, iAppId);
    }

    public virtual void LoadAll()
    {
      m_userCollectionDAOSQL.LoadAll();
    }

    public virtual void LoadByEmail(string strEmailAddress)
    {
      m_userCollectionDAOSQL.LoadByEmail(strEmailAddress);
    }

    public virtual void LoadByApplication(int iAppId)
    {
      m_userCollectionDAOSQL.LoadByApplication(iAppId);
    }

    /// <summary>
    /// This method should really be in the User class, but there's only a load method to use from here, so we had to settle for this.
    /// </summary>
    /// <param name="group"></param>
    /// <param name="groupRights"></param>
    public virtual void LoadByGroupAndGroupRight(Group group, GroupRights groupRights)
    {
      this.m_userCollectionDAOSQL.LoadByGroupAndGroupRight(group.ID, groupRights.ID);
    }

    public virtual void LoadByGroupAndRights(Group group, Rights rights)
    {
      // Both the data rights ID and the admin rights ID are read, so a null DataRights or
      // AdminRights throws before the DAO is reached.
      this.m_userCollectionDAOSQL.LoadByGroupAndRights(group.ID, rights.DataRights.ID, rights.AdminRights.ID);
    }

    public virtual void LoadActiveUsers()
    {
      m_userCollectionDAOSQL.LoadActiveUsers();
    }

    public virtual void LoadUserMissingGroup()
    {
      m_userCollectionDAOSQL.LoadUsersMissingGroup();
    }

    public virtual void SearchByUsername(string strSearchString)
    {
      m_userCollectionDAOSQL.SearchUserByUsername(strSearchString);
    }

    public virtual void SearchExactMatch(string strSearchString)
    {
      m_userCollectionDAOSQL.SearchExactMatch(strSearchString);
    }

    public virtual void SearchByEmail(string strEmail)
    {
      m_userCollectionDAOSQL.SearchByEmail(strEmail);
    }

    public virtual void Search(string strSearchString)
    {
      m_userCollectionDAOSQL.Search(strSearchString);
    }

    public override bool Equals(object obj)
    {
      bool bEqual = false;
      UserCollection userColl = obj as UserCollection;
      if (userColl != null)
      {
        // The collections are equal only when obj is a UserCollection of the same length whose
        // users match pair by pair in the same order. For example, [a,b] and [b,a] are not equal,
        // and an argument that is not a collection gives false.
        if (this.Count == userColl.Count)
        {
          bEqual = true;
          for (int i = 0; i < this.Count; ++i)
          {
            // Items are cast to User, so an item of another type throws InvalidCastException.
            User me = (User)this[i];
            User him = (User)userColl[i];
            if (!me.Equals(him))
            {
              bEqual = false;
              break;
            }
          }
        }
      }
      return bEqual;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    protected override BOList CreateCopy(DAOList daoList)
    {
      // The constructor first attaches a fresh collection DAO, and the next line replaces it with
      // the list that was passed in.
      UserCollection userCollection = new UserCollection();
      userCollection.SetDaoObject(daoList);
      return userCollection;
    }

    protected override Type GetItemType()
    {
      return typeof(User);
    }
  }
}
