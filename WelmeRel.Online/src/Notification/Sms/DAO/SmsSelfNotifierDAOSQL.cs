/*
 * Extends the command notifier record with one child row in sms_self_notifier that holds the
 * sms_driver flag. The constructor registers the child table, and OnDataSetCreated relates it to
 * the parent by notifier_id. OnLoaded fills the child row for the loaded notifier ID, and
 * OnRowInserted copies the notifier ID into the child row after a parent insert.
 */
using System.Data;


using Privitix.Directory;
using WelmeRel.Online.Notification.DAO;

namespace WelmeRel.Online.Notification.Sms.DAO
{
    public abstract class SmsSelfNotifierDAOSQL : CommandNotifierDAOSQL
    {
        readonly private string CHILD_TABLE = "sms_self_notifier";

        public SmsSelfNotifierDAOSQL()
            : base()
        {
            AddTable(CHILD_TABLE);
        }

        protected override void OnDataSetCreated(DataSet ds)
        {
            base.OnDataSetCreated(ds);
            // The last argument, false, creates no constraints, so the relation only links parent
            // and child rows by notifier_id.
            ds.Relations.Add("sms_self_notifier_notifier", ds.Tables[PARENT_TABLE_NAME].Columns["notifier_id"], ds.Tables[CHILD_TABLE].Columns["notifier_id"], false);
        }

        #region Properties
        public bool SmsDriver
        {
            get { return GetBool(CHILD_TABLE, "sms_driver"); }
            set { SetBool(CHILD_TABLE, "sms_driver", value); }
        }
        #endregion

        #region IDatabaseAccess Members

        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            // The base handler runs first, so this.ID is read only after the base has handled the
            // insert.
            base.OnRowInserted(e);   
            if (e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                SetInteger(CHILD_TABLE, "notifier_id", this.ID);
            }
        }
        protected override void OnLoaded(string strTableName)
        {
            if (strTableName == PARENT_TABLE_NAME)
            {
                // The child row can be loaded only after the parent, because the query needs
                // this.ID.
                Fill("SELECT * FROM " + CHILD_TABLE + " WHERE notifier_id = " + this.ID, CHILD_TABLE);

                // When no child row exists for this notifier, notifier_id is set for it, so
                // SmsDriver can then be read and saved.
                if (IsDerivedTableEmpty(CHILD_TABLE))
                {
                    SetInteger(CHILD_TABLE, "notifier_id", this.ID);
                }
            }
            base.OnLoaded(strTableName);
        }
        #endregion
    }
}
