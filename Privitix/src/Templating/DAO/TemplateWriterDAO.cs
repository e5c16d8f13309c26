/*
 * Writes rows of the template table through DAOBase, constructed with the table name held in
 * TEMPLATE. Add and Update clear the in-memory table, stage one row with SetProperties and persist
 * it with Update. Remove fills the template and its direct children and deletes them. Version,
 * flag and counter changes bypass the DataSet and run single UPDATE statements through
 * ExecuteNonQuery.
 */
#region Using directives

using System;
using Privitix.DAO;
using System.Data;
using Privitix.Configuration;

#endregion

namespace Privitix.Templating.DAO
{
	public class TemplateWriterDAO : DAOBase
	{
		/// <summary>
		/// Used both as the table name for the base class and as the key of the DataSet table.
		/// </summary>
		protected static readonly string TEMPLATE = "template";
        
		public TemplateWriterDAO() : base(TEMPLATE)
		{
		}
        
		//-------------------------------------------------------------
		public int Add(int iParentID, Guid templateGuid, int iTemplateVersion, int iObjectID, string strObjectType, bool bOriginal, bool bReadOnly)
		{
			// The short overload creates a template that is neither partial nor hidden.
			return Add(iParentID, templateGuid, iTemplateVersion, iObjectID, strObjectType, bOriginal, bReadOnly, false, false);
		}

        //-------------------------------------------------------------
        public int Add(int iParentID, Guid templateGuid, int iTemplateVersion, int iObjectID, string strObjectType, bool bOriginal, bool bReadOnly, bool bPartial, bool bHidden)
        {
            // Clearing first leaves only the new row in the table, so the later Update and the
            // template_id read act on that row alone.
            DataSet.Tables[TEMPLATE].Clear();

            // SetProperties fills BaseDataRow; a new template starts with ref_count 1.
            SetProperties(iParentID, templateGuid, iTemplateVersion, iObjectID, strObjectType, bOriginal, bReadOnly, bPartial, bHidden, 1);
			
            DataSet.Tables[TEMPLATE].Rows.Add(BaseDataRow);
            Update();

            // Signal that this guid exists locally
            Archiving.GuidResolverManager gresolver = new Archiving.GuidResolverManager();
            gresolver.ResolveGuid(templateGuid);

            // Read after Update and the guid resolution, from the single row in the template
            // table.
            return GetInteger(TEMPLATE, "template_id");
        }

        //-------------------------------------------------------------
        public void Update(int iTemplateID, int iParentID, Guid templateGuid, int iTemplateVersion, int iObjectID, string strObjectType, bool bOriginal, bool bReadOnly, int iRefCount)
        {
            Update(iTemplateID, iParentID, templateGuid, iTemplateVersion, iObjectID, strObjectType, bOriginal, bReadOnly, false, false, iRefCount);
        }

        //-------------------------------------------------------------
        public void Update(int iTemplateID, int iParentID, Guid templateGuid, int iTemplateVersion, int iObjectID, string strObjectType, bool bOriginal, bool bReadOnly, bool bPartial, bool bHidden, int iRefCount)
        {
            DataSet.Tables[TEMPLATE].Clear();
            // The existing row is loaded first, so SetProperties overwrites its columns while
            // template_id itself is never changed.
            Fill("SELECT * FROM template WHERE template_id = " + iTemplateID, TEMPLATE);

            SetProperties(iParentID, templateGuid, iTemplateVersion, iObjectID, strObjectType, bOriginal, bReadOnly, bPartial, bHidden, iRefCount);

            Update();
        }

        private void SetProperties(int iParentID, Guid templateGuid, int iTemplateVersion, int iObjectID, string strObjectType, bool bOriginal, bool bReadOnly, bool bPartial, bool bHidden, int iRefCount)
        {
            SetIntegerNull("parent_id", iParentID);
            SetString("template_guid", templateGuid.ToString());
            SetInteger("template_version", iTemplateVersion);
            SetInteger("object_id", iObjectID);
            SetString("object_type", strObjectType);
            SetBool("original", bOriginal);
            SetBool("readonly", bReadOnly);
            // Every Add or Update writes deleted = false, so updating a row marked by SetDeleted
            // clears that mark.
            SetBool("deleted", false);
            SetBool("partial", bPartial);
            SetBool("hidden", bHidden);
            SetInteger("ref_count", iRefCount);
        }

		//-------------------------------------------------------------
		public void Remove(int iTemplateID)
		{
			DataSet.Tables[TEMPLATE].Clear();
			// Matches the template and its direct children only; grandchildren are neither loaded
			// nor deleted here.
			Fill("SELECT * FROM " + TEMPLATE + " WHERE template_id = " + iTemplateID + " OR parent_id = " + iTemplateID, TEMPLATE);

			bool bDeleted = false;

			foreach (DataRow dr in DataSet.Tables[TEMPLATE].Rows)
			{
				// Delete only marks each row; nothing reaches the database until Update below.
				dr.Delete();
				bDeleted = true;
			}

			// Update is skipped when neither the template nor any child was found.
			if (bDeleted)
			{
				Update();
			}
		}


		//-------------------------------------------------------------
		public void UpdateVersion(TemplateBag tb)
		{
			// Increments in SQL, so the version held in tb is left unchanged.
			ExecuteNonQuery("UPDATE template SET template_version = template_version + 1 WHERE template_id = " + tb.ID);
		}


        //-------------------------------------------------------------
        internal void IncrementRevision(int iTemplateID)
        {
            // COALESCE treats a NULL revision as 0, so the first increment stores 1, which
            // GetRevision then reads.
            ExecuteNonQuery("UPDATE template SET revision = COALESCE(revision,0) + 1 WHERE template_id = " + iTemplateID);
        }

		//-------------------------------------------------------------
		public void SetReadOnly(TemplateBag tb, bool bState)
		{
			ExecuteNonQuery("UPDATE template SET readonly = " + (bState ? 1 : 0) + " WHERE template_id = " + tb.ID);
		}

        //-------------------------------------------------------------
        public void SetHidden(TemplateBag tb, bool bHidden)
        {
            ExecuteNonQuery("UPDATE template SET hidden = " + (bHidden ? 1 : 0) + " WHERE template_id = " + tb.ID);
        }

		//-------------------------------------------------------------
		public void SetDeleted(int iTemplateID)
		{
			// Unlike Remove, the row stays in the table with deleted = 1 and its object_id reset
			// to 0.
			ExecuteNonQuery("UPDATE template SET deleted = 1, object_id = 0 WHERE template_id = " + iTemplateID);
		}

        //-------------------------------------------------------------
        public void IncrementRefCount(int iTemplateID)
        {
            ExecuteNonQuery("UPDATE template set ref_count = ref_count + 1 WHERE template_id = " + iTemplateID);
        }

        //-------------------------------------------------------------
        public void DecrementRefCount(int iTemplateID)
        {
            ExecuteNonQuery("UPDATE template set ref_count = ref_count - 1 WHERE template_id = " + iTemplateID);
        }
    }
}
