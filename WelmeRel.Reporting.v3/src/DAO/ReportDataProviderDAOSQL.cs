using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.DAO;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3.DAO
{
    /// <summary>
    /// A report data provider (reportv3_data_provider, bo_type giving its class) with its columns
    /// (reportv3_data_provider_column) and resolutions (reportv3_data_provider_resolution), whose
    /// classes are kept as type_id of loadable_type. Columns and resolutions come back as load
    /// arguments in the form Column.Load and Resolution.Load read.
    /// </summary>
    public abstract class ReportDataProviderDAOSQL : DAOItem
    {
        protected const string TABLE = "reportv3_data_provider";
        protected const string COLUMN_TABLE = "reportv3_data_provider_column";
        protected const string RESOLUTION_TABLE = "reportv3_data_provider_resolution";

        protected ReportDataProviderDAOSQL()
            : base(TABLE)
        {
        }

        public override void LoadByID(int iID)
        {
            // An ID with no row leaves the base empty, and this is turned into NotFoundException
            // rather than an empty item.
            Fill("SELECT * FROM " + TABLE + " WHERE report_data_provider_id = " + iID, TABLE);
            if (IsBaseEmpty)
                throw new NotFoundException("ReportDataProvider ID = " + iID + " does not exist");
        }

        public string Name
        {
            get { return GetString("name"); }
            set { SetString("name", value); }
        }

        public string Description
        {
            get { return GetString("description"); }
            set { SetString("description", value); }
        }

        /// <summary>
        /// The provider's own query (a ProviderQuery in reportv3_query).
        /// </summary>
        public int QueryID
        {
            get { return GetInteger("report_query_id"); }
            set { SetInteger("report_query_id", value); }
        }

        public bool ReadOnly
        {
            get { return GetBool("readonly"); }
            set { SetBool("readonly", value); }
        }

        public bool Deleted
        {
            get { return GetBool("deleted"); }
            set { SetBool("deleted", value); }
        }

        /// <summary>
        /// The stored columns as load arguments (col_*, with type_name and assembly_name).
        /// </summary>
        public List<Dictionary<string, object>> GetColumnArguments(int iProviderID)
        {
            // Rows come in col_order, then col_id, which is the order SaveColumns wrote them. A
            // column whose type_id has no loadable_type row is dropped by the inner join.
            return new ParameterizedReaderDAO().Rows(
                "SELECT c.col_id, c.col_name, c.col_description, c.col_custom_data, c.col_data_field, c.col_data_field_type, c.col_data_store_slot, c.col_data_store_table, " +
                "lt.type_id, lt.type_name, lt.assembly_name FROM " + COLUMN_TABLE + " c JOIN loadable_type lt ON lt.type_id = c.type_id " +
                "WHERE c.report_data_provider_id = ? ORDER BY c.col_order, c.col_id", iProviderID);
        }

        /// <summary>
        /// The stored resolutions as load arguments (res_id, res_cust_data, type_name, assembly_name).
        /// </summary>
        public List<Dictionary<string, object>> GetResolutionArguments(int iProviderID)
        {
            // Rows come in res_order, then res_id. As with columns, a resolution whose type_id has
            // no loadable_type row is dropped by the join.
            return new ParameterizedReaderDAO().Rows(
                "SELECT r.res_id, r.res_cust_data, lt.type_id, lt.type_name, lt.assembly_name FROM " + RESOLUTION_TABLE + " r JOIN loadable_type lt ON lt.type_id = r.type_id " +
                "WHERE r.report_data_provider_id = ? ORDER BY r.res_order, r.res_id", iProviderID);
        }

        /// <summary>
        /// Replaces the stored columns; columns get their stored col_id.
        /// </summary>
        public void SaveColumns(int iProviderID, IEnumerable<WelmeRel.Reporting.v3.Provider.Column> columns)
        {
            // Every stored column of the provider is removed first. Each column is then inserted
            // again with col_order 0, 1, 2… in enumeration order, so the stored order follows the
            // sequence passed in. An empty sequence leaves the provider with no columns.
            ExecuteNonQuery("DELETE FROM " + COLUMN_TABLE + " WHERE report_data_provider_id = ?", iProviderID);
            int iOrder = 0;
            ParameterizedReaderDAO reader = new ParameterizedReaderDAO();
            foreach (WelmeRel.Reporting.v3.Provider.Column column in columns)
            {
                // GetTypeID gives 0 for an unregistered class. Unless loadable_type holds type_id
                // 0, such a row is left out by the join in GetColumnArguments. Slot name and table
                // are written as null when the slot is empty, and the data type is stored by
                // FullName, or null when it has none.
                ExecuteNonQuery("INSERT INTO " + COLUMN_TABLE + " (report_data_provider_id, type_id, col_order, col_name, col_description, col_custom_data, col_data_field, col_data_field_type, col_data_store_slot, col_data_store_table) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                    iProviderID, GetTypeID(column.GetType()), iOrder++, column.Name, column.Description, column.CustomField,
                    column.DataField.Name, column.DataField.DataType == null ? null : column.DataField.DataType.FullName,
                    DbColumn.IsEmpty(column.ReportDataStoreSlot) ? null : column.ReportDataStoreSlot.ColumnName,
                    DbColumn.IsEmpty(column.ReportDataStoreSlot) ? null : column.ReportDataStoreSlot.SourceTable);
                // The new col_id is read back as the highest col_id of this provider. That is the
                // row just written only when col_id grows with each insert. A null result gives 0.
                object oID = reader.Scalar("SELECT MAX(col_id) FROM " + COLUMN_TABLE + " WHERE report_data_provider_id = ?", iProviderID);
                column.ID = oID == null ? 0 : Convert.ToInt32(oID, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Replaces the stored resolutions; resolutions get their stored res_id.
        /// </summary>
        public void SaveResolutions(int iProviderID, IEnumerable<WelmeRel.Reporting.v3.Provider.Resolution> resolutions)
        {
            // Stored resolutions are replaced the same way as columns: all are deleted, then each
            // is written with res_order 0, 1, 2… in enumeration order.
            ExecuteNonQuery("DELETE FROM " + RESOLUTION_TABLE + " WHERE report_data_provider_id = ?", iProviderID);
            int iOrder = 0;
            ParameterizedReaderDAO reader = new ParameterizedReaderDAO();
            foreach (WelmeRel.Reporting.v3.Provider.Resolution resolution in resolutions)
            {
                ExecuteNonQuery("INSERT INTO " + RESOLUTION_TABLE + " (report_data_provider_id, type_id, res_order, res_cust_data) VALUES (?, ?, ?, ?)",
                    iProviderID, GetTypeID(resolution.GetType()), iOrder++, resolution.CustomData);
                // The highest res_id of this provider is taken as the row just written, with null
                // read as 0.
                object oID = reader.Scalar("SELECT MAX(res_id) FROM " + RESOLUTION_TABLE + " WHERE report_data_provider_id = ?", iProviderID);
                resolution.ID = oID == null ? 0 : Convert.ToInt32(oID, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// IDs of the providers that are not deleted.
        /// </summary>
        public List<int> GetAllIDs()
        {
            List<int> lstIDs = new List<int>();
            // A NULL deleted counts as not deleted, the same as 0.
            foreach (Dictionary<string, object> row in new ParameterizedReaderDAO().Rows("SELECT report_data_provider_id FROM " + TABLE + " WHERE deleted IS NULL OR deleted = 0 ORDER BY report_data_provider_id"))
                lstIDs.Add(Convert.ToInt32(row["report_data_provider_id"], CultureInfo.InvariantCulture));
            return lstIDs;
        }

        /// <summary>
        /// ID of the provider with that name (not deleted), or 0.
        /// </summary>
        public int GetIDByName(string strName)
        {
            // When several providers that are not deleted share the name, MIN gives the lowest ID.
            // No match gives null, which is read as 0.
            object o = new ParameterizedReaderDAO().Scalar("SELECT MIN(report_data_provider_id) FROM " + TABLE + " WHERE name = ? AND (deleted IS NULL OR deleted = 0)", strName);
            return o == null ? 0 : Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// type_id of a registered loadable type (0 when it is not registered).
        /// </summary>
        public static int GetTypeID(Type type)
        {
            // The match is on FullName alone, so the assembly plays no part. MAX picks the highest
            // type_id when a name is registered more than once. Only deleted = 0 matches here;
            // unlike in GetAllIDs, a NULL deleted does not.
            object o = new ParameterizedReaderDAO().Scalar("SELECT MAX(type_id) FROM loadable_type WHERE type_name = ? AND deleted = 0", type.FullName);
            return o == null ? 0 : Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// There are no members, so both engines use the SQL of the base class as it is.
    /// </summary>
    public class ReportDataProviderDAOMySQL : ReportDataProviderDAOSQL
    {
    }

    public class ReportDataProviderDAOMSSQL : ReportDataProviderDAOSQL
    {
    }
}
