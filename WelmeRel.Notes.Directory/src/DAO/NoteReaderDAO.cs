/*
 * Reads notes from the database by object, by user, by category or by id, optionally filtered by
 * search text, time window, closed and deleted flags. Each public query builds a SQL string from
 * Entities names and small fragment helpers, stores it in m_strSQL, and then enumerates Execute(),
 * whose command text comes from GetSqlCommand. Most queries go through m_parseRows, which pages
 * rows in memory and fills each note with its users, texts and categories by separate lookups.
 * Because m_parseRows is an iterator, the query runs only when the result is enumerated, so that
 * must happen before this instance builds another query.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;

namespace WelmeRel.Notes.Directory.DAO
{
    internal abstract class NoteReaderDAO:DAOReaderBase
    {
        /// <summary>
        /// Get notes for an object.
        /// </summary>
        /// <param name="iObjectID">Id of object.</param>
        /// <param name="iAppID">AppId of object.</param>
        /// <param name="iUserID">UserId of user requesting.</param>
        /// <param name="noteType">Type of object.</param>
        /// <param name="dtMin">Lower timestamp.</param>
        /// <param name="dtMax">Higher timestamp.</param>
        /// <param name="iStartIndex">At what index to start returning notes.</param>
        /// <param name="iCount">Number of notes to return.</param>
        /// <returns>A list notes for object.</returns>
        internal IEnumerable<Note> GetNotesForObject(int iObjectID, int iAppID, int iUserID, NoteType noteType, DateTime dtMin, DateTime dtMax,  int iStartIndex, int iCount)
        {
            // An empty search string and false add no search filter and keep the deleted = 0
            // filter, so deleted notes are left out.
            return GetNotesByObjectAndSearchString(iObjectID, iAppID, iUserID, noteType, dtMin, dtMax,  iStartIndex, iCount, "", false);
        }

        /// <summary>
        /// The note-user join is a LEFT JOIN limited to the requesting user inside its ON clause.
        /// Notes that user has no row for are still returned, and the join only serves the
        /// pinned-first ordering. The inner join to users keeps only notes whose ObjectID matches a
        /// user_id.
        /// </summary>
        internal IEnumerable<Note> GetNotesByObjectAndSearchString(int iObjectID, int iAppID, int iUserID, NoteType noteType, DateTime dtMin, DateTime dtMax, int iStartIndex, int iCount, string strSearchString, bool bIncludeDeleted)
        {
            // The NoteType enum is written into the SQL as its name in quotes, and the same form
            // is parsed back in m_parseRows.
            string strSQL = "SELECT n.*, u.name AS objectname" +
            " FROM " + Entities.NoteTable.TableName + " n" +
            m_getObjectNameJoinForUserType() +
            " LEFT JOIN " + Entities.NoteUserTable.TableName + " as nu" +
            " ON nu." + Entities.NoteUserTable.NoteID + " = n." + Entities.NoteTable.NoteID +
            " AND nu." + Entities.NoteUserTable.UserID + " = " + iUserID +
            " WHERE n." + Entities.NoteTable.ObjectID + " = " + iObjectID +
            " AND n." + Entities.NoteTable.ApplicationID + " = " + iAppID +
            " AND n." + Entities.NoteTable.NoteType + " = '" + noteType + "'" +
            m_getSearchStringUserType(strSearchString) +
            m_getMinDateTime(dtMin) +
            m_getMaxDateTime(dtMax) +
            m_getIncludeDeleted(bIncludeDeleted);


            m_strSQL = strSQL + " ORDER by nu." + Entities.NoteUserTable.Pinned + " DESC, n." + Entities.NoteTable.MaxTimestamp + " DESC";

            // With iStartIndex 20 and iCount 10, rows 20 to 29 of the ordered result are returned.
            // Earlier rows are still read and skipped.
            return m_parseRows(iStartIndex, iCount);
        }

        /// <summary>
        /// Returns every note for the object whose dirty timestamp is at or after dtSince,
        /// converted to UTC first. There is no paging and no deleted filter, so deleted notes are
        /// included.
        /// </summary>
        internal IEnumerable<Note> GetUpdatedNotesForObject(int iObjectID, int iAppID, NoteType noteType, DateTime dtSince)
        {
            string strSQL = "SELECT n.*, u.name AS objectname" +
            " FROM " +
            Entities.NoteTable.TableName + " n" +
            m_getObjectNameJoinForUserType() +
            " WHERE n." + Entities.NoteTable.ObjectID + " = " + iObjectID +
            " AND n." + Entities.NoteTable.ApplicationID + " = " + iAppID +
            " AND n." + Entities.NoteTable.NoteType + " = '" + noteType + "'" +
            " AND n." + Entities.NoteTable.DirtyTimestamp +
            " >= " + BuildDateTimeString(dtSince.ToUniversalTime());

            m_strSQL = strSQL + " ORDER by " + Entities.NoteTable.MaxTimestamp + " DESC";

            // A count of -1 turns off the upper limit in m_parseRows, so all rows are returned.
            return m_parseRows(0, -1);
        }



        internal IEnumerable<Note> GetNotesForUser(int iUserID, int iAppID, DateTime dtMin, DateTime dtMax, int iStartIndex, int iCount, bool bIncludeClosed)
        {
            // The callee takes bIncludeClosed before the paging arguments. The order differs from
            // this method's own parameters.
            return GetNotesByUserAndSearchString(iUserID, iAppID, "", dtMin, dtMax, bIncludeClosed,iStartIndex, iCount, false);
        }

        /// <summary>
        /// The inner join on the note-user table returns only notes where the user has a row. That
        /// also gives the nu alias needed by m_getIncludeClosed.
        /// </summary>
        internal IEnumerable<Note> GetNotesByUserAndSearchString(int iUserID, int iAppID, string strSearchString, DateTime dtMin, DateTime dtMax, bool bIncludeClosed, int iStartIndex, int iCount, bool bIncludeDeleted)
        {
            string strSQL = "SELECT n.*, u.name AS objectname" +
            " FROM " +
            Entities.NoteTable.TableName + " n" +
            m_getObjectNameJoinForUserType() +
            m_getJoinNoteUserTable() +
            " WHERE nu." + Entities.NoteUserTable.UserID + " = " + iUserID +
            " AND n." + Entities.NoteTable.ApplicationID + " = " + iAppID +
            m_getSearchStringUserType(strSearchString) +
            m_getMinDateTime(dtMin) +
            m_getMaxDateTime(dtMax) +
            m_getIncludeClosed(bIncludeClosed) +
            m_getIncludeDeleted(bIncludeDeleted);

            m_strSQL = strSQL + " ORDER by nu." + Entities.NoteUserTable.Pinned + " DESC, n." + Entities.NoteTable.MaxTimestamp + " DESC";

            
            return m_parseRows(iStartIndex, iCount);
        }

        /// <summary>
        /// Unlike GetNotesByUserAndSearchString, this query has no deleted filter, so changed notes
        /// that are deleted are also returned.
        /// </summary>
        internal IEnumerable<Note> GetUpdatedNotesForUser(int iUserID, int iAppID, DateTime dtSince, bool bIncludeClosed)
        {
            string strSQL = "SELECT DISTINCT n.*, u.name AS objectname" +
            " FROM " +
            Entities.NoteTable.TableName + " n" +
            m_getObjectNameJoinForUserType() +
            m_getJoinNoteUserTable() +
            " WHERE nu." + Entities.NoteUserTable.UserID + " = " + iUserID +
            " AND n." + Entities.NoteTable.ApplicationID + " = " + iAppID +
            " AND n." + Entities.NoteTable.DirtyTimestamp + " >= " + BuildDateTimeString(dtSince.ToUniversalTime())+
            m_getIncludeClosed(bIncludeClosed);

            m_strSQL = strSQL + " ORDER by " + Entities.NoteTable.MaxTimestamp + " DESC";

            return m_parseRows(0, -1);
        }

        /// <summary>
        /// Reads the note row alone, with no users join. The object name is empty and the text,
        /// user and category lists are null. The result is the first row, or null when the id has
        /// no row.
        /// </summary>
        internal Note GetVanillaNoteByID(int iNoteID)
        {
            m_strSQL = "SELECT n.*" +
            " FROM " + Entities.NoteTable.TableName + " n" +
            " WHERE " + Entities.NoteTable.NoteID + " = " + iNoteID;

            foreach(IDataReader row in Execute())
            {
                int iObjectID = GetInteger(Entities.NoteTable.ObjectID);
                int iAppID = GetInteger(Entities.NoteTable.ApplicationID);
                // Enum.Parse throws when the stored type string is not a NoteType name.
                NoteType noteType = (NoteType)Enum.Parse(typeof(NoteType), GetString(Entities.NoteTable.NoteType));
                string strSubject = GetString(Entities.NoteTable.Subject);
                DateTime maxTimestamp = GetUtcDateTime(Entities.NoteTable.MaxTimestamp);
                DateTime minTimestamp = GetUtcDateTime(Entities.NoteTable.MinTimestamp);
                bool bDeleted = GetBool(Entities.NoteTable.Deleted);
                return new Note(iNoteID, iAppID, iObjectID, "", noteType, strSubject, null, null, null, minTimestamp, maxTimestamp, bDeleted);
            }
            return null;
        }

        /// <summary>
        /// Unlike GetVanillaNoteByID, this query inner-joins users on ObjectID. A note whose object
        /// has no matching user row yields no rows here.
        /// </summary>
        internal Note GetNoteByID(int iNoteID)
        {
            string strSQL = "SELECT n.*, u.name AS objectname" +
            " FROM " + Entities.NoteTable.TableName + " n" +
            m_getObjectNameJoinForUserType() +
            " WHERE " + Entities.NoteTable.NoteID + " = " + iNoteID;

            m_strSQL = strSQL;

            return Privitix.Collections.Enumerable.First<Note>(m_parseRows(0,1));
        }


        /// <summary>
        /// Returns notes linked to any of the given categories, with each note once. The result has
        /// no user, application, deleted or date filter and no ordering.
        /// </summary>
        internal IEnumerable<Note> GetNotesByCategory(List<NoteCategory> lstCategories) 
        {
            m_strSQL = "SELECT DISTINCT n.*, u.name AS objectname" +
            " FROM " + Entities.NoteTable.TableName + " n" +
            m_getObjectNameJoinForUserType() +
            " JOIN " + Entities.NoteCategoryNoteTable.TableName + " ncn ON n." + Entities.NoteTable.NoteID + " = ncn." + Entities.NoteCategoryNoteTable.NoteID +
            " WHERE ncn." + Entities.NoteCategoryNoteTable.NoteCategoryID + " IN " + BuildWhereInSQLString(lstCategories.ConvertAll(p => p.ID));

            return m_parseRows(0, -1);
        }

        /// <summary>
        /// The ORDER BY is part of m_strSQL itself, so it follows the closed and date filters.
        /// </summary>
        internal IEnumerable<Note> GetNotesByCategoryForUser(NoteCategory category, int iUserID, DateTime dtMin, DateTime dtMax, bool bIncludeClosed)
        {
            m_strSQL = "SELECT n.*, u.name AS objectname" +
            " FROM " + Entities.NoteTable.TableName + " n" +
            m_getObjectNameJoinForUserType() +
            " JOIN " + Entities.NoteCategoryNoteTable.TableName + " ncn ON n." + Entities.NoteTable.NoteID + " = ncn." + Entities.NoteCategoryNoteTable.NoteID +
            " JOIN " + Entities.NoteUserTable.TableName + " nu ON n." + Entities.NoteTable.NoteID + " = nu." + Entities.NoteUserTable.NoteID +
            " WHERE nu." + Entities.NoteUserTable.UserID + " = " + iUserID +
            " AND ncn." + Entities.NoteCategoryNoteTable.NoteCategoryID + " = " + category.ID +
            m_getIncludeClosed(bIncludeClosed) +
            m_getMinDateTime(dtMin) +
            m_getMaxDateTime(dtMax) +
            " ORDER by " + Entities.NoteTable.MaxTimestamp +  " DESC";

            return m_parseRows(0, -1);
        }


        /// <summary>
        /// Only NoteType.User is accepted, because the object-name join always targets the users
        /// table. Any other type throws NoteException. The application filter is taken from the
        /// category.
        /// </summary>
        internal IEnumerable<Note> GetNotesByCategoryForObject(NoteCategory category, int iObjectID, NoteType type, DateTime dtMin, DateTime dtMax)
        {
            if (type == NoteType.User)
            {
                m_strSQL = "SELECT n.*, u.name AS objectname" +
                " FROM " + Entities.NoteTable.TableName + " n" +
                m_getObjectNameJoinForUserType() +
                " JOIN " + Entities.NoteCategoryNoteTable.TableName + " ncn ON n." + Entities.NoteTable.NoteID + " = ncn." + Entities.NoteCategoryNoteTable.NoteID +
                " WHERE n." + Entities.NoteTable.ObjectID + " = " + iObjectID +
                " AND n." + Entities.NoteTable.ApplicationID + " = " + category.ApplicationID +
                " AND n." + Entities.NoteTable.NoteType + " = '" + type + "'" +
                " AND ncn." + Entities.NoteCategoryNoteTable.NoteCategoryID + " = " + category.ID +
                m_getMinDateTime(dtMin) +
                m_getMaxDateTime(dtMax) +
                " ORDER by " + Entities.NoteTable.MaxTimestamp + " DESC";

                return m_parseRows(0, -1);
            }
            else
                throw new NoteException(string.Format("NoteType {0} is not supported", type));
        }

        /// <summary>
        /// Rows are numbered from 0. A row is yielded only once row &gt;= iStartIndex, and the loop
        /// stops once row reaches iStartIndex + iCount, unless iCount is -1.
        /// </summary>
        private IEnumerable<Note> m_parseRows(int iStartIndex,int iCount)
        {
            int row = 0;

            int iNoteID = 0;
            int iObjectID = 0;
            string strObjectName = "";
            int iApplicationID = 0;
            NoteType noteType = NoteType.User;
            string strSubject = "";
            DateTime maxTimestamp;
            DateTime minTimestamp;
            bool bDeleted;
            
            // The three lookup readers are created once per call and reused for every yielded
            // note.
            NoteUserReader noteUserReader = new NoteUserReader();
            NoteTextReader noteTextReader = new NoteTextReader();
            NoteCategoryReader noteCategoryReader = new NoteCategoryReader();

            foreach (IDataReader dataReader in Execute())
            {
                // For example, with start 5 and count 2, rows 5 and 6 are yielded and the loop
                // breaks on row 7.
                if (iCount != -1 && row >= iStartIndex + iCount)
                    break;
                if (row >= iStartIndex)
                {
                    iNoteID = GetInteger(Entities.NoteTable.NoteID);
                    iObjectID = GetInteger(Entities.NoteTable.ObjectID);
                    iApplicationID = GetInteger(Entities.NoteTable.ApplicationID);
                    noteType = (NoteType)Enum.Parse(typeof(NoteType), GetString(Entities.NoteTable.NoteType));
                    strSubject = GetString(Entities.NoteTable.Subject);
                    maxTimestamp = GetUtcDateTime(Entities.NoteTable.MaxTimestamp);
                    minTimestamp = GetUtcDateTime(Entities.NoteTable.MinTimestamp);
                    // The objectname column is u.name from the users join. A NULL name becomes
                    // "unknown".
                    strObjectName = IsDBNull("objectname") ? "unknown" : GetString("objectname");
                    bDeleted = GetBool(Entities.NoteTable.Deleted);
                    // Each lookup is copied into a List so it runs now and the Note holds
                    // materialized collections.
                    List<NoteUser> lstNoteUsers = new List<NoteUser>(noteUserReader.GetNoteUsersByNoteID(iNoteID));
                    List<NoteText> lstNoteTexts = new List<NoteText>(noteTextReader.GetNoteTextsByNoteID(iNoteID));
                    List<NoteCategory> lstNoteCategories = new List<NoteCategory>(noteCategoryReader.GetNoteCategories(iNoteID));
                    yield return new Note(iNoteID, iApplicationID, iObjectID, strObjectName, noteType, strSubject, lstNoteTexts, lstNoteUsers, lstNoteCategories, minTimestamp, maxTimestamp, bDeleted);
                }
                row++;
            }
        }

        /// <summary>
        /// DateTime.MinValue means no lower bound. Otherwise a note passes when its MaxTimestamp is
        /// at or after dtMin.
        /// </summary>
        private string m_getMinDateTime(DateTime dtMin)
        {
            return dtMin.Equals(DateTime.MinValue) ? "" : " AND " + DAOBase.BuildDateTimeString(dtMin.ToUniversalTime()) + " <= " + Entities.NoteTable.MaxTimestamp;
        }

        private string m_getMaxDateTime(DateTime dtMax)
        {
            // Together with m_getMinDateTime, this keeps notes whose min–max span overlaps the
            // window. A note spanning 10:00–12:00 passes the window 11:00–13:00 because 11:00 <=
            // 12:00 and 13:00 >= 10:00.
            return dtMax.Equals(DateTime.MaxValue) ? "" : " AND " + DAOBase.BuildDateTimeString(dtMax.ToUniversalTime()) + " >= " + Entities.NoteTable.MinTimestamp;
        }

        private string m_getIncludeClosed(bool bIncludeClosed)
        {
            // This fragment refers to the nu alias, so it can only be appended to a query that
            // joins the note-user table as nu.
            return bIncludeClosed ? "" : " AND nu." + Entities.NoteUserTable.Open + " = 1";
        }

        private string m_getIncludeDeleted(bool bIncludeDeleted)
        {
            return bIncludeDeleted ? "" : " AND n."+ Entities.NoteTable.Deleted + " = 0";
        }

        String m_getJoinNoteUserTable()
        {
            // The inner join drops notes with no note-user row. A note with several users yields
            // one row per user unless a WHERE clause narrows nu.
            return " JOIN " + Entities.NoteUserTable.TableName + " nu ON n." + Entities.NoteTable.NoteID + " = nu." + Entities.NoteUserTable.NoteID;
        }

        /// <summary>
        /// When closed notes are included, no note-user join is added.
        /// </summary>
        String m_getJoinUserTable(bool bIncludeClosed)
        {
            return (bIncludeClosed ? "" : " JOIN " + Entities.NoteUserTable.TableName + " nu ON n." + Entities.NoteTable.NoteID + " = nu." + Entities.NoteUserTable.NoteID );
        }

        String m_getObjectNameJoinForUserType()
        {
            // The inner join supplies alias u for objectname and for the search filter, and drops
            // notes whose ObjectID has no user_id.
            return " JOIN users u ON u.user_id = n." + Entities.NoteTable.ObjectID;
        }

        String m_getSearchStringUserType(string strSearchString)
        {
            // A non-empty search matches the text as a substring of either the note subject or the
            // object's user name. The text passes through DAOBase.EscapeString before it goes into
            // the LIKE patterns.
            return (strSearchString == string.Empty ? "" : " AND (n." + Entities.NoteTable.Subject + " LIKE '%" + DAOBase.EscapeString(strSearchString) + "%' OR u.name LIKE '%" + DAOBase.EscapeString(strSearchString) + "%')");

        }

        /// <summary>
        /// Holds the last statement built by any query method. It is shared by all of them and read
        /// by GetSqlCommand.
        /// </summary>
        private string m_strSQL = null;

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
