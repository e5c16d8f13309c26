/*
 * Removes note-user rows of one user in MSSQL, where TOP limits the delete.
 */
using Privitix.DAO;

namespace WelmeRel.Notes.Directory.DAO
{
    /// <summary>
    /// Writes a noteUserBO to database.
    /// </summary>
    class NoteUserWriterMSSQLDAO : NoteUserWriterDAO
    {
        /// <inheritdoc cref="NoteUserWriterDAO.RemoveNoteUser"/>
        public override int RemoveNoteUser(int iUserID, int iCount)
        {
            // TOP(iCount) deletes at most iCount of that user's rows. Which rows are deleted is
            // not specified, because there is no ordering.
            string strSQL = "DELETE TOP(" + iCount + ") FROM " + Entities.NoteUserTable.TableName + " WHERE " + Entities.NoteUserTable.UserID + " = " + iUserID;
            return base.ExecuteNonQuery(strSQL);
        }
    }
}
