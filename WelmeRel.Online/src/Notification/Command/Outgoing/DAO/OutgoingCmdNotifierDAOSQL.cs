/*
 * Persists command-notifier settings by adding a "cmd_notifier" child table to the notifier
 * record. The child table holds command name, device ID, transport and recipient type, keyed by
 * notifier_id. The child row is read when the notifier table finishes loading. It gets its
 * notifier_id when the notifier row is inserted.
 */
using Privitix.DAO;
using WelmeRel.Online.Notification.DAO;
using System.Data.Common;


namespace WelmeRel.Online.Notification.Command.Outgoing.DAO
{
    public class OutgoingCmdNotifierDAOSQL : NotifierDAOSQL
    {
        protected readonly string CHILD_TABLE = "cmd_notifier";

        public OutgoingCmdNotifierDAOSQL()
        {
            AddTable(CHILD_TABLE);
            // Relation named "cmd_notifier" between the notifier_id columns of the two tables; the
            // final false creates it without constraints.
            DataSet.Relations.Add("cmd_notifier", DataSet.Tables[CHILD_TABLE].Columns["notifier_id"], DataSet.Tables[PARENT_TABLE_NAME].Columns["notifier_id"], false);
        }

        public string CommandName
        {
            get { return GetString(CHILD_TABLE, "command_name"); }
            set { SetString(CHILD_TABLE, "command_name", value); }
        }

        public int DeviceID
        {
            get { return GetInteger(CHILD_TABLE, "device_id"); }
            set { SetInteger(CHILD_TABLE, "device_id", value); }
        }

        public string Transport
        {
            get { return GetString(CHILD_TABLE, "transport"); }
            set { SetString(CHILD_TABLE, "transport", value); }
        }

        public string RecipiantType
        {
            get { return GetString(CHILD_TABLE, "recipiant_type"); }
            set { SetString(CHILD_TABLE, "recipiant_type", value); }
        }

        protected override void OnLoaded(string strTableName)
        {
            // Other tables finishing their load do not trigger the child query.
            if (strTableName == "notifier") // Only load these values when the notifier table are loaded.
            {
                Fill("SELECT * FROM " + CHILD_TABLE + " WHERE notifier_id = " + ID, CHILD_TABLE);
            }
            base.OnLoaded(strTableName);
        }
        

        /// <summary>
        /// Only inserts into the notifier table are handled here. Inserts into other tables are not
        /// passed to the base handler.
        /// </summary>
        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            if (e.Row.Table.TableName == "notifier")
            {
                // Must go the notifier first, because of foreign key binding between them!
                base.OnRowInserted(e);
                // Copies the ID that the notifier insert just produced into the child row, so the
                // child row is saved with a valid notifier_id.
                SetInteger(CHILD_TABLE, "notifier_id", ID);
            }
        }
    }
}
