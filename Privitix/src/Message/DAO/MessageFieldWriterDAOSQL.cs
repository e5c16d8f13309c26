/*
 * Keeps the whole non-deleted msg_field table in one DataSet list, so new fields can be added
 * without repeating a name within a namespace, and soft-deletes a field by ID. Add loads the table
 * on first use. RemoveByID loads a single row and flags it. Update writes the changes in a
 * transaction, after removing the dictionary entries of a field marked for deletion.
 */
using System;
using System.Data;

using Privitix.DAO;

namespace Privitix.Message.DAO
{
    public abstract class MessageFieldWriterDAOSQL : DAOList
    {
        #region MemberVariables
        private const string TABLE_NAME = "msg_field";
        private bool m_bIsLoaded = false;
        private int m_iIDToDelete = 0;
        #endregion


        #region Construction
        public MessageFieldWriterDAOSQL() : base("msg_field")
        {
			// New rows get ids -1, -2, -3 and so on, which are negative and so stay apart from ids
			// loaded from the table.
			DataSet.Tables[TABLE_NAME].Columns["msg_field_id"].AutoIncrement = true;
			DataSet.Tables[TABLE_NAME].Columns["msg_field_id"].AutoIncrementSeed = -1;
			DataSet.Tables[TABLE_NAME].Columns["msg_field_id"].AutoIncrementStep = -1;
        }
        #endregion


        #region MessageFieldCollection_Members

        public virtual void Add(MessageField msgField)
        {
            if (!m_bIsLoaded)
            {
                LoadAll();
            }

            DataRow msrow = null;

            // A field with the same name and namespace id as a loaded or already added row is
            // skipped, and that row is left unchanged. Adding "speed" twice to namespace 3 gives
            // one row.
            foreach (DataRow row in DataSet.Tables[TABLE_NAME].Rows)
            {
                // Duplicate check
                if (GetString("name", row) == msgField.Name && GetInteger("msg_ns_id", row) == msgField.NamespaceId)
                {
                    msrow = row;
                    break;
                }
            }

            if (msrow == null)
            {
                msrow = DataSet.Tables[TABLE_NAME].NewRow();
                SetInteger(msrow, "msg_ns_id", msgField.NamespaceId);
                SetString(msrow, "type", msgField.FieldType.FullName);
                SetString(msrow, "name", msgField.Name);
                SetString(msrow, "description", msgField.Description);
                SetString(msrow, "unit_name", msgField.UnitName);
				SetString(msrow, "localization_key", msgField.LocaleKey);
				SetString(msrow, "kind", msgField.Kind);
				SetString(msrow, "name_localization_key", msgField.NameLocaleKey);

                // A row from NewRow is Detached, so this adds it to the table.
                if (msrow.RowState == DataRowState.Detached)
                {
                    DataSet.Tables[TABLE_NAME].Rows.Add(msrow);
                }
            }
        }

        [Obsolete("Use _RemoveMessageField command.")]
        public virtual void RemoveByID(int iMessageFieldID)
        {
            string strSQL = "SELECT * FROM msg_field " +
                                  "WHERE msg_field_id = " + iMessageFieldID + " " +
                                        "AND (deleted IS NULL OR deleted = 0)";
            Fill(strSQL);
            
			if (IsBaseEmpty)
				throw new NotFoundException("Message field not found. ID: " + iMessageFieldID);

            SetBool("deleted", true);

            // Update reads this value, and it is not cleared afterwards. LoadAll sets it back to
            // 0, so it survives only if no first Add runs in between.
            m_iIDToDelete = iMessageFieldID;
        }

        protected virtual void LoadAll()
        {
            string strSQL = "SELECT * FROM msg_field WHERE (deleted IS NULL OR deleted = 0)";
			Fill(strSQL, TABLE_NAME);
            m_bIsLoaded = true;
            m_iIDToDelete = 0;
        }

        public override void Update()
        {
            using (AutoTransaction t = new AutoTransaction())
            {
                if (m_iIDToDelete > 0)
                {
                    ExecuteNonQuery("DELETE FROM msg_field_dictionary_entry WHERE out_msg_field_id = " + m_iIDToDelete);
                }

                base.Update();
                t.Commit();
                MessageFieldReader.GetReader().Reset();
            }
        }
        #endregion
    }
}
