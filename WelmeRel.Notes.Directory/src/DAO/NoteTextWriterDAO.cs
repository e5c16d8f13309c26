using System;
using Privitix.DAO;

namespace WelmeRel.Notes.Directory.DAO
{
    /// <summary>
    /// Writes a NoteTextBO to database.
    /// </summary>
    public class NoteTextWriterMySQLDAO : NoteTextWriterDAO
    {
    }

    /// <summary>
    /// Writes a NoteTextBO to database.
    /// </summary>
    public class NoteTextWriterMSSQLDAO : NoteTextWriterDAO
    {
    }
    /// <summary>
    /// Writes a NoteTextBO to database.
    /// </summary>
    public abstract class NoteTextWriterDAO : DAOItem
    {
        ///<inheritdoc cref="DAOItem.DAOItem"/>
        public NoteTextWriterDAO()
                : base(Entities.NoteTextTable.TableName)
        {

        }

        /// <summary>
        /// Adds a note text to the write.
        /// </summary>
        /// <param name="text">A note text.</param>
        public void AddNoteText(NoteText text)
        {
            // Each field is set on the note text table alone, so one write holds exactly one text.
            SetInteger(Entities.NoteTextTable.TableName, Entities.NoteTextTable.NoteID, text.NoteID);
            SetInteger(Entities.NoteTextTable.TableName, Entities.NoteTextTable.UserID, text.UserID);
            // The timestamp is written as UTC, matching the UTC read in the text reader.
            SetUtcDateTime(Entities.NoteTextTable.TableName, Entities.NoteTextTable.Timestamp, text.Timestamp);
            SetString(Entities.NoteTextTable.TableName, Entities.NoteTextTable.NoteText, text.Text);
        }

        ///<inheritdoc cref="DAOItem.LoadByID"/>
        public override void LoadByID(int iID)
        {
            // This writer only inserts; loading an existing text is not supported.
            throw new NotSupportedException();
        }

        ///<inheritdoc cref="DAOItem.BOType"/>
        public override string BOType
        {
            get
            {
                // No business object type is tied to this writer, and the setter ignores any
                // value.
                return null;
            }
            set
            {                
            }
        }
    }
}
