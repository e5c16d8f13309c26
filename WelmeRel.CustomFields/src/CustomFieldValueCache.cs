/*
 * Keeps custom field values in memory, keyed by application ID, object ID and namespace, with each
 * entry holding a case-insensitive label-to-value table. Readers go through the process-wide
 * instance from GetCache. On a miss, _TryLoadPrefix reads rows through CustomFieldValueReader into
 * the shard chosen by the key's hash, and a lookup that is still missing retries with app ID 0,
 * which Key.Equals treats as a wildcard. Updates write into loaded tables at once and undo
 * themselves if the transaction fails, while clears wait for a successful transaction and then
 * signal a "Clear" event. The shard hashtables are shared by all callers and guarded by TimedLock
 * on the shard or on the individual field table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Privitix.Nmea.Command;
using Privitix.ObjectEvent;
using Privitix.Profiling;
using Privitix.DAO;
using Privitix.Threading;

namespace WelmeRel.CustomFields
{
    public class CustomFieldValueCache : ICache, IPublisher
    {
        /// <summary>
        /// Compares labels case-insensitively; GetHashCode lowercases with the invariant culture so
        /// that, for example, "Color" and "color" hash alike and land in the same bucket, matching
        /// what Equals reports.
        /// </summary>
        public class LabelComparer : IEqualityComparer 
        {
            public bool Equals(object o1, object o2)
            {
                string s1 = o1 as String, s2 = o2 as String;
                return s1.Equals(s2, StringComparison.InvariantCultureIgnoreCase);     
            }

            public int GetHashCode(object o)
            {
                string s = o as String;
                return s.ToLowerInvariant().GetHashCode();
            }
        }
       
        /// <summary>
        /// Cache key for one application, object and namespace. Equality is loose and depends on
        /// the mode of the key being compared against, so a lookup can find an entry stored under
        /// another app ID.
        /// </summary>
        public class Key
        {
            private int _iAppID;
            private int _iObjectID;
            private string _strNamespace;
            private string _strLabel;
            private Mode _mode;
            /// <summary>
            /// Label table attached to a stored key through SetFieldHashtable; keys built only for
            /// lookups keep null here, which turns off the app-0 matches in Equals.
            /// </summary>
            private Hashtable _htFields;
            /// <summary>
            /// Lazily computed hash; 0 means not yet computed.
            /// </summary>
            private int _iHashCode;

            public Key(int iAppID, int iObjectID, string strNamespace) : this(iAppID, iObjectID, strNamespace, null) { }
            public Key(int iAppID, int iObjectID, string strNamespace, string strLabel) : this(iAppID, iObjectID, strNamespace, strLabel, Mode.Default) { }
            public Key(int iAppID, int iObjectID, string strNamespace, string strLabel, Mode mode)
            {
                _iAppID = iAppID; _iObjectID = iObjectID; _strNamespace = strNamespace; _strLabel = strLabel; _mode = mode; _iHashCode = 0;
                _htFields = null;
            }

            /// <summary>
            /// Callers pass the same table that they store as this key's value, since Equals reads
            /// it to answer app-0 lookups.
            /// </summary>
            public void SetFieldHashtable(Hashtable ht)
            {
                _htFields = ht;
            }

            /// <summary>
            /// Object ID and namespace, ignoring case, must match; then the argument key's mode and
            /// app ID pick the rule. ConsiderAppID needs equal app IDs and FindFirst accepts any
            /// app. An argument with app ID 0 matches when this key's table holds its label or,
            /// without a label, when that table is non-empty, and any other app ID needs equality.
            /// Example: a stored key (app 5, object 42, "Deal") whose table holds "Color" equals a
            /// lookup (0, 42, "deal", "color"). The comparison is not symmetric, because only the
            /// argument's mode counts.
            /// </summary>
            public override bool Equals(object o)
            {
                if (!(o is Key)) return false;
                Key inKey = (Key)o;
                
                if (_iObjectID == inKey._iObjectID && _strNamespace.Equals(inKey._strNamespace, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (inKey._mode == Mode.ConsiderAppID) return _iAppID == inKey._iAppID;
                    if (inKey._mode == Mode.FindFirst) return true;
                    // With app ID 0 and no attached table, or an empty one, nothing matches and
                    // control falls through to false.
                    if (inKey._iAppID == 0)
                    {
                        if (_htFields != null && inKey._strLabel != null) return _htFields.ContainsKey(inKey._strLabel);
                        else if (_htFields != null && _htFields.Count != 0) return true;                        
                    }
                    else
                    {
                        return _iAppID == inKey._iAppID;
                    }                 
                }

                return false;
            }

            /// <summary>
            /// Only object ID and lowercased namespace feed the hash, so 42 and "Deal" hash
            /// "42#deal"; leaving out app ID and label keeps every key that Equals can match in the
            /// same bucket and shard.
            /// </summary>
            public override int GetHashCode()
            {
                if (_iHashCode == 0) _iHashCode = (_iObjectID + "#" + _strNamespace.ToLowerInvariant()).GetHashCode();
                return _iHashCode;
            }

            public int AppID { get { return _iAppID; } }
            public int ObjectID { get { return _iObjectID; } }
            public string Namespace { get { return _strNamespace; } }
            public string Label { get { return _strLabel; } }

            /// <summary>
            /// Formats as app.object.namespace.label; a null label leaves the last part empty.
            /// </summary>
            public override string ToString() 
            {
                return String.Format("{0}.{1}.{2}.{3}", _iAppID, _iObjectID, _strNamespace, _strLabel);
            }

            /// <summary>
            /// Default applies the app-0 wildcard, FindFirst ignores app ID, and ConsiderAppID
            /// demands an exact app ID.
            /// </summary>
            public enum Mode
            {
                Default = 0,
                FindFirst = 1,
                ConsiderAppID = 2
            }
        }

        /// <summary>
        /// Shared comparer given to every field table, so label lookups ignore case.
        /// </summary>
        private static LabelComparer _labelComparer = new LabelComparer();

        /// <summary>
        /// Double-checked creation under _oSingletonLock, so concurrent first callers end up with
        /// one instance; after ClearSingleton the next call builds a fresh, empty cache.
        /// </summary>
        public static CustomFieldValueCache GetCache()
        {
            if (_Singleton == null)
            {
                using (TimedLock lc = TimedLock.Lock(_oSingletonLock))
                {
                    if (_Singleton == null)
                        _Singleton = new CustomFieldValueCache();
                }
            }

            return _Singleton;
        }

        /// <summary>
        /// Read from DAOFactory.Shards the first time it is needed unless SetShards already set it;
        /// the constructor reads it, so a change only affects instances built afterwards.
        /// </summary>
        private static int Shards
        {
            get
            {
                if (_iShards == 0) _iShards = DAOFactory.Shards;
                return _iShards;
            }
        }

        /// <summary>
        /// Passing 0 makes the next read fall back to DAOFactory.Shards.
        /// </summary>
        public static void SetShards(int iShards)
        {
            _iShards = iShards;         
        }

        private Hashtable[] _htShards = null;

        public CustomFieldValueCache()
        {
            // One Hashtable per shard; GetShardHashtable spreads keys across them.
            _htShards = new Hashtable[Shards];
            for (int i = 0; i < _htShards.Length; i++)
                _htShards[i] = new Hashtable();        
        }
        
        /// <summary>
        /// Looks in the cache, loads on a miss, then retries with app ID 0 so that a label stored
        /// under another app ID of the same object and namespace can still be found; returns null
        /// when the label is nowhere.
        /// </summary>
        public string GetCustomFieldValue(int iAppID, int iObjectID, string strNamespace, string strLabel)
        {
            Key key = new Key(iAppID, iObjectID, strNamespace, strLabel);
           
            string strValue = _getCachedValueByLabel(key);
            if (strValue == null)
            {
                if (_TryLoadPrefix(key))
                    strValue = _getCachedValueByLabel(key);                
            }

            if (strValue == null && iAppID != 0)
            {
                // Since custom fields now be either "App Namespaced" or "Auto Namespaced", we need to approximate a fallback to other namespace
                key = new Key(0, iObjectID, strNamespace, strLabel);
                // No load is tried for the fallback key; it only sees what is already cached,
                // including rows that the load above filed under other app IDs.
                strValue = _getCachedValueByLabel(key);
            }

            return strValue;    
        }

        /// <summary>
        /// The remainder can be negative, hence Math.Abs: a hash of -7 with 4 shards gives -3, so
        /// shard 3.
        /// </summary>
        private Hashtable GetShardHashtable(Key key)
        {
            int iHashCode = key.GetHashCode();
            return _htShards[Math.Abs(iHashCode % _htShards.Length)];       
        }

        /// <summary>
        /// Finds the entry through Key.Equals and reads the label from its case-insensitive table;
        /// returns null when the entry or label is missing or the stored value is not a string.
        /// </summary>
        private string _getCachedValueByLabel(Key key)
        {
            string strValue = null;

            Hashtable shard = GetShardHashtable(key);
            Hashtable htValues = shard[key] as Hashtable;

            if (htValues != null && htValues.ContainsKey(key.Label))
            {
                strValue = htValues[key.Label] as string;                
            }

            return strValue;
        }

        /// <summary>
        /// Copies every label and value of the matched entry under a lock on that field table.
        /// Returns null rather than an empty dictionary when no entry exists or its table is empty,
        /// which lets callers go on to load or fall back.
        /// </summary>
        private Dictionary<string, string> _getCachedValuesByKey(Key key)
        {
            Dictionary<string, string> valDict = null;

            Hashtable shard = GetShardHashtable(key);            
            Hashtable htValues = shard[key] as Hashtable;

            if (htValues != null && htValues.Count > 0)
            {
                valDict = new Dictionary<string, string>();

                using (TimedLock tl = TimedLock.Lock(htValues))
                {
                    foreach (string strLabel in htValues.Keys)
                    {
                        valDict[strLabel] = htValues[strLabel] as string;                    
                    }
                }
            }

            return valDict;
        }

        /// <summary>
        /// Same load-then-fallback path as GetCustomFieldValue but for all labels; the app-0
        /// fallback key has no label, so it matches any cached entry for the object and namespace
        /// whose table is non-empty. Never returns null.
        /// </summary>
        public Dictionary<string, string> GetCustomFieldValues(int iAppID, int iObjectID, string strNamespace)
        {
            Key key = new Key(iAppID, iObjectID, strNamespace);            
            Dictionary<string, string> valDict = _getCachedValuesByKey(key);
            if (valDict == null)
            {
                if (_TryLoadPrefix(key))
                    valDict = _getCachedValuesByKey(key);
            }

            if (valDict == null && iAppID != 0)
            {
                // Since custom fields now be either "App Namespaced" or "Auto Namespaced", we need to approximate a fallback to other namespace
                key = new Key(0, iObjectID, strNamespace);
                valDict = _getCachedValuesByKey(key);
            }

            if (valDict == null) valDict = new Dictionary<string,string>();

            return valDict;
        }
     
        /// <summary>
        /// Loads values for the key's object and namespace and reports whether a load ran. With a
        /// non-zero app ID it reads that app's rows and stores the table even when it is empty,
        /// which marks the key as loaded. With app ID 0, or when that read found nothing, it reads
        /// rows for every app ID and files each row under its own app ID's key.
        /// </summary>
        protected virtual bool _TryLoadPrefix(Key key)
        {
            Hashtable shard = GetShardHashtable(key);

            // Create prefix key with no label to check if this was already loaded...
            key = new Key(key.AppID, key.ObjectID, key.Namespace, null, Key.Mode.ConsiderAppID);
            // ConsiderAppID makes this check ignore entries under other app IDs, so each app ID is
            // loaded separately, and an existing entry, even an empty one, means no load.
            if (shard.ContainsKey(key)) return false;
             
            try
            {
                ProfilerManager.Profile("CustomFields", "READ " + key.Namespace);

                CustomFieldValueReader reader = new CustomFieldValueReader();
                Hashtable htFields;

                bool bFound = false;
                if (key.AppID != 0)
                {
                    htFields = new Hashtable(_labelComparer);
                    foreach (CustomFieldValueBag b in reader.GetCustomFieldValuesByApplicationObjectAndNamespace(key.AppID, key.ObjectID, key.Namespace))
                    {
                        bFound = true;
                        htFields[b.FieldLabel] = b.Value;
                    }

                    using (TimedLock tlUpdateCache = TimedLock.Lock(shard))
                    {
                        // Attaching the same table to the stored key lets later app-0 lookups
                        // match it by label.
                        shard[key] = htFields;
                        key.SetFieldHashtable(htFields);
                    }
                }

                if (key.AppID == 0 || !bFound)
                {                    
                    using (TimedLock tlUpdateCache = TimedLock.Lock(shard))
                    { 
                        // Ensures an entry exists under the requested key, empty if no row belongs
                        // to it, so the next call sees it as loaded.
                        if (!shard.ContainsKey(key))
                        {
                            htFields = new Hashtable(_labelComparer);
                            shard[key] = htFields;
                            key.SetFieldHashtable(htFields);
                        }
                    }

                    foreach (CustomFieldValueBag b in reader.GetCustomFieldValueByObjectIDAndNamespace(key.ObjectID, key.Namespace))
                    {
                        // Rows are grouped by their own application ID, which may differ from the
                        // requested one.
                        Key valKey = new Key(b.ApplicationID, b.ObjectID, b.Namespace);
                        
                        // Creates the per-app table the first time a row for that app ID appears.
                        if (!shard.ContainsKey(valKey))
                        {                                                        
                            using (TimedLock tlUpdateCache = TimedLock.Lock(shard))
                            {
                                htFields = new Hashtable(_labelComparer);
                                shard[valKey] = htFields;
                                valKey.SetFieldHashtable(htFields);                                
                            }                                                
                        }

                        htFields = shard[valKey] as Hashtable;
                        using (TimedLock tlUpdateCache = TimedLock.Lock(htFields))
                        {  
                            // A later row with the same label, ignoring case, overwrites the
                            // earlier value.
                            htFields[b.FieldLabel] = b.Value;
                        }                        
                    }
                }
                return true;
            }
            finally
            {
                // Runs even when the reader throws, so the profile section is always closed.
                ProfilerManager.EndProfile("CustomFields");
            }
        }
               
        /// <summary>
        /// Builds a label-to-value dictionary; with duplicate labels the last bag wins, and labels
        /// are compared case-sensitively here, unlike in the cache tables.
        /// </summary>
        private Dictionary<string, string> _ToNameValueDict(IEnumerable<CustomFieldValueBag> arrBags)
        {
            Dictionary<string, string> valDict = new Dictionary<string, string>();
            foreach (CustomFieldValueBag b in arrBags)
                valDict[b.FieldLabel] = b.Value;
            return valDict;
        }
      
        /// <summary>
        /// Only drops the static reference; callers still holding the old instance keep its data.
        /// </summary>
        public static void ClearSingleton()
        {
            using (TimedLock tlSingleton = TimedLock.Lock(_oSingletonLock))
            {
                _Singleton = null;
            }
        }

        /// <summary>
        /// Satisfies ICache by dropping the whole process-wide instance.
        /// </summary>
        public void Clear()
        {
            ClearSingleton();
        }

        /// <summary>
        /// Deferred until the current transaction finishes and skipped if it fails; on success the
        /// instance is dropped and a "Clear" event is signalled with a new instance as sender.
        /// </summary>
        public void ClearAll()
        {
            using (new Profile("CLEAR ALL"))
            {
                Privitix.DAO.TransactionDoneHelper.OnTransactionDone(
                    delegate(Transaction transaction, bool success)
                    {
                        if (success)
                        {
                            ClearSingleton();
                            new ObjectEventManager().Signal(new CustomFieldValueCache(), "Clear", null);
                        }                        
                    }
                );
            }
        }

        /// <summary>
        /// Once the transaction succeeds, removes every entry for the object and namespace,
        /// whatever its app ID. The FindFirst key matches any app ID and Remove takes out one match
        /// per call, so the loop repeats until none is left; all those entries share one shard
        /// because the hash ignores app ID. The "Clear" signal is sent only when
        /// DAOFactory.IsService is false.
        /// </summary>
        public void ClearKey(int iObjectID, string strNamespace)
        {
            using (new Profile("CLEAR KEY " + strNamespace))
            {
                Privitix.DAO.TransactionDoneHelper.OnTransactionDone(
                    delegate(Transaction transaction, bool success)
                    {
                        if (success)
                        {
                            Key key = new Key(0, iObjectID, strNamespace, null, Key.Mode.FindFirst);

                            Hashtable shard = GetShardHashtable(key);
                            using (TimedLock tl = TimedLock.Lock(shard, "ClearKey"))
                            {
                                while (shard.ContainsKey(key))
                                    shard.Remove(key);
                            }                           
    
                            if (!DAOFactory.IsService)
                            {
                                // Notify...                                                       
                                if (success)
                                {
                                    new ObjectEventManager().Signal(new CustomFieldValueCache(), "Clear", null);
                                }
                            }
                        }
                    }
                );
            }
        }

        /// <summary>
        /// The key string is not used; every call clears the whole cache through ClearAll.
        /// </summary>
        public void Remove(string strKey)
        {
            ClearAll();            
        }

        /// <summary>
        /// Writes through to an already loaded table for this exact app ID and remembers the old
        /// value; if the transaction fails, the old value is put back, as null when the label was
        /// absent. App ID 0 and entries not yet loaded are left alone.
        /// </summary>
        public void UpdateCustomFieldValue(int iAppID, int iObjectID, string strNamespace, string strLabel, string strValue)
        {
            if (iAppID == 0) return;

            Key key = new Key(iAppID, iObjectID, strNamespace, null, Key.Mode.ConsiderAppID);

            Hashtable shard = GetShardHashtable(key);

            Hashtable htFields = shard[key] as Hashtable;

            string strOrgValue = null;
            if (htFields != null)
            {
                using (TimedLock tl = TimedLock.Lock(htFields, "UpdateCustomFieldValue update"))
                {
                    strOrgValue = htFields[strLabel] as string;
                    htFields[strLabel] = strValue;
                }
            }

            TransactionDoneHelper.OnTransactionDone(
                delegate(Transaction transaction, bool success)
                {
                    if (!success)
                    {
                        if (htFields != null)
                        {
                            using (TimedLock oLock3 = TimedLock.Lock(htFields, "UpdateCustomFieldValue rollback"))
                            {
                                htFields[strLabel] = strOrgValue;
                            }
                        }
                    }
                }
            );      
        }

        /// <summary>
        /// Always 0.
        /// </summary>
        public int ID
        {
            get { return 0; }
        }
    
        /// <summary>
        /// Sums label counts over every cached entry in every shard, with empty entries adding 0;
        /// it reads without taking locks.
        /// </summary>
        public int ValuesCount
        {
            get
            {
                int iCount = 0;

                foreach(Hashtable ht in _htShards)
                { 
                    foreach (object oValue in ht.Values)
                    {
                        iCount += (oValue as Hashtable).Count;
                    }
                }

                return iCount;
            }
        }
    
        /// <summary>
        /// Wraps a ProfilerManager section on the CustomFields channel, so a using block ends it
        /// even on exceptions.
        /// </summary>
        class Profile : IDisposable
        {
            private string _strChannel = "CustomFields";

            public Profile(string strLabel)
            {
                ProfilerManager.Profile(_strChannel, strLabel);
            }

            #region IDisposable Members

            public void Dispose()
            {
                ProfilerManager.EndProfile(_strChannel);
            }

            #endregion
        }

        /// <summary>
        /// Process-wide instance returned by GetCache; null until first use and again after
        /// ClearSingleton.
        /// </summary>
        protected static CustomFieldValueCache _Singleton = null;
        protected static object _oSingletonLock = new object();

        /// <summary>
        /// 0 means not yet read; see Shards.
        /// </summary>
        private static int _iShards = 0;
    }
}
