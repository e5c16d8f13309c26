using System;

namespace Privitix.Templating
{
	/// <summary>
	/// Handed to ITemplate.ExportObjectDataXML: turns references to other objects into template guids.
	/// </summary>
	public class TemplateExportContext
	{
		private TemplateExporter m_exporter;

		internal TemplateExportContext(TemplateExporter exporter)
		{
			m_exporter = exporter;
		}

		/// <summary>
		/// Template guid of the object; the object is written to the template too.
		/// </summary>
		public Guid GetGuid(int iObjectID, string strObjectType)
		{
			return GetGuid(iObjectID, strObjectType, false, false);
		}

		/// <summary>
		/// Template guid of the object. bReference: the object is only referred to and must be found
		/// where the template is imported, it is not written to the template.
		/// </summary>
		public Guid GetGuid(int iObjectID, string strObjectType, bool bReference)
		{
			return GetGuid(iObjectID, strObjectType, bReference, false);
		}

		/// <summary>
		/// Template guid of the object, Guid.Empty for no object. bCreateTemplate: an object without a
		/// template record gets one even when it is only referred to.
		/// </summary>
		public Guid GetGuid(int iObjectID, string strObjectType, bool bReference, bool bCreateTemplate)
		{
			if (iObjectID <= 0 || string.IsNullOrEmpty(strObjectType))
			{
				return Guid.Empty;
			}
			return m_exporter.GetObjectGuid(iObjectID, strObjectType, bReference, bCreateTemplate);
		}
	}
}
