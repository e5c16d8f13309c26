using System;
using Privitix.DAO;
using Privitix.Directory.Security;

namespace Privitix.Templating
{
	/// <summary>
	/// Handed to ITemplate.ImportObjectDataXML: the parent the object is imported below, and the
	/// objects behind the template guids its data refers to.
	/// </summary>
	public class TemplateImportContext
	{
		private TemplateImporter m_importer;
		private int m_iParentObjectID;
		private TemplateBag m_parentTemplate;

		internal TemplateImportContext(TemplateImporter importer, int iParentObjectID, TemplateBag parentTemplate)
		{
			m_importer = importer;
			m_iParentObjectID = iParentObjectID;
			m_parentTemplate = parentTemplate;
		}

		/// <summary>
		/// ID of the object the imported object belongs to (e.g. the application), 0 for none.
		/// </summary>
		public int ParentObjectID
		{
			get { return m_iParentObjectID; }
		}

		/// <summary>
		/// Template guid of that parent object, Guid.Empty for none.
		/// </summary>
		public Guid ParentGuid
		{
			get { return m_parentTemplate != null ? m_parentTemplate.TemplateGuid : Guid.Empty; }
		}

		/// <summary>
		/// The object the template guid stands for: one of the template (imported first when needed)
		/// or an existing object without a parent. Throws NotFoundException when there is none.
		/// </summary>
		public BOItem GetRef(Guid objectGuid)
		{
			return m_importer.GetRef(objectGuid, false, Guid.Empty, m_parentTemplate);
		}

		/// <summary>
		/// As GetRef(Guid); with bLocal an existing object below the parent is found too.
		/// </summary>
		public BOItem GetRef(Guid objectGuid, bool bLocal)
		{
			return m_importer.GetRef(objectGuid, bLocal, Guid.Empty, m_parentTemplate);
		}

		/// <summary>
		/// As GetRef(Guid, bool), looking below the parent template parentGuid.
		/// </summary>
		public BOItem GetRef(Guid objectGuid, bool bLocal, Guid parentGuid)
		{
			return m_importer.GetRef(objectGuid, bLocal, parentGuid, m_parentTemplate);
		}

		/// <summary>
		/// True when the object restrictions of the privilege are not to be imported.
		/// </summary>
		public bool IgnorePrivilege(Privilege privilege)
		{
			return m_importer.IgnorePrivilege(privilege);
		}
	}
}
