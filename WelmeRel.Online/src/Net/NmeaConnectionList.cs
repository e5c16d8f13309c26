/*
 * Keeps NMEA connections in three sharded groups of hashtables. The new group holds
 * unauthenticated connections keyed by client address. The authenticated and trusted groups are
 * keyed by the connection's list key, device IMEI or gate user name. Add places a connection in
 * the new group until it has a session, then moves it to the authenticated or trusted group.
 * Lookups turn any supported match object into a string key with _getKey and pick the shard from
 * that key's hash. Each hashtable is its own lock for writes and enumerations; CleanUp, ShutDown
 * and Dispose copy connections out under that lock and act on them after releasing it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Privitix.Message;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using Privitix.Threading;
using Privitix.DAO;


using NLog;


namespace WelmeRel.Online.Net
{
    public class NmeaConnectionList : IDisposable
    {
        #region Static
        /// <summary>
        /// The shard count is read from DAOFactory on first use and cached; 0 means not yet read,
        /// so it is re-read for as long as DAOFactory reports 0.
        /// </summary>
        static private int _iShards = 0;
        static private int Shards
        {
            get
            {
                if (_iShards == 0)
                    _iShards = DAOFactory.Shards;
                return _iShards;
            }
        }
        #endregion

        /// <summary>
        /// Each array holds one hashtable per shard; index i in all three arrays covers the same
        /// keys, chosen by _getShardIndex.
        /// </summary>
        private Hashtable[] _htAuthShards = null;
        private Hashtable[] _htNewShards = null;
        private Hashtable[] _htTrustedShards = null;
        /// <summary>
        /// Maximum key length; 0 means keys are never shortened.
        /// </summary>
        private int _iKeyLimit = 0;

        #region private classes
        /// <summary>
        /// A Key hashes exactly like its string, so a lookup by the plain string lands in the same
        /// bucket and matches through the string branch of Equals. Compared with another Key, it
        /// matches by connection reference when that Key carries a connection, and by text
        /// otherwise.
        /// </summary>
        private class Key
        {
            private string _strKey = null;
            private NmeaConnection _conn = null;

            public Key(string strKey, NmeaConnection conn)
            {
                _strKey = strKey;
                _conn = conn;
            }

            public override bool Equals(object obj)
            {
                if (obj is string)
                {                   
                    return _strKey.Equals(obj);
                }
                else if (obj is Key)
                {                    
                    Key that = obj as Key;
                    if (that._conn != null)
                    {
                        return (that._conn == _conn);
                    }
                    else
                    {
                        return that._strKey == _strKey;
                    }
                                         
                }
                return false;
            }

            public override int GetHashCode()
            {
                return _strKey.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format("Key: {0}", _strKey);
            }
        }
        #endregion

        public NmeaConnectionList()
            : this(0)
        {
        }

        public NmeaConnectionList(int iKeyLimit)        
        {
            _htAuthShards = new Hashtable[Shards];
            _htNewShards = new Hashtable[Shards];
            _htTrustedShards = new Hashtable[Shards];
            for (int i = 0; i < Shards; i++)
            {
                _htAuthShards[i] = new Hashtable();
                _htNewShards[i] = new Hashtable();
                _htTrustedShards[i] = new Hashtable();
            }
            _iKeyLimit = iKeyLimit;
        }

        /// <summary>
        /// Returns a new, empty list on every call; the tables' contents are not in it.
        /// </summary>
        public ArrayList GetInternalList()
        {
            return new ArrayList();
        }

        /// <summary>
        /// Collects connections whose last data is older than dtLimit while holding the table's
        /// lock, then disposes them after releasing it. Nothing is removed from the table here. The
        /// count of collected connections is returned even if a Dispose throws, because the error
        /// is only logged.
        /// </summary>
        private int _cleanup(Hashtable htConn, DateTime dtLimit)
        {
            int iRemoved = 0;
            if (htConn.Count > 0)
            {
                try
                {
                    List<NmeaConnection> todel = new List<NmeaConnection>();
                    using (TimedLock.Lock(htConn, "CleanUp"))
                    {
                        foreach (NmeaConnection conn in htConn.Values)
                        {
                            if (conn.LastDataUTC < dtLimit)
                            {
                                todel.Add(conn);
                                iRemoved++;
                            }
                        }

                    }
                    foreach (NmeaConnection conn in todel)
                        conn.Dispose();

                }
                catch (Exception e)
                {
                    LogManager.GetCurrentClassLogger().ErrorException("Error during cleanup", e);
                }
            }
            return iRemoved;
        }

        public virtual int CleanUp(TimeSpan tsTimeout)
        {
            // The cut-off is in UTC: with a timeout of 600 seconds, connections silent for more
            // than 600 seconds are disposed.
            DateTime dtOlderThen = DateTime.UtcNow - tsTimeout;
            int iRemoved = 0;

            for (int i = 0; i < Shards; i++)
            {
                Hashtable htNew = _htNewShards[i];
                Hashtable htAuth = _htAuthShards[i];
                Hashtable htTrust = _htTrustedShards[i];

                iRemoved += _cleanup(htNew, dtOlderThen);
                iRemoved += _cleanup(htAuth, dtOlderThen);
                iRemoved += _cleanup(htTrust, dtOlderThen);
            }

            return iRemoved;
        }

        /// <summary>
        /// Overload for callers that don't need to know which groups to search.
        /// </summary>
        private string _getKey(object oMatch)
        {
            bool bDoesNotExistInMdc;
            return _getKey(oMatch, out bDoesNotExistInMdc);
        }
        /// <summary>
        /// Maps a match object to the string key used in the tables. bOnlyAuth stays true unless
        /// the object can identify a connection that is not yet authenticated: a connection without
        /// a session, an IPEndPoint or an MSISDN. In those cases the new group may be searched too.
        /// Unknown types throw InvalidOperationException.
        /// </summary>
        private string _getKey(object oMatch, out bool bOnlyAuth)
        {
            string key = null;
            bOnlyAuth = true;
            if (oMatch is NmeaConnection)
            {
                NmeaConnection conn = oMatch as NmeaConnection;
                // Without a session, the connection sits in the new group, keyed by its client
                // address.
                if (conn.Session == null)
                {
                    key = conn.ClientAddress;
                    bOnlyAuth = false;
                }
                else 
                {
                    // An explicit list key wins; otherwise the device IMEI is used, falling back
                    // to the gate user name when the IMEI is empty.
                    key = conn.NmeaConnectionListKey;
                    if (key == null)
                    {                    
                        if (!String.IsNullOrEmpty(conn.Device.IMEI))
                            key = conn.Device.IMEI;
                        else
                            key = conn.GateUser.Username;
                    }
                }
            }
            else if (oMatch is string)
            {
                key = oMatch as string;
            }
            else if (oMatch is Device)
            {
                Device dev = oMatch as Device;
                // Same IMEI-then-owner-name rule as for a session connection without its own list
                // key.
                if (!String.IsNullOrEmpty(dev.IMEI))
                {
                    key = dev.IMEI;
                }
                else
                {
                    key = dev.DeviceOwner.Username;
                }
            }
            else if (oMatch is IPEndPoint)
            {                

                key = oMatch.ToString();
                bOnlyAuth = false;                
            }
            else if (oMatch is MSISDN)
            {                
                key = oMatch.ToString();
                bOnlyAuth = false;
            }
            else if (oMatch is ProviderMessage)
            {
                key = (oMatch as ProviderMessage).ClientAddress;
            }
            else if (oMatch is int) // nmeaconnection id
            {
                key = oMatch.ToString();
            }
            else
            {                
                throw new InvalidOperationException(string.Format("Unknown type of key {0}", oMatch));
            }
            // Long keys keep only their last _iKeyLimit characters: with a limit of 5, "123456789"
            // becomes "56789". Adding, looking up and removing all build keys here, so every side
            // truncates alike.
            if (_iKeyLimit != 0 && key != null && key.Length > _iKeyLimit)
            {
                key = key.Substring(key.Length - _iKeyLimit, _iKeyLimit);
            }
            return key;
        }

        /// <summary>
        /// The remainder is taken first and then the absolute value, which keeps the index in range
        /// for negative hashes: a hash of -7 with 4 shards gives -7 % 4 = -3, so shard 3.
        /// </summary>
        private static int _getShardIndex(string strKey)
        {
            return Math.Abs(strKey.GetHashCode() % Shards);
        }

        /// <summary>
        /// Searches the key's auth shard first, then its new shard when the match could be
        /// unauthenticated; trusted tables are not searched here. An IPEndPoint with no hit falls
        /// back to scanning every auth shard, comparing each connection's own Equals with the
        /// endpoint.
        /// </summary>
        public NmeaConnection GetMatchingConnection(object oMatch)
        {
            NmeaConnection conn = null;
            // auth, trust, new
            bool bOnlyAuth = true;

            string strKey = _getKey(oMatch, out bOnlyAuth);
            int iShardIndex = _getShardIndex(strKey);
            for (int i = 0; i < 2; i++)
            {
                Hashtable htShard = null;
                if (i == 0)
                    htShard = _htAuthShards[iShardIndex];
                if (i == 1 && !bOnlyAuth)
                    htShard = _htNewShards[iShardIndex];
                
                if (htShard != null)
                    conn = htShard[strKey] as NmeaConnection;

                if (conn != null)
                    break;                    
            }

            if (conn == null && oMatch is IPEndPoint)
            {
                // Search for legacy UDP connections

                // If Nmeaconnectionlist is broken yes there can be several hashes. We need to se all.
                for (int i = 0; i < Shards; i++)
                {
                    Hashtable htShard = _htAuthShards[i];

                    // Search for UDP connections
                    using (TimedLock.Lock(htShard, "GetMatchingConnection legacy UDP search"))
                    {
                        foreach (NmeaConnection testconn in htShard.Values)
                        {
                            // Matching here is left to the connection's own Equals rather than to
                            // the stored key.
                            if (testconn.Equals(oMatch))
                            {
                                conn = testconn;
                                break;
                            }
                        }
                    }
                }
            }
            return conn;
        }

        /// <summary>
        /// Gathers connections from the auth and trusted tables of every shard; connections in the
        /// new group are not included. The result is a snapshot copied under each table's lock.
        /// </summary>
        public IEnumerable<NmeaConnection> GetAllConnections()
        {
            List<NmeaConnection> lbRes = new List<NmeaConnection>();
            for (int i = 0; i < Shards; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    Hashtable htShard = null;
                    if (j == 0)
                        htShard = _htAuthShards[i];
                    if (j == 1)
                        htShard = _htTrustedShards[i];



                    // Empty tables are skipped without taking their lock.
                    if (htShard.Count > 0)
                    {
                        using (TimedLock.Lock(htShard, "GetAllConnections"))
                        {
                            foreach (NmeaConnection conn in htShard.Values)
                                lbRes.Add(conn);
                        }
                    }
                }
            }
            return lbRes;
        }

        /// <summary>
        /// Counts connections whose RoundTripBusy flag is set, enumerating under the table's lock.
        /// </summary>
        private int _getBusyRoundTrips(Hashtable ht)
        {
            int iRT = 0;
            if (ht.Count > 0)
            {
                using (TimedLock.Lock(ht, "_getBusyRoundTrips"))
                {
                    foreach (NmeaConnection conn in ht.Values)
                    {
                        if (conn.RoundTripBusy)
                            iRT++;
                    }
                }
            }
            return iRT;

        }

        /// <summary>
        /// Sums the busy counts over all three groups of every shard.
        /// </summary>
        public int BusyRoundTrips
        {
            get
            {
                int iBusy = 0;
                for (int i = 0; i < Shards; i++)
                {

                    Hashtable htNew = _htNewShards[i];
                    Hashtable htAuth = _htAuthShards[i];
                    Hashtable htTrust = _htTrustedShards[i];

                    iBusy += _getBusyRoundTrips(htNew);
                    iBusy += _getBusyRoundTrips(htAuth);
                    iBusy += _getBusyRoundTrips(htTrust);                   
                }
                return iBusy;
            }
        }

        /// <summary>
        /// Looks only in the key's shard, and only in its auth and trusted tables. It tests every
        /// connection there with its own Equals instead of looking up the key, so several matching
        /// connections can be returned.
        /// </summary>
        public IEnumerable<NmeaConnection> AllMatchingConnections(object oMatch)
        {
            List<NmeaConnection> lbRes = new List<NmeaConnection>();

            string strKey = _getKey(oMatch);
            int iShardIndex = _getShardIndex(strKey);

            // Search through aut and trust for key
            for (int i = 0; i < 2; i++)
            {
                Hashtable htShard = null;
                if (i == 0)
                    htShard = _htAuthShards[iShardIndex];
                if (i == 1)
                    htShard = _htTrustedShards[iShardIndex];
                if (htShard.Count > 0)
                {
                    using (TimedLock.Lock(htShard, "AllMatchingConnections"))
                    {
                        foreach (NmeaConnection connTest in htShard.Values)
                        {
                            if (connTest.Equals(oMatch))
                                lbRes.Add(connTest);
                        }
                    }
                }
            }
            return lbRes;
        }

        /// <summary>
        /// Refuses once disposed. Every connection is first filed under its client address in the
        /// new group of that key's shard.
        /// </summary>
        public virtual void Add(NmeaConnection conn)
        {
            _CheckDisposed();

            // ClientAddress is passed as a string, so the key is the address itself, shortened to
            // the key limit if one is set.
            string strKey = _getKey(conn.ClientAddress);            
            Hashtable htShard = _htNewShards[_getShardIndex(strKey)];

            if (conn.Session == null)
            {               
                // Unauthenticated connection => new
                Key key = new Key(strKey, conn);
                using (TimedLock.Lock(htShard, "Add (new)"))
                {
                    htShard[key] = conn;
                }
            }
            else
            {                
                // Authenticated connection => authenticated or trusted

                // First remove old key
                Key oldkey = new Key(strKey, conn);
                // A Key that carries this connection matches by reference, so another connection
                // filed under the same address stays in place.
                using (TimedLock.Lock(htShard, "Add (remove)"))
                {                    
                    htShard.Remove(oldkey);
                }

                // Add new key

                string strKey2 = _getKey(conn);
                int iTargetShardIndex = _getShardIndex(strKey2);

                // TrustedConnection chooses the group; the new table and the target table are
                // locked one after the other, never both at once.
                Hashtable htShard2 = conn.TrustedConnection ? _htTrustedShards[iTargetShardIndex] : _htAuthShards[iTargetShardIndex];
                
                Key newkey = new Key(strKey2, conn);                
                using (TimedLock.Lock(htShard2, "Add (auth)"))
                {
                    // Equality is by connection reference here, so re-adding the same connection
                    // replaces its entry, while a different connection with the same key text gets
                    // an entry of its own.
                    htShard2[newkey] = conn;
                }                                
            }
        }

        /// <summary>
        /// Counts entries across all three groups without locking.
        /// </summary>
        public int Count
        {
            get
            {
                int iCount = 0;
                for (int i = 0; i < Shards; i++)
                {
                    Hashtable htNew = _htNewShards[i];
                    Hashtable htAuth = _htAuthShards[i];
                    Hashtable htTrust = _htTrustedShards[i];
                    iCount += htNew.Count;
                    iCount += htAuth.Count;
                    iCount += htTrust.Count;
                }
                return iCount;
            }
        }

        /// <summary>
        /// Covers authenticated tables only; trusted connections are not counted.
        /// </summary>
        public int AuthenticatedCount
        {
            get
            {
                int iCount = 0;
                for (int i = 0; i < Shards; i++)
                {
                    Hashtable htAuth = _htAuthShards[i];
                    iCount += htAuth.Count;
                }
                return iCount;
            }
        }

        /// <summary>
        /// Tries the key's auth table, then trusted, then new when the key can belong to an
        /// unauthenticated connection, and stops after the first table holding a match. A
        /// connection argument matches only its own entry; any other argument matches one entry
        /// with the same key text.
        /// </summary>
        public void Remove(object obj)
        {
            bool bOnlyAuth;
            string key = _getKey(obj, out bOnlyAuth);
            int iShardIndex = _getShardIndex(key);
            for (int i = 0; i < 3; i++)
            {
                Hashtable htShard = null;
                if (i == 0)
                    htShard = _htAuthShards[iShardIndex];
                if (i == 1)
                    htShard = _htTrustedShards[iShardIndex];
                if (i == 2 && !bOnlyAuth)
                    htShard = _htNewShards[iShardIndex];
                if (htShard != null && htShard.Count > 0)
                {
                    Key oKey = new Key(key, obj as NmeaConnection);
                    if (htShard.ContainsKey(oKey))
                    {
                        using (TimedLock.Lock(htShard, "Remove"))
                        {
                            htShard.Remove(oKey);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Asks every connection in every table to shut down. Each table is copied under its lock,
        /// and the connections are called after the lock is released, so the table is not being
        /// enumerated while ShutDown runs. The list is cleared after each table so earlier
        /// connections aren't called again.
        /// </summary>
        public void ShutDown()
        {
            List<NmeaConnection> ltConns = new List<NmeaConnection>();
            for (int i = 0; i < Shards; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Hashtable htShard = null;
                    if (j == 0)
                        htShard = _htAuthShards[i];
                    if (j == 1)
                        htShard = _htTrustedShards[i];
                    if (j == 2)
                        htShard = _htNewShards[i];

                    if (htShard.Count > 0)
                    {
                        using (TimedLock.Lock(htShard, "ShutDown"))
                        {
                            foreach (NmeaConnection conn in htShard.Values)
                                ltConns.Add(conn);
                        }

                        foreach (NmeaConnection conn in ltConns)
                            conn.ShutDown();

                        ltConns.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// _bIsDisposing marks that a Dispose has started; together with _bDisposed, it lets only
        /// the first caller run the disposal.
        /// </summary>
        bool _bDisposed = false;
        bool _bIsDisposing = false;        
        private readonly object _objDisposeLock = new object();
        
        public virtual bool IsDisposed()
        {
            return _bDisposed;
        }


        /// <summary>
        /// The flags are checked and set under _objDisposeLock, so concurrent calls can't both
        /// dispose, and later callers return at once even while the first is still working.
        /// _bDisposed is set only after every connection has been disposed.
        /// </summary>
        public virtual void Dispose()
        {

            bool bDoDispose = false;
            using (TimedLock.Lock(_objDisposeLock))
            {
                if (!_bDisposed && !_bIsDisposing)
                {
                    bDoDispose = true;
                    _bIsDisposing = true;
                }
            }

            if (bDoDispose)
            {
                List<NmeaConnection> ltConns = new List<NmeaConnection>();
                for (int i = 0; i < Shards; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        Hashtable htShard = null;
                        if (j == 0)
                            htShard = _htAuthShards[i];
                        if (j == 1)
                            htShard = _htTrustedShards[i];
                        if (j == 2)
                            htShard = _htNewShards[i];

                        if (htShard.Count > 0)
                        {
                            using (TimedLock.Lock(htShard, "Dispose"))
                            {
                                foreach (NmeaConnection conn in htShard.Values)
                                    ltConns.Add(conn);
                            }

                            foreach (NmeaConnection conn in ltConns)
                                conn.Dispose();

                            ltConns.Clear();
                        }
                    }
                }             
                _bDisposed = true;
            }           
        }

        /// <summary>
        /// Only Add calls this, so lookups, counts and removals still run after Dispose.
        /// </summary>
        private void _CheckDisposed()
        {
            if (_bDisposed)
            {
                throw new ObjectDisposedException(this.GetType().ToString(), this.GetType() + " is disposed");
            }
        }

    }
}
