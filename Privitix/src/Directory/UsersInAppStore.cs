/*
 * Keeps a process-wide cache of the user IDs in each application, built lazily as a singleton and
 * held as a sorted array per application. Add, Remove and Clear apply each change locally and then
 * hand it to UsersInAppStoreMirrorer. The mirrorer's handler calls only the internal do* methods,
 * so a change that arrives from a mirror is not propagated again. Clear drops the singleton, so
 * the next GetSingleton call reloads everything.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Privitix.Functional.Linq;
using Privitix.Threading;

namespace Privitix.Directory
{
  public sealed class UsersInAppStore
  {   

    private readonly static object _lockObject = new object();

    public static UsersInAppStore GetSingleton()
    {
      // This is double-checked locking. The unlocked read keeps the common path free of locks, and
      // the second check inside the lock stops two threads from both building the store.
      var store = _store;
      if (store == null)
      {
        using (TimedLock.Lock(_lockObject,"ApplicationUsersStore.GetSingleton()"))
        {
          if (_store == null)
          {
            _store = new UsersInAppStore();
          }
          store = _store;
        }
      }
      return store;
    }

    private static UsersInAppStore _store;
    private UsersInAppStore()
    {
      m_init();
    }

    public bool IsInApp(int iAppID, int iUserID)
    {      
      // Get yields the application's IDs in sorted order, which binary search needs. An unknown
      // application gives an empty list, so the answer is false.
      return (System.Array.BinarySearch(Get(iAppID).ToArray(), iUserID) > -1);
    }


    public List<int> Get(int iAppID)
    {
      var users = _data[iAppID] as UsersInApplication;
      return users != null ? users.Get() : new List<int>();
    }



    public void Add(int iAppID, int iUserID)
    {
      doAdd(iAppID, iUserID);
      new UsersInAppStoreMirrorer().TriggerAdd(iAppID, iUserID);
    }

    public void Remove(int iAppID, int iUserID)
    {
      doRemove(iAppID, iUserID);
      new UsersInAppStoreMirrorer().TriggerRemove(iAppID, iUserID);
    }

    public static void Clear()
    {
      doClear();
      new UsersInAppStoreMirrorer().TriggerClear();
    }

    private void m_init()
    {
      ApplicationReader reader = new ApplicationReader();
      foreach (ApplicationBag app in reader.GetAll(0, -1))
      {
        _data[app.ID] = new UsersInApplication(app.ID);
      } 
    }
    internal void doAdd(int iAppID, int iUserID)
    {
      var users = _data[iAppID] as UsersInApplication;
      if (users != null)
      {
        users.Add(iUserID);
      }
      else
      {
        // A missing entry is created under the store lock and checked again inside it, so two
        // concurrent adds for a new application cannot both install a list.
        using (TimedLock.Lock(_lockObject))
        {
          users = _data[iAppID] as UsersInApplication;
          if (users == null)
          {
            users = new UsersInApplication(iAppID);
            users.Add(iUserID);
            _data[iAppID] = users;
          }
        }
      }
    }

    internal void doRemove(int iAppID, int iUserID)
    {
      var users = _data[iAppID] as UsersInApplication;
      if (users != null)
      {
        users.Remove(iUserID);
      }     
    }

    internal static void doClear()
    {
      _store = null;
    }

    private class UsersInApplication
    {

      private readonly int _iAppID;

      public UsersInApplication(int iAppID)
      {
        _iAppID = iAppID;
        m_init();
      }

      public List<int> Get()
      {
        using (TimedReaderWriterLock.ReaderLock(_lock))
        {
          return _users.ToList();
        }
      }

      public void Add(int iUserID)
      {
        int pos;
        using (TimedReaderWriterLock.ReaderLock(_lock))
        {
          // A cheap check under the read lock comes first, and the write lock is taken only when
          // the ID is missing. The search is repeated under the write lock because another thread
          // may have added the ID in between. For example, adding 5 to [3,7,9] resizes the array
          // to [3,7,9,5] and then sorts it to [3,5,7,9].
          pos = System.Array.BinarySearch(_users, iUserID);
        }
        if(pos < 0)
        {
          using (TimedReaderWriterLock.WriterLock(_lock))
          {
            pos = System.Array.BinarySearch(_users, iUserID);
            if (pos < 0)
            {
              System.Array.Resize(ref _users, _users.Length + 1);
              _users[_users.Length - 1] = iUserID;
              System.Array.Sort(_users);
            }
          }
        }
      }

      public void Remove(int iUserID)
      {
        int pos;
        using (TimedReaderWriterLock.ReaderLock(_lock))
        {
          pos = System.Array.BinarySearch(_users, iUserID);
        }
        if (pos > -1)
        {
          using (TimedReaderWriterLock.WriterLock(_lock))
          {
            pos = System.Array.BinarySearch(_users, iUserID);
            if (pos > -1)
            {

              // A new array without the item replaces the old one, and it stays sorted for later
              // searches.
              var list = new List<int>(_users);
              list.RemoveAt(pos);
              _users = list.ToArray();
            }
          }
        }
      }
      private readonly ReaderWriterLock _lock = new ReaderWriterLock();
      private void m_init()
      {
        var userReader = new UserTagReader();
        // The IDs come from the application's all-users tag and are sorted here, because every
        // BinarySearch in this class relies on that order.
        var userIDs = userReader.GetUserIDForAllTag(_iAppID).ToList();
        userIDs.Sort();
        _users = userIDs.ToArray();
      }

      private int[] _users;
    }

    
    private readonly Hashtable _data = new Hashtable();
  }
}
