/*
 * Loads and saves rows of the archive-object table named by ArchiveObjectTable. The reader class
 * writes a SELECT string into m_strSQL, which GetSqlCommand hands to the base Execute, and maps
 * the first returned row to a new ArchiveObject. The writer class wraps a single row through its
 * DAOItem base, exposes the columns as properties and fills that row either by ID or by object ID
 * and type. In the reader, m_strSQL must be set before Execute runs, so each Get method assigns it
 * first.
 */
using System;
using System.Data;
using System.Data.Common;
using Privitix.DAO;

namespace Privitix.Archiving.DAO
{
    // Reader

    internal class ArchiveObjectReaderDAOSQL : DAOReaderBase
    {
        /// <summary>
        /// Holds the query of the most recent Get call and is read back by GetSqlCommand, so one
        /// instance carries one query at a time.
        /// </summary>
        private string m_strSQL;

        public ArchiveObject GetByObjectIDAndType(int iID, string strObjectType)
        {
            ArchiveObject o = null;

            // The object type goes through EscapeString and is quoted, while the integer ID goes
            // in unquoted; for iID 7 and type "Doc" the condition reads ObjectID column = 7 AND
            // ObjectType column = 'Doc'.
            m_strSQL = String.Format("SELECT * from {0} WHERE {1} = {2} AND {3} = '{4}'",
                ArchiveObjectTable.TableName, ArchiveObjectTable.ObjectID, iID,
                ArchiveObjectTable.ObjectType, EscapeString(strObjectType));

            // Only the first row is mapped, because the break ends the loop; later matches are
            // ignored, and o stays null when no row comes back.
            foreach (IDataReader dr in Execute())
            {
                o = m_parseRow(dr);
                break;
            }

            return o;
        }

        public ArchiveObject GetByArchiveObjectGuid(Guid guid)
        {
            ArchiveObject o = null;

            // String.Format writes the Guid in its default text form inside quotes.
            m_strSQL = String.Format("SELECT * from {0} WHERE {1} = '{2}'",
                ArchiveObjectTable.TableName, ArchiveObjectTable.Guid, guid);

            foreach (IDataReader dr in Execute())
            {
                o = m_parseRow(dr);
                break;
            }

            return o;
        }

        protected override string GetSqlCommand() { return m_strSQL; }

    	/// <summary>
    	/// Builds a fresh ArchiveObject from the reader's current row, reading each column by the
    	/// names held in ArchiveObjectTable.
    	/// </summary>
    	private ArchiveObject m_parseRow(IDataReader row)
    	{
            ArchiveObject o = new ArchiveObject();

            o.ID = GetInteger(row, ArchiveObjectTable.ID);
            o.Guid = GetGuid(row, ArchiveObjectTable.Guid);
            o.ObjectID = GetInteger(row, ArchiveObjectTable.ObjectID);
            o.ObjectType = GetString(row, ArchiveObjectTable.ObjectType);
            o.Revision = GetInteger(row, ArchiveObjectTable.Revision);

            return o;
        }
    }

    // Writer

    internal class ArchiveObjectWriterDAOSQL : DAOItem
    {
        public ArchiveObjectWriterDAOSQL()
            : base(ArchiveObjectTable.TableName)
        {
        }

        /// <summary>
        /// Read-only; the value comes from whichever row the base has filled.
        /// </summary>
        public override int ID { get { return GetInteger(ArchiveObjectTable.ID); } }


        public Guid Guid
        {
            get { return GetGuid(ArchiveObjectTable.Guid); }
            set { SetGuid(ArchiveObjectTable.Guid, value); }
        }

        public string ObjectType
        {
            get { return GetString(ArchiveObjectTable.ObjectType); }
            set { SetString(ArchiveObjectTable.ObjectType, value); }
        }

        public int ObjectID
        {
            get { return GetInteger(ArchiveObjectTable.ObjectID); }
            set { SetInteger(ArchiveObjectTable.ObjectID, value); }
        }

        public int Revision
        {
            get { return GetInteger(ArchiveObjectTable.Revision); }
            set { SetInteger(ArchiveObjectTable.Revision, value); }
        }

        /// <summary>
        /// Reports an empty string for BOType and discards anything assigned to it.
        /// </summary>
        public override string BOType { get { return ""; } set { } }

        /// <summary>
        /// Unlike LoadByID, an empty result does not throw here, so callers must check the base
        /// state themselves.
        /// </summary>
        public void LoadByObjectIDAndType(int iObjectID, string strObjectType)
        {
            string strSQL;
            strSQL = String.Format("SELECT * FROM {0} WHERE {1} = {2} AND {3} = '{4}'",
                ArchiveObjectTable.TableName, ArchiveObjectTable.ObjectID, iObjectID, ArchiveObjectTable.ObjectType, EscapeString(strObjectType));
            base.Fill(strSQL);
        }

        public override void LoadByID(int iID)
        {
            string strSQL;
            strSQL = String.Format("SELECT * FROM {0} WHERE {1} = {2}",
                ArchiveObjectTable.TableName, ArchiveObjectTable.ID, iID);
            base.Fill(strSQL);
            // An empty base after Fill means no row has that ID, and this is reported as
            // NotFoundException.
            if (IsBaseEmpty)
                throw new NotFoundException(String.Format("Object Archive with ID {0} was not found", iID));
        }

    }
}
