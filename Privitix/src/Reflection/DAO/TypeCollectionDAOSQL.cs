using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Privitix.DAO;
using NLog;

namespace Privitix.Reflection.DAO
{
    /// <summary>
    /// The rows of loadable_type held in a DataSet. The Load methods fill it, the type info
    /// methods find and change rows by assembly and type name, and Update writes the changes.
    /// </summary>
    public abstract class TypeCollectionDAOSQL : DAOList
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private const string TABLE_NAME = "loadable_type";

        /// <summary>
        /// The type of the last row inserted by Update; null until an insert has been written.
        /// </summary>
        private Nullable<LoadableType> m_lastInserted = null;

        protected TypeCollectionDAOSQL()
            : base(TABLE_NAME)
        {
        }

        #region Load
        /// <summary>
        /// All types, deleted ones included.
        /// </summary>
        public virtual void LoadAll()
        {
            Fill("SELECT * FROM " + TABLE_NAME + " ORDER BY type_id", TABLE_NAME);
        }

        public virtual void LoadDeleted()
        {
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE deleted = 1 ORDER BY type_id", TABLE_NAME);
        }

        /// <summary>
        /// Types not marked deleted.
        /// </summary>
        public virtual void Load()
        {
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE deleted = 0 ORDER BY type_id", TABLE_NAME);
        }

        /// <summary>
        /// Types not marked deleted whose base type (the nearest class with BaseTypeAttribute, as
        /// stored by TypeManager) is baseType.
        /// </summary>
        public virtual void LoadByBaseType(Type baseType)
        {
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE deleted = 0 AND base_type_name = '" +
                EscapeString(baseType.FullName) + "' ORDER BY type_id", TABLE_NAME);
        }
        #endregion

        #region Type info
        public virtual void AddTypeInfo(string strAssemblyName, string strTypeName, string strBaseType,
            string strTypeDescription, string strBaseTypeDescription, string strVersion)
        {
            DataRow row = BaseTable.NewRow();
            SetString(row, "assembly_name", strAssemblyName);
            SetString(row, "type_name", strTypeName);
            SetString(row, "base_type_name", strBaseType);
            SetString(row, "type_description", strTypeDescription);
            SetString(row, "base_type_description", strBaseTypeDescription);
            SetString(row, "version", strVersion);
            SetBool(row, "deleted", false);
            BaseTable.Rows.Add(row);
        }

        /// <summary>
        /// Marks the type deleted; the row stays so its ID remains valid.
        /// </summary>
        public virtual void RemoveTypeInfo(string strAssemblyName, string strTypeName)
        {
            SetBool(m_GetRow(strAssemblyName, strTypeName), "deleted", true);
        }

        public virtual void RemoveTypeInfoPermanently(string strAssemblyName, string strTypeName)
        {
            m_GetRow(strAssemblyName, strTypeName).Delete();
        }

        public virtual bool ContainsTypeInfo(string strAssemblyName, string strTypeName)
        {
            return m_FindRow(strAssemblyName, strTypeName) != null;
        }

        /// <summary>
        /// True when the stored version equals strVersion. dbInDB is the stored version (0.0.0.0
        /// when none is stored), or null when the type is not in the collection.
        /// </summary>
        public virtual bool ContainsTypeInfoVersion(string strAssemblyName, string strTypeName, string strVersion, out Version dbInDB)
        {
            dbInDB = null;
            DataRow row = m_FindRow(strAssemblyName, strTypeName);
            if (row == null)
            {
                return false;
            }
            dbInDB = m_ToVersion(GetString("version", row));
            return m_ToVersion(strVersion) == dbInDB;
        }

        public virtual int GetTypeInfoDatabaseID(string strAssemblyName, string strTypeName)
        {
            return GetInteger("type_id", m_GetRow(strAssemblyName, strTypeName));
        }

        public virtual void UpdateVersion(string strAssemblyName, string strTypeName, string strVersion)
        {
            SetString(m_GetRow(strAssemblyName, strTypeName), "version", strVersion);
        }

        public virtual void UpdateDescription(string strAssemblyName, string strTypeName, string strTypeDescription, string strBaseTypeDescription)
        {
            DataRow row = m_GetRow(strAssemblyName, strTypeName);
            SetString(row, "type_description", strTypeDescription);
            SetString(row, "base_type_description", strBaseTypeDescription);
        }

        public virtual void UpdateAssemblyName(string strOldAssemblyName, string strNewAssemblyName, string strTypeName)
        {
            m_nlog.Info("Loadable type {0} moved from assembly {1} to {2}", strTypeName, strOldAssemblyName, strNewAssemblyName);
            SetString(m_GetRow(strOldAssemblyName, strTypeName), "assembly_name", strNewAssemblyName);
        }

        public virtual void UpdateBaseTypeName(string strAssemblyName, string strTypeName, string strBaseType)
        {
            SetString(m_GetRow(strAssemblyName, strTypeName), "base_type_name", strBaseType);
        }

        public virtual bool IsDeleted(string strAssemblyName, string strTypeName)
        {
            DataRow row = m_FindRow(strAssemblyName, strTypeName);
            return row != null && GetBool("deleted", row);
        }

        public virtual void Undelete(LoadableType typeInfo)
        {
            SetBool(m_GetRow(typeInfo.AssemblyName, typeInfo.TypeName), "deleted", false);
        }

        public Nullable<LoadableType> LastInserted
        {
            get { return m_lastInserted; }
        }
        #endregion

        #region List
        /// <summary>
        /// The row at index as a LoadableType.
        /// </summary>
        public override object this[int index]
        {
            get
            {
                try
                {
                    return m_ToLoadableType(BaseTable.Rows[index]);
                }
                catch (IndexOutOfRangeException)
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
            set
            {
                throw new NotSupportedException("Loadable types are changed through the type info methods");
            }
        }

        /// <summary>
        /// Items are built by the indexer, so no item type is created.
        /// </summary>
        protected override Type GetItemType()
        {
            return null;
        }
        #endregion

        /// <summary>
        /// After the base has stored the new type_id in the row, the row is kept as LastInserted.
        /// </summary>
        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);
            if (e.Row.Table.TableName == TABLE_NAME)
            {
                m_lastInserted = m_ToLoadableType(e.Row);
            }
        }

        private DataRow m_FindRow(string strAssemblyName, string strTypeName)
        {
            return FindRow(TABLE_NAME, dr => GetString("assembly_name", dr) == strAssemblyName && GetString("type_name", dr) == strTypeName);
        }

        private DataRow m_GetRow(string strAssemblyName, string strTypeName)
        {
            DataRow row = m_FindRow(strAssemblyName, strTypeName);
            if (row == null)
            {
                throw new NotFoundException(string.Format("Loadable type {0} in assembly {1} is not in the collection", strTypeName, strAssemblyName));
            }
            return row;
        }

        /// <summary>
        /// Null columns are left out, so LoadableType uses its defaults for them.
        /// </summary>
        private static LoadableType m_ToLoadableType(DataRow row)
        {
            DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default;
            Dictionary<string, object> dicRow = new Dictionary<string, object>();
            foreach (DataColumn column in row.Table.Columns)
            {
                object oValue = row[column, version];
                if (oValue != DBNull.Value)
                {
                    dicRow[column.ColumnName] = column.ColumnName == "type_id" ? Convert.ToInt32(oValue) : oValue;
                }
            }
            return new LoadableType(dicRow, 0);
        }

        private static Version m_ToVersion(string strVersion)
        {
            return string.IsNullOrEmpty(strVersion) ? new Version(0, 0, 0, 0) : new Version(strVersion);
        }
    }
}
