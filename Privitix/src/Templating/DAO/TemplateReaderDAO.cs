/*
 * Reads rows of the template table and maps each to a TemplateBag. Every query method first stores
 * its SQL in m_strSqlCommand, which GetSqlCommand hands back, then walks the rows Execute yields,
 * passing each through ReaderToBag or reading one column. Single-bag methods take the first row
 * and return null when there is none. The IEnumerable methods are iterators, so their query is
 * built and run only when the caller starts enumerating.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;
using Privitix.Configuration;

#endregion

namespace Privitix.Templating.DAO
{
	public class TemplateReaderDAO : DAOReaderBase
	{
		/// <summary>
		/// Shared by all methods, so each method must assign it before calling Execute; a later
		/// call overwrites the query of an earlier one.
		/// </summary>
		private string m_strSqlCommand;

		//-------------------------------------------------------------
		public IEnumerable<TemplateBag> GetTemplates()
		{
			// Because this is an iterator, this assignment runs on the first MoveNext, not when
			// GetTemplates is called.
			m_strSqlCommand = "SELECT t.* FROM template t";

			foreach (IDataReader reader in Execute())
				yield return ReaderToBag(reader);
		}

		//-------------------------------------------------------------
		public IEnumerable<TemplateBag> GetTemplatesByParent(int iParentID)
		{
            m_strSqlCommand = "SELECT t.* FROM template t WHERE t.parent_id = " + iParentID;

			foreach (IDataReader reader in Execute())
				yield return ReaderToBag(reader);
		}

		//-------------------------------------------------------------
		public IEnumerable<TemplateBag> GetTemplatesByType(string strBOType)
		{
    		m_strSqlCommand = "SELECT t.* FROM template t WHERE object_type = '" + EscapeString(strBOType) + "'";

			foreach (IDataReader reader in Execute())
				yield return ReaderToBag(reader);
		}

        internal int GetRevision(int iTemplateID)
        {
            m_strSqlCommand = "SELECT * FROM template WHERE template_id = " + iTemplateID;
            // -1 means no row was read; a stored revision of -1 would also lead to the exception
            // below.
            int iRevision = -1;
            foreach (IDataReader reader in Execute())
            {
                iRevision = GetInteger(reader, "revision");
                break;
            }

            if (iRevision == -1)
                throw new Exception("Template not found for TemplateID=" + iTemplateID);

            return iRevision;
        }


		//-------------------------------------------------------------
		public TemplateBag GetTemplateByObject(int iObjectID, string strObjectType, int iParentID)
		{			
			TemplateBag templateBag = null;
            // A positive iParentID narrows the match to that parent or to templates with no
            // parent; for example 7 appends AND (t.parent_id = 7 OR t.parent_id IS NULL), while 0
            // or a negative value leaves the parent unchecked.
            m_strSqlCommand = "SELECT t.* FROM template t WHERE t.object_id = " + iObjectID + " AND t.object_type = '" + EscapeString(strObjectType) + "'" + (iParentID > 0 ? " AND (t.parent_id = " + iParentID + " OR t.parent_id IS NULL)" : "");

			foreach (IDataReader reader in Execute())
			{
				// Only the first row is used; the query has no ORDER BY, so when several rows
				// match, which one comes first is up to the database.
				templateBag = ReaderToBag(reader);
				break;
			}

			return templateBag;
		}

        //-------------------------------------------------------------
        public TemplateBag GetTemplateByID(int iTemplateID)
        {
            TemplateBag templateBag = null;
            m_strSqlCommand = "SELECT t.* FROM template t WHERE t.template_id = " + iTemplateID;

            foreach (IDataReader reader in Execute())
            {
                templateBag = ReaderToBag(reader);
                break;
            }

            return templateBag;
        }

        //-------------------------------------------------------------
        public IEnumerable<TemplateBag> GetTemplatesByGuid(Guid templateGuid)
        {
            m_strSqlCommand = "SELECT t.* FROM template t WHERE t.template_guid = '" + templateGuid.ToString() + "'";
            
            foreach (IDataReader reader in Execute())
                yield return ReaderToBag(reader);
        }

		//-------------------------------------------------------------
        public TemplateBag GetTemplateByGuid(Guid templateGuid, int iParentID)
		{
			TemplateBag templateBag = null;
            m_strSqlCommand = "SELECT t.* FROM template t WHERE t.template_guid = '" + templateGuid.ToString() + "'" + (iParentID > 0 ? " AND (t.parent_id = " + iParentID + " OR t.parent_id IS NULL)" : String.Empty);

			foreach (IDataReader reader in Execute())
			{
				templateBag = ReaderToBag(reader);
				break;
			}
			
			return templateBag;
		}


        //-------------------------------------------------------------
        public TemplateBag GetTemplateByGuidAndParent(Guid templateGuid, int iParentObjectID)
        {
            TemplateBag templateBag = null;
            // The parent is identified by its object_id, not its template_id: the join finds
            // templates with this guid whose parent template row has object_id equal to
            // iParentObjectID.
            m_strSqlCommand = "SELECT t.* FROM template t JOIN template tp ON t.parent_id = tp.template_id WHERE t.template_guid = '" + templateGuid.ToString() + "' AND tp.object_id = " + iParentObjectID;
            foreach (IDataReader reader in Execute())
            {
                templateBag = ReaderToBag(reader);
                break;
            }

            return templateBag;
        }

        //-------------------------------------------------------------
        public bool IsObjectCreatedFromPartialParent(Guid templateGuid)
        {
            bool bCreatedFromPartialParent = false;

            // Counts rows with this guid whose parent row has partial = 1, so the result is true
            // if any such row hangs under a partial parent.
            m_strSqlCommand = "SELECT COUNT(*) AS cnt FROM template t1 JOIN template t2 ON t1.parent_id = t2.template_id WHERE t1.template_guid = '" + templateGuid.ToString() + "' AND t2.partial = 1";

            foreach (IDataReader reader in Execute())
            {
                bCreatedFromPartialParent = (GetInteger(reader, "cnt") > 0);
                break;
            }

            return bCreatedFromPartialParent;
        }
        
        //-------------------------------------------------------------
		private TemplateBag ReaderToBag(IDataReader reader)
		{
			// Arguments are positional, so their order must match the TemplateBag constructor; new
			// Guid throws if template_guid is not a valid guid string. The revision column is not
			// read here and is fetched only by GetRevision.
			return new TemplateBag
				(
					GetInteger(reader, "template_id"),
					GetInteger(reader, "parent_id"),
                    new Guid(GetString(reader, "template_guid")),
					GetInteger(reader, "template_version"),
					GetInteger(reader, "object_id"),
					GetString(reader, "object_type"),
					GetBool(reader, "original"),
					GetBool(reader, "readonly"),
					GetBool(reader, "deleted"),
                    GetBool(reader, "partial"),
                    GetBool(reader, "hidden"),
                    GetInteger(reader, "ref_count")
				);
		}
		
        //-------------------------------------------------------------
        protected override string GetSqlCommand()
        {
            return m_strSqlCommand;
        }
	}
}
