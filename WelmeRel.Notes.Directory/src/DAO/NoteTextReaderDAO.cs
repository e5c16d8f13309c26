/*
 * Loads the text entries of one note, oldest first by note_timestamp. Each row becomes a NoteText
 * with the writer's user name. The MySQL and MSSQL subclasses add nothing, so both run the same
 * SQL. GetNoteTextsByNoteID is an iterator, so the query runs only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;


namespace WelmeRel.Notes.Directory.DAO
{
    class NoteTextReaderMySQLDAO : NoteTextReaderDAO
    {
    }
    class NoteTextReaderMSSQLDAO : NoteTextReaderDAO
    {
    }
    abstract class NoteTextReaderDAO : DAOReaderBase
    {
        private string m_strSQL = null;


        internal IEnumerable<NoteText> GetNoteTextsByNoteID(int iNoteID)
        {

            m_strSQL = "SELECT nt.*, u.name" +
            " FROM " +
            Entities.NoteTextTable.TableName + " nt" +
            " LEFT JOIN users u ON u.user_id = nt." + Entities.NoteTextTable.UserID +
            " WHERE nt." + Entities.NoteTextTable.NoteID + " = " + iNoteID +
            " ORDER by note_timestamp";

            foreach (IDataReader dataReader in Execute())
            {
                yield return m_parseRow(dataReader);
                
            }

        }

        private NoteText m_parseRow(IDataReader row)
        {
            int iNoteID = GetInteger(row, Entities.NoteTextTable.NoteID);
            int iUserID = GetInteger(row, Entities.NoteTextTable.UserID);
            DateTime dtTimestamp = GetUTCDateTime(row, Entities.NoteTextTable.Timestamp);
            string strText = GetString(row, Entities.NoteTextTable.NoteText);


            // Get username from join above
            string strUserName = "Unknown";
            if (!IsDBNull(row, "name"))
            {
                strUserName = GetString(row, "name");
            }

            return new NoteText(iNoteID, iUserID, dtTimestamp, strText, strUserName);
        }

        ///<inheritdoc cref="DAOReaderBase.GetSqlCommand"/>
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
