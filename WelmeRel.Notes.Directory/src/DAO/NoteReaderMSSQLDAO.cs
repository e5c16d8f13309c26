/*
 * NoteReaderDAO subclass with no members, returned by NoteMSSQLDAOFactory for "MSSQL" databases.
 */
namespace WelmeRel.Notes.Directory.DAO {
    class NoteReaderMSSQLDAO : NoteReaderDAO {
        
    }
}
