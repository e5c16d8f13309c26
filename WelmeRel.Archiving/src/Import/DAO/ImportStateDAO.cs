using System;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Archiving.Import.DAO
{
    internal class ImportStateDAO : DAOReaderBase
    {
        public const string TABLE_NAME = "archiving_import_state";

        private string m_strSQL;

        protected override string GetSqlCommand() { return m_strSQL; }

        public DateTime GetLastImported(string strGuid, string strFolder)
        {
            // Stays DateTime.MinValue when nothing was imported yet for this GUID and folder.
            DateTime dtLast = DateTime.MinValue;
            m_strSQL = "SELECT last_imported FROM " + TABLE_NAME + " WHERE guid = ? AND folder = ?";
            // If several rows match, the last one read wins.
            foreach (IDataReader dr in Execute(strGuid, strFolder))
            {
                dtLast = GetUTCDateTime(dr, "last_imported");
            }
            return dtLast;
        }

        public void SetLastImported(string strGuid, string strFolder, DateTime dtLastImported)
        {
            // Zero means no row matched, so a new row is inserted instead of updated.
            int iStateID = 0;
            m_strSQL = "SELECT archiving_import_state_id FROM " + TABLE_NAME + " WHERE guid = ? AND folder = ?";
            foreach (IDataReader dr in Execute(strGuid, strFolder))
            {
                iStateID = GetInteger(dr, "archiving_import_state_id");
            }

            Writer writer = new Writer();
            if (iStateID > 0)
                writer.ExecuteNonQuery("UPDATE " + TABLE_NAME + " SET last_imported = ? WHERE archiving_import_state_id = ?", dtLastImported, iStateID);
            else
                writer.ExecuteNonQuery("INSERT INTO " + TABLE_NAME + " (guid, folder, last_imported) VALUES (?, ?, ?)", strGuid, strFolder, dtLastImported);
        }

        /// <summary>
        /// Writes go through a DAOBase bound to the same table.
        /// </summary>
        private class Writer : DAOBase
        {
            public Writer() : base(TABLE_NAME) { }
        }
    }
}
