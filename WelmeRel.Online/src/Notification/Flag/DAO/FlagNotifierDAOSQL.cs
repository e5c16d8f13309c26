/*
 * Data access base for flag notifiers, which keeps flag-specific data in a flag_notifier child
 * table joined to the parent notifier row by notifier_id. The child row follows the parent: it
 * takes the parent's ID after the parent is inserted, and it is filled, or started, whenever the
 * parent is loaded.
 */
using System.Data;

using Privitix.Directory;
using Privitix.DAO;
using Privitix.Text;

namespace WelmeRel.Online.Notification.Flag.DAO
{
    public abstract class FlagNotifierDAOSQL : WelmeRel.Online.Notification.DAO.NotifierDAOSQL
    {
        private readonly string CHILD_TABLE = "flag_notifier";

        public FlagNotifierDAOSQL()
            : base()
        {
            this.AddTable(CHILD_TABLE);
            // The relation is added with constraint creation turned off, so no unique or foreign
            // key constraints are placed on the two tables.
            base.DataSet.Relations.Add(
                "flag_notifier_notifier",
                base.DataSet.Tables[PARENT_TABLE_NAME].Columns["notifier_id"],
                base.DataSet.Tables[CHILD_TABLE].Columns["notifier_id"],
                false);
        }

        /// <summary>
        /// Operation ID, stored in the flag_notifier_operation_id column of the child table.
        /// </summary>
        public int OperationID
        {
            get { return base.GetInteger(CHILD_TABLE, "flag_notifier_operation_id"); }
            set { base.SetInteger(CHILD_TABLE, "flag_notifier_operation_id", value); }
        }

        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);
            // The child's notifier_id is set only after the parent row has been inserted and its
            // ID is known.
            if (e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                base.SetInteger(CHILD_TABLE, "notifier_id", ID);
            }
        }

        protected override void OnLoaded(string strTableName)
        {
            if (strTableName == PARENT_TABLE_NAME)
            {
                // Child rows are loaded only when the parent table loads, using the ID of the
                // parent just loaded.
                Fill("SELECT * FROM " + CHILD_TABLE + " WHERE notifier_id = " + ID, CHILD_TABLE);
                // if no flag notifier exist for this parent, create one.
                if (IsDerivedTableEmpty(CHILD_TABLE))
                {
                    SetInteger(CHILD_TABLE, "notifier_id", this.ID);
                }
            }
            base.OnLoaded(strTableName);
        }
    }
}
