/*
 * Reads report definitions from the report definition table and turns each row into a
 * ReportDefinition. A LEFT JOIN to the template table on id and business-object type adds the
 * read-only flag. Each public getter first stores its SQL in m_strSqlStatement, which
 * GetSqlCommand returns, and then calls Execute. Each row goes to m_createReportDefinition, which
 * loads the linked Query through a query reader from ReportingDAOFactory and turns the
 * table-definition XML back into an object through GetTableDefinition. The two revision getters
 * also join the temporary layout table and use its table definition when it has one, falling back
 * to the definition's own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Privitix.DAO;
using WelmeRel.CustomFields;
using System.IO;
using System.Xml.Serialization;

namespace WelmeRel.Reporting.v3.DAO
{
    class ReportDefinitionReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// SQL for the current call; every public method overwrites it just before Execute, so
        /// GetSqlCommand always returns the statement of the most recent getter.
        /// </summary>
        private string m_strSqlStatement;

        /// <summary>
        /// This is an iterator, so the SQL is not set and nothing runs until the caller starts
        /// enumerating. It returns definitions whose deleted flag is NULL or 0, ordered by name,
        /// and each row yielded costs one more query lookup.
        /// </summary>
        public IEnumerable<ReportDefinition> GetAll()
        {
            m_strSqlStatement = "SELECT r.*, t.readonly FROM reportv3_report_definition r LEFT JOIN template t ON (r.report_definition_id = t.object_id AND r.bo_type = t.object_type) WHERE r.deleted IS NULL OR r.deleted = 0 ORDER BY r.name";
            // One query reader is created per call and reused for every row.
            QueryReaderDAOSQL queryDao = ReportingDAOFactory.GetDAOFactory().GetQueryReaderDAO();

            foreach (IDataReader row in Execute())
            {
                ReportDefinition rd = m_createReportDefinition(row, queryDao);
                yield return rd;
            }
        }

        /// <summary>
        /// Returns only the first matching row and throws NotFoundException when no non-deleted
        /// definition has this id.
        /// </summary>
        public ReportDefinition GetById(int iID)
        {
            m_strSqlStatement = "SELECT r.*, t.readonly FROM reportv3_report_definition r LEFT JOIN template t " +
                "ON r.report_definition_id = t.object_id AND r.bo_type = t.object_type WHERE report_definition_id = "
                + iID + " AND (r.deleted IS NULL OR r.deleted = 0)";
            QueryReaderDAOSQL queryDao = ReportingDAOFactory.GetDAOFactory().GetQueryReaderDAO();

            ReportDefinition rd = null;
            foreach (IDataReader row in Execute())
            {
                rd = m_createReportDefinition(row, queryDao);
                // Only the first row is used, even if the template join yields more than one.
                break;
            }
            if (rd == null)
            {
                throw new NotFoundException(string.Format("ReportDefinition ID = {0} does not exist", iID));
            }
            return rd;
        }

        /// <summary>
        /// The filter is on the joined template's guid, so a definition with no matching template
        /// row never matches and leads to NotFoundException.
        /// </summary>
        public ReportDefinition GetByGuid(Guid templateGuid)
        {
            m_strSqlStatement = "SELECT r.*, t.readonly FROM reportv3_report_definition r LEFT JOIN template t " +
                "ON r.report_definition_id = t.object_id AND r.bo_type = t.object_type WHERE t.template_guid = '"
                + templateGuid.ToString() + "' AND (r.deleted IS NULL OR r.deleted = 0)";
            QueryReaderDAOSQL queryDao = ReportingDAOFactory.GetDAOFactory().GetQueryReaderDAO();

            ReportDefinition rd = null;
            foreach (IDataReader row in Execute())
            {
                rd = m_createReportDefinition(row, queryDao);
                break;
            }
            if (rd == null)
            {
                throw new NotFoundException(string.Format("ReportDefinition TemplateGuid = {0} does not exist", templateGuid));
            }
            return rd;
        }

        /// <summary>
        /// Looks up one temporary layout by its id and returns null, rather than throwing, when
        /// none matches; the deleted flag is not checked here. The table definition comes from the
        /// layout unless the layout's copy is NULL.
        /// </summary>
        public ReportDefinition GetRevision(int iRevisionID)
        {
            m_strSqlStatement = "SELECT rl.temp_report_layout_id, r.report_definition_id, r.name, "
                + "r.description, r.query_id, r.bo_type, r.scope, r.state, CASE WHEN rl.table_definition IS NULL THEN r.table_definition ELSE rl.table_definition END AS table_definition, "
                + "r.name, r.app_template, t.readonly "
                + "FROM reportv3_report_definition r "
                + "LEFT JOIN template t ON r.report_definition_id = t.object_id AND r.bo_type = t.object_type "
                + "LEFT JOIN reportv3_temp_report_layout rl ON rl.report_definition_id = r.report_definition_id "
                + "WHERE rl.temp_report_layout_id = " + iRevisionID;
            QueryReaderDAOSQL queryDao = ReportingDAOFactory.GetDAOFactory().GetQueryReaderDAO();

            ReportDefinition rd = null;
            foreach (IDataReader row in Execute())
            {
                rd = m_createReportDefinition(row, queryDao);
                break;
            }

            return rd;
        }

        /// <summary>
        /// Returns the highest-numbered temporary layout id paired with the definition built from
        /// it. When the definition has no layouts, the IS NULL branch still lets its row through,
        /// and the table definition falls back to the stored one.
        /// </summary>
        public KeyValuePair<int, ReportDefinition> GetLatestRevision(int iID)
        {
            m_strSqlStatement = "SELECT rl.temp_report_layout_id, r.report_definition_id, r.name, "
                + "r.description, r.query_id, r.bo_type, r.scope, r.state, CASE WHEN rl.table_definition IS NULL THEN r.table_definition ELSE rl.table_definition END AS table_definition, "
                + "r.name, r.app_template, t.readonly "
                + "FROM reportv3_report_definition r "
                + "LEFT JOIN template t ON r.report_definition_id = t.object_id AND r.bo_type = t.object_type "
                + "LEFT JOIN reportv3_temp_report_layout rl ON rl.report_definition_id = r.report_definition_id "
                + "WHERE r.report_definition_id = " + iID + " AND (rl.temp_report_layout_id IS NULL OR rl.temp_report_layout_id = ( "
                + "SELECT MAX(temp_report_layout_id) FROM reportv3_temp_report_layout WHERE report_definition_id = " + iID + "))";
            QueryReaderDAOSQL queryDao = ReportingDAOFactory.GetDAOFactory().GetQueryReaderDAO();

            // Default pair (key 0, value null) is what the caller gets when no row matches the id.
            KeyValuePair<int, ReportDefinition> revisionReport = new KeyValuePair<int, ReportDefinition>();
            foreach (IDataReader row in Execute())
            {
                int iRevisionID = GetInteger(row, "temp_report_layout_id");
                ReportDefinition rd = m_createReportDefinition(row, queryDao);
                revisionReport = new KeyValuePair<int, ReportDefinition>(iRevisionID, rd);
                break;
            }

            return revisionReport;
        }

        protected override string GetSqlCommand()
        {
            return m_strSqlStatement;
        }

        /// <summary>
        /// Builds one ReportDefinition from the current row, calling queryDao.GetById for query_id.
        /// A NULL app_template becomes Guid.Empty; any other text is parsed by the Guid
        /// constructor, which throws FormatException if it is malformed.
        /// </summary>
        private static ReportDefinition m_createReportDefinition(IDataReader reader, QueryReaderDAOSQL queryDao)
        {
            int iID            = GetInteger(reader, "report_definition_id");
            string sName       = GetString(reader, "name");
            string sScope      = GetString(reader, "scope");
            string sDescription = GetString(reader, "description");
            int iQueryID       = GetInteger(reader, "query_id");
            Query query        = queryDao.GetById(iQueryID);
            string sTableDef   = GetString(reader, "table_definition");
            bool bReadOnly     = GetBool(reader, "readonly");
            string sState      = GetString(reader, "state");
            Guid appTemplate = GetString(reader, "app_template") != null ? new Guid(GetString(reader, "app_template")) : Guid.Empty;

            TableDefinition td = GetTableDefinition(sTableDef);

            return new ReportDefinition(iID, sScope, sName, sDescription, query, td, bReadOnly, sState, appTemplate);
        }

        /// <summary>
        /// Turns table-definition XML into a TableDefinition. Encoding.UTF8.GetBytes throws
        /// ArgumentNullException when data is null.
        /// </summary>
        public static TableDefinition GetTableDefinition(string data)
        {
            XmlSerializer xs = new XmlSerializer(typeof(TableDefinition));
            TableDefinition td = null;
            using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            {
                td = (TableDefinition)xs.Deserialize(stream);

                // The conversion runs whenever Columns is non-null, even if it is empty. The
                // writer's getter instead requires at least one column.
                if (td.Regions.Count == 0 && td.Columns != null)
                { // must be a old report definition, need to transform the column and grouping data to a regions
                    td.SetupDefultRegions();
                }
            }

            return td;
        }
    }
}
