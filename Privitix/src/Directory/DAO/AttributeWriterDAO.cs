using System;
using System.Data;
using System.Data.Common;

using Privitix.DAO;
using NLog;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Summary of AttributeWriterDAO
    /// </summary>
    // It has to be abstract because if there are two providers project referencing the base project, both will create _two_ instances of the same classes...
    // and confuse the heck out of the code (it won't compile)
    public abstract class AttributeWriterDAO : DAOBase
    {
        private const string PARENT_TABLE_NAME = "attribute";

        public const string ATTRIBUTE_NAME_COLUMN = "attribute_name";
        public const string ATTRIBUTE_ID_COLUMN = "attribute_id";
        public const string ATTRIBUTE_TYPE_COLUMN = "attribute_type";
        public const string ATTRIBUTE_STRING_VALUE_COLUMN = "string_value";
        public const string ATTRIBUTE_INT_VALUE_COLUMN = "int_value";
        public const string ATTRIBUTE_DOUBLE_VALUE_COLUMN = "double_value";
        public const string ATTRIBUTE_BOOL_VALUE_COLUMN = "bool_value";

        protected abstract string ChildTableName
        {
            get;
        }

        /// <summary>
        /// When loading attributes of type gate - then we have to select based on the SelectorID "gate_id"
        /// </summary>
        protected abstract string SelectorIDColumn
        {
            get;
        }

        /// <summary>
        /// The id of the product,customer, wirelesscamera, etc for which to select attributes
        /// </summary>
        private int m_iID = 0;

        private bool m_bUpdateSuccess = true;

        /// <summary>
        /// SQL used when filling the attribute type tables (wirelesscamera_attribute, product_attribute, etc...)
        /// </summary>
        private string m_strChildFill = null;

        /// <summary>
        /// The attribute table is the base table, and the child table named by the subclass is
        /// added next to it.
        /// </summary>
        public AttributeWriterDAO() : base(PARENT_TABLE_NAME, PoolingMode.SharedBatch) // We shall always use batched writes for attributes
        {
            AddTable(this.ChildTableName);
        }

        protected override void OnDataSetCreated(DataSet ds)
        {
            base.OnDataSetCreated(ds);

	        // New attribute rows get temporary IDs -1, -2 and so on, so they cannot clash with the
	        // positive IDs from the database before they are written.
	        ds.Tables[PARENT_TABLE_NAME].Columns[ATTRIBUTE_ID_COLUMN].AutoIncrement = true;
	        ds.Tables[PARENT_TABLE_NAME].Columns[ATTRIBUTE_ID_COLUMN].AutoIncrementSeed = -1;
	        ds.Tables[PARENT_TABLE_NAME].Columns[ATTRIBUTE_ID_COLUMN].AutoIncrementStep = -1;

	        // Child rows are tied to attribute rows by attribute_id, so a temporary ID can be
	        // carried over to the child row once the database ID is known.
	        ds.Relations.Add("child_" + PARENT_TABLE_NAME, ds.Tables[PARENT_TABLE_NAME].Columns[ATTRIBUTE_ID_COLUMN],
		        ds.Tables[this.ChildTableName].Columns[ATTRIBUTE_ID_COLUMN]);
        }

        // Turn-off pooling because we do not know what type of attribute we are dealing with before fetching the actual attributes!
        protected override bool DisablePoolingOnDataSetAccess
        {
            get { return true; }
        }

        public override bool ResolveRelationsOnDisablePooling { get { return true; } }

        /// <summary>
        /// Loads attributes
        /// Use when you want to edit the attribute set
        /// </summary>
        /// <param name="iID"></param>
        public void LoadByID(int iID)
        {
            // Kept so Add can put the owner ID into new child rows.
            this.m_iID = iID;
            // The child query is stored before the parent fill because OnLoaded runs this SQL when
            // the attribute table has loaded. It is cleared afterwards so later fills do not
            // reload children.
            this.m_strChildFill = "SELECT c.* FROM " + PARENT_TABLE_NAME + " a JOIN " + this.ChildTableName + " c" +
                   " ON a." + ATTRIBUTE_ID_COLUMN + " = " + "c." + ATTRIBUTE_ID_COLUMN +
                   " WHERE c." + this.SelectorIDColumn + " = " + iID +
                   " ORDER BY c." + ATTRIBUTE_ID_COLUMN;

            this.Fill("SELECT a.* FROM " + PARENT_TABLE_NAME + " a JOIN " + this.ChildTableName +
                   " c ON a." + ATTRIBUTE_ID_COLUMN + " = " + "c." + ATTRIBUTE_ID_COLUMN +
                   " WHERE c." + this.SelectorIDColumn + " = " + iID, PARENT_TABLE_NAME);

            // With more than one attribute row, pooled access to a single row no longer works, so
            // the instance switches to row-by-row access.
            if (this.IsMultipleRows)
                DisablePooling();

            this.m_strChildFill = null;
        }

        /// <summary>
        /// Use when there are possible multiple names and you know which one to load
        /// Will then also return the value
        /// </summary>
        /// <param name="iID"></param>
        public void LoadByIDAndName(int iID, string strName)
        {
            this.m_iID = iID;
            this.m_strChildFill = "SELECT c.* FROM " + PARENT_TABLE_NAME + " a JOIN " + this.ChildTableName + " c" +
                   " ON a." + ATTRIBUTE_ID_COLUMN + " = " + "c." + ATTRIBUTE_ID_COLUMN +
                   " WHERE c." + this.SelectorIDColumn + " = " + iID +
                   " AND a." + ATTRIBUTE_NAME_COLUMN + " = '" + Privitix.DAO.DAOBase.EscapeString(strName) + "'" +
                   " ORDER BY c." + ATTRIBUTE_ID_COLUMN;

            this.Fill("SELECT a.* FROM " + PARENT_TABLE_NAME + " a JOIN " + this.ChildTableName +
                   " c ON a." + ATTRIBUTE_ID_COLUMN + " = " + "c." + ATTRIBUTE_ID_COLUMN +
                   " WHERE c." + this.SelectorIDColumn + " = " + iID +
                   " AND a." + ATTRIBUTE_NAME_COLUMN + " = '" + Privitix.DAO.DAOBase.EscapeString(strName) + "'", PARENT_TABLE_NAME);

            if (this.IsMultipleRows)
                DisablePooling();

            this.m_strChildFill = null;
        }

        /// <summary>
        /// No owner ID is set here, so rows added after this load use the last ID set, or 0.
        /// </summary>
        public void LoadByName(string strName)
        {
            this.m_strChildFill = "SELECT c.* FROM " + PARENT_TABLE_NAME + " a JOIN " + this.ChildTableName + " c" +
                   " ON a." + ATTRIBUTE_ID_COLUMN + " = " + "c." + ATTRIBUTE_ID_COLUMN +
                   " WHERE a." + ATTRIBUTE_NAME_COLUMN + " = '" + Privitix.DAO.DAOBase.EscapeString(strName) + "'" +
                   " ORDER BY c." + ATTRIBUTE_ID_COLUMN;

            this.Fill("SELECT a.* FROM " + PARENT_TABLE_NAME + " a JOIN " + this.ChildTableName +
                   " c ON a." + ATTRIBUTE_ID_COLUMN + " = " + "c." + ATTRIBUTE_ID_COLUMN +
                   " WHERE a." + ATTRIBUTE_NAME_COLUMN + " = '" + Privitix.DAO.DAOBase.EscapeString(strName) + "'", PARENT_TABLE_NAME);

            if (this.IsMultipleRows)
                DisablePooling();

            this.m_strChildFill = null;
        }

        /// <summary>
        /// Only the attribute table load triggers the child fill. Loads of the child table itself
        /// do nothing here, which prevents a fill from triggering another fill without end.
        /// </summary>
        protected override void OnLoaded(string strTableName)
        {
            if (strTableName == PARENT_TABLE_NAME)
            {
                base.OnLoaded(strTableName);
                // Fills table attribute_type
                if (this.m_strChildFill != null)
                    this.Fill(this.m_strChildFill, this.ChildTableName);
            }
        }

        public virtual void Add<T>(Attribute<T> attribute)
        {
            // The pooled path is used only when the instance is empty or holds this same attribute
            // name. Any other name goes through the path that searches rows.
            if (this.PoolingEnabled && (this.IsBaseEmpty || (attribute.Name == GetString(ATTRIBUTE_NAME_COLUMN))))
            {
                if (this.IsBaseEmpty)
                {
                    SetString(AttributeWriterDAO.PARENT_TABLE_NAME, AttributeWriterDAO.ATTRIBUTE_NAME_COLUMN, attribute.Name);
                    bool bModified;
                    _SetValuePooled(AttributeWriterDAO.PARENT_TABLE_NAME, attribute, out bModified);
                    // Copies the attribute ID, which is still temporary and negative, into the
                    // child row. OnRowInserted replaces it after the insert.
                    SetInteger(ChildTableName, AttributeWriterDAO.ATTRIBUTE_ID_COLUMN, GetInteger(AttributeWriterDAO.PARENT_TABLE_NAME, AttributeWriterDAO.ATTRIBUTE_ID_COLUMN));
                    SetInteger(ChildTableName, SelectorIDColumn, m_iID);
                    // Set the timestamp of the current child row to Now
                    SetUtcDateTime(ChildTableName, "server_time_stamp", DateTime.UtcNow);
                }
                else
                {
                    bool bModified;
                    _SetValuePooled(AttributeWriterDAO.PARENT_TABLE_NAME, attribute, out bModified);
                    // The timestamp changes only when the value really changed, so rewriting the
                    // same value does not look like a change.
                    if (bModified)
                        SetUtcDateTime(ChildTableName, "server_time_stamp", DateTime.UtcNow);
                }
            }
            else
            {
                // Looks up an existing attribute by name. The name check uses ==, so it is
                // case-sensitive.
                DataRow row = base.FindRow(AttributeWriterDAO.PARENT_TABLE_NAME, dr => (GetString(AttributeWriterDAO.ATTRIBUTE_NAME_COLUMN, dr) == attribute.Name));

                if (row == null)
                {
                    // If there is no attribute of that name, then we need to create one and append a new row in the DataSet

                    // Create new row in attribute
                    row = DataSet.Tables[PARENT_TABLE_NAME].NewRow();
                    SetString(row, AttributeWriterDAO.ATTRIBUTE_NAME_COLUMN, attribute.Name);
                    bool bModified;
                    _SetValue(row, attribute, out bModified);
                    // The parent row must be added before the child row, because the child reads
                    // the parent's new temporary ID.
                    DataSet.Tables[PARENT_TABLE_NAME].Rows.Add(row);

                    // All new entries are modified
                    DataRow product_attributerow = DataSet.Tables[ChildTableName].NewRow();
                    SetInteger(product_attributerow, SelectorIDColumn, m_iID);
                    SetInteger(product_attributerow, AttributeWriterDAO.ATTRIBUTE_ID_COLUMN, GetInteger(AttributeWriterDAO.ATTRIBUTE_ID_COLUMN, row));
                    SetUtcDateTime(product_attributerow, "server_time_stamp", DateTime.UtcNow);
                    DataSet.Tables[ChildTableName].Rows.Add(product_attributerow);
                }
                else
                {
                    // The attribute already exist, only change the value

                    bool bModified;
                    _SetValue(row, attribute, out bModified);
                    if (bModified)
                    {
                        // Only change sync-time if modified.
                        int iAttributeID = GetInteger(AttributeWriterDAO.ATTRIBUTE_ID_COLUMN, row);
                        DataRow productAttributeRow = base.FindRow(ChildTableName, r => GetInteger(AttributeWriterDAO.ATTRIBUTE_ID_COLUMN, r) == iAttributeID);
                        if (productAttributeRow != null)
                        {
                            SetUtcDateTime(productAttributeRow, "server_time_stamp", DateTime.UtcNow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes only the attribute row. What happens to the child rows is decided by the
        /// relation's delete rule.
        /// </summary>
        public virtual void Remove(string strKey)
        {
            DataRow row = base.FindRow(AttributeWriterDAO.PARENT_TABLE_NAME, dr => (GetString(AttributeWriterDAO.ATTRIBUTE_NAME_COLUMN, dr) == strKey));

            // if no rows with this key, so we don't use it
            if (row != null)
                row.Delete();
        }

        public virtual void RemoveAll()
        {
            // Select() returns a copy of the rows, so deleting while looping does not change the
            // collection being looped over. Rows that are already deleted are skipped, because
            // deleting them again would throw.
            foreach (DataRow row in this.DataSet.Tables[AttributeWriterDAO.PARENT_TABLE_NAME].Select())
            {
                if (row.RowState != DataRowState.Deleted)
                    row.Delete();
            }
        }

        /// <summary>
        /// The flag is reset before each write. Any update of an attribute row that touches zero
        /// rows turns the whole write into an InvalidOperationException.
        /// </summary>
        public override void Update()
        {
            // Clear the update-failure flag
            this.m_bUpdateSuccess = true;

            // Try to write to database
            base.Update();

            if (!this.m_bUpdateSuccess)
                throw new InvalidOperationException("AttributeWriterDAO is no longer valid");
        }

        /// <summary>
        /// Remembers that the update failed when an update of an attribute row affected no rows,
        /// then continues with the normal behaviour of OnDataConcurrency.
        /// </summary>
        /// <param name="e"></param>
        public override void OnDataConcurrency(System.Data.Common.RowUpdatedEventArgs e)
        {
            // Only updates of the attribute table count as failures. Inserts, deletes and child
            // tables go to the base handling alone.
            if (e.StatementType == StatementType.Update && e.RecordsAffected == 0 &&
                e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                // Remember that we should throw an exception for this resultset
                this.m_bUpdateSuccess = false;
            }

            // Throw exception
            base.OnDataConcurrency(e);
        }

        /// <summary>
        /// Returns false and writes no value for types other than int, double, string and bool, yet
        /// attribute_type has already been set to that type's name.
        /// </summary>
        private bool _SetValue<T>(DataRow row, Attribute<T> attr, out bool bModified)
        {
            bModified = false;
            bool success = true;

            // Update attribute value type-column to name of type only if typename changed...
            if (GetString(ATTRIBUTE_TYPE_COLUMN, row) != typeof(T).FullName)
            {
                SetString(row, ATTRIBUTE_TYPE_COLUMN, typeof(T).FullName);
            }

            if (typeof(T) == typeof(int))
            {
                int iVal = (int)Convert.ChangeType(attr.Value, typeof(T));
                if (GetInteger(ATTRIBUTE_INT_VALUE_COLUMN, row) != iVal)
                {
                    bModified = true;
                    SetInteger(row, ATTRIBUTE_INT_VALUE_COLUMN, iVal);
                }
            }
            else if (typeof(T) == typeof(double))
            {
                double fVal = (double)Convert.ChangeType(attr.Value, typeof(T));
                if (GetDouble(ATTRIBUTE_DOUBLE_VALUE_COLUMN, row) != fVal)
                {
                    bModified = true;
                    SetDouble(row, ATTRIBUTE_DOUBLE_VALUE_COLUMN, fVal);
                }
            }
            else if (typeof(T) == typeof(string))
            {
                string strVal = (string)Convert.ChangeType(attr.Value, typeof(T));
                // Strings are compared with regard to case. A change only in letter case, for
                // example "abc" to "ABC", is written and updates the timestamp.
                if (String.Compare(GetString(ATTRIBUTE_STRING_VALUE_COLUMN, row), strVal, StringComparison.Ordinal) != 0)
                {
                    bModified = true;
                    SetString(row, ATTRIBUTE_STRING_VALUE_COLUMN, strVal);
                }
            }
            else if (typeof(T) == typeof(bool))
            {
                bool bVal = (bool)Convert.ChangeType(attr.Value, typeof(T));
                if (GetBool(ATTRIBUTE_BOOL_VALUE_COLUMN, row) != bVal)
                {
                    bModified = true;
                    SetBool(row, ATTRIBUTE_BOOL_VALUE_COLUMN, bVal);
                }
            }
            else
                success = false;   // The type is not supported by attribute-layer
            return success;
        }

        /// <summary>
        /// Same rules as _SetValue, but it works on the current pooled row of the named table
        /// instead of a given DataRow.
        /// </summary>
        private bool _SetValuePooled<T>(string strTableName, Attribute<T> attr, out bool bModified)
        {
            bModified = false;
            bool success = true;

            // Update attribute value type-column to name of type only if typename changed...
            if (GetString(strTableName, AttributeWriterDAO.ATTRIBUTE_TYPE_COLUMN) != typeof(T).FullName)
            {
                SetString(strTableName, AttributeWriterDAO.ATTRIBUTE_TYPE_COLUMN, typeof(T).FullName);
            }

            if (typeof(T) == typeof(int))
            {
                int iVal = (int)Convert.ChangeType(attr.Value, typeof(T));
                if (GetInteger(strTableName, AttributeWriterDAO.ATTRIBUTE_INT_VALUE_COLUMN) != iVal)
                {
                    bModified = true;
                    SetInteger(strTableName, AttributeWriterDAO.ATTRIBUTE_INT_VALUE_COLUMN, iVal);
                }
            }
            else if (typeof(T) == typeof(double))
            {
                double fVal = (double)Convert.ChangeType(attr.Value, typeof(T));
                if (GetDouble(strTableName, AttributeWriterDAO.ATTRIBUTE_DOUBLE_VALUE_COLUMN) != fVal)
                {
                    bModified = true;
                    SetDouble(strTableName, AttributeWriterDAO.ATTRIBUTE_DOUBLE_VALUE_COLUMN, fVal);
                }
            }
            else if (typeof(T) == typeof(string))
            {
                string strVal = (string)Convert.ChangeType(attr.Value, typeof(T));
                if (String.Compare(GetString(strTableName, AttributeWriterDAO.ATTRIBUTE_STRING_VALUE_COLUMN), strVal, StringComparison.Ordinal) != 0)
                {
                    bModified = true;
                    SetString(strTableName, AttributeWriterDAO.ATTRIBUTE_STRING_VALUE_COLUMN, strVal);
                }
            }
            else if (typeof(T) == typeof(bool))
            {
                bool bVal = (bool)Convert.ChangeType(attr.Value, typeof(T));
                if (GetBool(strTableName, AttributeWriterDAO.ATTRIBUTE_BOOL_VALUE_COLUMN) != bVal)
                {
                    bModified = true;
                    SetBool(strTableName, AttributeWriterDAO.ATTRIBUTE_BOOL_VALUE_COLUMN, bVal);
                }
            }
            else
                success = false;   // The type is not supported by attribute-layer
            return success;
        }

        /// <summary>
        /// Once the attribute row is inserted, the pooled child row gets the new database ID in
        /// place of the temporary negative one.
        /// </summary>
        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            if (e.Row.Table.TableName == AttributeWriterDAO.PARENT_TABLE_NAME)
            {
                base.OnRowInserted(e);
                if (this.PoolingEnabled)
                {
                    int iPoolID = GetInteger(AttributeWriterDAO.PARENT_TABLE_NAME, AttributeWriterDAO.ATTRIBUTE_ID_COLUMN);
                    SetInteger(ChildTableName, AttributeWriterDAO.ATTRIBUTE_ID_COLUMN, iPoolID);
                }
            }
        }

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
    } // end of class
} // end of namespace
