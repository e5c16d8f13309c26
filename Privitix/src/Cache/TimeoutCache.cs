/*
 * Stores values with an expiry time on top of the size-limited, least-recently-used cache,
 * wrapping each value in a cacheObject that holds its UTC expiry. Inserts wrap plain values, and
 * reads return the value only while it has not expired. Every insert and read first calls Clean,
 * which removes expired entries only on every 101st call. Nested calls take the writer lock again
 * on the same thread.
 */
using System;
using System.Collections.Generic;
using Privitix.Threading;

namespace Privitix.Cache
{
    /// <summary>
    /// Pairs a cached value with its expiry, held in UTC.
    /// </summary>
    class cacheObject
    {
        private DateTime m_exp;
        private object m_objItem = null;

        public cacheObject(object item, DateTime expire)
        {
            m_objItem = item;
            m_exp = expire.ToUniversalTime();
        }

        public object Item
        {
            get { return m_objItem; }
        }

        public bool Expired
        {
            // An item expiring exactly at the current UTC instant does not yet count as expired.
            get { return m_exp.CompareTo(DateTime.UtcNow) < 0; }
        }

        public DateTime Expire
        {
            get { return m_exp.ToUniversalTime(); }
            set { m_exp = value.ToUniversalTime(); }
        }

        public override string ToString()
        {
            return String.Format("Item = {0} Expires = {1}", Item.ToString(), Expired);
        }

    }

    public class TimeoutCache : FixedSizeCache
    {
        /// <summary>
        /// Fixed once at construction; default inserts do not use it and instead expire one hour
        /// after the insert.
        /// </summary>
        protected DateTime m_dtDefaultExpired = DateTime.UtcNow.AddHours(1);
        private int iCleanUpCounter = 0;
        private int iCleanLimit = 100;

        public override void Insert(string strKey, object item)
        {
            using (TimedReaderWriterLock.WriterLock(CacheLock))
            {
                // Only an exact cacheObject type skips wrapping, so a value already wrapped is
                // stored as is.
                if (typeof(cacheObject) == item.GetType())
                {
                    base.Insert(strKey, item);
                }
                else
                {
                    // Plain values get a default lifetime of one hour from this call.
                    Insert(strKey, item, DateTime.UtcNow.AddHours(1));
                }
            }
        }

        public void Insert(string strKey, object item, DateTime dtExpires)
        {
            cacheObject co;

            using (TimedReaderWriterLock.WriterLock(CacheLock))
            {
                if (item == null)
                {
                    throw new ArgumentNullException("Cache object can not be null");
                }

                // Runs before the store, so a sweep may free room before the base class evicts by
                // capacity.
                Clean();

                if (!(typeof(cacheObject) == item.GetType()))
                {
                    // The base insert ignores keys already present, so inserting an existing key
                    // keeps the old entry and expiry.
                    base.Insert(strKey, new cacheObject(item, dtExpires));
                }
                else
                {
                    co = (cacheObject)item;
                    if (!co.Expired)
                    {
                        // An already expired wrapper keeps its past expiry and stays expired.
                        co.Expire = dtExpires;
                    }
                    base.Insert(strKey, co);
                }
            }
        }

        public object GetItem(string key, DateTime? newExpire)
        {
            Clean();

            object ret = null;
            cacheObject item;

            using (TimedReaderWriterLock.ReaderLock(CacheLock))
            {

                // A hit also moves the key to the newest slot in the base class history.
                item = base.GetItem(key) as cacheObject;

                if (item != null)
                {
                    // Expired entries return null but stay stored until a sweep removes them.
                    if (!item.Expired)
                    {
                        ret = item.Item;
                        if (newExpire != null)
                        {
                            ((cacheObject)CacheTable[key]).Expire = (DateTime)newExpire;
                        }
                    }
                }
            }
            return ret;
        }

        public override object GetItem(string key)
        {
            return GetItem(key, null);
        }

        public override void Clear()
        {
            this.iCleanUpCounter = 0;
            base.Clear();
        }

        public void Clean()
        {
            List<string> expired;
            object item;

            using (TimedReaderWriterLock.WriterLock(CacheLock))
            {
                // Post-increment compares the old value: calls 1 to 100 see 0 to 99, and the 101st
                // sees 100, sweeps and resets.
                if (iCleanUpCounter++ == iCleanLimit)
                {
                    iCleanUpCounter = 0;
                    expired = new List<string>();

                    foreach (string key in CacheTable.Keys)
                    {
                        item = CacheTable[key];
                        if (((cacheObject)item).Expired)
                        {
                            expired.Add(key);
                        }
                    }
                    // Keys are collected first because removing while enumerating the Hashtable
                    // keys would fail.
                    foreach (string key in expired)
                    {
                        Remove(key);
                    }
                }
            }
        }
    }

}
