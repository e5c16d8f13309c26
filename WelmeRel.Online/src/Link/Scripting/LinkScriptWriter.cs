/*
 * A business object for one link script. It forwards loading and every field to a
 * LinkScriptWriterDAOSQL created in its constructor, and adds template export and import. Export
 * writes the name, script and disabled flag, plus a GUID looked up in the export context for each
 * tag ID. Import reverses this: it takes the application from the context's parent and resolves
 * each tag GUID back to an ID. Edits to TagIDs go straight into the DAO's list, so they are saved
 * through the DAO's Update reconciliation.
 */
namespace WelmeRel.Online.Link.Scripting
{
	#region Using Directives

	using System;
	using System.Data;
	using System.Collections.Generic;
	using Privitix.DAO;
	using Privitix.Templating;
	using Jayrock.Json;
	using WelmeRel.Online.Link.Scripting.DAO;
	#endregion

	public class LinkScriptWriter : BOItem, ITemplate
	{
		#region Members

		/// <summary>
		/// Hides the inherited member of the same name. It casts the DAO object set in the
		/// constructor to the link script type.
		/// </summary>
		private new LinkScriptWriterDAOSQL m_DAO
		{
			get
			{
				return (LinkScriptWriterDAOSQL)DaoBaseObject;
			}
		}

		#endregion

		public LinkScriptWriter()
		{
			SetDaoObject(new LinkScriptWriterDAOSQL());
		}

		public void LoadByApplicationAndID(int iApplicationID, int iID)
		{
			m_DAO.LoadByApplicationAndID(iApplicationID, iID);
		}

		public void LoadByApplicationAndName(int iApplicationID, string strName)
		{
			m_DAO.LoadByApplicationAndName(iApplicationID, strName);
		}

		#region Properties
		public string Script
		{
			get
			{
				return m_DAO.Script;
			}
			set
			{
				m_DAO.Script = value;
			}
		}

		public string Name
		{
			get
			{
				return m_DAO.Name;
			}
			set
			{
				m_DAO.Name = value;
			}
		}

		public int ApplicationID
		{
			get
			{
				return m_DAO.ApplicationID;
			}
			set
			{
				m_DAO.ApplicationID = value;
			}
		}

		public bool Disabled
		{
			get
			{
				return m_DAO.Disabled;
			}
			set
			{
				m_DAO.Disabled = value;
			}
		}

		public List<int> TagIDs
		{
			get { return m_DAO.TagIDs; }
		}
		#endregion

		#region public methods

		public LinkScriptBag ToBag()
		{
			// The bag receives the TagIDs list object returned by the DAO.
			return new LinkScriptBag(this.ID, this.Name, this.Script, this.Disabled, this.TagIDs);
		}
		#endregion

		protected override int ParentObjectID
		{
			get
			{
				// The owning parent is the application the script belongs to.
				return ApplicationID;
			}
		}

		protected override string ParentObjectType
		{
			get
			{
				// Each read runs a database query for the application's bo_type.
				return m_DAO.GetApplicationType();
			}
		}

		public void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
		{
			writer.WriteValue("Name", Name);
			writer.WriteValue("Script", Script);
			writer.WriteValue("Disabled", Disabled);
			writer.WriteStartElement("TagIDs");
			foreach (int iTag in TagIDs)
			{
				// Lookup guid.
				Guid guid = context.GetGuid(iTag, typeof(Privitix.Directory.UserTagWriter).FullName);
				writer.WriteValue("TagIDRef", guid);
			}
			writer.WriteEndElement();
		}

		public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
		{
			// The application comes from the import context's parent object, not from the XML.
			this.ApplicationID = context.ParentObjectID;
			Name = node.ReadValue<string>("Name");
			Script = node.ReadValue<string>("Script");
			Disabled = node.ReadValue<bool>("Disabled");

			foreach (TemplateXmlNode tagNode in node.SelectNodes("ggs:TagIDs/ggs:TagIDRef"))
			{
				// The Guid constructor throws when the node text is not a valid GUID.
				Guid tagGuid = new Guid(tagNode.ReadValue<string>());
				BOItem tag = context.GetRef(tagGuid, true);
				// Tags that the context cannot resolve are skipped rather than failing the import.
				if (tag != null)
				{
					TagIDs.Add(tag.ID);
				}
			}
		}

		public Guid Guid
		{
			get
			{
				return TemplateGuid;
			}
		}

		protected override Guid TemplateGuid
		{
			get
			{
				// Link script.
				Guid typeId = new Guid("{149CE2CE-7EB6-45CF-A793-AE01F1670761}");
				// The inputs are a fixed type GUID and the script's Name; the database ID plays no
				// part.
				return TemplateManager.CreateGuid(typeId, this.Name);
			}
		}
	}
}
