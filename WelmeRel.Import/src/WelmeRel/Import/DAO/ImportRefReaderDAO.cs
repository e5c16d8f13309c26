/*
 * Reads rows of the import_ref table and turns each into an ImportRefBag. Each query method writes
 * its SQL into the shared m_strSqlCommand field, which GetSqlCommand hands to the base class, and
 * then enumerates Execute. The field must therefore be set before Execute runs, and one instance
 * holds one pending query at a time. String arguments pass through EscapeString before they are
 * placed inside quotes. The single-row lookups return a default bag when nothing matches.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Import.DAO
{
    #region ImportRefReaderDAO

    public class ImportRefReaderDAO : DAOReaderBase
    {
        #region GetByRefBOType

        /// <summary>
        /// This is an iterator, so the SQL is assigned and run only when the caller starts
        /// enumerating, not when the method is called; each enumeration runs the query again.
        /// </summary>
        public IEnumerable<ImportRefBag> GetByRefBOType(String strRefBOType)
        {

            m_strSqlCommand = "SELECT * FROM " +
                                    "import_ref " +

                                    "WHERE ref_bo_type = '" + EscapeString(strRefBOType) + "'";

            foreach (IDataReader reader in Execute())
            {
                yield return ReaderToBag(reader);
            }
        }
        #endregion
        #region GetByIDAndRefBOType
        public ImportRefBag GetByIDAndRefBOType(long lRefID, String strRefBOType)
        {

            m_strSqlCommand = "SELECT * FROM " +
                                    "import_ref " +

                                    "WHERE ref_bo_type = '" + EscapeString(strRefBOType) +
                                    "' AND ref_id=" + lRefID;


            // This is the result on a miss: RefID 0 and null strings, because ImportRefBag is a
            // struct.
            ImportRefBag oImportRefBag = new ImportRefBag();

            foreach (IDataReader reader in Execute())
            {
                oImportRefBag = ReaderToBag(reader);
                // Only the first row is kept. The SQL has no ORDER BY, so if duplicates exist,
                // which one is returned is not fixed.
                break;
            }

            return oImportRefBag;
        }
        #endregion
        #region GetByCustomID

        public ImportRefBag GetByCustomID(String strRefBOType, String strCustomID)
        {

            m_strSqlCommand = "SELECT * FROM " +
                                    "import_ref " +

                                    "WHERE ref_bo_type = '" + EscapeString(strRefBOType) +
                                    "' AND custom_id = '" + EscapeString(strCustomID) + "'";

            ImportRefBag oImportRefBag = new ImportRefBag();

            foreach (IDataReader reader in Execute())
            {
                oImportRefBag = ReaderToBag(reader);
                break;
            }

            return oImportRefBag;
        }
        #endregion

        #region ReaderToBag

        private ImportRefBag ReaderToBag(IDataReader reader)
        {
            // The four-argument constructor is used so the application GUID column is carried into
            // the bag.
            return new ImportRefBag(  GetLong(reader, "ref_id"),
                                            GetString(reader, "ref_bo_type"),
                                            GetString(reader, "custom_id"), 
                                            GetString(reader, "application_guid")
                                            );
        }

        #endregion

        #region GetByCustomIDAndApplicationGuid
        internal ImportRefBag GetByCustomIDAndApplicationGuid(string strRefBOType, string strCustomID, string strApplicationGuid)
        {
            m_strSqlCommand = "SELECT * FROM " +
                                    "import_ref " +
                                    "WHERE ref_bo_type = '" + EscapeString(strRefBOType) +
                                    "' AND custom_id = '" + EscapeString(strCustomID) + "' ";
            // A null or empty GUID matches rows whose application_guid is NULL or empty, because
            // COALESCE maps NULL to ''; a non-empty value must match exactly.
            if (string.IsNullOrEmpty(strApplicationGuid))
            {
                m_strSqlCommand += "AND COALESCE(application_guid, '') = ''";
            }
            else
            {
                m_strSqlCommand += "AND application_guid = '" + EscapeString(strApplicationGuid) + "'";
            }

            ImportRefBag oImportRefBag = new ImportRefBag();

            foreach (IDataReader reader in Execute())
            {
                oImportRefBag = ReaderToBag(reader);
                break;
            }

            return oImportRefBag;
        }
        #endregion

        protected override string GetSqlCommand()
        {
            return m_strSqlCommand;
        }

        /// <summary>
        /// This is set by every query method and read back through GetSqlCommand.
        /// </summary>
        private String m_strSqlCommand;
    }
    #endregion
}
