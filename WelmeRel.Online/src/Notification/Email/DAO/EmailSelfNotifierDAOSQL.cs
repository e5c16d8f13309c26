/*
 * Adds a third child table, email_self_notifier, holding the EmailDriver flag, on top of the email
 * notifier tables. It follows the same pattern: the table is filled when the parent loads and
 * seeded with the notifier ID if empty. It is given the new ID after the parent is inserted.
 */
using System.Data.Common;
using System.Data;

namespace WelmeRel.Online.Notification.Email.DAO
{
    public abstract class EmailSelfNotifierDAOSQL : EmailNotifierDAOSQL
    {
        private readonly string CHILD_TABLE = "email_self_notifier";

        /// <summary>
        /// The parameterless base constructor passes true, so pooling is requested as in
        /// EmailNotifierDAOSQL.
        /// </summary>
        public EmailSelfNotifierDAOSQL()
            : base()
        {
            AddTable(CHILD_TABLE);
        }

        protected override void OnDataSetCreated(DataSet ds)
        {
            base.OnDataSetCreated(ds);

            ds.Relations.Add("email_self_notifier_notifier", ds.Tables[PARENT_TABLE_NAME].Columns["notifier_id"],
                ds.Tables[CHILD_TABLE].Columns["notifier_id"], false);
        }

        //
        // Properties
        //

        public bool EmailDriver
        {
            get { return GetBool(CHILD_TABLE, "email_driver"); }
            set { SetBool(CHILD_TABLE, "email_driver", value); }
        }

        //
        // Protected Members
        //

        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);

            if (e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                SetInteger(CHILD_TABLE, "notifier_id", ID);
            }
        }

        protected override void OnLoaded(string strTableName)
        {
            if (strTableName == PARENT_TABLE_NAME)
            {
                // Runs before base.OnLoaded, so this row is filled before the email, tag and
                // template tables.
                this.Fill("SELECT * FROM " + CHILD_TABLE + " WHERE notifier_id = " + ID, CHILD_TABLE);

                // If there is no child data row create one:
                if( IsDerivedTableEmpty(CHILD_TABLE) )
                {
                    // Seeding a row lets EmailDriver be read and set even when the notifier has no
                    // email_self_notifier row yet.
                    SetInteger(CHILD_TABLE, "notifier_id", this.ID);
                }
            }

            base.OnLoaded(strTableName);
        }
    }
}
