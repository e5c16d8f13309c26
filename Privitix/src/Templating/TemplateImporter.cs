using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using NLog;
using Privitix.DAO;
using Privitix.Directory.Security;

namespace Privitix.Templating
{
	/// <summary>
	/// Reads a template document written by TemplateExporter and creates or updates its objects.
	/// An object whose template guid already exists below the same parent template (anywhere for
	/// ISharedTemplateType objects and objects without a parent) is updated, any other is created
	/// under the guid of the document. TemplateMode.Copy always creates, with new guids.
	/// Objects are imported in document order; an object referred to by another one
	/// (TemplateImportContext.GetRef) is imported first. Everything runs in one transaction.
	/// </summary>
	public class TemplateImporter
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public delegate void ItemUpdatingEventHandler(BOItem item);

		/// <summary>
		/// Raised for every imported object just before it is saved.
		/// </summary>
		public event ItemUpdatingEventHandler ItemUpdating;

		/// <summary>
		/// Fixed for the importer's lifetime. Every import this instance runs uses it.
		/// </summary>
		private TemplateMode m_mode;

		private TemplateManager m_manager = null;
		private XmlNamespaceManager m_nsManager = null;
		private Dictionary<Guid, XmlElement> m_objectNodes = null;
		private List<Guid> m_order = null;
		/// <summary>
		/// Keyed by document guid, also in Copy mode, where the objects get new guids. Seeded by
		/// Merge.
		/// </summary>
		private Dictionary<Guid, BOItem> m_imported = null;
		private Dictionary<Guid, TemplateBag> m_importedTemplates = null;
		/// <summary>
		/// Objects whose import has begun but not finished. It breaks reference cycles.
		/// </summary>
		private Dictionary<Guid, BOItem> m_inProgress = null;
		private List<Guid> m_topLevel = null;
		private List<ITemplateFinalizer> m_finalizers = null;
		private List<string> m_summary = null;
		/// <summary>
		/// Per privilege name, so each decision is made, and warned about, once per import.
		/// </summary>
		private Dictionary<string, bool> m_ignoredPrivileges = null;
		private TemplateBag m_targetParent = null;
		private bool m_bPartialMerge = false;

		public TemplateImporter()
			: this(TemplateMode.Default)
		{
		}

		public TemplateImporter(TemplateMode mode)
		{
			m_mode = mode;
		}

		public void Import(Stream stream)
		{
			Import(stream, Guid.Empty, Guid.Empty);
		}

		/// <summary>
		/// Imports the document. Objects whose parent is not in the document go below the template
		/// parentTemplateGuid (when not Guid.Empty); with a referenceGuid they are recorded as merged
		/// into that parent for the reference.
		/// </summary>
		public void Import(Stream stream, Guid parentTemplateGuid, Guid referenceGuid)
		{
			// Every call starts with fresh state, so one importer can run several imports in turn,
			// but not at the same time.
			m_Begin(stream);
			try
			{
				// Checked before the transaction, so a missing or deleted target writes nothing.
				if (parentTemplateGuid != Guid.Empty)
				{
					m_targetParent = m_manager.GetTemplateByGuid(parentTemplateGuid);
					if (m_targetParent == null || m_targetParent.Deleted)
					{
						throw new NotFoundException(string.Format("Template {0} to import into was not found", parentTemplateGuid));
					}
				}

				using (AutoTransaction transaction = new AutoTransaction())
				{
					m_ImportAll();

					// Objects without a ParentGuid are not in m_topLevel: they are neither placed
					// below the target nor recorded as merged.
					if (referenceGuid != Guid.Empty && m_targetParent != null)
					{
						foreach (Guid topGuid in m_topLevel)
						{
							TemplateBag topTemplate;
							if (m_importedTemplates.TryGetValue(topGuid, out topTemplate))
							{
								m_manager.AddMerge(m_targetParent, topTemplate, referenceGuid);
							}
						}
					}
					// Reached only when everything succeeded. An exception leaves the block
					// without committing.
					transaction.Commit();
				}
			}
			finally
			{
				// Disposes the manager also when loading or importing failed.
				m_End();
			}
		}

