using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using NLog;
using Privitix.DAO;
using Privitix.Templating.DAO;

namespace Privitix.Templating
{
	/// <summary>
	/// Keeps the template table (one record per business object implementing ITemplate, with its
	/// template guid and parent template) and runs merges and copies of template objects.
	/// </summary>
	public class TemplateManager : IDisposable
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private TemplateReaderDAO m_reader = null;
		private TemplateWriterDAO m_writer = null;
		private PartialTemplateMergeReaderDAO m_mergeReader = null;
		private PartialTemplateMergeWriterDAO m_mergeWriter = null;

		/// <summary>
		/// Raised for every object a Copy or Merge writes, just before it is saved.
		/// </summary>
		public event TemplateImporter.ItemUpdatingEventHandler ItemUpdating;

		public TemplateManager()
		{
		}

		#region DAO objects

		protected TemplateReaderDAO Reader
		{
			get
			{
				if (m_reader == null)
				{
					m_reader = new TemplateReaderDAO();
				}
				return m_reader;
			}
		}

		protected TemplateWriterDAO Writer
		{
			get
			{
				if (m_writer == null)
				{
					m_writer = new TemplateWriterDAO();
				}
				return m_writer;
			}
		}

		protected PartialTemplateMergeReaderDAO MergeReader
		{
			get
			{
				if (m_mergeReader == null)
				{
					m_mergeReader = new PartialTemplateMergeReaderDAO();
				}
				return m_mergeReader;
			}
		}

		protected PartialTemplateMergeWriterDAO MergeWriter
		{
			get
			{
				if (m_mergeWriter == null)
				{
					m_mergeWriter = new PartialTemplateMergeWriterDAO();
				}
				return m_mergeWriter;
			}
		}

		#endregion

		#region Guids

		/// <summary>
		/// Name based guid (RFC 4122 version 5, SHA-1): the same namespace guid and name always give
		/// the same guid, so objects installed by code get the same template guid on every server.
		/// </summary>
		public static Guid CreateGuid(Guid namespaceGuid, string strName)
		{
			byte[] nsBytes = namespaceGuid.ToByteArray();
			m_SwapByteOrder(nsBytes);
			byte[] nameBytes = Encoding.UTF8.GetBytes(strName ?? string.Empty);

			byte[] hash;
			using (SHA1 sha1 = SHA1.Create())
			{
				byte[] input = new byte[nsBytes.Length + nameBytes.Length];
				System.Buffer.BlockCopy(nsBytes, 0, input, 0, nsBytes.Length);
				System.Buffer.BlockCopy(nameBytes, 0, input, nsBytes.Length, nameBytes.Length);
				hash = sha1.ComputeHash(input);
			}

			byte[] guidBytes = new byte[16];
			Array.Copy(hash, 0, guidBytes, 0, 16);
			guidBytes[6] = (byte)((guidBytes[6] & 0x0F) | 0x50);
			guidBytes[8] = (byte)((guidBytes[8] & 0x3F) | 0x80);
			m_SwapByteOrder(guidBytes);
			return new Guid(guidBytes);
		}

		/// <summary>
		/// Converts between the little-endian field layout of System.Guid and network order.
		/// </summary>
		private static void m_SwapByteOrder(byte[] guid)
		{
			m_Swap(guid, 0, 3);
			m_Swap(guid, 1, 2);
			m_Swap(guid, 4, 5);
			m_Swap(guid, 6, 7);
		}

		private static void m_Swap(byte[] b, int i, int j)
		{
			byte t = b[i];
			b[i] = b[j];
			b[j] = t;
		}

		#endregion

		#region Reading

		public TemplateBag GetTemplateByObject(int iObjectID, string strObjectType)
		{
			return GetTemplateByObject(iObjectID, strObjectType, 0);
		}

		/// <summary>
		/// iParentID is the template_id of the parent template; 0 matches any parent.
		/// </summary>
		public TemplateBag GetTemplateByObject(int iObjectID, string strObjectType, int iParentID)
		{
			return Reader.GetTemplateByObject(iObjectID, strObjectType, iParentID);
		}

