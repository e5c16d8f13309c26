using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using NLog;
using Privitix.DAO;

namespace Privitix.Templating
{
	/// <summary>
	/// Writes business objects as a template document:
	/// Templates/Template[@type]/Object (ObjectGuid, ObjectType, ParentGuid, TemplateVersion, Partial,
	/// Hidden, ReadOnly, PartialTemplateMerges, ObjectData), all in the template namespace.
	/// Besides the given items it writes the objects below their templates and the objects their
	/// data refers to through TemplateExportContext.GetGuid.
	/// In TemplateMode.Edit only the given items are written (nothing is registered, nothing followed);
	/// in TemplateMode.Copy references are not followed.
	/// </summary>
	public class TemplateExporter
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		internal const string ROOT_ELEMENT = "Templates";
		internal const string TEMPLATE_ELEMENT = "Template";
		internal const string OBJECT_ELEMENT = "Object";
		internal const string TYPE_ATTRIBUTE = "type";

		private List<BOItem> m_items;
		private TemplateMode m_mode;

		private TemplateManager m_manager = null;
		private TemplateExportContext m_context = null;
		private HashSet<Guid> m_written = null;
		private HashSet<Guid> m_queued = null;
		private Queue<TemplateBag> m_pending = null;
		private Dictionary<int, Guid> m_templateGuids = null;

		public TemplateExporter(params BOItem[] items)
			: this((IEnumerable<BOItem>)items, TemplateMode.Default)
		{
		}

		public TemplateExporter(IEnumerable<BOItem> items)
			: this(items, TemplateMode.Default)
		{
		}

		public TemplateExporter(IEnumerable<BOItem> items, TemplateMode mode)
		{
			m_items = new List<BOItem>(items);
			m_mode = mode;
		}

		public void Export(Stream stream)
		{
			Export(stream, TemplateType.Default);
		}

