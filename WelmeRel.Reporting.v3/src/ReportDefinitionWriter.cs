using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Privitix.DAO;
using Privitix.ObjectEvent;
using Privitix.Templating;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// Edits a report definition (reportv3_report_definition): its query, layout and state, and the
	/// layout revisions saved while it is being edited. Exported and imported with templates.
	/// </summary>
	public class ReportDefinitionWriter : EventPublishingBOItem, ITemplate
	{
		public ReportDefinitionWriter()
		{
			SetDaoObject(new ReportDefinitionWriterDAO());
		}

		private ReportDefinitionWriterDAO DAO
		{
			get { return (ReportDefinitionWriterDAO)DaoBaseObject; }
		}

		#region Properties

		public string Name
		{
			get { return DAO.Name; }
			set { DAO.Name = value; }
		}

		public string ScopeID
		{
			get { return DAO.ScopeID; }
			set { DAO.ScopeID = value; }
		}

		public string Description
		{
			get { return DAO.Description; }
			set { DAO.Description = value; }
		}

		public int QueryID
		{
			get { return DAO.QueryID; }
			set { DAO.QueryID = value; }
		}

		/// <summary>
		/// The definition's query, or null.
		/// </summary>
		public Query Query
		{
			get { return QueryID > 0 ? new QueryReader().GetQuery(QueryID) : null; }
		}

		/// <summary>
		/// "ok", or "unsaved" while layout revisions are pending.
		/// </summary>
		public string State
		{
			get { return DAO.State; }
			set { DAO.State = value; }
		}

		public bool Deleted
		{
			get { return DAO.Deleted; }
			set { DAO.Deleted = value; }
		}

		public Guid AppTemplate
		{
			get { return DAO.AppTemplate; }
			set { DAO.AppTemplate = value; }
		}

		/// <summary>
		/// The stored layout; changes take effect when it is set again.
		/// </summary>
		public TableDefinition TableDefinition
		{
			get { return DAO.TableDefinition; }
			set { DAO.TableDefinition = value; }
		}

		#endregion

		#region Revisions

		/// <summary>
		/// Stores a layout revision of this definition and returns its ID.
		/// </summary>
		public int SaveRevision(TableDefinition table)
		{
			int iRevision = new ReportLayoutRevisionWriterDAOSQL().SaveRevision(ID, table);
			Update();
			return iRevision;
		}

		/// <summary>
		/// The layout of a revision, or null.
		/// </summary>
		public TableDefinition GetLayoutRevision(int iRevisionID)
		{
			return new ReportLayoutRevisionWriterDAOSQL().GetRevision(iRevisionID);
		}

		/// <summary>
		/// The newest layout revision of this definition, or null.
		/// </summary>
		public TableDefinition GetLatestRevision()
		{
			return new ReportLayoutRevisionWriterDAOSQL().GetLatestRevision(ID);
		}

		public void ClearRevisions(int iReportDefinitionID)
		{
			new ReportLayoutRevisionWriterDAOSQL().ClearRevisions(iReportDefinitionID);
		}

		/// <summary>
		/// Removes a revision and the ones saved after it.
		/// </summary>
		public void ClearRevision(int iReportDefinitionID, int iRevisionID)
		{
			new ReportLayoutRevisionWriterDAOSQL().ClearRevision(iReportDefinitionID, iRevisionID);
		}

		#endregion

		/// <summary>
		/// Stores a copy of this definition under a new name and scope; the queries of its own scope
		/// are copied into the new scope.
		/// </summary>
		public ReportDefinitionWriter Copy(string strName, string strScopeID)
		{
			Dictionary<int, int> diQueryIDs = new Dictionary<int, int>();
			if (!string.IsNullOrEmpty(ScopeID) && !string.IsNullOrEmpty(strScopeID) && ScopeID != strScopeID)
			{
				foreach (Query query in new QueryReader().GetByScope(ScopeID, true))
				{
					Query copy = null;
					if (query is LocalSystemQuery)
						copy = new LocalSystemQuery(-1, strScopeID, query.Name, query.QueryText, query.Parameters, query.IsInternal);
					else if (query is UserQuery)
						copy = new UserQuery(-1, strScopeID, query.Name, query.QueryText, query.Parameters);
					if (copy == null)
						continue;
					copy.BOField = query.BOField;
					new QueryWriter(copy).Update();
					diQueryIDs[query.ID] = copy.ID;
				}
			}

			ReportDefinitionWriter writer = new ReportDefinitionWriter();
			writer.Name = strName;
			writer.Description = Description;
			writer.ScopeID = string.IsNullOrEmpty(strScopeID) ? ScopeID : strScopeID;
			int iQueryID;
			writer.QueryID = diQueryIDs.TryGetValue(QueryID, out iQueryID) ? iQueryID : QueryID;
			writer.TableDefinition = TableDefinition;
			writer.State = "ok";
			writer.AppTemplate = AppTemplate;
			writer.Update();
			return writer;
		}

		/// <summary>
		/// The definition as read by ReportDefinitionReader.
		/// </summary>
		public ReportDefinition ToReportDefinition()
		{
			return new ReportDefinitionReader().GetById(ID);
		}

		#region ITemplate Members

		public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
		{
			writer.WriteStartElement("ReportDefinition");
			writer.WriteValue("Name", Name);
			writer.WriteValue("Description", Description);
			writer.WriteValue("ScopeID", ScopeID);
			writer.WriteValue("State", State);
			writer.WriteValue("AppTemplate", AppTemplate);
			if (QueryID > 0)
				writer.WriteValue("Query", context.GetGuid(QueryID, typeof(QueryWriter).FullName));

			XmlSerializer serializer = new XmlSerializer(typeof(TableDefinition));
			using (StringWriter sw = new StringWriter())
			{
				serializer.Serialize(sw, TableDefinition);
				writer.WriteValue("TableDefinition", sw.ToString());
			}
			writer.WriteEndElement();
		}

		public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
		{
			TemplateXmlNode xmlNode = node.SelectSingleNode("ggs:ReportDefinition");
			Name = xmlNode.ReadValue<string>("Name");
			Description = xmlNode.ReadValue<string>("Description", null);
			ScopeID = xmlNode.ReadValue<string>("ScopeID", null);
			State = xmlNode.ReadValue<string>("State", "ok");

			string strAppTemplate = xmlNode.ReadValue<string>("AppTemplate", null);
			AppTemplate = string.IsNullOrEmpty(strAppTemplate) ? Guid.Empty : new Guid(strAppTemplate);

			string strQuery = xmlNode.ReadValue<string>("Query", null);
			if (!string.IsNullOrEmpty(strQuery))
			{
				BOItem query = context.GetRef(new Guid(strQuery));
				if (query != null)
					QueryID = query.ID;
			}

			string strTable = xmlNode.ReadValue<string>("TableDefinition", null);
			if (!string.IsNullOrEmpty(strTable))
			{
				using (StringReader sr = new StringReader(strTable))
				{
					TableDefinition = (TableDefinition)new XmlSerializer(typeof(TableDefinition)).Deserialize(sr);
				}
			}
		}

		#endregion
	}
}