		/// <summary>
		/// Merge of TemplateManager: the document's source object stands for the target object.
		/// </summary>
		internal List<string> Merge(Stream stream, TemplateBag sourceTemplate, BOItem target, TemplateBag targetTemplate, bool bPartialMerge, bool bPreview)
		{
			m_Begin(stream);
			try
			{
				// The source object counts as already imported, as target. It is therefore never
				// imported itself, and its children go below target.
				m_imported[sourceTemplate.TemplateGuid] = target;
				m_importedTemplates[sourceTemplate.TemplateGuid] = targetTemplate;
				m_targetParent = targetTemplate;
				m_bPartialMerge = bPartialMerge;

				if (bPreview)
				{
					// Returns before any transaction, so a preview writes nothing.
					return m_Preview(sourceTemplate.TemplateGuid, targetTemplate);
				}

				using (AutoTransaction transaction = new AutoTransaction())
				{
					m_ImportAll();
					transaction.Commit();
				}
				return m_summary;
			}
			finally
			{
				m_End();
			}
		}

		/// <summary>
		/// Copy of TemplateManager: returns the new object made from template.
		/// </summary>
		internal BOItem Copy(Stream stream, TemplateBag template, TemplateBag parentTemplate)
		{
			m_Begin(stream);
			try
			{
				m_targetParent = parentTemplate;
				using (AutoTransaction transaction = new AutoTransaction())
				{
					m_ImportAll();
					transaction.Commit();
				}
				BOItem copy;
				// Looked up by the document guid. copy stays null when the template's object is
				// not in the document.
				m_imported.TryGetValue(template.TemplateGuid, out copy);
				return copy;
			}
			finally
			{
				m_End();
			}
		}

		#region Document

		private void m_Begin(Stream stream)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(stream);

			m_nsManager = TemplateXmlNode.CreateNamespaceManager(doc.NameTable);
			// Only the first template element below the root is read.
			XmlNode templateNode = doc.DocumentElement == null ? null :
				doc.DocumentElement.SelectSingleNode(TemplateXmlNode.PREFIX + ":" + TemplateExporter.TEMPLATE_ELEMENT, m_nsManager);
			if (templateNode == null)
			{
				throw new TemplateException("The document is not a template");
			}

			m_manager = new TemplateManager();
			m_objectNodes = new Dictionary<Guid, XmlElement>();
			m_order = new List<Guid>();
			m_imported = new Dictionary<Guid, BOItem>();
			m_importedTemplates = new Dictionary<Guid, TemplateBag>();
			m_inProgress = new Dictionary<Guid, BOItem>();
			m_topLevel = new List<Guid>();
			m_finalizers = new List<ITemplateFinalizer>();
			m_summary = new List<string>();
			m_ignoredPrivileges = new Dictionary<string, bool>();
			m_targetParent = null;
			m_bPartialMerge = false;