		/// <summary>
		/// The template with this guid; a live one is preferred over a deleted one.
		/// </summary>
		public TemplateBag GetTemplateByGuid(Guid templateGuid)
		{
			TemplateBag deleted = null;
			foreach (TemplateBag tb in new List<TemplateBag>(Reader.GetTemplatesByGuid(templateGuid)))
			{
				if (!tb.Deleted)
				{
					return tb;
				}
				if (deleted == null)
				{
					deleted = tb;
				}
			}
			return deleted;
		}

		/// <summary>
		/// The template with this guid under the parent template iParentID.
		/// </summary>
		public TemplateBag GetTemplateByGuid(Guid templateGuid, int iParentID)
		{
			return Reader.GetTemplateByGuid(templateGuid, iParentID);
		}

		/// <summary>
		/// The template with this guid whose parent template belongs to the object iParentObjectID.
		/// </summary>
		public TemplateBag GetTemplateByGuidAndParent(Guid templateGuid, int iParentObjectID)
		{
			return Reader.GetTemplateByGuidAndParent(templateGuid, iParentObjectID);
		}

		public List<TemplateBag> GetTemplatesByParent(int iParentID)
		{
			return new List<TemplateBag>(Reader.GetTemplatesByParent(iParentID));
		}

		public List<TemplateBag> GetTemplatesByType(string strObjectType)
		{
			return new List<TemplateBag>(Reader.GetTemplatesByType(strObjectType));
		}

		internal List<TemplateBag> GetTemplatesByGuid(Guid templateGuid)
		{
			return new List<TemplateBag>(Reader.GetTemplatesByGuid(templateGuid));
		}

		internal TemplateBag GetTemplateByID(int iTemplateID)
		{
			return iTemplateID > 0 ? Reader.GetTemplateByID(iTemplateID) : null;
		}

		public bool IsObjectCreatedFromPartialParent(Guid templateGuid)
		{
			return Reader.IsObjectCreatedFromPartialParent(templateGuid);
		}

		public List<PartialTemplateMergeInfo> GetPartialTemplateMergesByTargetTemplate(Guid targetTemplateGuid)
		{
			return new List<PartialTemplateMergeInfo>(MergeReader.GetPartialTemplateMergesByTargetTemplate(targetTemplateGuid));
		}

		internal List<PartialTemplateMergeInfo> GetPartialTemplateMergesByTargetTemplate(int iTargetTemplateID)
		{
			return new List<PartialTemplateMergeInfo>(MergeReader.GetPartialTemplateMergesByTargetTemplate(iTargetTemplateID));
		}

		#endregion

		#region Writing

		/// <summary>
		/// template_id of the parent object's template, 0 when there is no parent or it has no template.
		/// </summary>
		private int m_GetParentTemplateID(int iParentObjectID, string strParentObjectType)
		{
			if (iParentObjectID <= 0 || string.IsNullOrEmpty(strParentObjectType))
			{
				return 0;
			}
			TemplateBag parent = Reader.GetTemplateByObject(iParentObjectID, strParentObjectType, 0);
			return parent != null ? parent.ID : 0;
		}

		public void Add(int iObjectID, string strObjectType, int iParentObjectID, string strParentObjectType, Guid templateGuid, int iTemplateVersion, bool bOriginal, bool bReadOnly)
		{
			Add(iObjectID, strObjectType, iParentObjectID, strParentObjectType, templateGuid, iTemplateVersion, bOriginal, bReadOnly, false, false);
		}

