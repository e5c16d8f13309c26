/*
 * Reads reports from the database into Report objects, each with its parameters and recipient
 * tags. Every query method first stores one SQL command in m_strSqlCommand, and the base reader
 * fetches it through GetSqlCommand when Execute runs. One joined query returns a row for each
 * report, parameter and recipient combination, ordered by report_id. ExecuteReportReader folds
 * consecutive rows with the same report_id into one Report. Parameter classes are found by stored
 * assembly and class name and cached in a static dictionary shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Privitix.DAO;
using Privitix.Directory;

using WelmeRel.Online.Reporting;

namespace WelmeRel.Reporting.v3.DAO
{
	/// <summary>
	/// Responsible for reading Report objects from persitance and create domain object instances. 
	/// </summary>
	class ReportReaderDAO : DAOReaderBase
	{
		private const string TABLE = "reportv3_report";
        private const string PARAMETER_TABLE = "reportv3_report_parameter";

        #region Static members

        /// <summary>
        /// Maps a stored parameter class name to its loaded Type. It is shared across instances and
        /// threads, so it is only touched inside a lock on itself.
        /// </summary>
        private static readonly IDictionary<string, Type> m_nameToType = new Dictionary<string, Type>();

        #endregion

        /// <summary>
        /// ExecuteReportReader is an iterator, so the command is read only when enumeration starts.
        /// Building a second query before enumerating the first makes both run the second.
        /// </summary>
        private string m_strSqlCommand;

		/// <summary>
		/// Retrieve all reports from persistant storage.
		/// </summary>
		/// <returns>An <code>IEnumerable{Report}</code>containing the reports retrieved.</returns>
		public IEnumerable<Report> GetAll()
		{
			m_buildSqlCommand();

			return ExecuteReportReader();
		}

        public IEnumerable<Report> GetByApplication(Application application)
        {
            return GetByApplication(application.ID);
        }

		public IEnumerable<Report> GetByApplication(int iApplicationID)
		{
			m_buildSqlCommand("WHERE r.application_id = " + iApplicationID);

			return ExecuteReportReader();
		}

		public IEnumerable<Report> GetByReportDefinition(int iReportDefinitionID)
		{
			m_buildSqlCommand("WHERE r.report_definition_id = " + iReportDefinitionID);

			return ExecuteReportReader();
		}

		public IEnumerable<Report> GetByReportDefinitionAndApplication(int iReportDefinitionID, int iApplicationID)
		{
			m_buildSqlCommand("WHERE r.report_definition_id = " + iReportDefinitionID + " AND r.application_id = " + iApplicationID);

			return ExecuteReportReader();
		}

		/// <summary>
		/// Takes the first report produced and stops. Rows whose definition has no query produce no
		/// report, so such an ID throws NotFoundException just like a missing one.
		/// </summary>
		public Report GetById( int iID )
		{
			m_buildSqlCommand( "WHERE r.report_id = " + iID );

			Report report = null;
			foreach ( Report r in ExecuteReportReader() )
			{
				report = r;
				break;
			}

			if ( report == null )
			{
				throw new Privitix.DAO.NotFoundException( "Report ID = " + iID + " does not exist" );
			}

			return report;
		}

		public int GetApplicationIDByReport( int iReportID )
		{
			int iAppID = 0;
			m_strSqlCommand = "SELECT application_id FROM reportv3_report WHERE report_id = " + iReportID;
			// Execute yields per row, and the loop stops after the first. The result stays 0 when
			// the report does not exist.
			foreach ( IDataReader r in Execute() )
			{
				iAppID = GetInteger( r, "application_id" );
				break;
			}
			return iAppID;
		}

		protected override string GetSqlCommand()
		{
			return m_strSqlCommand;
		}

        protected IEnumerable<Report> ExecuteReportReader()
		{
			Report currentReport = null;
			// With two parameters and three recipients, a report comes back as six rows, and all
			// of them are folded into that report before a new report_id appears.
			foreach ( IDataReader dr in this.Execute() )
			{
				if ( currentReport == null )
				{
					currentReport = m_createReport( dr );
					if ( currentReport == null )
					{
						continue;
					}
				}

				// A change of report_id means the previous report is complete, so it is yielded
				// and a new one is started from this row. This grouping depends on the ORDER BY in
				// m_buildSqlCommand.
				if ( currentReport.ID != GetInteger( dr, "report_id" ) )
				{
					yield return currentReport;
					currentReport = m_createReport( dr );
					if ( currentReport == null )
					{
						// A report whose definition has no query yields null. Its rows are
						// skipped, and the next row tries to create a report again.
						continue;
					}
				}

                string strParameterName = GetString(dr, "param_name");
                // param_name is null when the left join found no parameter for the report.
                if (strParameterName != null)
                {
                    m_readParameter(strParameterName, currentReport, dr );
                }

				int iTagID = GetInteger( dr, "tag_id" );
				// Only positive tag ids are added, so rows with no matching recipient add nothing.
				if ( iTagID > 0 )
				{
					currentReport.AddRecipient( iTagID );
				}
			}

            // The last report has no following row to trigger its yield, so it is returned here.
            // It is returned only if one was created.
            if (currentReport != null)
                yield return currentReport;
		}

        private void m_readParameter(string strParamName, Report report, IDataReader reader)
        {
            string strData = GetString(reader, "param_data");
            string strClassName = GetString(reader, "param_type");

            bool visible = true;
            // ApplicationID is hidden whatever the stored flag says. Other parameters default to
            // visible when param_visible is NULL.
            if (strParamName == "ApplicationID")
            {
                //Don't let application ID prompt end users 
                visible = false;
            }
            else if (!IsDBNull("param_visible"))
            {
                visible = GetBool(reader, "param_visible");
            }

            Type paramType = null;
            lock (m_nameToType)
            {
                // A class is loaded once per name. Later rows with the same param_type reuse the
                // cached Type without calling Assembly.Load again.
                if (!m_nameToType.TryGetValue(strClassName, out paramType))
                {
                    AssemblyName assemblyName = new AssemblyName(GetString(reader, "param_assembly_name"));
                    Assembly assemblyToLoad = Assembly.Load(assemblyName);
                    m_nameToType[strClassName] = paramType = assemblyToLoad.GetType(strClassName);
                }
            }

            XmlSerializer deserializer = new XmlSerializer(paramType);
            using (Stream inputStream = new MemoryStream(UTF8Encoding.UTF8.GetBytes(strData)))
            {
                // The stored XML is read back with the stored type and then cast to
                // ReportParameter, the type that ReportWriterDAO serialized.
                WelmeRel.Online.Reporting.ReportParameter parameter = (WelmeRel.Online.Reporting.ReportParameter)deserializer.Deserialize(inputStream);
                parameter.Visible = visible;
                report.AddParameter(strParamName, parameter);
            }
        }

		private static Report m_createReport( IDataReader reader )
		{
			int iQueryID = GetInteger( reader, "query_id" );
			// query_id is 0 when the report has no definition row under the left join. Null tells
			// the caller to skip this report.
			if ( iQueryID == 0 )
			{
				return null;
			}

			int iReportID = GetInteger( reader, "report_id" );
			string strName = GetString( reader, "name" );
			string strDescription = GetString( reader, "description" );
			string strQueryName = GetString( reader, "report_definition_name" );
			int iReportDefinitionID = GetInteger( reader, "report_definition_id" );
            int iApplicationID = GetInteger(reader, "application_id");
            TableDefinition tableDefinition = ReportDefinitionReaderDAO.GetTableDefinition(GetString(reader, "table_definition"));
			int iRendererID = GetInteger( reader, "renderer_id" );
			bool bShowParameters = GetBool( reader, "show_parameters" );
			// The stored integer is cast straight to the enum, matching how ReportWriterDAO stores
			// DeliveryTransport.
			ReportDeliveryTransport transport = ( ReportDeliveryTransport ) GetInteger( reader, "delivery_transport" );

			ReportOptions options = new ReportOptions( iRendererID, bShowParameters );
			Report result = new Report( iReportID, strName, strDescription, iQueryID, tableDefinition, iReportDefinitionID, strQueryName, iApplicationID, options, transport );

            result.FileName = GetString(reader, "file_name");
			
			result.IgnoreSendingBlank = GetBool( reader, "ignore_send_blank" );
			return result;
		}

		private void m_buildSqlCommand()
		{
			m_buildSqlCommand( string.Empty );
		}

		private void m_buildSqlCommand( string strWhereClause )
		{
			// strWhereClause is placed verbatim between the joins and ORDER BY, and is empty for
			// GetAll. Sorting by report_id first keeps each report's rows together.
			m_strSqlCommand =
				string.Format(
					"SELECT r.*, rd.name AS report_definition_name, rd.table_definition AS table_definition, rd.query_id AS query_id, p.name AS param_name, p.data AS param_data, p.type AS param_type, p.assembly_name AS param_assembly_name, p.visible AS param_visible, rr.* " +
					"FROM {0} r " +
					"LEFT JOIN reportv3_report_definition rd ON rd.report_definition_id = r.report_definition_id " +
					"LEFT JOIN {1} p ON r.report_id = p.report_id " +
					"LEFT JOIN reportv3_report_recipient rr ON rr.report_id = r.report_id" +
					" {2}" +
					" ORDER BY r.report_id, p.report_parameter_id, rr.report_recipient_id"
					, TABLE
					, PARAMETER_TABLE
					, strWhereClause );
		}
	}
}
