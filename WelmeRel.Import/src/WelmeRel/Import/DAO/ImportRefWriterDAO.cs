/*
 * Writes the import_ref table. Save replaces the row for a ref id and type, and the Remove
 * overloads delete rows for one id or a set of ids. Save works through the base DataSet in order:
 * Fill loads the matching rows, a found row is deleted and committed, the table is cleared, and
 * then the new values set on BaseDataRow are added and committed.
 */
using System;
using System.Data;

using Privitix.DAO;

namespace WelmeRel.Import.DAO
{
    #region [ ImportRefWriterDAO ]

    public class ImportRefWriterDAO : DAOBase
    {
        protected static readonly  string REF_TABLE = "import_ref";

        public ImportRefWriterDAO() : base(REF_TABLE) {}

        #region [ Save ]
        public void Save(long iRefID, String strRefBOType, String strCustomID, string strApplicationGuid)
        {
            string strSqlcommand = "SELECT * FROM " + REF_TABLE + " WHERE" +
                                    " ref_id = " + iRefID +
                                    " AND ref_bo_type = '" + EscapeString(strRefBOType) + "'";
            // When the GUID is null, the lookup ignores application_guid, so a row with this id
            // and type is replaced whatever its GUID. An empty string instead matches only rows
            // where application_guid is NULL or empty.
            if (strApplicationGuid != null)
            {
                strSqlcommand += " AND COALESCE(application_guid, '') = '" + EscapeString(strApplicationGuid) + "'";
            }
            Fill(strSqlcommand, REF_TABLE);

            // Deleting and committing first keeps the old row from lingering next to the new one
            // for the same id and type.
            if (!IsBaseEmpty)
            {
                // if the ref_id already exists in the table then delete it.
                BaseDataRow.Delete();
                Update();
            }

            // Clearing drops the deleted row from the local table before the new row is added to
            // it.
            DataSet.Tables[REF_TABLE].Clear();

            SetLong("ref_id", iRefID);
            SetString("ref_bo_type", strRefBOType);
            SetString("custom_id", strCustomID);
            // With a null GUID the column is left unset on the new row.
            if (strApplicationGuid != null)
            {
                SetString("application_guid", strApplicationGuid);
            }

            DataSet.Tables[REF_TABLE].Rows.Add(BaseDataRow);
            Update();
        }
        #endregion

        #region [ Remove ]
        public void Remove(long iRefID, String strRefBOType)
        {
            string strSqlcommand = "DELETE FROM " + REF_TABLE + " WHERE" +
                                    " ref_id = " + iRefID +
                                    " AND ref_bo_type = '" + EscapeString(strRefBOType) + "'";

            ExecuteNonQuery(strSqlcommand);
        }
        #endregion [ Remove ]

        #region Remove
        public void Remove(long[] arrRefIDs, String strRefBOType)
        {
            // BuildWhereInSQLString turns the id array into the list used by IN.
            string strSqlcommand = "DELETE FROM " + REF_TABLE + " WHERE" +
                                    " ref_id in " + BuildWhereInSQLString(arrRefIDs) +
                                    " AND ref_bo_type = '" + EscapeString(strRefBOType) + "'";
            ExecuteNonQuery(strSqlcommand);
        }
        #endregion Remove
    }
    #endregion [ ImportRefWriterDAO ]
}
