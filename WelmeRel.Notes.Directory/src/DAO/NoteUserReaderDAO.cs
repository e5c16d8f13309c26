/*
 * Loads the users attached to one note, with their read, open, owner and pinned flags and their
 * user name. Both database subclasses share this SQL. Results are yielded lazily as Execute() is
 * enumerated.
 */
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Notes.Directory.DAO
{
    class NoteUserReaderMySQLDAO : NoteUserReaderDAO
    {
    }
    class NoteUserReaderMSSQLDAO : NoteUserReaderDAO
    {
    }
    abstract class NoteUserReaderDAO : DAOReaderBase
    {
        private string m_strSQL = null;


        internal IEnumerable<NoteUser> GetNoteUsersByNoteID(int iNoteID)
        {

            m_strSQL = "SELECT nu.*, u.name" +
            " FROM " +
            Entities.NoteUserTable.TableName + " nu" +
            " LEFT JOIN users u on u.user_id = nu." + Entities.NoteUserTable.UserID +
            " WHERE " + Entities.NoteUserTable.NoteID + " = " + iNoteID;

            foreach (IDataReader dataReader in Execute())
            {
                yield return m_parseRow(dataReader);
            }


        }

        private NoteUser m_parseRow(IDataReader row)
        {
            int iNoteID = GetInteger(row, Entities.NoteUserTable.NoteID);
            int iUserID = GetInteger(row, Entities.NoteUserTable.UserID);
            bool bRead = GetBool(row, Entities.NoteUserTable.Read);
            bool bOpen = GetBool(row, Entities.NoteUserTable.Open);
            bool bOwner = GetBool(row, Entities.NoteUserTable.Owner);
            bool bPinned = GetBool(row, Entities.NoteUserTable.Pinned);

            // Get username from join above
            string strUserName = "Unknown";
            if (!IsDBNull(row, "name"))
            {
                strUserName = GetString(row, "name");
            }

            return new NoteUser(iNoteID, iUserID, strUserName, bOwner, bRead, bOpen, bPinned);
        }

        ///<inheritdoc cref="DAOReaderBase.GetSqlCommand"/>
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
