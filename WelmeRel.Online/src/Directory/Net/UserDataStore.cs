/*
 * Keeps two per-user caches, static profile data and dynamic tracking/message data, and joins them
 * into UserDataBag results for lookups by ID, username, application and free-text query. Each
 * nested store is a lazily built singleton, created on first use under a timed lock and usable
 * only when GateApplication.IsService is true. The static store holds two hashtables (by ID and by
 * username). The dynamic store holds an array indexed directly by user ID, which it grows by
 * replacing the array. The dynamic store can be built ahead of time on the thread pool, deferred
 * while DAO blocks are enabled, and announces its first construction through OnStoreReady
 * handlers. Static updates also publish a push notification after the cache is written.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Threading;
using Privitix.Directory.DAO;
using System.Threading;
using Privitix.Collections;
using WelmeRel.Online.Directory.ViewBags;
using Privitix.Functional.Linq;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Message;
using WelmeRel.Online.DriverID;
using WelmeRel.Online.Net.Http.Push;
using WelmeRel.Online.Scripting.Evaluator;
using Privitix.DAO;
using Privitix.Profiling;

namespace WelmeRel.Online.Directory.Net
{
    /// <summary>
    /// The facade reaches both nested stores only through the private accessors below, which
    /// re-fetch the singleton on every call, so after CleanStore the next call rebuilds the cleared
    /// store from the database.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public sealed class UserDataStore
    {
        /// <summary>
        /// Created at type initialization, but the empty constructor loads nothing; the nested
        /// stores are first built when an accessor is used.
        /// </summary>
        private static UserDataStore m_store = new UserDataStore();
        private UserDataStore()
        {            
        }

        /// <summary>
        /// Returns the same instance on every call.
        /// </summary>
        public static UserDataStore GetInstance()
        {
            return m_store;
        }

        /// <summary>
        /// The static store decides whether the user exists. The dynamic part may still be null
        /// when the user's array slot is empty or the ID lies beyond the array. Touching either
        /// accessor can trigger a full synchronous load of that store.
        /// </summary>
        public UserDataBag GetByID(int iID)
        {
            GateUserStaticBag staticData;
            if (UserStaticDataStoreSingleton.TryGetByID(iID, out staticData))
                return new UserDataBag(staticData, UserDynamicDataStoreSingleton.GetByID(iID));
            else
                return null;
        }

        /// <summary>
        /// Lazy iterator over the application's users. A null or empty query yields every user with
        /// no matches. Otherwise it yields only users for whom at least one field contains the
        /// query as a case-insensitive substring, each paired with the fields that matched.
        /// </summary>
        public IEnumerable<QueryUserResultBag> QueryUsers(int iAppID, string strQuery)
        {
            // This one dictionary instance is passed to every result produced for an empty query.
            Dictionary<string, string> dctMatches = new Dictionary<string, string>();
            bool bEmptyQuery = string.IsNullOrEmpty(strQuery);
            foreach (UserDataBag user in GetByApplication(iAppID))
            {
                if (bEmptyQuery)
                {
                    yield return new QueryUserResultBag(user, dctMatches);
                    continue;
                }

                Dictionary<string, string> matches = null;
                // m_queryUser builds a fresh dictionary for each user, so results for a non-empty
                // query do not share match dictionaries.
                if(m_queryUser(user, strQuery, out matches))
                    yield return new QueryUserResultBag(user, matches);
                matches = null;
            }
            yield break;
        }

        /// <summary>
        /// Find matching UserDataBag. 
        /// Current search criterias: strField == "driver_id" and strMatch must match 
        /// </summary>
        public UserDataBag FindMatch(int iAppID, string strField, string strMatch)
        {
            // Scans in the order UsersInAppStore lists the application's IDs and returns the first
            // hit, so a DriverID shared by several users resolves to the earliest of them.
            foreach (UserDataBag user in GetByApplication(iAppID))
            {
                bool bMatch = false;
                // Only "driver_id" is recognised; any other field name leaves bMatch false for
                // every user, and the method returns null after the full scan.
                switch (strField)
                {
                    case "driver_id":
                        // Case-insensitive comparison in the current culture; because
                        // string.Compare treats two nulls as equal, a null strMatch matches a user
                        // whose DriverID is null.
                        bMatch = string.Compare(user.DriverID, strMatch, true) == 0;
                        break;
                }
                if (bMatch)
                    return user;
            }
            return null;
        }

        /// <summary>
        /// Resolves each ID from the application's membership list through GetByID and silently
        /// skips IDs with no static entry; nothing is fetched until the caller enumerates.
        /// </summary>
        public IEnumerable<UserDataBag> GetByApplication(int iAppID)
        {
            foreach (int iUserIdInApp in UsersInAppStore.GetSingleton().Get(iAppID))
            {
                UserDataBag userData = this.GetByID(iUserIdInApp);
                if (userData != null)
                    yield return userData;
            }
        }

        /// <summary>
        /// An unknown name comes back from the static store as GateUserStaticBag.Empty. The result
        /// is treated as missing when it equals default(GateUserStaticBag). The username lookup is
        /// a hashtable key match and so is case-sensitive, unlike FindMatch.
        /// </summary>
        public UserDataBag GetByUsername(string strUsername)
        {
            GateUserStaticBag staticData = UserStaticDataStoreSingleton.GetByUsername(strUsername);
            if (staticData.Equals(default(GateUserStaticBag)))
                return null;
            else return new UserDataBag(staticData, UserDynamicDataStoreSingleton.GetByID(staticData.ID));
        }

        /// <summary>
        /// Keeps the input order and drops names that resolve to nothing. A name listed twice
        /// yields two entries for the same user.
        /// </summary>
        public List<UserDataBag> GetByUsernames(List<string> lstUsernames)
        {
            List<UserDataBag> lstRes = new List<UserDataBag>();
            foreach(string strUsername in lstUsernames)
            {
                UserDataBag userData = GetByUsername(strUsername);
                if (userData != null)
                {
                    lstRes.Add(userData);
                }
            }
            return lstRes;
        }

        public void UpdateStaticData(GateUserStaticBag user)
        {
            // Writes the entry under the static store's lock, then publishes the user ID to push
            // subscribers.
            UserStaticDataStoreSingleton.UpdateGateUser(user);
        }

        public UserDynamicDataPushBag UpdateDynamicData(UserDynamicDataPushBag bag)
        {
            // Grows the dynamic array if the ID is beyond it, merges the bag into the existing
            // slot, and returns the bag as left by Merge, which receives it by ref.
            return UserDynamicDataStoreSingleton.UpdateStore(bag);
        }

        /// <summary>
        /// Trigger explicit pruning of cached messages for a specific field
        /// This is called explicitly from UWS when user has restored custom field owner permissions
        /// </summary>
        internal void PruneMessageField(int iUserID, int iField)
        {
            // Does nothing when the user's slot is empty.
            UserDynamicDataStoreSingleton.PruneMessageField(iUserID, iField);
        }

        internal void Init()
        {
            // Only forces the static store to load; it throws NotSupportedException outside the
            // service.
            UserStaticDataStore.GetSingleton();
        }

        internal bool IsDynamicStoreInitialized
        {
            get
            {
                // Set once the dynamic store has been constructed inside GetSingleton's lock.
                return UserDynamicDataStore.IsInitiated;
            }
        }

        internal void AsyncInitDynamicStore()
        {
            // Only queues the build on the thread pool and returns at once; completion is
            // signalled through OnDynamicStoreReady.
            UserDynamicDataStore.AsyncInitStore();
        }

        internal void ClearUserData(int iUserID)
        {
            // Empties the user's dynamic slot and removes both static entries (ID and username).
            // Either store is loaded first if it has not been built yet.
            UserDynamicDataStoreSingleton.ClearUserData(iUserID);
            UserStaticDataStoreSingleton.ClearUserData(iUserID);
        }

        internal void CleanStore()
        {
            // Drops the singleton references only; the next accessor call constructs a new store
            // and reloads all of its data.
            UserDynamicDataStore.CleanSingleton();
            UserStaticDataStore.ClearSingleton();
        }

        #region Acessors

        /// <summary>
        /// Fetched afresh on each use so callers never hold a reference to a cleared store.
        /// </summary>
        private static UserStaticDataStore UserStaticDataStoreSingleton
        {
            get
            {
                return UserStaticDataStore.GetSingleton();
            }
        }

        private static UserDynamicDataStore UserDynamicDataStoreSingleton
        {
            get
            {
                return UserDynamicDataStore.GetSingleton();
            }
        }
        #endregion

        /// <summary>
        /// Forwards to the nested store's static event. Handlers run only when GetSingleton
        /// actually constructs a new store, so a handler added after construction is not called for
        /// that earlier build.
        /// </summary>
        internal event OnStoreReady OnDynamicStoreReady
        {
            add
            {
                UserDynamicDataStore.OnStoreReady += value;
            }
            remove
            {
                UserDynamicDataStore.OnStoreReady -= value;
            }
        }

        /// <summary>
        /// Checks a fixed set of profile fields, then every device and every custom field, under
        /// fixed result keys. A later hit overwrites an earlier one with the same key. For example,
        /// if two devices' MSISDNs both contain "55", only the last device's number remains under
        /// "device_phone_number". A custom field whose key equals a built-in key replaces that
        /// entry.
        /// </summary>
        private bool m_queryUser(UserDataBag user, string strQuery, out Dictionary<string, string> dctMatches)
        {
            dctMatches = new Dictionary<string, string>();
            if (m_match(user.Username, strQuery))
                dctMatches["username"] = user.Username;
            if (m_match(user.Name, strQuery))
                dctMatches["name"] = user.Name;
            if (m_match(user.Email, strQuery))
                dctMatches["email"] = user.Email;
            if (m_match(user.PhoneNumber, strQuery))
                dctMatches["phone_number"] = user.PhoneNumber;
            if (m_match(user.Description, strQuery))
                dctMatches["description"] = user.Description;
            if (m_match(user.DriverID, strQuery))
                dctMatches["driver_id"] = user.DriverID;
            foreach (DeviceBag dev in user.Devices)
            {
                if (m_match(dev.Name, strQuery))
                    dctMatches["device_name"] = dev.Name;
                if (m_match(dev.IMEI, strQuery))
                    dctMatches["device_imei"] = dev.IMEI;
                if (m_match(dev.MSISDN.ToString(), strQuery))
                    dctMatches["device_phone_number"] = dev.MSISDN.ToString();
            }

            //Custom fields owned by user
            foreach (KeyValuePair<string, string> kvp in user.CustomFieldsValue)
            {
                // Custom field keys are used as result keys as they stand.
                if (m_match(kvp.Value, strQuery))
                    dctMatches[kvp.Key] = kvp.Value;
            }
            // A user counts as matched when any field produced an entry.
            return dctMatches.Count > 0;
        }

        private bool m_match(string strField, string strQuery)
        {
            // A null or empty field never matches. An empty query would match any non-empty field
            // (IndexOf returns 0), which is why QueryUsers handles empty queries before calling
            // this.
            return !string.IsNullOrEmpty(strField) &&
                strField.IndexOf(strQuery, StringComparison.InvariantCultureIgnoreCase) > -1;
        }

        /// <summary>
        /// Dynamic per-user state lives in an array whose index is the user ID. Readers take the
        /// current array reference without locking. Growth happens under _lockObject by copying
        /// into a larger array and swapping the reference. Slot writes replace or merge whole bags.
        /// </summary>
        private class UserDynamicDataStore : IPushStore<UserDynamicDataPushBag>
        {
            #region Members
            /// <summary>
            /// Guards singleton creation and array growth only; it does not guard slot reads or
            /// writes.
            /// </summary>
            private static readonly object _lockObject = new object();
            private static UserDynamicDataStore _store;
            /// <summary>
            /// Indexed by user ID, so its length must exceed the highest ID stored; empty slots are
            /// null.
            /// </summary>
            private static UserDynamicDataPushBag[] _data;

            private static readonly NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();

            /// <summary>
            /// Set to true when GetSingleton finishes construction.
            /// </summary>
            private static bool _bIsInitiated = false;

            public static event OnStoreReady OnStoreReady;
            #endregion

            /// <summary>
            /// Loads all data as the system user inside a profiling scope. If m_init throws, the
            /// exception propagates out of GetSingleton, _store stays null, and the next access
            /// tries again.
            /// </summary>
            private UserDynamicDataStore()
            {
                try
                {
                    ProfilerManager.Profile("Push", "UserDynamicStore.Init");
                    using (AuthenticationManager.SwitchUser(new SystemUser()))
                        m_init();
                }
                finally
                {
                    // Ends the profile in finally so a failed load still closes the "Push" scope.
                    ProfilerManager.EndProfile("Push");
                }
            }

            internal static void AsyncInitStore()
            {
                // The build runs on a pool thread so the caller is not blocked by the database
                // load.
                System.Threading.ThreadPool.QueueUserWorkItem(m_AsyncInit);
            }

            /// <summary>
            /// While DAO blocks are enabled, this only subscribes to OnBlockDisabled and ends; the
            /// callback later re-queues this method, which then builds the store inside an
            /// AutoRoundTrip scope.
            /// </summary>
            private static void m_AsyncInit(object state)
            {
                try
                {
                    // Register event if DAO blocks are enabled
                    if (DAOFactory.BlockEnabled)
                    {
                        // Subscribed before the second BlockEnabled check, so a disable occurring
                        // between the two checks is caught either by that check or by the
                        // callback.
                        DAOFactory.OnBlockDisabled += _OnBlockDisabled;
                    }
                    //only run if block is disabled as we do not want to wait on another thread
                    //and then get a roundtrip while having acquired a ltrlock
                    if (!DAOFactory.BlockEnabled)
                    {
                        // Removes the subscription taken earlier in this run so the callback does
                        // not queue a second build.
                        DAOFactory.OnBlockDisabled -= _OnBlockDisabled;
                        using (new AutoRoundTrip())
                        {
                            // Per default the store is loaded on first call of UpdateStore in UserDataStore
                            // it would be beneficial to initialize this earlier to avoid excessive block while initializing on first call.
                            // However push events are required to be succesfull if store has not been initialized
                            GetSingleton();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged rather than rethrown because an unhandled exception on a
                    // thread-pool thread terminates the process.
                    _nlog.ErrorException("Failed Async start of UserDynamicDataStore", ex);
                }
            }

            /// <summary>
            /// Unsubscribes itself so one block-disable event causes exactly one re-queued attempt.
            /// </summary>
            private static void _OnBlockDisabled()
            {
                DAOFactory.OnBlockDisabled -= _OnBlockDisabled;
                System.Threading.ThreadPool.QueueUserWorkItem(m_AsyncInit);
            }

            public static bool IsInitiated
            {
                get
                {
                    return _bIsInitiated;
                }
            }

            /// <summary>
            /// Uses double-checked locking. The unlocked read of _store is the fast path, and only
            /// the thread that finds _store still null inside the lock constructs it and reports
            /// bInitialized.
            /// </summary>
            public static UserDynamicDataStore GetSingleton()
            {
                // Refuses any use outside the service process.
                if (!GateApplication.IsService)
                {
                    throw new NotSupportedException("UserDynamicDataStore can only be used within the NMEA service");
                }
                UserDynamicDataStore store = _store;
                if(store == null)
                {
                    bool bInitialized = false;

                    // Ensures a database connection before taking the lock, since construction
                    // reads from the database.
                    DAOFactory.EnsureConnection();
                    OnStoreReady stateChangedHandler;
                    using (TimedLock.Lock(_lockObject, "UserDynamicDataStore.GetSingleton"))
                    {
                        if (_store == null)
                        {
                            _store = new UserDynamicDataStore();
                            bInitialized = true;
                        }
                        store = _store;
                        // Set on every locked pass, including when another thread built the store
                        // first.
                        _bIsInitiated = true;
                    }
                    // The event delegate is copied once and then invoked outside the lock. Each
                    // handler runs in its own try, so one failing handler is logged and does not
                    // stop the rest.
                    stateChangedHandler = OnStoreReady;
                    if (bInitialized && stateChangedHandler != null)
                    {
                        foreach (OnStoreReady handler in stateChangedHandler.GetInvocationList())
                        {
                            try
                            {
                                handler();
                            }
                            catch (Exception ex)
                            {
                                _nlog.ErrorException(ex.GetType().ToString(), ex);
                            }
                        }
                    }
                }
                return store;
            }

            public static void CleanSingleton()
            {
                // Only clears the reference; _data and _bIsInitiated keep their values until the
                // next construction replaces _data.
                _store = null;
            }

            #region Init
            /// <summary>
            /// Builds the whole array in a local variable and publishes it only at the end, so
            /// readers never see a half-filled store. The steps are: load driver/vehicle links,
            /// load every application's users with access, request cached message fields for the
            /// relevant users, attach the messages, then publish.
            /// </summary>
            private void m_init()
            {
                // Starting capacity; it grows as larger user IDs are met.
                int iMaxSize = 1000;
                UserDynamicDataPushBag[] globalUpdate = new UserDynamicDataPushBag[iMaxSize];

                ApplicationReader applicationReader = new ApplicationReader();
                GateUserReader gateUserReader = new GateUserReader();

                List<int> lastRelevantUserIds = new List<int>();

                Dictionary<int, int> vehicleDriverMapping = new Dictionary<int, int>();
                Dictionary<int, int> driverVehicleMapping = new Dictionary<int, int>();

                // Each record links a parent (vehicle) to a child (driver), kept in both
                // directions. When several records share a key, the last one read wins.
                foreach (DriverIDStatusBag record in new DriverIDStatusReader().GetAll().ToList())
                {
                    vehicleDriverMapping[record.ParentUserID] = record.ChildUserID;
                    driverVehicleMapping[record.ChildUserID] = record.ParentUserID;
                }

                // A user belonging to several applications is read once per application but stored
                // only the first time, due to the null check below.
                foreach (ApplicationBag app in applicationReader.GetAll(0, -1).ToList())
                {
                    //Yes, we only get users with access (root userdata and application users)
                    foreach (GateUserBag userBag in gateUserReader.GetGateUserByApplication(app.ID, true /*get access*/).ToList())
                    {
                        // Growth example: with length 1000, user ID 1500 gives Max(3000, 2000) =
                        // 3000; user ID 1000 gives Max(2000, 2000) = 2000. The new length is
                        // always larger than the ID.
                        if (globalUpdate.Length <= userBag.Id)
                        {
                            iMaxSize = Math.Max(userBag.Id * 2, iMaxSize * 2);
                            UserDynamicDataPushBag[] globalUpdateNew = new UserDynamicDataPushBag[iMaxSize];
                            Array.Copy(globalUpdate, globalUpdateNew, globalUpdate.Length);
                            globalUpdate = globalUpdateNew;
                        }
                        try
                        {
                            if (globalUpdate[userBag.Id] == null)
                            {
                                UserDynamicDataPushBag dynData = new UserDynamicDataPushBag(userBag.Id)
                                {
                                    TrackPoint = userBag.TrackPoint,
                                    CalculatedSpeed = userBag.CalculatedSpeed,
                                    DeviceActivity = userBag.DeviceActivity
                                };
                                // A driver linked to a vehicle gets no message query of its own;
                                // it receives a copy of its vehicle's messages later.
                                if (!driverVehicleMapping.ContainsKey(userBag.Id))
                                {//Do not save message cache for drivers without vehicle
                                    lastRelevantUserIds.Add(userBag.Id);
                                }
                                // Later attributes with the same name overwrite earlier ones.
                                foreach (Privitix.Directory.AttributeBase attr in userBag.Attributes)
                                {
                                    dynData.Attributes[attr.Name] = attr;
                                }
                                // An exception for one user is logged and the loop continues,
                                // leaving that user's slot null.
                                globalUpdate[userBag.Id] = dynData;
                            }
                        }
                        catch (Exception ex)
                        {
                            //Log error and continue
                            _nlog.ErrorException(      
                                string.Format("Failed to initialize UserDynamicDataStore with userID {0}, username: {1}", userBag.Id, userBag.Username)
                                , ex);
                        }
                    }
                }
                // Only links where both vehicle and driver were loaded into the array go forward,
                // keyed vehicle to driver.
                Dictionary<int, int> requestMessageFieldsForUsers = new Dictionary<int, int>();
                foreach (KeyValuePair<int, int> kvp in vehicleDriverMapping)
                {
                    int iVehicleID = kvp.Key, iDriverID = kvp.Value;
                    if (globalUpdate.Length > iVehicleID && iVehicleID >= 0 && globalUpdate[iVehicleID] != null &&
                        globalUpdate.Length > iDriverID && iDriverID >= 0 && globalUpdate[iDriverID] != null)
                    {   
                        requestMessageFieldsForUsers.Add(iVehicleID, iDriverID);
                    }
                }
                Dictionary<int, List<UserDynamicDataPushBag.MessageRecord>> lstMessages;
                // Receives the mapping dictionary itself, which m_appendChunk empties as it
                // handles the vehicles.
                lstMessages = this.m_getMessageFields(lastRelevantUserIds, requestMessageFieldsForUsers);
                foreach (KeyValuePair<int, List<UserDynamicDataPushBag.MessageRecord>> kvp in lstMessages)
                {
                    // Guards against message keys beyond the array; users whose slot is null get
                    // no messages.
                    UserDynamicDataPushBag messageHolder = (globalUpdate.Length > kvp.Key) ? globalUpdate[kvp.Key] : null;
                    if (messageHolder != null)
                    {
                        globalUpdate[kvp.Key].AddGateMessageRecords(kvp.Value);
                    }
                }

                // The published array is twice the loaded length, leaving room for new IDs. For
                // example, a loaded length of 2000 becomes 4000 before UpdateStore needs to grow
                // it.
                UserDynamicDataPushBag[] data = new UserDynamicDataPushBag[globalUpdate.Length * 2];
                Array.Copy(globalUpdate, data, globalUpdate.Length);
                _data = data;
            }

            /// <summary>
            /// Get all user dyndata bags in an application
            /// </summary>
            public List<UserDynamicDataPushBag> GetByApplication(int iAppID)
            {
                List<UserDynamicDataPushBag> lstRes = new List<UserDynamicDataPushBag>();
                // Reads the array once so the whole loop sees a single snapshot even if growth
                // swaps _data. Every ID listed for the application must be below the snapshot's
                // length, because it is indexed without a bounds check.
                UserDynamicDataPushBag[] data = _data;
                List<int> lstUserIDs = UsersInAppStore.GetSingleton().Get(iAppID);
                foreach (int iUserID in lstUserIDs)
                {
                    UserDynamicDataPushBag user = data[iUserID];
                    if (user != null)
                        lstRes.Add(user);
                }
                    
                return lstRes;
            }

            public List<UserDynamicDataPushBag> GetByIDs(IEnumerable<int> lstUserIDs)
            {
                List<UserDynamicDataPushBag> lstRes = new List<UserDynamicDataPushBag>();
                foreach (int iUserID in lstUserIDs)
                {
                    // Re-reads _data on each step, so IDs must be below the current length.
                    UserDynamicDataPushBag gateUser = _data[iUserID];
                    if (gateUser != null)
                    {
                        lstRes.Add(gateUser);
                    }
                }

                return lstRes;
            }

            public UserDynamicDataPushBag GetByID(int iUserID)
            {
                // IDs at or beyond the array length return null instead of throwing.
                return (_data.Length > iUserID) ? _data[iUserID] : null;
            }

            public UserDynamicDataPushBag UpdateStore(UserDynamicDataPushBag bag)
            {
                // Grows the array first so writes for new user IDs have a slot.
                m_ensureStoreSize((int)bag.ID);
                UserDynamicDataPushBag bagOld = _data[bag.ID];
                // Merge receives both the old slot value (possibly null) and the incoming bag by
                // ref; the merged result replaces the slot.
                _data[bag.ID] = UserDynamicDataPushBag.Merge(bagOld, ref bag);
                return bag;
            }

            public void PruneMessageField(int iUserID, int iFieldID)
            {
                m_ensureStoreSize(iUserID);
                UserDynamicDataPushBag bagOld = _data[iUserID];
                // An empty slot is left as it is.
                if (bagOld != null)
                {
                    _data[iUserID] = UserDynamicDataPushBag.PruneMessageField(bagOld, iFieldID);
                }
            }

            public void ClearUserData(int iUserID)
            {
                m_ensureStoreSize(iUserID);
                // Growing first lets a clear for an ID beyond the array succeed; the slot ends up
                // null either way.
                _data[iUserID] = null;
            }

            private static void m_ensureStoreSize(int iSize)
            {
                // Fast unlocked check; the lock is taken only when the array must grow.
                if (_data.Length <= iSize)
                {
                    using (TimedLock.Lock(_lockObject, "UserDynamicDataStore.m_ensureStoreSize"))
                    {
                        // Check again within the lock
                        if (_data.Length <= iSize)
                        {
                            // The new length is twice the requested index. For example, length
                            // 4000 and ID 5000 give 10000, so nearby higher IDs do not force
                            // another copy at once.
                            UserDynamicDataPushBag[] newData = new UserDynamicDataPushBag[iSize * 2];
                            Array.Copy(_data, newData, _data.Length);
                            _data = newData;
                        }
                    }
                }
            }

            /// <summary>
            /// Grabs latest messages and append prev. messages if not enough messages
            /// For users which has driver_id; it maps the messages to that driver
            /// </summary>
            private Dictionary<int, List<UserDynamicDataPushBag.MessageRecord>> 
                m_getMessageFields(List<int> lstUserIDs, IDictionary<int, int> vehicleDriverMapping)
            {
                // Maps each user ID to its flattened message records. Drivers are filled from
                // their vehicle's list rather than queried directly.
                Dictionary<int, List<UserDynamicDataPushBag.MessageRecord>> gateMsgPerUser;
                gateMsgPerUser = new Dictionary<int, List<UserDynamicDataPushBag.MessageRecord>>();
                // Queries go out in chunks of 200 IDs; 450 users give chunks of 200, 200 and 50.
                for (int i = 0; i < lstUserIDs.Count; i += 200)
                {
                    int[] chunk = lstUserIDs.GetRange(i, Math.Min(200, (lstUserIDs.Count - i))).ToArray();

                    this.m_appendChunk(chunk, gateMsgPerUser, vehicleDriverMapping);
                }
                #region Grab remaining userdata, vehicles without driver mapping
                // What remains in the mapping are vehicles that were not among the chunked users,
                // since each processed vehicle is removed from the mapping. They are loaded in one
                // further query without chunking.
                if (vehicleDriverMapping.Count > 0)
                {
                    //local dict for messages, we need it to be able to use the
                    //correct order in Extend
                    Dictionary<int, List<UserDynamicDataPushBag.MessageRecord>> localMessages =
                        new Dictionary<int, List<UserDynamicDataPushBag.MessageRecord>>();
                    // Only vehicle IDs go into this query; the drivers come from the mapping.
                    List<int> chunk = new List<int>();
                    foreach (KeyValuePair<int, int> kvp in vehicleDriverMapping)
                    {
                        chunk.Add(kvp.Key);
                    }
                    //Add empty dict for iDriverID is 0
                    this.m_appendChunk(chunk.ToArray(), localMessages, new Dictionary<int, int>());
                    //extend gateMsgPerUser with local messages (userdata/vehicle without driver mapping)
                    foreach (KeyValuePair<int, List<UserDynamicDataPushBag.MessageRecord>> kvp in localMessages)
                    {
                        // Only the driver's entry is written from these results; the vehicle's own
                        // list is not added to gateMsgPerUser.
                        gateMsgPerUser[vehicleDriverMapping[kvp.Key]] = kvp.Value;
                    }
            }       
                #endregion
                return gateMsgPerUser;
            }

            /// <summary>
            /// Fetches data for specified chunk of users, for drivers with vehicle (vehicleDriverMapping) we add entry for driver
            /// </summary>
            private void m_appendChunk(int[] arrUsersIDs, IDictionary<int, List<UserDynamicDataPushBag.MessageRecord>> gateMsgPerUser, 
                IDictionary<int, int> vehicleDriverMapping)
            {
                // For each user, the records are built in this order: latest unique messages,
                // speed ensured, field scripts evaluated, records flattened with their timestamps,
                // then the latest accumulator values appended.
                GateMessageReader msgReader = new GateMessageReader();
                Dictionary<int, List<GateMessage>> msgs = msgReader.LoadSimplifiedLatestUniqueRecordsByUserRange(arrUsersIDs, true);
                // Accumulator values are fetched for the whole chunk in one call.
                Dictionary<int, List<KeyValuePair<GateMessageRecord, DateTime>>> dctAccData = this.m_getAccumulatorData(arrUsersIDs);
                foreach (int iUserID in arrUsersIDs)
                {
                    List<UserDynamicDataPushBag.MessageRecord> lstCMsgRecs = new List<UserDynamicDataPushBag.MessageRecord>();
                    List<GateMessage> regularMsgFields;
                    if (!msgs.TryGetValue(iUserID, out regularMsgFields))
                    {
                        regularMsgFields = new List<GateMessage>();
                    }

                    // Guarantees a Speed record when one can be produced, either inside an
                    // existing message or as an added speed-only message.
                    List<GateMessage> regularFieldsAndLastSpeed = m_ensureSpeed(iUserID, regularMsgFields);

                    // Field scripts run on the messages after the speed step, so they see the
                    // adjusted Speed record.
                    FieldScriptHelper.EvaluateFieldScripts(iUserID, null, regularFieldsAndLastSpeed);

                    foreach (GateMessage msg in regularFieldsAndLastSpeed)
                    {
                        // Records from a message without a track point get DateTime.MinValue as
                        // their time.
                        DateTime msgTime = msg.TrackPoint != null ? msg.TrackPoint.UTC : DateTime.MinValue;
                        foreach (GateMessageRecord rec in msg.Records)
                        {
                            lstCMsgRecs.Add(new UserDynamicDataPushBag.MessageRecord(rec, msgTime));
                        }
                    }

                    List<KeyValuePair<GateMessageRecord, DateTime>> accMsgRecords;
                    if (dctAccData.TryGetValue(iUserID, out accMsgRecords))
                    {
                        // Accumulator records carry their own timestamps and follow the message
                        // records.
                        lstCMsgRecs.AddRange(accMsgRecords.ConvertAll<UserDynamicDataPushBag.MessageRecord>(_accData =>
                                new UserDynamicDataPushBag.MessageRecord(_accData.Key, _accData.Value)));
                    }

                    // Add throws if the user already has an entry in the target dictionary.
                    gateMsgPerUser.Add(iUserID, lstCMsgRecs);
                    int iDriverID;
                    if (vehicleDriverMapping.TryGetValue(iUserID, out iDriverID))
                    {
                        // The driver gets its own list holding the same record objects, so later
                        // changes to either list do not affect the other.
                        gateMsgPerUser[iDriverID] = lstCMsgRecs.ToArray().ToList();
                        // Removing the vehicle here is how m_getMessageFields learns which
                        // vehicles still need a separate query.
                        vehicleDriverMapping.Remove(iUserID);
                    }
                }
            }

            /// <summary>
            /// Make sure that Speed field is in the inputs (iterates the lstMessages until it has found a Speed field)
            /// </summary>
            private List<GateMessage> m_ensureSpeed(int iUserID, List<GateMessage> lstMessages)
            {
                // Stops at the first message containing a Speed record. The list passed in is
                // modified in place and also returned.
                bool bFoundSpeed = false;
                for (int i = 0; i < lstMessages.Count; i++ )
                {
                    GateMessage message = lstMessages[i];
                    // Field names are compared case-insensitively against "Speed".
                    GateMessageRecord currentSpeedRecord = message.Records.FindIf(rec => string.Compare("Speed", rec.Field.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
                    if (currentSpeedRecord != null)
                    {
                        // Keeps every non-Speed record of that message; all Speed records in it
                        // are dropped and replaced by at most one rebuilt record.
                        List<GateMessageRecord> lstRecords = new List<GateMessageRecord>(
                            message.Records.FindAll(rec => string.Compare("Speed", rec.Field.Name, StringComparison.InvariantCultureIgnoreCase) != 0));
                        Privitix.Geo.TrackPoint trackPoint = null;//Speed is evaluated in GateUserBag.GetMessages method, set tp to null
                        // CreateSpeedRecord may return null. In that case the message is rebuilt
                        // without any Speed record and the fallback below runs.
                        currentSpeedRecord = Device.CreateSpeedRecord(iUserID, trackPoint, currentSpeedRecord);
                        if (currentSpeedRecord != null)
                        {
                            lstRecords.Add(currentSpeedRecord);
                            bFoundSpeed = true;  
                        }
                        // Replaces the message in the list with one built from the same track
                        // point, timestamp, user and device.
                        lstMessages[i] = new GateMessage(message.TrackPoint, lstRecords.ToArray(), message.ServerTimeStamp, message.UserID, message.DeviceID);
                        break;
                    }
                }

                //There are no messages, create an empty message with speed only. Note that the server has already calculated the speed field
                if (!bFoundSpeed)
                {
                    try
                    {
                        GateUser gu = new GateUser();
                        gu.LoadByID(iUserID);
                        // The fallback uses the user's current track point and no previous record.
                        // The added message uses the user's server timestamp and device ID 0.
                        GateMessageRecord speedRecord = Device.CreateSpeedRecord(iUserID, gu.TrackPoint, null);
                        if (speedRecord != null)
                        {
                            lstMessages.Add(new GateMessage(gu.TrackPoint, new GateMessageRecord[] { speedRecord }, gu.ServerUtcTimeStamp, gu.ID, 0));
                        }
                    }
                    catch (UserNotFoundException ex)
                    {
                        // Only UserNotFoundException is caught and logged, leaving the list
                        // without Speed; any other failure propagates to m_init's per-user catch
                        // only if it is raised there.
                        _nlog.ErrorException(string.Format("UserDynamicDataStore -> User (ID={0}) not found in ensureSpeed", iUserID), ex);
                    }
                }

                return lstMessages;
            }

            /// <summary>
            /// Returns only users that have accumulator values; callers use TryGetValue for the
            /// rest.
            /// </summary>
            private Dictionary<int, List<KeyValuePair<GateMessageRecord, DateTime>>> m_getAccumulatorData(IEnumerable<int> lstUserIDs)
            {
                AccumulatorDataReader reader = new AccumulatorDataReader();
                return reader.GetLatestValuesAsGateMessageRecords(lstUserIDs);
            }
            #endregion

        }

        /// <summary>
        /// Static profile data kept in two hashtables: by user ID and by username. Reads are
        /// unlocked. Every write after construction takes _lockObject, which fits Hashtable's
        /// single-writer/many-readers model.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", 
            "CA1506:AvoidExcessiveClassCoupling")]
        private class UserStaticDataStore
        {
            private static readonly object _lockObject = new object();
            private static UserStaticDataStore _store;
            /// <summary>
            /// Maps user ID to GateUserStaticBag.
            /// </summary>
            private System.Collections.Hashtable _data;
            /// <summary>
            /// Maps username to user ID; lookups are case-sensitive.
            /// </summary>
            private System.Collections.Hashtable _usernameIDMapping;

            /// <summary>
            /// Loads all users as the system user inside a profiling scope; a failure propagates
            /// and leaves _store null.
            /// </summary>
            private UserStaticDataStore()
            {
                try
                {
                    ProfilerManager.Profile("Push", "UserStaticDataStore.Init");
                    using (AuthenticationManager.SwitchUser(new SystemUser()))
                    {
                        m_init();
                    }
                }
                finally
                {
                    ProfilerManager.EndProfile("Push");
                }
            }

            #region Init
            private void m_init()
            {
                _data = new System.Collections.Hashtable();
                _usernameIDMapping = new System.Collections.Hashtable();
                GateUserReader reader = new GateUserReader();
                // Collects distinct IDs first, then loads the full user records by ID.
                List<int> lstUserIDs = reader.GetAllUsers(false).ToList().ConvertAll((GateUserBag p) => p.Id).Distinct().ToList();
                // Loads in chunks of 200 IDs; 450 users take three queries.
                for (int i = 0; i < lstUserIDs.Count; i += 200)
                {
                    List<int> chunk = lstUserIDs.GetRange(i,
                                    Math.Min(200, (lstUserIDs.Count - i)));

                    List<GateUserBag> lstUsers = reader.GetFullUsersByIDs(chunk, 0, -1).ToList();
                    foreach (var gu in lstUsers)
                    {
                        // Runs without the lock because the instance is not yet visible to other
                        // threads.
                        m_doUpdate(gu.ToStaticBag());
                    }
                }
            }

            #endregion

            #region Singleton
            /// <summary>
            /// Uses double-checked locking as in the dynamic store, but raises no ready event.
            /// </summary>
            public static UserStaticDataStore GetSingleton()
            {
                if (!GateApplication.IsService)
                {
                    throw new NotSupportedException("UserStaticDataStore can only be used within the NMEA service");
                }
                UserStaticDataStore store = _store;
                if (store == null)
                {
                    // Connects before locking because construction reads the database.
                    DAOFactory.EnsureConnection();
                    using (TimedLock.Lock(_lockObject, "UserStaticDataStore.GetSingleton()"))
                    {
                        if (_store == null)
                        {
                            _store = new UserStaticDataStore();
                        }
                        store = _store;
                    }
                }

                return store;
            }

            /// <summary>
            /// Only drops the singleton reference; the next GetSingleton rebuilds everything.
            /// </summary>
            public static void ClearSingleton()
            {
                UserStaticDataStore store = _store;
                if(store != null) 
                    store.m_doClear();
            }
            #endregion

            private void m_doClear()
            {
                _store = null;
            }

            private void m_doUpdate(GateUserStaticBag user)
            {
                _data[user.ID] = user;
                // Adds or overwrites the username entry for this ID.
                _usernameIDMapping[user.Username] = user.ID;
            }

            public void ClearUserData(int iUserID)
            {
                using (TimedLock.Lock(_lockObject, "UserStaticDataStore.UpdateGateUser()"))
                {
                    GateUserStaticBag oldBag;
                    // Looks up the bag first, because the username key can only be found through
                    // it.
                    if (this.TryGetByID(iUserID, out oldBag))
                    {
                        this._usernameIDMapping.Remove(oldBag.Username);
                    }
                    // Removing a missing ID does nothing.
                    this._data.Remove(iUserID);
                }
            }

            public bool TryGetByID(int iID, out GateUserStaticBag user)
            {
                // A missing key gives null, which is reported as false with
                // GateUserStaticBag.Empty.
                object o = _data[iID];
                if(o != null)
                {
                    user = (GateUserStaticBag)o;
                    return true;
                }
                else
                {
                    user = GateUserStaticBag.Empty;
                    return false;
                }
            }

            public GateUserStaticBag GetByUsername(string strUsername)
            {
                // A null username makes the Hashtable indexer throw ArgumentNullException.
                object objectUserID = this._usernameIDMapping[strUsername];
                GateUserStaticBag user;
                // A username whose ID no longer has a data entry is treated as unknown.
                if(objectUserID != null && TryGetByID((int)objectUserID, out user))
                {
                    return user;
                }
                return GateUserStaticBag.Empty;
            }

            public void UpdateGateUser(GateUserStaticBag user)
            {
                using (TimedLock.Lock(_lockObject, "UserStaticDataStore.UpdateGateUser()"))
                {
                    m_doUpdate(user);
                }

                // The push runs after the lock is released and after the cache is updated, so
                // subscribers reading the store see the new data.
                m_push(user.ID);
            }

            private void m_push(int iUserID)
            {
                // Fetches the publisher from the repository on every push.
                UpdatedUserDataPushPublisher publisher = MessagePublisherRepository.GetPublisher<UpdatedUserDataPushPublisher>();
                publisher.PushUpdatedUser(iUserID);
            }
        }
    }
}
