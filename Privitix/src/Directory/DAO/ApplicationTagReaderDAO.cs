/*
 * Reads application tags. Each query method builds SQL into m_strSQL against the tag table joined
 * to tag_applications. Each query keeps only tags whose bo_type is the full name of
 * ApplicationTagWriter, then leaves execution to ExecuteTagReader of the generic tag reader base.
 * The overrides tell that base which reference table and column hold the tagged application ids,
 * and how to build an ApplicationTag from a row's values. The two internal subclasses only give
 * concrete types for each provider.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Summary of ApplicationTagReaderDAOMSSQL
    /// </summary>
    internal class ApplicationTagReaderDAOMSSQL : ApplicationTagReaderDAO
    {
        public ApplicationTagReaderDAOMSSQL() : base()
        {}
    }

    internal class ApplicationTagReaderDAOMySQL : ApplicationTagReaderDAO
    {
        public ApplicationTagReaderDAOMySQL() : base()
        {}
    }

    /// <summary>
    /// Summary of ApplicationTagReaderDAO
    /// </summary>
    public abstract class ApplicationTagReaderDAO : TagReaderDAOSQL<ApplicationTag>
    {
        public ApplicationTagReaderDAO() : base()
        {}

        /// <summary>
        /// Returns the ordinary tags, those with role_tag_kind null or 0, that application
        /// iApplicationID defines and that are attached to iTaggedApplicationID, ordered by tag
        /// name.
        /// </summary>
        public IEnumerable<ApplicationTag> GetByApplicationAndTaggedApplication(int iApplicationID, int iTaggedApplicationID)
        {
            m_strSQL = String.Format(@"
                SELECT *
                FROM tag t
                JOIN {0} ta ON ta.tag_id = t.tag_id
                WHERE t.application_id = {1}
                    AND t.bo_type = '{2}'
                    AND ta.{3} = {4}
					AND (role_tag_kind IS NULL OR role_tag_kind = 0)
                ORDER BY t.tag_name
                ", ApplicationTagWriterDAO.TAG_APPLICATIONS_TABLE, iApplicationID, typeof(ApplicationTagWriter).FullName,
                ApplicationTagWriterDAO.TAG_APPLICATIONS_TAGGED_APPLICATION_ID_COLUMN, iTaggedApplicationID);

            return ExecuteTagReader();
        }

        internal IEnumerable<ApplicationTag> GetSpecialAppTagsByApplication(int iApplicationID)
        {
            // The LEFT JOIN on 1=2 never matches, so each row carries the tag_applications columns
            // as nulls. Only the special tags of kind 1 or 2 come back, with no tagged
            // applications.
            m_strSQL = String.Format(@"
                SELECT *
                FROM tag t
				LEFT JOIN {0} ON 1=2
                WHERE t.application_id = {1}
                    AND t.bo_type = '{2}'
					AND (t.role_tag_kind = 1 OR t.role_tag_kind = 2)
                ", ApplicationTagWriterDAO.TAG_APPLICATIONS_TABLE, iApplicationID, typeof(ApplicationTagWriter).FullName);

            return ExecuteTagReader();
        }

        public IEnumerable<ApplicationTag> GetByTaggedApplicationIDs(IEnumerable<int> arrApplicationIDs)
        {
            // DISTINCT covers t.* together with the tagged id column, so a tag attached to three
            // of the given applications comes back as three rows, one per application.
            string whereApplicationIDIn = DAOBase.BuildWhereInSQLString(arrApplicationIDs);

            m_strSQL =
                @"SELECT DISTINCT t.*, ta." + ApplicationTagWriterDAO.TAG_APPLICATIONS_TAGGED_APPLICATION_ID_COLUMN + @"
					FROM tag t 
						 INNER JOIN " + ApplicationTagWriterDAO.TAG_APPLICATIONS_TABLE + @" ta 
						   ON t.tag_id = ta.tag_id
				   WHERE ta." + ApplicationTagWriterDAO.TAG_APPLICATIONS_TAGGED_APPLICATION_ID_COLUMN + @" IN " + whereApplicationIDIn + @"
						 AND t.bo_type = '" + typeof(ApplicationTagWriter).FullName + "'";

            return ExecuteTagReader();
        }

        protected override string GetReferenceTable()
        {
            return ApplicationTagWriterDAO.TAG_APPLICATIONS_TABLE;
        }

        protected override string GetReferenceColumn()
        {
            return ApplicationTagWriterDAO.TAG_APPLICATIONS_TAGGED_APPLICATION_ID_COLUMN;
        }

        protected override ApplicationTag CreateTag(int iID, string strName, string strDescription,
            int iApplicationID, int iKind, List<int> listRefIDs)
        {
            // The integer kind read from the row is cast straight to ApplicationTagKind; a number
            // with no named member still casts without error.
            return new ApplicationTag(iID, strName, strDescription, iApplicationID, (ApplicationTagKind)iKind, listRefIDs);
        }
    }
}
