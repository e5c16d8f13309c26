/*
 * Abstract base for read-only business-object lists backed by a DAOList. Count, Contains, IndexOf
 * and the indexer read through to the DAOList, and Clear clears it. The indexer wraps each DAOItem
 * in a new instance of the class returned by GetItemType and caches that wrapper by position. The
 * cache is dropped whenever the DAOList reports an empty cache. Sort filters and orders rows
 * through DAOList.Select and wraps the result with CreateCopy, which a subclass must override
 * before Sort can be used.
 */
using System;
using System.Collections.Specialized;
using System.Data;

namespace Privitix.DAO
{
    /// <summary>
    /// This is the Base class for a BO List
    /// </summary>
    public abstract class BOList : BOBase, System.Collections.IList, System.Collections.ICollection, System.Collections.IEnumerable
    {
        #region Abstract Protected Methods
        /// <summary>
        /// Concrete BOItem class built by the indexer through Activator.CreateInstance(Type), so it
        /// needs a public parameterless constructor.
        /// </summary>
        protected abstract Type GetItemType();
        #endregion
  
        #region Public Properties
        public DAOList DAOList
        {
            get
            {
                return (DAOList)this.DaoBaseObject;
            }
        }
        #endregion
        #region Public Methods
        protected override void SetDaoObject(DAOBase daoObject)
        {
            // The cast requires a DAOList; passing any other DAOBase throws InvalidCastException
            // after the base field has already been set.
            base.SetDaoObject(daoObject);
            ((DAOList)daoObject).BOTypeObject = this.GetType();
        }

        protected virtual BOList CreateCopy(DAOList daoList)
        {
            throw new System.NotImplementedException("Not implemented"); ;
        }

        public BOList Sort(string strFilterExpression, string strSortExpression)
        {
            return this.CreateCopy(((DAOList)this.DaoBaseObject).Select(strFilterExpression, strSortExpression));
        }
        #endregion
        #region Public Overriden Methods
        public virtual int Add(object value)
        {
            throw new System.NotImplementedException("The method or operation is not implemented.");
        }

        public virtual void Clear()
        {
            this.DAOList.Clear();
        }

        public virtual bool Contains(object value)
        {
            // Membership is by ID, not by reference: two separate wrappers with the same ID both
            // match. A non-BOItem value throws InvalidCastException.
            BOItem pItem = (BOItem)value;

            return this.DAOList.Contains(pItem.ID);
        }

        public virtual int IndexOf(object value)
        {
            BOItem pItem = (BOItem)value;

            return this.DAOList.IndexOf(pItem.ID);
        }

        public virtual void Insert(int index, object value)
        {
            throw new System.NotImplementedException("The method or operation is not implemented.");
        }

        public virtual void Remove(object value)
        {
            throw new System.NotImplementedException("The method or operation is not implemented.");
        }

        public virtual void RemoveAt(int index)
        {
            throw new System.NotImplementedException("The method or operation is not implemented.");
        }

        public virtual object this[int index]
        {
            get
            {
                if (m_listBOItemCache == null)
                {
                    m_listBOItemCache = new ListDictionary();
                }

                // When the DAOList reports an empty cache, every wrapper is dropped so that none
                // keeps pointing at a row that may no longer be at that position.
                if (this.DAOList.CacheEmpty())
                {
                    m_listBOItemCache.Clear();
                }

                // ListDictionary returns null for a missing key, so a miss falls through to
                // building a wrapper. Keys are positions, so a wrapper stays bound to whatever row
                // sat at that index when it was created.
                BOItem pItem = (BOItem)m_listBOItemCache[index];

                if (pItem == null)
                {
                    Type pItemType = this.GetItemType();

                    pItem = (BOItem)Activator.CreateInstance(pItemType);

                    // Takes the row's DAOItem from the DAOList and attaches it to the new wrapper,
                    // without running any subclass override of SetDaoObject.
                    pItem.SetDaoObjectInternal((DAOItem)this.DAOList[index]);

                    m_listBOItemCache.Add(index, pItem);
                }


                return pItem;
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public virtual void CopyTo(Array array, int index)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual int Count
        {
            get
            {
                return this.DAOList.Count;
            }
        }

        public virtual bool IsSynchronized
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public virtual object SyncRoot
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public virtual bool IsFixedSize
        {
            get
            {
                return false;
            }
        }
        #region ICollection and IEnumerable Members

        public virtual bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public virtual System.Collections.IEnumerator GetEnumerator()
        {
            return new Privitix.DAO.Enumerator(this);
        }

        #endregion

        #endregion
        #region Private Variables
        /// <summary>
        /// Created on the first indexer access; maps list position to the BOItem wrapper built for
        /// it.
        /// </summary>
        private ListDictionary m_listBOItemCache = null;
        #endregion
    }
}
