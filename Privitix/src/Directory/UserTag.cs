/*
 * Represents a tag that keeps a sorted copy of user IDs, so membership checks can use binary
 * search. A tag of kind All instead reports the users that the shared UsersInAppStore lists for
 * its application.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Privitix.Serialization;
using Privitix.ObjectEvent;

namespace Privitix.Directory
{
	/// <summary>
  /// Represents a tag which tags users 
  /// </summary>
  [Serialize]
  public class UserTag : Tag, IBORepresentation, IPublisher
  {
    public UserTag(int iID, string strName, string strDescription, int iApplicationID, UserTagKind kind, IEnumerable<int> listUsers)
      : base(iID, strName, strDescription, iApplicationID)
    {
      m_kind = kind;
      // The input is copied, so later changes by the caller do not reach the tag, and a null input
      // gives an empty tag. Sorting is required because IsInTag and RemoveUser rely on
      // BinarySearch.
      m_listUsers = listUsers == null ? new List<int>() : new List<int>(listUsers);
      m_listUsers.Sort();
    } 

    public override Type RepresentingBOType
    {
      get { return typeof(UserTagWriter); }
    }

    public bool IsInTag(int iUserID)
    {
      return m_listUsers.BinarySearch(iUserID) > -1;
    }

    [Serialize("userIds")]
    public ReadOnlyCollection<int> UsersIDs
    {
      get { return Kind == UserTagKind.All ? UsersInAppStore.GetSingleton().Get(ApplicationID).AsReadOnly() : m_listUsers.AsReadOnly(); }
    }

    public UserTagKind Kind
    {
      get { return m_kind; }
    }

    public void RemoveUser(int iUserID)
    {
      if (Kind != UserTagKind.All)
      {
        var list = new List<int>(this.UsersIDs);
        int pos = list.BinarySearch(iUserID);
        if (pos > -1)
        {
          // The user is removed from a copy, which is then swapped in, so collections returned
          // earlier by UsersIDs keep their old contents. For example, [2,4,8] minus 4 gives [2,8],
          // while removing 5 leaves the list unchanged.
          list.RemoveAt(pos);
          m_listUsers = list;
        }
      }
    }

    private List<int> m_listUsers;
    private UserTagKind m_kind;
  }
}
