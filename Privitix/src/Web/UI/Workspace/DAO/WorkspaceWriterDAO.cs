/*
 * Edits one row of the workspace table. The constructors mark the table's first column as
 * auto-increment, counting down from -1, so rows created in memory get temporary ids -1, -2 and so
 * on. The two-argument constructor also presets owner and application. LoadByID throws
 * NotFoundException when no row matches. Update wraps base.Update with logging and picks the
 * delete or save branch from the row state; it rethrows UpdateDBException.
 */
using System;
using Privitix.DAO;
using System.Data;
using Privitix.Serialization;
using NLog;
using Privitix.Web.UI.Workspace;
using Privitix.Directory;

namespace Privitix.Web.UI.Workspace.DAO
{
    public class WorkspaceWriterDAOMySQL : WorkspaceWriterDAOSQL
    {
        public WorkspaceWriterDAOMySQL()
        {
        }

        public WorkspaceWriterDAOMySQL(int iUserID, int iApplicationID)
            :base(iUserID, iApplicationID)
        {
        }
    }

    public class WorkspaceWriterDAOMSSQL : WorkspaceWriterDAOSQL
    {
        public WorkspaceWriterDAOMSSQL()
        {
        }
        public WorkspaceWriterDAOMSSQL(int iUserID, int iApplicationID)
            : base(iUserID, iApplicationID)
        {
        }
    }

    public abstract class WorkspaceWriterDAOSQL : DAOItem
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public WorkspaceWriterDAOSQL()
            : base( TABLE_NAME )
        {
            // With seed -1 and step -1, the first new row gets -1 and the second -2, so temporary
            // ids stay negative.
            DataSet.Tables[TABLE_NAME].Columns[0].AutoIncrement = true;
            DataSet.Tables[TABLE_NAME].Columns[0].AutoIncrementSeed = -1;
            DataSet.Tables[TABLE_NAME].Columns[0].AutoIncrementStep = -1;
        }

        public WorkspaceWriterDAOSQL(int iUserID, int iApplicationID)
            :this()
        {
            // Runs after the parameterless constructor has configured the table, so these setters
            // write into the prepared row.
            this.OwnerID = iUserID;
            this.ApplicationID = iApplicationID;
        }

        public override void LoadByID(int iID)
        {
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE workspace_id = " + iID);
            // Fill alone does not fail on a missing id, so the empty table is turned into
            // NotFoundException here.
            if (DataSet.Tables[TABLE_NAME].Rows.Count == 0)
            {
                throw new NotFoundException("Workspace with id " + iID + " was not found in the database.");
            }
        }

        public String Name
        {
            get { return GetString("name"); }
            set { SetString("name", value); }
        }
        public String State
        {
            get { return GetString("state"); }
            set { SetString("state", value); }
        }
        public bool Shared
        {
            get { return GetBool("shared"); }
            set { SetBool("shared", value); }
        }
        public int ApplicationID
        {
            get { return GetInteger("application_id"); }
            set { SetInteger("application_id", value); }
        }
        public int OwnerID
        {
            get { return GetInteger("user_id"); }
            set { SetInteger("user_id", value); }
        }

        /// <summary>
        /// A static readonly field is initialized before any instance constructor runs, so the
        /// base(TABLE_NAME) call already sees the value.
        /// </summary>
        private static readonly string TABLE_NAME = "workspace";

        /// <summary>
        /// Always reports an empty string, and the setter discards what it is given.
        /// </summary>
        public override string BOType
        {
            get
            {
                return string.Empty;
            }
            set
            { }
        }
       
        public override void Update()
        {

            // The branch is chosen before base.Update runs, and for deletes the id is captured
            // first so it can still be logged afterwards.
            if (BaseDataRow.RowState == DataRowState.Deleted)
            {
                int iID = this.ID;

                try
                {
                    // If something, unexpected, will be updated when deleting,
                    // can cause errors. For example if OwnerID = 0 when deleting.
                    base.Update();
                    m_nlog.Info("Deleted Workspace having id = {0}", iID);
                }
                catch (UpdateDBException ex)
                {
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error("Error when deleting Workspace id = {0}", iID);
                    // Only UpdateDBException is logged here; the bare throw keeps its stack trace,
                    // and other exception types pass through unlogged.
                    throw;
                }
            }
            else
            {
                try
                {
                    base.Update();
                    // Logged after base.Update, so ID shows the value the row holds once stored.
                    m_nlog.Info("Updated Workspace having id = {0}", this.ID);
                }
                catch (UpdateDBException ex)
                {
                    m_nlog.ErrorException("Error on updating WorkspaceWriter.", ex);
                    throw;
                }
            }
        }
    }
}
