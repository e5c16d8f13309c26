/*
 * Loads report query definitions from the database and rebuilds them as Query objects, with their
 * parameters and, for SpeedQuery instances, their indexes. Each public method writes one SELECT
 * into m_strSQL, which GetSqlCommand returns, and then reads the results through
 * ExecuteQueryReader. The statement must therefore be stored before enumeration starts, and the
 * field is shared by every call on an instance. The SELECT joins each query to its parameters,
 * template read-only flag, indexes and index columns, so one query spans several rows.
 * ExecuteQueryReader folds consecutive rows with the same report_query_id back into one object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3.DAO
{
    public abstract class QueryReaderDAOSQL : DAOReaderBase
    {
        /// <summary>
        /// SQL text set by the most recent public method and returned by GetSqlCommand. A later
        /// call on the same instance replaces it, even while a GetByScope result has not yet been
        /// enumerated.
        /// </summary>
        private string m_strSQL;

        /// <summary>
        /// Fetches one query by ID. The filter matches at most one report_query_id, so the first
        /// object yielded is the whole query. The result is null when no row matches, because
        /// ExecuteQueryReader then yields nothing.
        /// </summary>
        public Query GetQuery(int iQueryID)
        {
            Query query = null;
            
            m_strSQL = "SELECT rq.*, ltq.type_id AS q_type_id, ltq.assembly_name AS q_assembly_name, ltq.type_name AS q_type_name, " +
                "rp.*, ltp.type_id AS p_type_id, ltp.assembly_name AS p_assembly_name, ltp.type_name AS p_type_name, t.readonly" +
		" ,rqi.report_query_index_id, rqi.index_name, rqic.column_name, rqic.column_order, rqic.column_direction" +
		" FROM reportv3_query rq " +
                "JOIN loadable_type ltq ON ltq.type_id = rq.type_id " +
                "LEFT JOIN reportv3_query_parameter rp ON rq.report_query_id = rp.report_query_id " +
                "LEFT JOIN loadable_type ltp ON rp.type_id = ltp.type_id " +
                "LEFT JOIN template t ON rq.report_query_id = t.object_id AND rq.bo_type = t.object_type" +
		" LEFT JOIN reportv3_query_index rqi ON rq.report_query_id = rqi.report_query_id" +
		" LEFT JOIN reportv3_query_index_column rqic ON rqi.report_query_index_id = rqic.report_query_index_id" +
                " WHERE rq.report_query_id = " + iQueryID;

            // Breaking after the first item is enough: ExecuteQueryReader yields a query only
            // after it has read all of that query's rows or reached the end, so the object is
            // already complete.
            foreach (Query q in ExecuteQueryReader())
            {
                query = q;
                break;
            }
            return query;
        }

        /// <summary>
        /// Looks up a query by name. A null strScopeID adds no scope condition; otherwise queries
        /// in that scope and global ones with a null scope both match. The first object built is
        /// returned, or null when none match. The statement has no ORDER BY, so when several
        /// queries share the name, which one comes first depends on the order in which the database
        /// returns rows.
        /// </summary>
        public Query GetQuery(string strName, string strScopeID)
        {
            Query query = null;

            m_strSQL = "SELECT rq.*, ltq.type_id AS q_type_id, ltq.assembly_name AS q_assembly_name, ltq.type_name AS q_type_name, " +
                "rp.*, ltp.type_id AS p_type_id, ltp.assembly_name AS p_assembly_name, ltp.type_name AS p_type_name, t.readonly" +
		" ,rqi.report_query_index_id, rqi.index_name, rqic.column_name, rqic.column_order, rqic.column_direction" +
		" FROM reportv3_query rq " +
                "JOIN loadable_type ltq ON ltq.type_id = rq.type_id " +
                "LEFT JOIN reportv3_query_parameter rp ON rq.report_query_id = rp.report_query_id " +
                "LEFT JOIN loadable_type ltp ON rp.type_id = ltp.type_id " +
                "LEFT JOIN template t ON rq.report_query_id = t.object_id AND rq.bo_type = t.object_type" +
		" LEFT JOIN reportv3_query_index rqi ON rq.report_query_id = rqi.report_query_id" +
		" LEFT JOIN reportv3_query_index_column rqic ON rqi.report_query_index_id = rqic.report_query_index_id" +
                " WHERE rq.name = '" + EscapeString(strName) + "'" + (strScopeID != null ? " AND (scope = '" + EscapeString(strScopeID) + "'" 
                + " OR scope IS NULL)" : string.Empty);

            foreach (Query q in ExecuteQueryReader())
            {
                query = q;
                break;
            }
            return query;
        }

        /// <summary>
        /// Returns all queries that belongs to the specified scope. 
        /// </summary>
        /// <param name="strScope">The current scope.</param>
        /// <param name="bScopeOnly">False: Returns all global queries and all queries in the specified scopes. 
        /// True: Returns all queries in the specified scope.</param>
        /// <returns></returns>
        public IEnumerable<Query> GetByScope(string strScope, bool bScopeOnly)
        {
            // As an iterator method, none of this runs until the result is enumerated, so m_strSQL
            // is assigned at that point and not when GetByScope is called. With a scope, the SQL
            // returns global queries plus that scope's queries; with null it has no WHERE and
            // returns every query. ORDER BY keeps each query's rows together, as
            // ExecuteQueryReader needs.
            m_strSQL = "SELECT rq.*, ltq.type_id AS q_type_id, ltq.assembly_name AS q_assembly_name, ltq.type_name AS q_type_name, " +
                "rp.*, ltp.type_id AS p_type_id, ltp.assembly_name AS p_assembly_name, ltp.type_name AS p_type_name, t.readonly" +
		" ,rqi.report_query_index_id, rqi.index_name, rqic.column_name, rqic.column_order, rqic.column_direction" +
		" FROM reportv3_query rq " +
                "JOIN loadable_type ltq ON ltq.type_id = rq.type_id " +
                "LEFT JOIN reportv3_query_parameter rp ON rq.report_query_id = rp.report_query_id " +
                "LEFT JOIN loadable_type ltp ON rp.type_id = ltp.type_id " +
                "LEFT JOIN template t ON rq.report_query_id = t.object_id AND rq.bo_type = t.object_type" +
		" LEFT JOIN reportv3_query_index rqi ON rq.report_query_id = rqi.report_query_id" +
		" LEFT JOIN reportv3_query_index_column rqic ON rqi.report_query_index_id = rqic.report_query_index_id" +
                " " + (strScope != null ? "WHERE rq.scope IS NULL OR rq.scope = '" + EscapeString(strScope) + "'" : "") + " ORDER BY rq.report_query_id";

            foreach (Query q in ExecuteQueryReader())
            {
                // Filtering happens in memory. With bScopeOnly true, only queries whose ScopeID
                // equals strScope pass, so global ones are dropped; with false, everything the SQL
                // returned passes. Example: for scope "A" with one global query and one "A" query,
                // both are yielded when bScopeOnly is false and only the "A" one when it is true.
                // A null strScope with true keeps only queries whose ScopeID is null.
                if (bScopeOnly && strScope == q.ScopeID)
                {
                    yield return q;
                }
                else
                {
                    if (bScopeOnly)
                    {
                        continue;
                    }
                    yield return q;
                }
            }
        }

        /// <summary>
        /// Returns every stored query, ordered by report_query_id so that each query's joined rows
        /// arrive together. Copying into a List runs the whole read immediately, unlike the lazy
        /// GetByScope.
        /// </summary>
        public IEnumerable<Query> GetAll()
        {
            m_strSQL = "SELECT rq.*, ltq.type_id AS q_type_id, ltq.assembly_name AS q_assembly_name, ltq.type_name AS q_type_name, " +
                "rp.*, ltp.type_id AS p_type_id, ltp.assembly_name AS p_assembly_name, ltp.type_name AS p_type_name, t.readonly" +
		" ,rqi.report_query_index_id, rqi.index_name, rqic.column_name, rqic.column_order, rqic.column_direction" +
		" FROM reportv3_query rq " +
                "JOIN loadable_type ltq ON ltq.type_id = rq.type_id " +
                "LEFT JOIN reportv3_query_parameter rp ON rq.report_query_id = rp.report_query_id " +
                "LEFT JOIN loadable_type ltp ON rp.type_id = ltp.type_id " +
                "LEFT JOIN template t ON rq.report_query_id = t.object_id AND rq.bo_type = t.object_type" +
		" LEFT JOIN reportv3_query_index rqi ON rq.report_query_id = rqi.report_query_id" +
		" LEFT JOIN reportv3_query_index_column rqic ON rqi.report_query_index_id = rqic.report_query_index_id" +
                " ORDER BY rq.report_query_id";

            return new List<Query>(ExecuteQueryReader());
        }

        /// <summary>
        /// Builds the same joined statement as GetQuery(int) and likewise returns the single
        /// matching query or null.
        /// </summary>
        public Query GetById(int iQueryID)
        {
            m_strSQL = "SELECT rq.*, ltq.type_id AS q_type_id, ltq.assembly_name AS q_assembly_name, ltq.type_name AS q_type_name, " +
                "rp.*, ltp.type_id AS p_type_id, ltp.assembly_name AS p_assembly_name, ltp.type_name AS p_type_name, t.readonly" +
		"	,rqi.report_query_index_id, rqi.index_name, rqic.column_name, rqic.column_order, rqic.column_direction " +
		" FROM reportv3_query rq " +
                "JOIN loadable_type ltq ON ltq.type_id = rq.type_id " +
                "LEFT JOIN reportv3_query_parameter rp ON rq.report_query_id = rp.report_query_id " +
                "LEFT JOIN loadable_type ltp ON rp.type_id = ltp.type_id " +
                "LEFT JOIN template t ON rq.report_query_id = t.object_id AND rq.bo_type = t.object_type " +
		" LEFT JOIN reportv3_query_index rqi ON rq.report_query_id = rqi.report_query_id " +
		" LEFT JOIN reportv3_query_index_column rqic ON rqi.report_query_index_id = rqic.report_query_index_id" +
		" WHERE rq.report_query_id = " + iQueryID;

            Query query = null;
            foreach (Query q in ExecuteQueryReader())
            {
                query = q;
                break;
            }
            return query;
        }

        /// <summary>
        /// Turns the joined result rows into Query objects. The current query's header columns are
        /// held in locals while its parameters, indexes and index columns accumulate. When
        /// report_query_id changes, the held query is built and yielded, and the locals restart
        /// from the new row; the last query is built after the loop. Rows of one query must
        /// therefore be adjacent. Because the joins multiply rows, parameters, indexes and columns
        /// are deduplicated. Example: one query with 2 parameters and 1 index of 3 columns gives 6
        /// rows, which collapse to 2 parameters and 3 columns.
        /// </summary>
        protected virtual IEnumerable<Query> ExecuteQueryReader()
        {
            // 0 marks that no row has been read yet. It also gates the final build after the loop,
            // so an empty result yields nothing.
            int id = 0;//Query
            Query qBase = null;

            string strName = null;//Query
            string strScope = null;//Query
            string strQuery = null;//Query
            string strQueryAlt1 = null;
            string strAssemblyName = null;
            string strTypeName = null;
            bool bIsInternal = false;
            int iQueryVersion = 0;
            int typeId = 0;
            bool bReadOnly = false;
            string strBoItemIDFieldName = null;
            string strBoItemIDTableName = null;
            string strBoItemIDColumnName = null;

            List<ReportSqlParameter> lstParams = new List<ReportSqlParameter>();
            // IDs of parameters already collected for the current query, so repeats produced by
            // the index join are skipped.
            List<int> lstParamIds = new List<int>();
            // Indexes of the current query keyed by report_query_index_id; each key is added once,
            // however many rows repeat it.
            Dictionary<int, Index> idxs = new Dictionary<int, Index>();
            // Keys of the form indexId_columnName for columns already added, so a column repeated
            // across parameter rows is added once.
            List<string> lstIdxs = new List<string>();

            foreach (IDataReader row in Execute())
            {
                // The first row only fills the header. It then falls through to the parameter and
                // index handling below like any other row.
                if(id == 0)
                {
                    id = GetInteger(row, "report_query_id");
                    strName = GetString(row, "name");
                    strScope = GetString(row, "scope");
                    strQuery = GetString(row, "query");
                    strQueryAlt1 = GetString(row, "query_alt1");
                    bIsInternal = GetBool(row, "is_internal");
                    iQueryVersion = GetInteger(row, "query_version");
                    strAssemblyName = GetString("q_assembly_name");
                    strTypeName = GetString("q_type_name");
                    typeId = GetInteger("q_type_id");
                    bReadOnly = GetBool("readonly");
                    strBoItemIDFieldName = GetString("bo_item_id_field_name");
                    strBoItemIDTableName = GetString("bo_item_id_table_name");
                    strBoItemIDColumnName = GetString("bo_item_id_column_name");
                }
                // A different ID means every row of the held query has been read, so that query is
                // complete and can be built.
                if(id != GetInteger(row, "report_query_id"))
                {
                    //New query read create the query and empty params
                    Dictionary<string, object> q_props = new Dictionary<string,object>();
                    q_props["id"] = id; q_props["name"] = strName; q_props["scope"] = strScope; q_props["queryText"] = strQuery; 
                    q_props["queryTextAlt1"] = strQueryAlt1; 
                    q_props["is_internal"] = bIsInternal; q_props["query_version"] = iQueryVersion;
                    q_props["type_id"] = typeId; q_props["type_name"] = strTypeName; q_props["assembly_name"] = strAssemblyName;
                    q_props["readonly"] = bReadOnly;
                    // TypeManager.Load creates the object from the property bag, which carries the
                    // stored type name and assembly name. The result is cast with as, so a loaded
                    // type that is not a Query gives null.
                    qBase = TypeManager.Load(new LoadableType(q_props, id)) as Query;
                    // The BO item ID field is attached only when a field name was stored.
                    if (!string.IsNullOrEmpty(strBoItemIDFieldName))
                    {
                        qBase.BOField = new Query.BOItemIDField() { FieldAlias = strBoItemIDFieldName, BaseTableName = strBoItemIDTableName, IDColumnName = strBoItemIDColumnName };
                    }
                    foreach (ReportSqlParameter p in lstParams)
                    {
                        qBase.AddParameter(p);
                    }
                    // Indexes are applied only when the loaded object is a SpeedQuery; for other
                    // types, as gives null and m_SetIndexes does nothing.
                    m_SetIndexes(qBase as SpeedQuery, idxs.Values);
                    // After the yield resumes, the header is reloaded from the current row, which
                    // already belongs to the next query. This row's own parameter and index data
                    // are still read below.
                    yield return qBase;

                    //Start over
                    id = GetInteger(row, "report_query_id");
                    strName = GetString(row, "name");
                    strScope = GetString(row, "scope");
                    strQuery = GetString(row, "query");
                    strQueryAlt1 = GetString(row, "query_alt1");
                    bIsInternal = GetBool(row, "is_internal");
                    iQueryVersion = GetInteger(row, "query_version");
                    strAssemblyName = GetString("q_assembly_name");
                    strTypeName = GetString("q_type_name");
                    typeId = GetInteger("q_type_id");
                    bReadOnly = GetBool("readonly");

                    strBoItemIDFieldName = GetString(row, "bo_item_id_field_name");
                    strBoItemIDColumnName = GetString(row, "bo_item_id_column_name");
                    strBoItemIDTableName = GetString(row, "bo_item_id_table_name");

                    // Clearing before the current row is processed keeps the new query from
                    // inheriting the previous query's parameters, indexes and columns.
                    lstParams.Clear();
                    lstParamIds.Clear();
                    idxs.Clear();
                    lstIdxs.Clear();
                    q_props = null;
                    qBase = null;
                }
                int iPrmId = GetInteger(row, "report_query_parameter_id");
                // Only positive IDs are taken, and each only once per query, since the same
                // parameter repeats on every index-column row.
                if (iPrmId > 0 && !lstParamIds.Contains(iPrmId))
                {
                    Dictionary<string, object> p_props = new Dictionary<string, object>();
                    p_props["type_id"] = GetInteger(row, "p_type_id");
                    p_props["type_name"] = GetString(row, "p_type_name");
                    p_props["assembly_name"] = GetString(row, "p_assembly_name");
                    p_props["report_query_parameter_id"] = GetInteger(row, "report_query_parameter_id");
                    p_props["report_query_id"] = GetInteger(row, "report_query_id");
                    p_props["param_name"] = GetString(row, "param_name");
                    p_props["multi"] = GetBool(row, "multi");
                    p_props["value_field"] = GetString(row, "value_field");
                    p_props["label_field"] = GetString(row, "label_field");
                    p_props["user_def_value"] = GetString(row, "user_def_value");
                    p_props["data_type"] = GetString(row, "data_type");
                    p_props["default_value"] = GetString(row, "default_value");
                    p_props["custom_value"] = GetString(row, "custom_value");
                    ReportSqlParameter p = TypeManager.Load(new LoadableType(p_props, 0)) as ReportSqlParameter;
                    // A parameter whose type does not load as a ReportSqlParameter is left out,
                    // and its ID is not recorded.
                    if (p != null)
                    {
                        lstParams.Add(p);
                        lstParamIds.Add(iPrmId);
                    }
                    p_props = null; p = null;
                }
                int iIdxId = GetInteger(row, "report_query_index_id");
                // Each index is created once per query, on the first row that carries its ID.
                if (iIdxId > 0 && !idxs.ContainsKey(iIdxId))
                {
                    Index idx;
                    idx = new Index(GetString(row, "index_name"));
                    idxs.Add(iIdxId, idx);
                    idx = null;
                }
                string sColName = GetString(row, "column_name");
                // A column can join only through its index, so whenever a column name is present,
                // the index for iIdxId was added above and the dictionary lookup finds it.
                if (sColName != null && !lstIdxs.Contains(string.Concat(iIdxId, "_", sColName)))
                {
                    int iColOrder = GetInteger(row, "column_order");
                    // column_direction is stored as an integer and converted to ColumnDirection by
                    // numeric value.
                    ColumnDirection colD = (ColumnDirection)Enum.ToObject(typeof(ColumnDirection), GetInteger(row, "column_direction"));
                    IndexColumn iCol = new IndexColumn(sColName, iColOrder, colD);
                    Index idx = idxs[iIdxId];
                    idx.AddColumn(iCol);
                    lstIdxs.Add(string.Concat(iIdxId, "_", sColName));
                    iCol = null; idx = null;
                }
                sColName = null;
            }
            //Create latest query with params
            if(id > 0)
            {
                // Builds the last held query, which never sees an ID change; id > 0 means at least
                // one row was read.
                Dictionary<string, object> q_props = new Dictionary<string, object>();
                q_props["id"] = id; q_props["name"] = strName; q_props["scope"] = strScope; q_props["queryText"] = strQuery; 
                q_props["queryTextAlt1"] = strQueryAlt1; 
                q_props["is_internal"] = bIsInternal; q_props["query_version"] = iQueryVersion;
                q_props["type_id"] = typeId; q_props["type_name"] = strTypeName; q_props["assembly_name"] = strAssemblyName;
                q_props["readonly"] = bReadOnly;
                qBase = TypeManager.Load(new LoadableType(q_props, id)) as Query;
				
				if(!string.IsNullOrEmpty(strBoItemIDFieldName))
					qBase.BOField = new Query.BOItemIDField() { FieldAlias = strBoItemIDFieldName, BaseTableName = strBoItemIDTableName, IDColumnName = strBoItemIDColumnName };

                foreach (ReportSqlParameter p in lstParams)
                {
                    qBase.AddParameter(p);
                }
                m_SetIndexes(qBase as SpeedQuery, idxs.Values);

                yield return qBase;
            }
        }
        /// <summary>
        /// Returns the statement stored by the most recent public method call.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        /// <summary>
        /// Adds each collected index to the query. Does nothing when sQuery is null, which is the
        /// case for a loaded Query that is not a SpeedQuery.
        /// </summary>
        private void m_SetIndexes(SpeedQuery sQuery, IEnumerable<Index> indexes)
        {
            if (sQuery != null)
            {
                foreach (Index index in indexes)
                {
                    sQuery.AddIndex(index);
                }
            }
        }
    }
}
