/*
 * Supplies the MySQL form of note removal, capping the delete with a trailing LIMIT iCount and
 * returning ExecuteNonQuery's affected-row count.
 */
namespace WelmeRel.Notes.Directory.DAO
{
    internal class NoteWriterMySQLDAO : NoteWriterDAO
    {
        #region Construcors

        public NoteWriterMySQLDAO()
        {
        }

        #endregion

        #region Functions

        public override int RemoveNotes(int iObjectID, NoteType type, int iCount)
        {
            // Same filter as the SQL Server query, with the row cap moved to the end.
            string query = "DELETE FROM " + Entities.NoteTable.TableName + " WHERE " + Entities.NoteTable.ObjectID + " = " + iObjectID + " AND " + Entities.NoteTable.NoteType + " = '" + type + "' LIMIT " + iCount;
            return this.ExecuteNonQuery(query);
        }

        #endregion
    }
}
