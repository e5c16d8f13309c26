/*
 * Adds the email_notifier child table, holding the subject and HTML flag, to the command notifier
 * DAO, with pooling requested through base(true). Loading the parent fills this table and creates
 * a row if none exists. Inserting the parent copies the new notifier ID into that row so both are
 * saved together.
 */
using System.Data.Common;
using WelmeRel.Online.Notification.DAO;
using System.Data;

namespace WelmeRel.Online.Notification.Email.DAO
{
    public abstract class EmailNotifierDAOSQL : CommandNotifierDAOSQL
    {
        private readonly string CHILD_TABLE = "email_notifier";

        public EmailNotifierDAOSQL()
            : base(true)
        {
            AddTable(CHILD_TABLE);
        }

        protected override void OnDataSetCreated(DataSet ds)
        {
            base.OnDataSetCreated(ds);

            ds.Relations.Add("email_notifier_notifier", ds.Tables[PARENT_TABLE_NAME].Columns["notifier_id"],
                ds.Tables[CHILD_TABLE].Columns["notifier_id"], false);
        }

        //
        // Properties
        //

        public string Subject
        {
            get { return GetString(CHILD_TABLE, "subject"); }
            set { SetString(CHILD_TABLE, "subject", value); }
        }

        public bool IsContentHtml
        {
            get { return GetBool(CHILD_TABLE, "is_html"); }
            set { SetBool(CHILD_TABLE, "is_html", value); }
        }

        //
        // Protected Members
        //

        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);

            if (e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                // The parent's generated ID is known only after its insert, so it is copied into
                // the child row here.
                SetInteger(CHILD_TABLE, "notifier_id", ID);
            }
        }

        protected override void OnLoaded(string strTableName)
        {
            if (strTableName == PARENT_TABLE_NAME)
            {
                // Runs before base.OnLoaded, so the email row is filled before the tag and
                // template tables load.
                this.Fill("SELECT * FROM " + CHILD_TABLE + " WHERE notifier_id = " + ID, CHILD_TABLE);

                // If there is no child data row create one:
                if( IsDerivedTableEmpty(CHILD_TABLE) )
                {
                    // Seeding a row lets Subject and IsContentHtml be read and set for a notifier
                    // without an email_notifier row.
                    SetInteger( CHILD_TABLE, "notifier_id", this.ID);
                }
            }

            base.OnLoaded(strTableName);
        }
    }
}
