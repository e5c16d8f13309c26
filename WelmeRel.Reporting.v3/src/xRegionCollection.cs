using System.Collections;
using System.Collections.Generic;
using Privitix.Serialization;

namespace WelmeRel.Reporting.v3
{
    /// <summary>
    /// Each added region has its Level set to its position. Empty regions are skipped and take no
    /// level.
    /// </summary>
    [Serialize()]
    public class RegionCollection : ItemCollection<RegionDefinition>
    {
        public RegionCollection() { }
        public RegionCollection(params RegionDefinition[] items) : base(items) { }
        public RegionCollection(IEnumerable<RegionDefinition> regions) : base(regions) { }

        /// <summary>
        /// Level equals the count before adding, so the first region gets 0, the next 1, and so on.
        /// </summary>
        public override void Add(RegionDefinition region)
        {
            if (region.IsEmpty()) return;
            region.Level = Count;
            base.Add(region);
        }
    }

    /// <summary>
    /// Collection of Columns for a Grid
    /// </summary>
    [Serialize()]
    public class ColumnCollection : ItemCollection<RegionColumn>
    {
        string m_strPrefix;        
        public ColumnCollection() { }
        public ColumnCollection(string strPrefix) : this(strPrefix, null) { }
        public ColumnCollection(string strPrefix, IEnumerable<RegionColumn> regions)
        {
            m_strPrefix = strPrefix;
            if (regions != null)
            {
                foreach (RegionColumn column in regions)
                {
                    Add(column);
                }
            }
        }

        /// <summary>
        /// A column with no ID gets prefix_index. With the prefix "col" and two columns already
        /// present, the new ID is "col_2". An existing ID is never changed, so duplicates are
        /// possible.
        /// </summary>
        public override void Add(RegionColumn column)
        {
            if (string.IsNullOrEmpty(column.ID))
            {
                column.ID = string.Format("{0}_{1}", m_strPrefix, Count); 
            }
            base.Add(column);
        }        
    }
    /// <summary>
    /// Collection of Rows for a Grid
    /// </summary>
    [Serialize()]
    public class RowCollection : ItemCollection<RegionRow>
    {
        string m_strPrefix;
        public RowCollection() { }
        public RowCollection(string strPrefix) : this(strPrefix, null) { }
        public RowCollection(string strPrefix, IEnumerable<RegionRow> rows)
        {
            m_strPrefix = strPrefix;
            if (rows != null)
            {
                foreach (RegionRow row in rows)
                {
                    Add(row);
                }
            }
        }

        /// <summary>
        /// Same rule as for columns: a missing ID becomes the prefix, an underscore and the current
        /// count.
        /// </summary>
        public override void Add(RegionRow row)
        {
            if (string.IsNullOrEmpty(row.ID))
            {
                row.ID = string.Format("{0}_{1}", m_strPrefix, Count);
            }
            base.Add(row);
        }  
    }


    /// <summary>
    /// A collections of items
    /// </summary>
    public abstract class ItemCollection<T> : IEnumerable<T>
    {
        List<T> m_items = new List<T>();

        public ItemCollection() { }
        /// <summary>
        /// A null array leaves the collection empty.
        /// </summary>
        public ItemCollection(params T[] items)
        { 
            if(items != null)
            {
                foreach(T item in items)
                {
                    Add(item);
                }
            }
        }
        public ItemCollection(IEnumerable<T> items) 
        {
            if (items != null)
            {
                foreach (T item in items)
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Adds a new item to the collection.
        /// </summary>
        public virtual void Add(T item)
        {
            m_items.Add(item);
        }

        /// <summary>
        /// Gets or sets the item with the provided index.
        /// </summary>
        public T this[int index]
        {
            get { return m_items[index]; }
            // The indexer setter bypasses Add, so no ID or level is assigned here.
            set { m_items[index] = value; }
        }

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count { get { return m_items.Count; } }

        #region IEnumerable<T> Members

        /// <summary>
        /// Gets the enumerated items of the collection
        /// </summary>
        /// <returns>Enumerated items</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Gets the index of the sepecified item
        /// </summary>
        /// <returns>
        /// The zero-based index of the first occurrence of item, if found; otherwise -1.
        /// </returns>
        public int IndexOf(T item)
        {
            return m_items.IndexOf(item);
        }
    }
}
