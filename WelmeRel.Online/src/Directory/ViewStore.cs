/*
 * Caches views in memory per application behind a process-wide singleton. Each application's cache
 * is built on first request: it loads every view for that application through ViewReader and wraps
 * each in a ViewFilter keyed by view ID. Later Put and Remove calls keep the cache current.
 * Readers get the current list snapshot, and writers replace that list instead of changing it, so
 * a list already handed out stays unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using Privitix.Functional.Linq;
using Privitix.Threading;


namespace WelmeRel.Online.Directory
{
    public sealed class ViewStore
    {
        private static readonly ViewStore _store = new ViewStore();
        /// <summary>
        /// Maps application ID to its ApplicationViewStore; entries are created here but never
        /// removed.
        /// </summary>
        private readonly Hashtable _viewStores = new Hashtable();
        private ViewStore()
        {
        }

        public static ViewStore GetSingleton()
        {
            return _store;
        }

        public List<int> GetUserViews(GateUserBag user, int iAppID)
        {
            ApplicationViewStore store = _getApplicationStore(iAppID);
            // Keeps the views whose filter accepts the user's ID, track-point UTC time and device
            // activity, and returns just their view IDs in list order.
            return store.All().FindAll(delegate(ViewFilter view) { return view.IsInView(user.Id, user.TrackPoint.UTC, user.DeviceActivity); }).ConvertAll<int>(delegate(ViewFilter view) { return view.View.ID; });
        }

        public ViewFilter GetFilter(int iApplicationID, int iViewID)
        {
            return _getApplicationStore(iApplicationID).Get(iViewID);
        }

        public View Get(int iApplicationID, int iViewID)
        {
            return _getApplicationStore(iApplicationID).Get(iViewID).View;
        }

        public List<View> Get(int iApplicationID)
        {
            return _getApplicationStore(iApplicationID).All().ConvertAll<View>(delegate (ViewFilter _view) { return _view.View; });
        }

        public void Put(View view, bool isNew)
        {
            _Put(view);
        }

        private void _Put(View view)
        {
            _getApplicationStore(view.ApplicationID).Put(view);
        }
        public void Remove(View view)
        {
            _Remove(view);
        }
        private void _Remove(View view)
        {
            _getApplicationStore(view.ApplicationID).Remove(view);
        }

        private ApplicationViewStore _getApplicationStore(int iAppID)
        {
            // Double-checked lookup: the first read is unlocked, and the second, under the lock,
            // stops two threads from each building and loading a store for the same application.
            ApplicationViewStore store = _viewStores[iAppID] as ApplicationViewStore;

            if (store == null)
            {
                using (TimedLock.Lock(_viewStores))
                {
                    store = _viewStores[iAppID] as ApplicationViewStore;
                    if (store == null)
                    {
                        store = new ApplicationViewStore(iAppID);
                        _viewStores[iAppID] = store;
                    }
                }
            }
            return store;
        }

        private class ApplicationViewStore
        {
            private List<ViewFilter> _lstViews;
            /// <summary>
            /// Holds the same ViewFilter objects as _lstViews, indexed by view ID for Get; Get
            /// reads it without taking the lock.
            /// </summary>
            private readonly Hashtable _views = new Hashtable();
            public ApplicationViewStore(int iAppID)
            {
                _lstViews = new ViewReader().GetByApplication(iAppID).ToList().ConvertAll<ViewFilter>(delegate(View view) { return new ViewFilter(view); });
                foreach (ViewFilter view in _lstViews)
                {
                    _views[view.View.ID] = view;
                }
            }

            public ViewFilter Get(int iViewID)
            {
                return _views[iViewID] as ViewFilter;
            }

            public void Put(View view)
            {
                using (var l = TimedLock.Lock(_views, "ViewStore.Put(X)"))
                {
                    // Replacing by ID means that putting an existing view swaps its filter rather
                    // than adding a duplicate.
                    _views[view.ID] = new ViewFilter(view);
                    List<ViewFilter> lst = new List<ViewFilter>();
                    foreach (ViewFilter _view in _views.Values)
                    {
                        lst.Add(_view);
                    }
                    // A fresh list is built from the table and swapped in, so callers of All keep
                    // the list they already hold; its order follows the Hashtable, not insertion
                    // order.
                    _lstViews = lst;
                }
            }

            public void Remove(View view)
            {
                using (var l = TimedLock.Lock(_views, "ViewStore.Remove(S)"))
                {
                    _views.Remove(view.ID);
                    List<ViewFilter> lst = new List<ViewFilter>();
                    foreach (ViewFilter _view in _views.Values)
                    {
                        lst.Add(_view);
                    }
                    _lstViews = lst;
                }
            }
            public List<ViewFilter> All()
            {
                return _lstViews;
            }
        }
    }
}
