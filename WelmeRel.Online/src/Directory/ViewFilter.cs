/*
 * Decides whether a user belongs to a view: first by the view's status mask, then by its tags. The
 * set of user IDs for the tags is built on first use and cached. It is rebuilt when the tag
 * store's version for the view's application changes. A filter whose view has a positive ID
 * subscribes to store change events, and Dispose removes that handler. NOPViewFilter accepts every
 * user.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Functional.Linq;
using Privitix.Threading;

namespace WelmeRel.Online.Directory
{
    public class NOPViewFilter : ViewFilter
    {
        /// <summary>
        /// default(View) has ID 0, so the base constructor does not subscribe. Neither override
        /// reads TagIDs, whose list is null on a default View.
        /// </summary>
        public NOPViewFilter() : base(default(View))
        {
  
        }

        public override bool IsInView(int userID)
        {
            return true;
        }

        public override bool IsInView(int userID, System.DateTime posTimeStamp, System.DateTime devTimeStamp)
        {
            return true;
        }
    }

	public class ViewFilter : IDisposable
	{
		List<int> _usersInView;

		View _view;
        int _storeVersion = 0;

        object _oLock = new object();

		public ViewFilter(View view)
		{
			_view = view;	

			if (_view.ID > 0)
			{
				UserTagStore.GetInstance().OnUserTagStoreChanged += new UserTagStore.ChangedHandler<UserTag>(m_onUserTagStoreChanged);
			}
		}

		public View View
		{
			get { return _view; }
		}
	
		public virtual bool IsInView(int userID, DateTime posTimeStamp, DateTime devTimeStamp)
		{
			if (!_view.MatchStatusFilter(posTimeStamp, devTimeStamp))
				return false;

			return IsInView(userID);
		}

		public virtual bool IsInView(int userID)
		{
			// A view with no tags accepts every user, and its cached list is never built.
			if (_view.TagIDs.Count == 0)
				return true;

			return _GetUsersInView().BinarySearch(userID) > -1;
		}

		List<int> _GetUsersInView()
		{
            int iStoreVersion = UserTagStore.GetInstance().GetStoreVersion(_view.ApplicationID);
            // The version is checked without the lock and checked again inside it. On the first
            // build, the tags fetched before locking are used. A stale cache only records the new
            // version under the lock, and the list is rebuilt after the lock is released. For
            // example, with version 3 cached and the store at 4, the inner check sets bOutOfDate
            // and stores 4, then a fresh fetch rebuilds the list.
            if (_usersInView == null || _storeVersion != iStoreVersion)
			{
                bool bOutOfDate = false;
                UserTag[] tags = null;
				if (_usersInView == null)
				{
					tags = UserTagStore.GetInstance().Get(_view.ApplicationID, false).Where(a => _view.TagIDs.Contains(a.ID)).ToArray();
				}


				using (var l = TimedLock.Lock(_oLock))
				{
                    iStoreVersion = UserTagStore.GetInstance().GetStoreVersion(_view.ApplicationID);
                    if (_usersInView == null || _storeVersion != iStoreVersion)
                    {
                        if (_usersInView == null)
                        {
                            _usersInView = _InitUsersInView(tags);
                        }
                        else
                        {
                            bOutOfDate = true;
                        }
                        _storeVersion = iStoreVersion;
                    }
				}

                if (bOutOfDate)
                {
                    tags = UserTagStore.GetInstance().Get(_view.ApplicationID, false).Where(a => _view.TagIDs.Contains(a.ID)).ToArray();
                    _usersInView = _InitUsersInView(tags);
                }
            }

			return _usersInView;
		}
	
		List<int> _InitUsersInView(UserTag[] tags)
		{
			// With MatchAllTags the list narrows to users found in every tag; otherwise it widens
			// to users found in any tag. If no tags match, the list is empty and no user is in
			// view.
			List<int>  usersInView = new List<int>();
		
			for (int i = 0; i < tags.Length; ++i)
			{
				if (i == 0)
				{
					usersInView.AddRange(tags[i].UsersIDs);
					continue;
				}

				if (_view.MatchAllTags)
				{
					for(int j = 0; j < usersInView.Count; )
					{
						if (!tags[i].IsInTag(usersInView[j]))
							usersInView.RemoveAt(j);
                        else
                            ++j;
					}
					continue;
				}

				foreach(var userID in tags[i].UsersIDs)
				{
					int index = -1;
					if ((index = usersInView.BinarySearch(userID)) < 0)
					{
						// A negative BinarySearch result is the complement of the insert position.
						// For [2,5], user 3 gives ~1 and is inserted at index 1. User 9 gives ~2,
						// which equals Count, so it is appended.
						if (~index == usersInView.Count)
							usersInView.Add(userID);
						else
							usersInView.Insert(~index, userID);
					}
						
				}
			}

			return usersInView;
		}

		void m_onUserTagStoreChanged(UserTag tag, UserTagStore.ChangeOperation operation)
		{
			// Only removal of a tag this view uses matters here. The view is rebuilt without that
			// tag, so removing its last tag makes IsInView accept everyone. The cached list is not
			// touched here.
			if (operation != UserTagStore.ChangeOperation.Remove)
				return;

			if (!_view.TagIDs.Contains(tag.ID))
				return;

			using(var l = TimedLock.Lock(_oLock))
			{
				List<int> tagIDs = _view.TagIDs.ToList();
				tagIDs.Remove(tag.ID);

				_view = new View(_view.ID, _view.Name, _view.Description, (int)_view.StatusFilter, tagIDs, _view.MatchAllTags, _view.ApplicationID);
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			UserTagStore.GetInstance().OnUserTagStoreChanged -= new UserTagStore.ChangedHandler<UserTag>(m_onUserTagStoreChanged);		
		}

		#endregion
	}
}
