/*
 * Reads and writes the custom state that one user holds for one event expression, kept as a single
 * row of gate_event_expression_state. A row is loaded either by its own ID or by expression and
 * user, and GetState turns it into a bag, or returns null when no row was found. Update sets the
 * user and expression columns only for a row without an ID, stores the custom state text and
 * returns the bag carrying the saved ID. The static Clear deletes every state row of an expression
 * at once.
 */
using System;
using System.Data.Common;

using Privitix.DAO;

namespace WelmeRel.Online.Event.DAO
{
    public class EventExpressionStateWriterDAO : DAOItem
    {
        // Column names.
        private const string EXPRESSION_STATE_ID_COLUMN_NAME = "gate_event_expression_state_id";
        private const string USER_ID_COLUMN_NAME = "user_id";
        private const string EXPRESSION_ID_COLUMN_NAME = "gate_event_expression_id";
        private const string CUSTOM_STATE_COLUMN_NAME = "custom_state";

        public EventExpressionStateWriterDAO() : base("gate_event_expression_state", PoolingMode.SingleRow) { }

        public override void LoadByID(int iID)
        {
            String query = "SELECT * FROM gate_event_expression_state " +
                "WHERE gate_event_expression_state_id = " + iID;
            Fill(query);
        }

        public void Load(int iExpressionID, int iUserID)
        {
            String query =
                "SELECT * FROM gate_event_expression_state " +
                "WHERE user_id = " + iUserID + " AND " +
                "gate_event_expression_id = " + iExpressionID;
            Fill(query);
        }

        public EventExpressionStateBag? GetState()
        {
            EventExpressionStateBag? state = null;
            if (!IsBaseEmpty)
            {
                state = new EventExpressionStateBag(
                    GetInteger(EXPRESSION_STATE_ID_COLUMN_NAME), 
                    GetInteger(USER_ID_COLUMN_NAME), 
                    GetInteger(EXPRESSION_ID_COLUMN_NAME),
                    GetString(CUSTOM_STATE_COLUMN_NAME));
            }
            return state;
        }
        public EventExpressionStateBag Update(EventExpressionStateBag stateBag)
        {
            // The user and expression are fixed on the first save; later updates of a loaded row
            // change only the custom state.
            if (ID == 0)
            {
                SetInteger(USER_ID_COLUMN_NAME, stateBag.UserId);
                SetInteger(EXPRESSION_ID_COLUMN_NAME, stateBag.EventExpressionId);
            }
            SetString(CUSTOM_STATE_COLUMN_NAME, stateBag.GetCustomState());
            base.Update();
            return stateBag.SetID(ID);
        }

        public static void Clear(int iExpressionID)
        {
            string query = "DELETE FROM gate_event_expression_state " +
                "WHERE " + EXPRESSION_ID_COLUMN_NAME + " = " + iExpressionID;
            // A temporary instance is created only because ExecuteNonQuery is an instance member;
            // nothing needs to be loaded into it first.
            EventExpressionStateWriterDAO dao = new EventExpressionStateWriterDAO();
            dao.ExecuteNonQuery(query);
            dao.Reset();
        }
    }
}
