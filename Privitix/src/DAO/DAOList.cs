/*
 * Presents the rows of the base table as a read-only indexed list of item objects. Items are built
 * lazily by the indexer: it creates an instance of the type GetItemType returns, copies the row at
 * the same index from every table into it, and caches it by index. Fill and Clear empty that cache
 * so later lookups rebuild items from the current rows. Lookups by ID scan the first column of the
 * base table, and most IList members that would change the list throw. A stored bo_type filter can
 * be rendered as an SQL condition for subclasses building queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Collections;
using System.Collections.Specialized;

namespace Privitix.DAO
{
	public abstract class DAOList : DAOBase, IList , System.Collections.ICollection, System.Collections.IEnumerable
	{
		#region Methods
		protected abstract Type GetItemType();
        #endregion

		#region Construction
		public DAOList(string strDefaultTableName)
			: this(strDefaultTableName, false)
		{
		}
		#endregion

		#region Members
		private Type _boType = null;
		private ListDictionary m_listDAOItems = null;
		private string[] m_arrBOTypeFilter = null;

		#endregion


		public DAOList(string strDefaultTableName, bool bPooling)
			: base(strDefaultTableName, bPooling)
		{
		}

		internal bool CacheEmpty()
		{
			// A cache that was never created counts as not empty, so this is true only after the
			// indexer has run at least once and the cache was later cleared.
			return (m_listDAOItems != null ? m_listDAOItems.Count == 0 : false );
		}

		/// <summary>
		/// Indicates if an object has been marked as removed in the DB
		/// </summary>
		public override bool IsBaseRemoved
		{
			get { throw new Exception("IsBaseRemoved is not supported on objects that derives from DAOList"); }
		}

		public System.Type BOTypeObject
		{
			get { return _boType; }
			set { _boType = value; }
		}


		/// <summary>
		/// Select relies on this, so Select throws unless a subclass overrides it.
		/// </summary>
		protected virtual DAOList CreateCollection(DataRow[] dataRows)
		{
			throw new NotImplementedException("DAOList.CreateCollection() Not implemented");
		}

		public override void Fill(string strSQL, string strTableName)
		{
			// Cached items are keyed by row index, so without this the indexer would return items
			// built from the previous result set.
			if (m_listDAOItems != null)
				m_listDAOItems.Clear();

			base.Fill(strSQL, strTableName);
		}


		public DAOList Select(string strFilterExpression, string strSortExpression)
		{
			DataRow[] dataRows = BaseTable.Select(strFilterExpression, strSortExpression);
			return CreateCollection(dataRows);
		}

		/// <summary>
		/// Is there an element in the collection with the specified DAO ID
		/// </summary>
		/// <param name="iID"></param>
		/// <returns></returns>
		public bool Contains(int iID)
		{
			foreach (DataRow row in BaseTable.Rows)
			{
				// Casts the first column to int, so this only works when column 0 holds boxed
				// Int32 values.
				if ((int)row[0] == iID)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the index of an element in the collection as specified by its DAO ID.
		/// </summary>
		/// <param name="iID"></param>
		/// <returns>the zero-based index of an element or -1 if no item with the specified ID exists</returns>
		public int IndexOf(int iID)
		{
			// Counts rows in Rows order, the same order the indexer uses, so the result can be
			// passed to this[index].
			int iIndex = 0;
			foreach (DataRow row in BaseTable.Rows)
			{
				if ((int)row[0] == iID)
				{
					return iIndex;
				}
				iIndex++;
			}
			return -1;
		}

		#region IList

		#region Colletion modifications (Not used)

		public virtual void Clear()
		{
			if (m_listDAOItems != null)
				m_listDAOItems.Clear();

			// Empties every table in the DataSet, not only the base table.
			foreach (DataTable table in base.DataSet.Tables)
				table.Clear();
		}

		public virtual int Add(object value)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool Contains(object value)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual int IndexOf(object value)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual void Insert(int index, object value)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool IsFixedSize
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		public virtual bool IsReadOnly
		{
			get
			{
				return true;
			}
		}

		public virtual void Remove(object value)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual void RemoveAt(int index)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion

		#region Used by subclasses

		public virtual object this[int index]
		{
			get
			{
				try
				{
					if (null == m_listDAOItems)
					{
						m_listDAOItems = new ListDictionary();
					}

					// ListDictionary yields null for a missing key, which is how an uncached index
					// is detected.
					DAOItem daoItem = (DAOItem)m_listDAOItems[index];
					if (daoItem == null)
					{
						// Cache the instance
						Type type = GetItemType();
						// Needs a public parameterless constructor on the item type.
						daoItem = (DAOItem)Activator.CreateInstance(type, null);

						// Must disable pooling on the instances to avoid deleteing them from the pool if the app deletes the pool after use
						daoItem.DisablePooling();

						int tablecount = this.DataSet.Tables.Count;
						// Table i of the item receives row index of table i of this list, so the
						// item's tables are expected to line up with this DataSet's tables by
						// position.
						for (int i = 0; i < tablecount; i++)
						{
							DataTable sourceTable = null, destTable = null;
							sourceTable = DataSet.Tables[i];
							destTable = daoItem.DataSet.Tables[i];
							destTable.ImportRow(sourceTable.Rows[index]);
						}
						m_listDAOItems.Add(index, daoItem);
					}
					return daoItem;
				}
				catch (IndexOutOfRangeException)
				{
					// An index past the end of any table's rows surfaces to the caller as
					// ArgumentOutOfRangeException.
					throw new ArgumentOutOfRangeException();
				}
			}

			set
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public virtual int Count
		{
			get
			{
				// Counts rows, not cached items.
				return BaseTable.Rows.Count;
			}
		}

		public virtual void CopyTo(Array array, int index)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual bool IsSynchronized
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		public virtual object SyncRoot
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		public virtual System.Collections.IEnumerator GetEnumerator()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion

		#endregion


		/// <param name="arrBOType">null means that the filter is turned off</param>
		protected virtual void SetBOTypeFilter(string[] arrBOType)
		{
			// Setting null makes BuildSQLfromBOfilter return null.
			m_arrBOTypeFilter = arrBOType;
		}

		/// <summary>
		/// Example: filter {"A", "B'C"} with prefix "AND" gives " AND  (bo_type = 'A'  OR bo_type =
		/// 'B''C' ) ". Single quotes are doubled, a null entry becomes bo_type = '', and a null
		/// prefix leaves the condition without a leading keyword.
		/// </summary>
		protected string BuildSQLfromBOfilter(string strPrefix)
		{
			StringBuilder sbTemp = new StringBuilder();
			string retVal = null;
			if (m_arrBOTypeFilter != null)
			{
				for (int i = 0; i < m_arrBOTypeFilter.Length; ++i)
				{
					if (i == 0)
					{
						if (strPrefix != null)
						{
							sbTemp.Append(" "); sbTemp.Append(strPrefix); sbTemp.Append(" ");
						}
						sbTemp.Append(" (");
					}
					else
						sbTemp.Append(" OR ");
					sbTemp.Append("bo_type = '");
					if (m_arrBOTypeFilter[i] != null)
						sbTemp.Append(m_arrBOTypeFilter[i].Replace("'", "''"));
					sbTemp.Append("' ");
				}
				sbTemp.Append(") ");
				retVal = sbTemp.ToString();
			}
			return retVal;
		}

	}
}