		/// <summary>
		/// Writes the document to stream (UTF-8, no byte order mark); the stream is left open.
		/// </summary>
		public void Export(Stream stream, TemplateType type)
		{
			m_manager = new TemplateManager();
			m_context = new TemplateExportContext(this);
			m_written = new HashSet<Guid>();
			m_queued = new HashSet<Guid>();
			m_pending = new Queue<TemplateBag>();
			m_templateGuids = new Dictionary<int, Guid>();

			try
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.Encoding = new UTF8Encoding(false);
				settings.CloseOutput = false;

				using (XmlWriter writer = XmlWriter.Create(stream, settings))
				{
					writer.WriteStartDocument();
					writer.WriteStartElement(ROOT_ELEMENT, TemplateXmlNode.NAMESPACE);
					writer.WriteStartElement(TEMPLATE_ELEMENT, TemplateXmlNode.NAMESPACE);
					writer.WriteAttributeString(TYPE_ATTRIBUTE, type.ToString());

					foreach (BOItem item in m_items)
					{
						m_WriteItem(writer, item);
					}

					// Objects referred to while writing are written after the object that refers to
					// them, so that no Object element is written inside another one's data.
					while (m_pending.Count > 0)
					{
						TemplateBag template = m_pending.Dequeue();
						if (m_written.Contains(template.TemplateGuid))
						{
							continue;
						}
						BOItem item = m_LoadObject(template);
						if (item != null)
						{
							m_WriteTemplate(writer, template, item);
						}
					}

					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndDocument();
				}
			}
			finally
			{
				m_manager.Dispose();
				m_manager = null;
			}
		}

		private void m_WriteItem(XmlWriter writer, BOItem item)
		{
			if (!(item is ITemplate))
			{
				throw new TemplateException(string.Format("Object '{0}' does not implement ITemplate.", item.GetType()));
			}

			string strType = item.GetType().FullName;
			TemplateBag template;
			if (m_mode == TemplateMode.Edit)
			{
				template = m_manager.GetTemplateByObject(item.ID, strType);
				if (template == null)
				{
					template = new TemplateBag(0, 0, Guid.Empty, 0, item.ID, strType, true, false, false, false, false, 1);
				}
			}
			else
			{
				template = m_manager.GetOrCreateTemplate(item);
			}

			if (template.TemplateGuid != Guid.Empty && m_written.Contains(template.TemplateGuid))
			{
				return;
			}
			m_WriteTemplate(writer, template, item);
		}

		private void m_WriteTemplate(XmlWriter writer, TemplateBag template, BOItem item)
		{
			List<Guid> lstPartialTemplateMerges = new List<Guid>();
			if (template.ID > 0)
			{
				foreach (PartialTemplateMergeInfo merge in m_manager.GetPartialTemplateMergesByTargetTemplate(template.ID))
				{
					lstPartialTemplateMerges.Add(merge.PartialTemplateGuid);
				}
			}
			WriteObject(writer, template, item, lstPartialTemplateMerges);
		}

		/// <summary>
		/// Writes one Object element for item, then the objects below its template.
		/// </summary>
		protected virtual void WriteObject(XmlWriter writer, TemplateBag template, BOItem item, List<Guid> lstPartialTemplateMerges)
		{
			m_written.Add(template.TemplateGuid);
			if (template.ID > 0)
			{
				m_templateGuids[template.ID] = template.TemplateGuid;
			}

			ITemplate templateItem = (ITemplate)item;
			item.InitExport(template.Partial, template.Hidden, template.ReadOnly);

			writer.WriteStartElement(OBJECT_ELEMENT, TemplateXmlNode.NAMESPACE);
			TemplateXmlWriter objectWriter = new TemplateXmlWriter(writer);
			objectWriter.WriteValue("ObjectGuid", template.TemplateGuid);
			objectWriter.WriteValue("ObjectType", item.GetType().FullName);
			objectWriter.WriteValue("ParentGuid", m_GetTemplateGuid(template.ParentID));
			objectWriter.WriteValue("TemplateVersion", template.TemplateVersion);
			objectWriter.WriteValue("Partial", template.Partial);
			objectWriter.WriteValue("Hidden", template.Hidden);
			objectWriter.WriteValue("ReadOnly", template.ReadOnly);
			if (lstPartialTemplateMerges != null && lstPartialTemplateMerges.Count > 0)
			{
				objectWriter.WriteStartElement("PartialTemplateMerges");
				foreach (Guid partialGuid in lstPartialTemplateMerges)
				{
					objectWriter.WriteValue("PartialTemplateGuid", partialGuid);
				}
				objectWriter.WriteEndElement();
			}

			objectWriter.WriteStartElement("ObjectData");
			templateItem.ExportObjectDataXML(objectWriter, m_context);
			objectWriter.WriteEndElement();
			writer.WriteEndElement();

			if (m_mode == TemplateMode.Edit || template.ID <= 0)
			{
				return;
			}

			foreach (TemplateBag child in m_manager.GetTemplatesByParent(template.ID))
			{
				if (child.Deleted || m_written.Contains(child.TemplateGuid))
				{
					continue;
				}
				BOItem childItem = m_LoadObject(child);
				// Managed objects are written where their owner refers to them.
				if (childItem == null || childItem is IManagedTemplateType)
				{
					continue;
				}
				m_WriteTemplate(writer, child, childItem);
			}
		}

		/// <summary>
		/// Guid of the template iTemplateID, Guid.Empty for none.
		/// </summary>
		private Guid m_GetTemplateGuid(int iTemplateID)
		{
			if (iTemplateID <= 0)
			{
				return Guid.Empty;
			}
			Guid templateGuid;
			if (!m_templateGuids.TryGetValue(iTemplateID, out templateGuid))
			{
				TemplateBag template = m_manager.GetTemplateByID(iTemplateID);
				templateGuid = template != null ? template.TemplateGuid : Guid.Empty;
				m_templateGuids[iTemplateID] = templateGuid;
			}
			return templateGuid;
		}

		/// <summary>
		/// Loads the object of a template; null when it no longer exists, is no template object or
		/// hides itself from templates.
		/// </summary>
		private BOItem m_LoadObject(TemplateBag template)
		{
			BOItem item = m_CreateObject(template.ObjectType, template.ObjectID);
			if (item != null && item.TemplateSkipObject)
			{
				return null;
			}
			return item;
		}

		private BOItem m_CreateObject(string strObjectType, int iObjectID)
		{
			try
			{
				BOItem item = BOBase.CreateObject(strObjectType) as BOItem;
				if (item == null || !(item is ITemplate))
				{
					m_nlog.Warn("Template object type {0} is no template business object, skipped", strObjectType);
					return null;
				}
				item.LoadByID(iObjectID);
				if (item.IsNew || item.ID != iObjectID)
				{
					m_nlog.Warn("Template object {0} ID = {1} not found, skipped", strObjectType, iObjectID);
					return null;
				}
				return item;
			}
			catch (NotFoundException e)
			{
				m_nlog.Warn("Template object {0} ID = {1} not found, skipped: {2}", strObjectType, iObjectID, e.Message);
				return null;
			}
		}

		/// <summary>
		/// Template guid of a referred object (TemplateExportContext.GetGuid). Unless bReference is
		/// set, the object is written to the document too when it belongs to a parent template
		/// (objects without a parent, such as privileges, must exist where the template is imported).
		/// An object without a template record gets one, for a reference only when bCreateTemplate is
		/// set. Guid.Empty when the object has no record and none is made.
		/// </summary>
		internal Guid GetObjectGuid(int iObjectID, string strObjectType, bool bReference, bool bCreateTemplate)
		{
			bool bFollow = !bReference && m_mode != TemplateMode.Edit && m_mode != TemplateMode.Copy;

			TemplateBag template = m_manager.GetTemplateByObject(iObjectID, strObjectType);
			if (template == null && m_mode != TemplateMode.Edit && (bFollow || bCreateTemplate))
			{
				BOItem item = m_CreateObject(strObjectType, iObjectID);
				if (item != null)
				{
					item.UpdateTemplate();
					template = m_manager.GetTemplateByObject(iObjectID, strObjectType);
				}
			}

			if (template == null)
			{
				m_nlog.Warn("No template for {0} ID = {1}, the reference is left empty", strObjectType, iObjectID);
				return Guid.Empty;
			}

			if (bFollow && template.ParentID > 0 && !template.Deleted
				&& !m_written.Contains(template.TemplateGuid) && m_queued.Add(template.TemplateGuid))
			{
				m_pending.Enqueue(template);
			}
			return template.TemplateGuid;
		}
	}
}
