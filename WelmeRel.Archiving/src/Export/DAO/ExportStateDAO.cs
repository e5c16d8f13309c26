using System;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Archiving.Export.DAO
{
    internal class ExportStateDAO : DAOReaderBase
    {
        public const string TABLE_NAME = "archiving_rule_export_state";

        private string m_strSQL;

        protected override string GetSqlCommand() { return m_strSQL; }

        public void Update(int iArchivingRuleID, int iItemID, string strItemType, int iRevision, DateTime dtTimestamp)
        {
            int iStateID = 0;
            // There is one state per rule, item and type. If several rows match, the last one read
            // is the one updated.
            m_strSQL = "SELECT archiving_rule_export_state_id FROM " + TABLE_NAME + " WHERE archiving_rule_id = ? AND item_id = ? AND item_type = ?";
            foreach (IDataReader dr in Execute(iArchivingRuleID, iItemID, strItemType))
            {
                iStateID = GetInteger(dr, "archiving_rule_export_state_id");
            }

            Writer writer = new Writer();
            // Zero remains when no row matched, so a new row is inserted.
            if (iStateID > 0)
            {
                // Recording a revision resets failed to 0, on update and on insert alike.
                writer.ExecuteNonQuery("UPDATE " + TABLE_NAME + " SET revision = ?, timestamp = ?, failed = 0 WHERE archiving_rule_export_state_id = ?",
                    iRevision, dtTimestamp, iStateID);
            }
            else
            {
                writer.ExecuteNonQuery("INSERT INTO " + TABLE_NAME + " (archiving_rule_id, item_id, item_type, revision, timestamp, failed) VALUES (?, ?, ?, ?, ?, 0)",
                    iArchivingRuleID, iItemID, strItemType, iRevision, dtTimestamp);
            }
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