			foreach (XmlNode node in templateNode.SelectNodes(TemplateXmlNode.PREFIX + ":" + TemplateExporter.OBJECT_ELEMENT, m_nsManager))
			{
				Guid objectGuid = new TemplateXmlNode(node, m_nsManager).ReadValue<Guid>("ObjectGuid", Guid.Empty);
				// With a duplicate guid, the first object keeps it and references go to that one.
				if (objectGuid == Guid.Empty || m_objectNodes.ContainsKey(objectGuid))
				{
					// Objects written without a template record cannot be referred to.
					objectGuid = Guid.NewGuid();
				}
				m_objectNodes[objectGuid] = (XmlElement)node;
				m_order.Add(objectGuid);
			}
		}

		private void m_End()
		{
			if (m_manager != null)
			{
				m_manager.Dispose();
				m_manager = null;
			}
		}

		private void m_ImportAll()
		{
			foreach (Guid objectGuid in m_order)
			{
				m_ImportObject(objectGuid);
			}

			// Runs only after every object has been saved, in the order the imports finished.
			foreach (ITemplateFinalizer finalizer in m_finalizers)
			{
				finalizer.FinalizeImport();
			}
		}

		#endregion

		#region Objects

		private BOItem m_ImportObject(Guid objectGuid)
		{
			BOItem item;
			// An in-progress item is returned before it has been saved.
			if (m_imported.TryGetValue(objectGuid, out item) || m_inProgress.TryGetValue(objectGuid, out item))
			{
				return item;
			}

			XmlElement element = m_objectNodes[objectGuid];
			TemplateXmlNode objectNode = new TemplateXmlNode(element, m_nsManager);
			string strObjectType = objectNode.ReadValue<string>("ObjectType");
			Guid parentGuid = objectNode.ReadValue<Guid>("ParentGuid", Guid.Empty);
			int iTemplateVersion = objectNode.ReadValue<int>("TemplateVersion", 0);
			bool bPartial = objectNode.ReadValue<bool>("Partial", false);
			bool bHidden = objectNode.ReadValue<bool>("Hidden", false);
			bool bReadOnly = objectNode.ReadValue<bool>("ReadOnly", false);

			// Parent: an object of the document, else the template imported into, else a local template.
			TemplateBag parentTemplate = null;
			int iParentObjectID = 0;
			bool bTopLevel = false;
			if (parentGuid != Guid.Empty)
			{
				if (m_objectNodes.ContainsKey(parentGuid) || m_imported.ContainsKey(parentGuid))
				{
					// Recursive: the parent is saved first, so its ID is known here.
					BOItem parent = m_ImportObject(parentGuid);
					m_importedTemplates.TryGetValue(parentGuid, out parentTemplate);
					iParentObjectID = parent.ID;
				}
				else
				{
					bTopLevel = true;
					// With a target parent, every object whose parent lies outside the document
					// goes below it, whatever its ParentGuid names.
					parentTemplate = m_targetParent != null ? m_targetParent : m_LiveTemplate(parentGuid);
					iParentObjectID = parentTemplate != null ? parentTemplate.ObjectID : 0;
				}
			}

			item = m_CreateObject(strObjectType);
			TemplateBag existing = null;
			List<TemplateBag> lstStale = new List<TemplateBag>();
			if (m_mode != TemplateMode.Copy)
			{
				// When this is false, parentTemplate is not null, so candidate.ParentID ==
				// parentTemplate.ID below is safe.
				bool bAnyParent = item is ISharedTemplateType || parentTemplate == null;
				foreach (TemplateBag candidate in m_manager.GetTemplatesByGuid(objectGuid))
				{
					if (candidate.ObjectType != strObjectType || !(bAnyParent || candidate.ParentID == parentTemplate.ID))
					{
						continue;
					}
					// Deleted records are collected for removal. Only the first live match is
					// updated, and any further live matches are left alone.
					if (candidate.Deleted)
					{
						lstStale.Add(candidate);
					}
					else if (existing == null)
					{
						existing = candidate;
					}
				}

				if (existing != null)
				{
					item.LoadByID(existing.ObjectID);
					if (item.IsNew || item.ID != existing.ObjectID)
					{
						// The record outlived its object.
						lstStale.Add(existing);
						existing = null;
						item = m_CreateObject(strObjectType);
					}
				}
			}

			// When an existing object is updated, stale records stay.
			if (existing == null)
			{
				// A new object takes the guid, so records left by removed objects go.
				foreach (TemplateBag stale in lstStale)
				{
					m_manager.RemoveTemplate(stale.ID);
				}
			}

			// Copy gets a fresh guid, but the object stays keyed by its document guid, so
			// references within the document reach the copy.
			Guid newGuid = m_mode == TemplateMode.Copy ? Guid.NewGuid() : objectGuid;
			item.InitImport(newGuid, iTemplateVersion, m_mode == TemplateMode.Copy, bPartial, bHidden, bReadOnly);

			// Registered before its data is read, so a reference back to this object gets this
			// item instead of recursing endlessly.
			m_inProgress[objectGuid] = item;
			try
			{
				TemplateImportContext context = new TemplateImportContext(this, iParentObjectID, parentTemplate);
				XmlNode dataNode = element.SelectSingleNode(TemplateXmlNode.PREFIX + ":ObjectData", m_nsManager);
				((ITemplate)item).ImportObjectDataXML(new TemplateXmlNode(dataNode, m_nsManager), context);

				ItemUpdatingEventHandler handler = ItemUpdating;
				if (handler != null)
				{
					handler(item);
				}
				// Saved after the handlers, so their changes are stored.
				item.Update();
			}
			catch (Exception e)
			{
				m_nlog.Error("Import of template object {0} ({1}) failed", objectGuid, strObjectType);
				m_nlog.ErrorException(e.GetType().ToString(), e);
				// Rethrown as is, keeping the stack trace. The guid and type are logged first.
				throw;
			}
			finally
			{
				// Removed on success and on failure.
				m_inProgress.Remove(objectGuid);
			}

			TemplateBag template = m_manager.GetTemplateByObject(item.ID, strObjectType);
			if (template == null)
			{
				// Creates the template record when saving the object did not create one.
				item.UpdateTemplate();
				template = m_manager.GetTemplateByObject(item.ID, strObjectType);
			}
			// A partial merge adds a reference to every existing object it reuses.
			if (existing != null && m_bPartialMerge)
			{
				m_manager.IncrementRefCount(existing.ID);
			}

			m_imported[objectGuid] = item;
			if (template != null)
			{
				m_importedTemplates[objectGuid] = template;
				foreach (TemplateXmlNode partialNode in objectNode.SelectNodes(TemplateXmlNode.PREFIX + ":PartialTemplateMerges/" + TemplateXmlNode.PREFIX + ":PartialTemplateGuid"))
				{
					// A guid without a live template is skipped without a message.
					TemplateBag partialTemplate = m_LiveTemplate(partialNode.ReadValue<Guid>());
					if (partialTemplate != null)
					{
						m_manager.AddMerge(template, partialTemplate, Guid.Empty);
					}
				}
			}
			if (bTopLevel)
			{
				m_topLevel.Add(objectGuid);
			}
			ITemplateFinalizer finalizer = item as ITemplateFinalizer;
			if (finalizer != null)
			{
				m_finalizers.Add(finalizer);
			}

			// Shows newGuid, so a copy is listed under its new guid.
			m_summary.Add(m_Describe(existing != null ? "Updated" : "Added", objectNode, strObjectType, newGuid));
			return item;
		}

		private BOItem m_CreateObject(string strObjectType)
		{
			BOItem item = BOBase.CreateObject(strObjectType) as BOItem;
			// Both checks are needed: the ITemplate cast in m_ImportObject relies on the second.
			if (item == null || !(item is ITemplate))
			{
				throw new TemplateException(string.Format("Template object type '{0}' is not a template business object", strObjectType));
			}
			return item;
		}

		private TemplateBag m_LiveTemplate(Guid templateGuid)
		{
			TemplateBag template = m_manager.GetTemplateByGuid(templateGuid);
			return template != null && !template.Deleted ? template : null;
		}

		private string m_Describe(string strAction, TemplateXmlNode objectNode, string strObjectType, Guid objectGuid)
		{
			// Name is optional; without one the summary shows type and guid only.
			string strName = objectNode.SelectSingleNode(TemplateXmlNode.PREFIX + ":ObjectData/" + TemplateXmlNode.PREFIX + ":Name").Node != null
				? objectNode.SelectSingleNode(TemplateXmlNode.PREFIX + ":ObjectData/" + TemplateXmlNode.PREFIX + ":Name").ReadValue<string>()
				: null;
			return string.IsNullOrEmpty(strName)
				? string.Format("{0} {1} ({2})", strAction, strObjectType, objectGuid)
				: string.Format("{0} {1} '{2}' ({3})", strAction, strObjectType, strName, objectGuid);
		}

		/// <summary>
		/// What a merge would do, without writing.
		/// </summary>
		private List<string> m_Preview(Guid sourceGuid, TemplateBag targetTemplate)
		{
			List<string> lstResult = new List<string>();
			foreach (Guid objectGuid in m_order)
			{
				if (objectGuid == sourceGuid)
				{
					continue;
				}
				TemplateXmlNode objectNode = new TemplateXmlNode(m_objectNodes[objectGuid], m_nsManager);
				string strObjectType = objectNode.ReadValue<string>("ObjectType");
				Guid parentGuid = objectNode.ReadValue<Guid>("ParentGuid", Guid.Empty);

				bool bExists = false;
				foreach (TemplateBag candidate in m_manager.GetTemplatesByGuid(objectGuid))
				{
					if (candidate.Deleted || candidate.ObjectType != strObjectType)
					{
						continue;
					}
					// A match counts when the object has no parent in the document or the record
					// lies directly below targetTemplate. Deleted records never count.
					if (parentGuid == Guid.Empty || candidate.ParentID == targetTemplate.ID)
					{
						bExists = true;
						break;
					}
				}
				lstResult.Add(m_Describe(bExists ? "Update" : "Add", objectNode, strObjectType, objectGuid));
			}
			return lstResult;
		}

		#endregion

		#region Context

		/// <summary>
		/// Object for a template guid: one imported or to be imported from the document, else an
		/// existing one: with bLocal (and always when copying) one below the parent template
		/// (parentGuid, or the parent of the object being imported), else one without a parent.
		/// Throws NotFoundException when there is none.
		/// </summary>
		internal BOItem GetRef(Guid objectGuid, bool bLocal, Guid parentGuid, TemplateBag contextParent)
		{
			// Guid.Empty is never looked up.
			if (objectGuid == Guid.Empty)
			{
				throw new NotFoundException("Empty template reference");
			}

			BOItem item;
			if (m_imported.TryGetValue(objectGuid, out item) || m_inProgress.TryGetValue(objectGuid, out item))
			{
				return item;
			}
			// A document object is imported right now, which makes the referred-to object come
			// first.
			if (m_objectNodes.ContainsKey(objectGuid))
			{
				return m_ImportObject(objectGuid);
			}

			List<TemplateBag> lstCandidates = m_manager.GetTemplatesByGuid(objectGuid).FindAll(delegate(TemplateBag tb) { return !tb.Deleted; });
			TemplateBag found = null;
			if (bLocal || m_mode == TemplateMode.Copy)
			{
				TemplateBag scope = contextParent;
				// parentGuid wins when it names a template other than contextParent.
				if (parentGuid != Guid.Empty && (scope == null || scope.TemplateGuid != parentGuid))
				{
					scope = m_LiveTemplate(parentGuid);
				}
				if (scope != null)
				{
					found = lstCandidates.Find(delegate(TemplateBag tb) { return tb.ParentID == scope.ID; });
				}
				else if (lstCandidates.Count > 0)
				{
					// Without any scope, the first live record is taken.
					found = lstCandidates[0];
				}
			}
			if (found == null)
			{
				// Otherwise falls back to a record without a parent.
				found = lstCandidates.Find(delegate(TemplateBag tb) { return tb.ParentID == 0; });
			}
			if (found == null)
			{
				throw new NotFoundException(string.Format("Template object {0} was not found", objectGuid));
			}

			// Loaded anew on every call and not added to m_imported.
			item = BOBase.CreateObject(found.ObjectType) as BOItem;
			if (item == null)
			{
				throw new NotFoundException(string.Format("Template object {0} of type {1} cannot be created", objectGuid, found.ObjectType));
			}
			item.LoadByID(found.ObjectID);
			// The record exists but its object does not.
			if (item.IsNew || item.ID != found.ObjectID)
			{
				throw new NotFoundException(string.Format("Template object {0} ({1} ID = {2}) was not found", objectGuid, found.ObjectType, found.ObjectID));
			}
			return item;
		}

		/// <summary>
		/// Object restrictions of a privilege are left out when this server cannot represent the
		/// privilege's objects (its reader type is not installed).
		/// </summary>
		internal bool IgnorePrivilege(Privilege privilege)
		{
			bool bIgnore;
			if (!m_ignoredPrivileges.TryGetValue(privilege.Name, out bIgnore))
			{
				// Short-circuit: the reader is only asked for when instance-level access is
				// supported.
				bIgnore = !privilege.SupportInstanceLevelAccess || privilege.GetBORepresentationReader() == null;
				if (bIgnore)
				{
					m_nlog.Warn("Object restrictions of privilege {0} are not imported: its objects cannot be read here", privilege.Name);
				}
				m_ignoredPrivileges[privilege.Name] = bIgnore;
			}
			return bIgnore;
		}

		#endregion
	}
}