		/// <summary>
		/// Registers the object under its parent's template. An object that already has a record
		/// there gets that record rewritten instead of a second one.
		/// </summary>
		public void Add(int iObjectID, string strObjectType, int iParentObjectID, string strParentObjectType, Guid templateGuid, int iTemplateVersion, bool bOriginal, bool bReadOnly, bool bPartial, bool bHidden)
		{
			int iParentID = m_GetParentTemplateID(iParentObjectID, strParentObjectType);
			TemplateBag existing = Reader.GetTemplateByObject(iObjectID, strObjectType, iParentID);
			if (existing != null)
			{
				Writer.Update(existing.ID, iParentID, templateGuid, iTemplateVersion, iObjectID, strObjectType, bOriginal, bReadOnly, bPartial, bHidden, existing.RefCount);
			}
			else
			{
				Writer.Add(iParentID, templateGuid, iTemplateVersion, iObjectID, strObjectType, bOriginal, bReadOnly, bPartial, bHidden);
			}
		}

		public void Update(int iObjectID, string strObjectType, int iParentObjectID, string strParentObjectType, Guid templateGuid, int iTemplateVersion, bool bOriginal, bool bReadOnly)
		{
			Update(iObjectID, strObjectType, iParentObjectID, strParentObjectType, templateGuid, iTemplateVersion, bOriginal, bReadOnly, false, false);
		}

		/// <summary>
		/// Rewrites the object's record, keeping its reference count; adds one when there is none.
		/// </summary>
		public void Update(int iObjectID, string strObjectType, int iParentObjectID, string strParentObjectType, Guid templateGuid, int iTemplateVersion, bool bOriginal, bool bReadOnly, bool bPartial, bool bHidden)
		{
			Add(iObjectID, strObjectType, iParentObjectID, strParentObjectType, templateGuid, iTemplateVersion, bOriginal, bReadOnly, bPartial, bHidden);
		}

		/// <summary>
		/// Gives the object's record a new template guid, other values unchanged.
		/// </summary>
		public void UpdateGuid(int iObjectID, string strObjectType, int iParentObjectID, string strParentObjectType, Guid templateGuid)
		{
			int iParentID = m_GetParentTemplateID(iParentObjectID, strParentObjectType);
			TemplateBag tb = Reader.GetTemplateByObject(iObjectID, strObjectType, iParentID);
			if (tb != null)
			{
				Writer.Update(tb.ID, tb.ParentID, templateGuid, tb.TemplateVersion, iObjectID, strObjectType, tb.Original, tb.ReadOnly, tb.Partial, tb.Hidden, tb.RefCount);
			}
			else
			{
				Add(iObjectID, strObjectType, iParentObjectID, strParentObjectType, templateGuid, 0, true, false);
			}
		}

		public void Remove(int iObjectID, string strObjectType)
		{
			Remove(iObjectID, strObjectType, 0, null, false);
		}

		public void Remove(int iObjectID, string strObjectType, int iParentObjectID, string strParentObjectType)
		{
			Remove(iObjectID, strObjectType, iParentObjectID, strParentObjectType, false);
		}

		/// <summary>
		/// Removes the object's record. The record of an object that came from another template is
		/// only marked deleted, so its guid stays known, unless bForce is set.
		/// </summary>
		public void Remove(int iObjectID, string strObjectType, int iParentObjectID, string strParentObjectType, bool bForce)
		{
			int iParentID = m_GetParentTemplateID(iParentObjectID, strParentObjectType);
			TemplateBag tb = Reader.GetTemplateByObject(iObjectID, strObjectType, iParentID);
			if (tb == null)
			{
				return;
			}

			if (!bForce && !tb.Original)
			{
				Writer.SetDeleted(tb.ID);
			}
			else
			{
				Writer.Remove(tb.ID);
			}
		}

		/// <summary>
		/// Removes a record by its template_id.
		/// </summary>
		internal void RemoveTemplate(int iTemplateID)
		{
			Writer.Remove(iTemplateID);
		}

		public void IncrementRevision(int iTemplateID)
		{
			Writer.IncrementRevision(iTemplateID);
		}

		public void IncrementRefCount(int iTemplateID)
		{
			Writer.IncrementRefCount(iTemplateID);
		}

		public void DecrementRefCount(int iTemplateID)
		{
			Writer.DecrementRefCount(iTemplateID);
		}

