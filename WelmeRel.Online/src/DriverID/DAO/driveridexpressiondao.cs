/*
 * Extends the event message expression DAO with a driver_id_expression child table holding two
 * flags. The child table is linked to the parent row by gate_event_expression_id. The child key is
 * written after the parent row is inserted, and again on load when no child row exists, so every
 * expression has a child row paired with its ID.
 */
using System.Data.Common;
using Privitix.DAO;
using System.Data.SqlClient;

namespace WelmeRel.Online.DriverID.DAO
{
    public class DriverIDExpressionDAO : WelmeRel.Online.Event.DAO.MessageExpressionDAOSQL
    {
        private static readonly string CHILD_TABLE_NAME = "driver_id_expression";

        public DriverIDExpressionDAO()
            : base(true)
        {
            this.AddTable(CHILD_TABLE_NAME);
        }

        public bool StayLoggedIn
        {
            get { return this.GetBool(CHILD_TABLE_NAME, "stay_logged_in"); }
            set { this.SetBool(CHILD_TABLE_NAME, "stay_logged_in", value); }
        }

        public bool AcceptZero
        {
            get{ return this.GetBool(CHILD_TABLE_NAME, "accept_zero"); }
            set { this.SetBool(CHILD_TABLE_NAME, "accept_zero", value);}
        }


        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);

            // Only the parent insert supplies the new ID. Inserts on the child table pass through
            // without touching the key.
            if (e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                this.SetInteger(CHILD_TABLE_NAME, "gate_event_expression_id", this.ID);
            }
        }

        protected override void OnLoaded(string strTableName)
        {
            if (strTableName == PARENT_TABLE_NAME)
            {
                this.Fill("SELECT * FROM " + CHILD_TABLE_NAME + " WHERE gate_event_expression_id = " + this.ID, CHILD_TABLE_NAME);
                // An expression that has no child row gets its key set here, so its flags can be
                // set and saved against this ID.
                if (this.IsDerivedTableEmpty(CHILD_TABLE_NAME))
                {
                    this.SetInteger(CHILD_TABLE_NAME, "gate_event_expression_id", this.ID);
                }
            }

            base.OnLoaded(strTableName);
        }
    }
}
