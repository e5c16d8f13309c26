/*
 * Removes note-user rows of one user in MySQL, where LIMIT bounds the delete.
 */
using Privitix.DAO;

namespace WelmeRel.Notes.Directory.DAO
{
    /// <summary>
    /// Writes a noteUserBO to database.
    /// </summary>
    class NoteUserWriterMySQLDAO : NoteUserWriterDAO
    {
        /// <inheritdoc cref="NoteUserWriterDAO.RemoveNoteUser"/>
        public override int RemoveNoteUser(int iUserID, int iCount)
        {
            // LIMIT iCount deletes at most iCount of that user's rows. Without an ORDER BY, the
            // rows chosen are not specified.
            string strSQL = "DELETE FROM " + Entities.NoteUserTable.TableName + " WHERE " + Entities.NoteUserTable.UserID + " = " + iUserID + " LIMIT " + iCount;
            return base.ExecuteNonQuery(strSQL);
        }
    }
}
