using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;

namespace Privitix.DAO
{
    /// <summary>
    /// This class is used to make search query against a database.
    /// The only difference between this class and the DAO classes is that
    /// it's not that object-oriented, meaning that data valid data cannot be accessed
    /// by indexers or properties, you have to take the DataTable objects directly.
    /// Also, neither Add() nor Delete() works as with the DAO classes.
    /// </summary>
    public abstract class DAOSearch : DAOBase,
        System.Collections.IEnumerable
    {
        /// <summary>
        /// Default constructor, the default table name is QueryTable
        /// to avoid naming conflicts
        /// </summary>
        public DAOSearch()
            : this("QueryTable")
        {
        }
        /// <summary>
        /// Constructor that takes table name as argument
        /// </summary>
        /// <param name="strTableName">the name of the table</param>
        /// <param name="bPooled">whether the object is pooled</param>
        public DAOSearch(string strTableName, bool bPooled)
            : base(strTableName, bPooled)
        {
        }
        /// <summary>
        /// Constructor that takes table name as argument
        /// </summary>
        /// <param name="strTableName">the name of the table</param>
        public DAOSearch(string strTableName) : base(null)
        {
            // The one-argument path passes a null table name to the base and then adds the named
            // table itself, so the DataSet is expected to exist after the base constructor runs.
            DataSet.Tables.Add(strTableName);
        }
        /// <summary>
        /// Check if Base table is removed or not.
        /// </summary>
        public override bool IsBaseRemoved
        {
            get
            {
                // Any caller that checks for a removed base table on a search object gets an
                // exception here, not a false.
                throw new NotSupportedException("IsBaseRemoved is not supported on objects that derives from DAOSearch");
            }
        }
        /// <summary>
        /// Add a Data Table to the Dataset.
        /// </summary>
        /// <param name="strTableName">the table name</param>
        /// <returns>a reference to the Datatable</returns>            
        public override DataTable AddTable(string strTableName)
        {
            // Pooled search objects may still add tables through the base class, while unpooled
            // ones always throw.
            if (this.PoolingEnabled)
            {
                return base.AddTable(strTableName);
            }
            throw new NotSupportedException("AddTable is not supported on objects that derives from DAOSearch");
        }
        /// <summary>
        /// Saves the data to the database
        /// </summary>
        public override void Update()
        {
            // Search results are read-only, so saving through this object always throws.
            throw new NotSupportedException("Update() is not supported for objects that derives from DAOSearch");
        }
        /// <summary>
        /// Gets the first Datatable in the set
        /// </summary>
        public virtual DataTable QueryTable
        {
            get
            {
                return this.BaseTable;
            }
        }
        /// <summary>
        /// Gets a count of rows in the first DataTable in the set.
        /// </summary>
        public int Count
        {
            get
            {
                // This counts only the rows of the base table and ignores every other table in the
                // set.
                return this.BaseTable.Rows.Count;
            }
        }
        /// <summary>
        /// An enumerator for rows in the first DataTable in the set.
        /// </summary>
        public virtual IEnumerator GetEnumerator()
        {
            // Enumeration yields DataRow objects from the base table only.
            return this.BaseTable.Rows.GetEnumerator();
        }
    }
}
