/*
 * Names the database tables and columns for notes, note users, note texts, categories and the
 * category-to-note link, and also holds a set of privilege strings. All of them are static fields
 * in nested classes. The classes are abstract and have protected constructors, so they act only as
 * containers for the constants and are never instantiated directly.
 */
namespace WelmeRel.Notes.Directory
{
    public abstract class Entities
    {
        protected Entities()
        {
        }

        public abstract class NoteTable
        {
            protected NoteTable()
            {
            }

            /// <summary>
            /// These fields are static readonly rather than const, so other assemblies read the
            /// value at run time instead of compiling in their own copy.
            /// </summary>
            public static readonly string TableName = "note";
            public static readonly string NoteID = "note_id";
            public static readonly string ObjectID = "object_id";
            public static readonly string ApplicationID = "application_id";
            public static readonly string NoteType = "note_type";
            public static readonly string Subject = "note_subject";
            public static readonly string MinTimestamp = "min_date_time";
            public static readonly string MaxTimestamp = "max_date_time";
            public static readonly string DirtyTimestamp = "dirty_timestamp";
            public static readonly string Deleted = "deleted";
        }

        public abstract class NoteUserTable
        {
            protected NoteUserTable()
            {
            }

            /// <summary>
            /// Holds one flag column for each of NoteUser's Read, Open, Owner and Pinned
            /// properties, alongside the note and user IDs.
            /// </summary>
            public static readonly string TableName = "note_user";
            public static readonly string NoteID = "note_id";
            public static readonly string UserID = "user_id";
            public static readonly string Read = "note_read";
            public static readonly string Open = "note_open";
            public static readonly string Owner = "note_owner";
            public static readonly string Pinned = "pinned";
        }

        public abstract class NoteTextTable
        {
            protected NoteTextTable()
            {
            }

            /// <summary>
            /// Has no ID column of its own; each text row is identified through its note ID, user
            /// ID and timestamp columns.
            /// </summary>
            public static readonly string TableName = "note_text";
            public static readonly string NoteID = "note_id";
            public static readonly string UserID = "user_id";
            public static readonly string Timestamp = "note_timestamp";
            public static readonly string NoteText = "note_text";
        }

        public abstract class NoteCategoryTable
        {
            protected NoteCategoryTable()
            {
            }

            public static readonly string TableName = "note_category";
            public static readonly string NoteCategoryID = "note_category_id";
            public static readonly string ApplicationID = "application_id";
            public static readonly string Name = "note_category_name";
            public static readonly string Description = "note_category_description";
        }

        public abstract class NoteCategoryNoteTable
        {
            protected NoteCategoryNoteTable()
            {
            }

            /// <summary>
            /// Holds only a category ID column and a note ID column, so each row links one category
            /// to one note and carries no other data.
            /// </summary>
            public static readonly string TableName = "note_category_note";
            public static readonly string NoteCategoryID = "note_category_id";
            public static readonly string NoteID = "note_id";
        }

        public abstract class Privileges
        {
            protected Privileges()
            {
            }

            /// <summary>
            /// Separate privilege strings cover creating and deleting categories and reading,
            /// writing and deleting notes.
            /// </summary>
            public static readonly string DeleteCategory = "_DeleteNoteCategories";
            public static readonly string CreateCategory = "_CreateNoteCategories";
            public static readonly string ReadNotes = "_ReadNotes";
            public static readonly string WriteNotes = "_WriteNotes";
            public static readonly string DeleteNotes = "_DeleteNotes";
        }
    }
}
