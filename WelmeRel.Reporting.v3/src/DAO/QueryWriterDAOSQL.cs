using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
    /// <summary>
    /// Writes a report query (reportv3_query) with its parameters (reportv3_query_parameter) and,
    /// for speed queries, its indexes (reportv3_query_index, reportv3_query_index_column). The
    /// query and parameter types are kept as type_id of loadable_type. query_version goes up by
    /// one whenever the text, parameters or indexes change.
    /// </summary>
    public class QueryWriterDAOSQL : DAOItem
    {
        private const string TABLE = "reportv3_query";
        private const string PARAMETER_TABLE = "reportv3_query_parameter";
        private const string INDEX_TABLE = "reportv3_query_index";
        private const string INDEX_COLUMN_TABLE = "reportv3_query_index_column";

        /// <summary>
        /// Null means not read yet; the getters load the stored rows on first use.
        /// </summary>
        private List<ReportSqlParameter> m_lstParameters;
        private List<Index> m_lstIndexes;
        /// <summary>
        /// Set when the text, parameters or indexes change. It drives both the version bump and the
        /// rewrite of the child rows in Update.
        /// </summary>
        private bool m_bChildrenChanged;
        private int m_iUpdatedVersion;

        public QueryWriterDAOSQL()
            : base(TABLE)
        {
        }

        public override void LoadByID(int iID)
        {
            // Cached children are dropped, so a reload shows the stored parameters and indexes.
            Fill("SELECT * FROM " + TABLE + " WHERE report_query_id = " + iID, TABLE);
            if (IsBaseEmpty)
                throw new NotFoundException("Query ID = " + iID + " does not exist");
            m_ResetChildren();
        }

        /// <summary>
        /// Loads the query of that name that has no scope; nothing is loaded when there is none.
        /// </summary>
        public void LoadByName(string strName)
        {
            // "scope IS NULL" is needed because "scope = NULL" matches no row in SQL.
            object oID = new ParameterizedReaderDAO().Scalar("SELECT report_query_id FROM " + TABLE + " WHERE name = ? AND scope IS NULL", strName);
            if (oID != null)
                LoadByID(Convert.ToInt32(oID, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Loads the query of that name in the scope; nothing is loaded when there is none.
        /// </summary>
        public void LoadByName(string strName, string strScopeID)
        {
            object oID = new ParameterizedReaderDAO().Scalar("SELECT report_query_id FROM " + TABLE + " WHERE name = ? AND scope = ?", strName, strScopeID);
            if (oID != null)
                LoadByID(Convert.ToInt32(oID, CultureInfo.InvariantCulture));
        }

        public string Name
        {
            get { return GetString("name"); }
            set { SetString("name", value); }
        }

        public string ScopeID
        {
            get { return GetString("scope"); }
            set { SetString("scope", value); }
        }

        /// <summary>
        /// query holds the MySQL text and query_alt1 holds the T-SQL text.
        /// </summary>
        public Query.QueryTexts QueryText
        {
            get { return new Query.QueryTexts(GetString("query"), GetString("query_alt1")); }
            set
            {
                Query.QueryTexts old = QueryText;
                // Setting the same texts again does not raise the version.
                if (old.MySQL != value.MySQL || old.TSQL != value.TSQL)
                    m_bChildrenChanged = true;
                SetString("query", value.MySQL);
                SetString("query_alt1", value.TSQL);
            }
        }

        public bool IsInternal
        {
            get { return GetBool("is_internal"); }
            set { SetBool("is_internal", value); }
        }

        /// <summary>
        /// Full name of the query class; stored as the type_id of its loadable_type row.
        /// </summary>
        public string Type
        {
            get
            {
                int iTypeID = GetInteger("type_id");
                if (iTypeID == 0)
                    return null;
                object o = new ParameterizedReaderDAO().Scalar("SELECT type_name FROM loadable_type WHERE type_id = ?", iTypeID);
                return o == null ? null : o.ToString();
            }
            set
            {
                // A name that is not registered stores 0, which reads back as null.
                SetInteger("type_id", m_GetTypeID(value));
            }
        }

        public int Version
        {
            get { return GetInteger("query_version"); }
        }

        /// <summary>
        /// The version before the last Update.
        /// </summary>
        public int UpdatedVersion
        {
            get { return m_iUpdatedVersion; }
        }

        public Query.BOItemIDField BOField
        {
            get
            {
                string strField = GetString("bo_item_id_field_name");
                if (string.IsNullOrEmpty(strField))
                    return null;
                return new Query.BOItemIDField() { FieldAlias = strField, BaseTableName = GetString("bo_item_id_table_name"), IDColumnName = GetString("bo_item_id_column_name") };
            }
            set
            {
                if (value == null)
                {
                    SetString("bo_item_id_field_name", null);
                    SetString("bo_item_id_table_name", null);
                    SetString("bo_item_id_column_name", null);
                }
                else
                {
                    SetString("bo_item_id_field_name", value.FieldAlias);
                    SetString("bo_item_id_table_name", value.BaseTableName);
                    SetString("bo_item_id_column_name", value.IDColumnName);
                }
            }
        }

        /// <summary>
        /// The parameters; the stored ones until new ones are set. Entries that are null (types
        /// that could not be loaded) are not written.
        /// </summary>
        public IEnumerable<ReportSqlParameter> Parameters
        {
            get
            {
                // A new query starts with no parameters; a stored one reads its parameters through
                // QueryReader.
                if (m_lstParameters == null)
                {
                    m_lstParameters = new List<ReportSqlParameter>();
                    if (!IsBaseNew)
                    {
                        Query query = new QueryReader().GetQuery(ID);
                        if (query != null)
                            m_lstParameters.AddRange(query.Parameters);
                    }
                }
                return m_lstParameters;
            }
            set
            {
                // The sequence is copied. Any set, even with equal parameters, counts as a change.
                m_lstParameters = value == null ? new List<ReportSqlParameter>() : new List<ReportSqlParameter>(value);
                m_bChildrenChanged = true;
            }
        }

        public IEnumerable<Index> Indexes
        {
            get
            {
                if (m_lstIndexes == null)
                {
                    m_lstIndexes = new List<Index>();
                    if (!IsBaseNew)
                        m_lstIndexes.AddRange(m_ReadIndexes(ID));
                }
                return m_lstIndexes;
            }
        }

        public void ClearIndexes()
        {
            m_lstIndexes = new List<Index>();
            m_bChildrenChanged = true;
        }

        public void AddIndex(Index index)
        {
            // Loads the stored indexes first so that adding one keeps the existing ones.
            if (m_lstIndexes == null)
                m_lstIndexes = new List<Index>(Indexes);
            m_lstIndexes.Add(index);
            m_bChildrenChanged = true;
        }

        /// <summary>
        /// ID of the report definition that uses this query, or 0.
        /// </summary>
        public int GetDefinitionID()
        {
            // When several definitions use the query, the first row returned is taken.
            object o = new ParameterizedReaderDAO().Scalar("SELECT report_definition_id FROM reportv3_report_definition WHERE query_id = ?", ID);
            return o == null ? 0 : Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Removes every query of a scope with its parameters and indexes.
        /// </summary>
        public void DeleteScope(string strScopeID)
        {
            // IDs are collected before any delete, so reading is finished before rows are removed.
            List<int> lstIDs = new List<int>();
            foreach (Dictionary<string, object> row in new ParameterizedReaderDAO().Rows("SELECT report_query_id FROM " + TABLE + " WHERE scope = ?", strScopeID))
                lstIDs.Add(Convert.ToInt32(row["report_query_id"], CultureInfo.InvariantCulture));
            foreach (int iID in lstIDs)
                m_DeleteQuery(iID);
        }

        /// <summary>
        /// Removes queries of scopes (report definitions) that no longer exist.
        /// </summary>
        public void DeleteOrphans()
        {
            // A scope is orphaned when no definition row has it, or when only deleted ones have
            // it.
            List<int> lstIDs = new List<int>();
            foreach (Dictionary<string, object> row in new ParameterizedReaderDAO().Rows(
                "SELECT q.report_query_id FROM " + TABLE + " q WHERE q.scope IS NOT NULL AND NOT EXISTS " +
                "(SELECT 1 FROM reportv3_report_definition rd WHERE rd.scope = q.scope AND (rd.deleted IS NULL OR rd.deleted = 0))"))
                lstIDs.Add(Convert.ToInt32(row["report_query_id"], CultureInfo.InvariantCulture));
            foreach (int iID in lstIDs)
                m_DeleteQuery(iID);
        }

        public override void Update()
        {
            bool bRemoved = IsBaseDataRowDeleted;
            int iID = IsBaseNew ? 0 : ID;
            // The version before this update; 0 for a new query.
            m_iUpdatedVersion = IsBaseNew ? 0 : Version;

            // The new version is set before base.Update, so it is written with the row. A new
            // query gets version 1.
            if (!bRemoved && (IsBaseNew || m_bChildrenChanged))
            {
                SetInteger("query_version", m_iUpdatedVersion + 1);
            }

            // The ID was taken before base.Update. Children of a removed query are deleted while
            // its row still exists.
            if (bRemoved)
            {
                m_DeleteChildren(iID);
            }

            base.Update();

            if (!bRemoved && m_bChildrenChanged)
            {
                // Read again after base.Update, because a new query has no ID until it is inserted
                // (iID was 0).
                iID = ID;
                // Children are replaced whole: the stored rows are deleted, then the current lists
                // are written.
                m_DeleteChildren(iID);
                m_WriteParameters(iID);
                m_WriteIndexes(iID);
            }
            m_bChildrenChanged = false;
        }

        private void m_ResetChildren()
        {
            m_lstParameters = null;
            m_lstIndexes = null;
            m_bChildrenChanged = false;
        }

        private void m_DeleteQuery(int iID)
        {
            m_DeleteChildren(iID);
            ExecuteNonQuery("DELETE FROM " + TABLE + " WHERE report_query_id = ?", iID);
        }

        private void m_DeleteChildren(int iID)
        {
            // Index columns go first, because they are found through the index rows deleted next.
            ExecuteNonQuery("DELETE FROM " + INDEX_COLUMN_TABLE + " WHERE report_query_index_id IN (SELECT report_query_index_id FROM " + INDEX_TABLE + " WHERE report_query_id = ?)", iID);
            ExecuteNonQuery("DELETE FROM " + INDEX_TABLE + " WHERE report_query_id = ?", iID);
            ExecuteNonQuery("DELETE FROM " + PARAMETER_TABLE + " WHERE report_query_id = ?", iID);
        }

        private void m_WriteParameters(int iID)
        {
            foreach (ReportSqlParameter p in Parameters)
            {
                if (p == null)
                    continue;
                // type_id is 0 for an unregistered type. Values are stored as invariant-culture
                // text.
                ExecuteNonQuery("INSERT INTO " + PARAMETER_TABLE + " (report_query_id, type_id, param_name, multi, value_field, label_field, user_def_value, data_type, default_value, custom_value) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                    iID,
                    m_GetTypeID(p.GetType().FullName),
                    p.Name,
                    p.MultiValue ? 1 : 0,
                    m_Field(p, "value_field"),
                    m_Field(p, "label_field"),
                    m_Field(p, "user_def_value"),
                    p.DataType == null ? null : p.DataType.FullName,
                    p.DefaultValue == null ? null : Convert.ToString(p.DefaultValue, CultureInfo.InvariantCulture),
                    m_Field(p, "custom_value"));
            }
        }

        private void m_WriteIndexes(int iID)
        {
            if (m_lstIndexes == null)
                return;
            ParameterizedReaderDAO reader = new ParameterizedReaderDAO();
            foreach (Index index in m_lstIndexes)
            {
                ExecuteNonQuery("INSERT INTO " + INDEX_TABLE + " (report_query_id, index_name) VALUES (?, ?)", iID, index.Name);
                // The insert does not return the new ID, so it is read back as the highest ID with
                // this query and name. With duplicate names this is the row just inserted.
                object oIndexID = reader.Scalar("SELECT MAX(report_query_index_id) FROM " + INDEX_TABLE + " WHERE report_query_id = ? AND index_name = ?", iID, index.Name);
                int iIndexID = Convert.ToInt32(oIndexID, CultureInfo.InvariantCulture);
                foreach (IndexColumn column in index.Columns)
                {
                    ExecuteNonQuery("INSERT INTO " + INDEX_COLUMN_TABLE + " (report_query_index_id, column_name, column_order, column_direction) VALUES (?, ?, ?, ?)",
                        iIndexID, column.Name, column.Order, (int)column.Direction);
                }
            }
        }

        private static List<Index> m_ReadIndexes(int iID)
        {
            Dictionary<int, Index> diIndexes = new Dictionary<int, Index>();
            List<Index> lstIndexes = new List<Index>();
            // The LEFT JOIN keeps indexes without columns. The ordering adds indexes in ID order
            // and columns in column_order.
            foreach (Dictionary<string, object> row in new ParameterizedReaderDAO().Rows(
                "SELECT i.report_query_index_id, i.index_name, c.column_name, c.column_order, c.column_direction FROM " + INDEX_TABLE + " i LEFT JOIN " + INDEX_COLUMN_TABLE +
                " c ON c.report_query_index_id = i.report_query_index_id WHERE i.report_query_id = ? ORDER BY i.report_query_index_id, c.column_order", iID))
            {
                int iIndexID = Convert.ToInt32(row["report_query_index_id"], CultureInfo.InvariantCulture);
                Index index;
                if (!diIndexes.TryGetValue(iIndexID, out index))
                {
                    index = new Index(Convert.ToString(row["index_name"], CultureInfo.InvariantCulture));
                    diIndexes[iIndexID] = index;
                    lstIndexes.Add(index);
                }
                // A null column_name is the row of an index without columns.
                if (row["column_name"] != null)
                {
                    index.AddColumn(new IndexColumn(Convert.ToString(row["column_name"], CultureInfo.InvariantCulture),
                        Convert.ToInt32(row["column_order"] ?? 0, CultureInfo.InvariantCulture),
                        (ColumnDirection)Convert.ToInt32(row["column_direction"] ?? 0, CultureInfo.InvariantCulture)));
                }
            }
            return lstIndexes;
        }

        /// <summary>
        /// Missing, null and DBNull values all give null. Other values become invariant-culture
        /// text.
        /// </summary>
        private static object m_Field(ReportSqlParameter p, string strField)
        {
            object o;
            if (p.Fields.TryGetValue(strField, out o) && o != null && !(o is DBNull))
                return Convert.ToString(o, CultureInfo.InvariantCulture);
            return null;
        }

        /// <summary>
        /// type_id of the (not deleted) loadable type with that full name, 0 when it is not
        /// registered.
        /// </summary>
        private static int m_GetTypeID(string strTypeName)
        {
            if (string.IsNullOrEmpty(strTypeName))
                return 0;
            // MAX gives the highest type_id when a name is registered twice. It gives NULL when
            // the name is not registered at all, and that returns 0.
            object o = new ParameterizedReaderDAO().Scalar("SELECT MAX(type_id) FROM loadable_type WHERE type_name = ? AND deleted = 0", strTypeName);
            return o == null ? 0 : Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }
    }
}
