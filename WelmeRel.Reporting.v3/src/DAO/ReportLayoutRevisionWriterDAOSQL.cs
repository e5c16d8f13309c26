/*
 * Stores serialized table layouts as numbered revisions of a report definition, one row per
 * revision. SaveRevision XML-serializes a TableDefinition into a new row, writes it with Update
 * and returns the row's identifier. GetRevision and GetLatestRevision read one row back and turn
 * its text into an object through Deserialize. ClearRevisions drops every revision of a
 * definition. ClearRevision drops the given revision and every later one, which treats identifiers
 * as growing in save order.
 */
using System.Text;
using Privitix.DAO;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WelmeRel.Reporting.v3.DAO
{
	public class ReportLayoutRevisionWriterDAOSQL : DAOBase
	{
		public ReportLayoutRevisionWriterDAOSQL()
			: base("reportv3_temp_report_layout")
		{
		}

		public int SaveRevision(int iReportDefinitionID, TableDefinition table)
		{
			DataRow row = DataSet.Tables["reportv3_temp_report_layout"].NewRow();
			SetInteger(row, "report_definition_id", iReportDefinitionID);

			XmlWriterSettings settings = new XmlWriterSettings();
			// UTF8Encoding(false) leaves out the byte order mark, so the stored text does not
			// begin with an invisible BOM character that Deserialize would then have to parse.
			settings.Encoding = new UTF8Encoding(false);
			using (MemoryStream outputStream = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(outputStream, settings))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(TableDefinition));
					serializer.Serialize(writer, table);
					SetString(row, "table_definition", UTF8Encoding.UTF8.GetString(outputStream.ToArray()));
				}
			}

			DataSet.Tables["reportv3_temp_report_layout"].Rows.Add(row);

			Update();
			// The identifier is read from the current row after Update has written it, and is what
			// callers pass to GetRevision or ClearRevision.
			return GetInteger("temp_report_layout_id");
		}

		public TableDefinition GetRevision(int iRevisionID)
		{
			TableDefinition table = null;
			Fill("SELECT * FROM reportv3_temp_report_layout WHERE temp_report_layout_id = " + iRevisionID);
			// No matching row leaves the base empty, and null is returned rather than an
			// exception.
			if (!this.IsBaseEmpty)
			{
				table = Deserialize(GetString("table_definition"));
			}
			return table;
		}

		public TableDefinition GetLatestRevision(int iReportDefinitionID)
		{
			TableDefinition table = null;
			// The subquery picks the highest identifier for the definition. With no revisions, MAX
			// yields NULL, nothing matches and null is returned.
			string query = "SELECT * FROM reportv3_temp_report_layout WHERE temp_report_layout_id = (SELECT MAX(temp_report_layout_id) FROM reportv3_temp_report_layout WHERE report_definition_id = " + iReportDefinitionID + ")";
			Fill(query);
			if (!this.IsBaseEmpty)
			{
				table = Deserialize(GetString("table_definition"));
			}
			return table;
		}

		public void ClearRevisions(int iReportDefinitionID)
		{
			ExecuteNonQuery("DELETE FROM reportv3_temp_report_layout WHERE report_definition_id = " + iReportDefinitionID);
		}

		public void ClearRevision(int iReportDefinitionID, int iRevisionID)
		{
			// Uses >= rather than =, so with revisions 5, 6 and 7 and iRevisionID 6, rows 6 and 7
			// are removed and 5 is kept.
			ExecuteNonQuery("DELETE FROM reportv3_temp_report_layout WHERE report_definition_id = " + iReportDefinitionID + " AND temp_report_layout_id >= " + iRevisionID);
		}

		private TableDefinition Deserialize(string xml)
		{
			TableDefinition table = null;
			// Encodes the text back to UTF-8 bytes, mirroring how SaveRevision decoded the
			// serializer output.
			using (MemoryStream inputStream = new MemoryStream(UTF8Encoding.UTF8.GetBytes(xml)))
			{
				XmlSerializer deserializer = new XmlSerializer(typeof(TableDefinition));
				table = deserializer.Deserialize(inputStream) as TableDefinition;
			}
			return table;
		}
	}
}