		public void SetReadOnly(TemplateBag tb, bool bReadOnly)
		{
			Writer.SetReadOnly(tb, bReadOnly);
		}

		internal void AddMerge(TemplateBag targetTemplate, TemplateBag partialTemplate, Guid referenceGuid)
		{
			MergeWriter.AddMerge(targetTemplate, partialTemplate, referenceGuid);
		}

		#endregion

		#region Merge and copy

		/// <summary>
		/// Template record of the item, registered first when the item has none.
		/// </summary>
		internal TemplateBag GetOrCreateTemplate(BOItem item)
		{
			string strType = item.GetType().FullName;
			TemplateBag tb = GetTemplateByObject(item.ID, strType);
			if (tb == null && item.ID > 0)
			{
				item.UpdateTemplate();
				tb = GetTemplateByObject(item.ID, strType);
			}
			if (tb == null)
			{
				throw new NotFoundException(string.Format("No template for {0} ID = {1}", strType, item.ID));
			}
			return tb;
		}

		public List<string> Merge(BOItem source, BOItem target, Guid referenceGuid)
		{
			return Merge(source, target, referenceGuid, false);
		}

		/// <summary>
		/// Merges the objects below the source template into the target: an object whose template
		/// guid the target already has is updated, any other is added. Merging a partial template,
		/// or merging for a reference, is recorded in partial_template_merge and counts the shared
		/// objects. With bPreview nothing is written. Returns one line per object.
		/// </summary>
		public List<string> Merge(BOItem source, BOItem target, Guid referenceGuid, bool bPreview)
		{
			TemplateBag sourceTemplate = GetOrCreateTemplate(source);
			TemplateBag targetTemplate = GetOrCreateTemplate(target);

			m_nlog.Info("Merge template {0} ({1} ID = {2}) into {3} ({4} ID = {5}){6}",
				sourceTemplate.TemplateGuid, sourceTemplate.ObjectType, sourceTemplate.ObjectID,
				targetTemplate.TemplateGuid, targetTemplate.ObjectType, targetTemplate.ObjectID, bPreview ? ", preview" : "");

			using (MemoryStream stream = new MemoryStream())
			{
				TemplateExporter exporter = new TemplateExporter(source);
				exporter.Export(stream);
				stream.Position = 0;

				bool bPartialMerge = sourceTemplate.Partial || referenceGuid != Guid.Empty;
				TemplateImporter importer = new TemplateImporter(TemplateMode.Merge);
				importer.ItemUpdating += m_OnItemUpdating;
				List<string> lstResult = importer.Merge(stream, sourceTemplate, target, targetTemplate, bPartialMerge, bPreview);

				if (!bPreview && bPartialMerge)
				{
					AddMerge(targetTemplate, sourceTemplate, referenceGuid);
				}
				return lstResult;
			}
		}

		/// <summary>
		/// Deep copy of the item and the objects below its template, under the same parent and with
		/// new template guids. References to other objects stay with the originals.
		/// </summary>
		public BOItem Copy(BOItem item)
		{
			TemplateBag template = GetOrCreateTemplate(item);

			using (MemoryStream stream = new MemoryStream())
			{
				TemplateExporter exporter = new TemplateExporter(new BOItem[] { item }, TemplateMode.Copy);
				exporter.Export(stream);
				stream.Position = 0;

				TemplateImporter importer = new TemplateImporter(TemplateMode.Copy);
				importer.ItemUpdating += m_OnItemUpdating;
				return importer.Copy(stream, template, GetTemplateByID(template.ParentID));
			}
		}

		private void m_OnItemUpdating(BOItem item)
		{
			TemplateImporter.ItemUpdatingEventHandler handler = ItemUpdating;
			if (handler != null)
			{
				handler(item);
			}
		}

		#endregion

		public void Dispose()
		{
			if (m_writer != null)
			{
				m_writer.Dispose();
				m_writer = null;
			}
			if (m_mergeWriter != null)
			{
				m_mergeWriter.Dispose();
				m_mergeWriter = null;
			}
		}
	}
}
