/*
 * Looks up, creates, updates and removes archive records keyed by an object's id and type. Lookups
 * go through a lazily created SQL reader, and each change uses a fresh SQL writer. Adding a record
 * stores it, copies the generated id back, then runs any pending Guid resolvers for the new Guid.
 * Revisions are raised in place by loading the row, adding one and saving it.
 */
using System;
using System.Collections.Generic;

using Privitix.Archiving.DAO;

namespace Privitix.Archiving
{
	public class ArchiveObjectManager
	{
		private ArchiveObjectReaderDAOSQL m_reader;
		/// <summary>
		/// Created on first use and then reused for every lookup made through this manager.
		/// </summary>
		internal ArchiveObjectReaderDAOSQL Reader
		{
			get
			{
				if (m_reader == null)
				{
					m_reader = new ArchiveObjectReaderDAOSQL();
				}

				return m_reader;
			}
		}

		public ArchiveObject GetByObjectIDAndType(int iObjectID, String strObjectType)
		{
			return GetByObjectIDAndType(iObjectID, strObjectType, false);
		}

		public ArchiveObject GetByObjectIDAndType(int iObjectID, String strObjectType, Boolean bCreate)
		{
			 ArchiveObject tmpObj =	Reader.GetByObjectIDAndType(iObjectID, strObjectType);

			 // With bCreate, a missing record is stored at once with a new Guid and revision 1, so
			 // the returned object already carries its database id.
			 if (tmpObj == null && bCreate)
			 {
			   tmpObj = new ArchiveObject();
			   tmpObj.Guid = Guid.NewGuid();
			   tmpObj.ObjectID = iObjectID;
			   tmpObj.ObjectType = strObjectType;
			   tmpObj.Revision = 1;

			   Add(tmpObj);
			 }

			 return tmpObj;
		}

		public ArchiveObject GetByGuid(Guid guid)
		{
      return Reader.GetByArchiveObjectGuid(guid);
		}

		public void Add(ArchiveObject archiveObject)
		{
			ArchiveObjectWriterDAOSQL writer = new ArchiveObjectWriterDAOSQL();
			writer.Guid = archiveObject.Guid;
			writer.ObjectType = archiveObject.ObjectType;
			writer.ObjectID = archiveObject.ObjectID;
			writer.Revision = archiveObject.Revision;
			writer.Update();
      // Copies back the id the writer holds after Update.
      archiveObject.ID = writer.ID;

			// Resolve all the guid :s we might have pending for this now matching object
			GuidResolverManager resolverManager = new GuidResolverManager();
			resolverManager.ResolveGuid(archiveObject.Guid);
		}

		public void Update(ArchiveObject archiveObject)
		{
			ArchiveObjectWriterDAOSQL writer = new ArchiveObjectWriterDAOSQL();

			writer.LoadByObjectIDAndType(archiveObject.ObjectID, archiveObject.ObjectType);
			writer.Guid = archiveObject.Guid;
			writer.Revision = archiveObject.Revision;

			writer.Update();
		}

		public void Remove(int iObjectID, String strObjectType)
		{
			ArchiveObjectWriterDAOSQL writer = new ArchiveObjectWriterDAOSQL();

			writer.LoadByObjectIDAndType(iObjectID, strObjectType);
			// Nothing is written when no row matches the id and type.
			if (!writer.IsBaseEmpty)
			{
				writer.Remove();
				writer.Update();
			}
		}

		public void UpdateRevision(int iObjectID, string strObjectType)
		{
			UpdateRevision(iObjectID, strObjectType, false);
		}

		public void UpdateRevision(int iObjectID, String strObjectType, Boolean bCreate)
		{
			ArchiveObjectWriterDAOSQL writer = new ArchiveObjectWriterDAOSQL();

			writer.LoadByObjectIDAndType(iObjectID, strObjectType);

			// An id of zero or below means no row was loaded for this object and type.
			if (writer.ID > 0)
			{
				writer.Revision = writer.Revision + 1;
				writer.Update();
			}
			else if (bCreate)
			{
        ArchiveObject tmpObj = new ArchiveObject();
        tmpObj.Guid = Guid.NewGuid();
			  tmpObj.ObjectID = iObjectID;
			  tmpObj.ObjectType = strObjectType;
			  // A record created here starts at revision 0, unlike the revision 1 given by
			  // GetByObjectIDAndType.
			  tmpObj.Revision = 0;

			  Add(tmpObj);
			}
		}
	}
}
