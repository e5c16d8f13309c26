/*
 * Supplies the SQL Server form of note removal, capping the delete with TOP(iCount) and returning
 * ExecuteNonQuery's affected-row count.
 */
namespace WelmeRel.Notes.Directory.DAO
{
    internal class NoteWriterMSSQLDAO : NoteWriterDAO
    {
        #region Construcors

        public NoteWriterMSSQLDAO()
        {
        }

        #endregion

        #region Functions

        public override int RemoveNotes(int iObjectID, NoteType type, int iCount)
        {
            // The type is quoted as its enum name, for example 'User'.
            string query = "DELETE TOP(" + iCount + ") FROM " + Entities.NoteTable.TableName + " WHERE " + Entities.NoteTable.ObjectID + " = " + iObjectID + " AND " + Entities.NoteTable.NoteType + " = '" + type + "'";
            return this.ExecuteNonQuery(query);
        }

        #endregion
    }
}
