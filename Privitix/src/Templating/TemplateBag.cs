using System;

namespace Privitix.Templating
{
	/// <summary>
	/// One row of the template table: the template record of a business object.
	/// </summary>
	public class TemplateBag
	{
		private int m_iID;
		private int m_iParentID;
		private Guid m_templateGuid;
		private int m_iTemplateVersion;
		private int m_iObjectID;
		private string m_strObjectType;
		private bool m_bOriginal;
		private bool m_bReadOnly;
		private bool m_bDeleted;
		private bool m_bPartial;
		private bool m_bHidden;
		private int m_iRefCount;

		public TemplateBag(int iID, int iParentID, Guid templateGuid, int iTemplateVersion, int iObjectID, string strObjectType,
			bool bOriginal, bool bReadOnly, bool bDeleted, bool bPartial, bool bHidden, int iRefCount)
		{
			m_iID = iID;
			m_iParentID = iParentID;
			m_templateGuid = templateGuid;
			m_iTemplateVersion = iTemplateVersion;
			m_iObjectID = iObjectID;
			m_strObjectType = strObjectType;
			m_bOriginal = bOriginal;
			m_bReadOnly = bReadOnly;
			m_bDeleted = bDeleted;
			m_bPartial = bPartial;
			m_bHidden = bHidden;
			m_iRefCount = iRefCount;
		}

		/// <summary>
		/// template_id
		/// </summary>
		public int ID { get { return m_iID; } }

		/// <summary>
		/// template_id of the parent template, 0 when the template has no parent.
		/// </summary>
		public int ParentID { get { return m_iParentID; } }

		public Guid TemplateGuid { get { return m_templateGuid; } }

		public int TemplateVersion { get { return m_iTemplateVersion; } }

		public int ObjectID { get { return m_iObjectID; } }

		/// <summary>
		/// Full type name of the business object.
		/// </summary>
		public string ObjectType { get { return m_strObjectType; } }

		/// <summary>
		/// False when the object was created from another template (import or merge).
		/// </summary>
		public bool Original { get { return m_bOriginal; } }

		public bool ReadOnly { get { return m_bReadOnly; } }

		/// <summary>
		/// The object was removed; the row is kept so the template guid stays known.
		/// </summary>
		public bool Deleted { get { return m_bDeleted; } }

		public bool Partial { get { return m_bPartial; } }

		public bool Hidden { get { return m_bHidden; } }

		/// <summary>
		/// Number of merges that share this object.
		/// </summary>
		public int RefCount { get { return m_iRefCount; } }
	}
}
