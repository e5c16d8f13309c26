/*
 * Loads and writes event_presenter rows through the DAOItem base class, which gets the table name
 * in the constructor. The three properties map to columns by name through the base class's typed
 * getters and setters. LoadByID and LoadByName first empty that table in the DataSet, so rows from
 * an earlier load are dropped before Fill runs. Clear deletes every row for one evaluator directly
 * in the database.
 */
using System.Data;
using System.Text;

using Privitix.DAO;

namespace WelmeRel.Online.Event.DAO
{
    public class EventPresenterWriterDAOSQL : Privitix.DAO.DAOItem
    {
        private const string TABLE_NAME = "event_presenter";

        public EventPresenterWriterDAOSQL()
            : base(TABLE_NAME)
        {
        }

        public int ExpressionEvaluatorID
        {
            get => this.GetInteger("gate_event_expression_evaluator_id");
            set => this.SetInteger("gate_event_expression_evaluator_id", value);
        }

        public string Name
        {
            get => this.GetString("presenter_name");
            set => this.SetString("presenter_name", value);
        }

        public string Value
        {
            get => this.GetString("presenter_value");
            set => this.SetString("presenter_value", value);
        }

        /// <summary>
        /// BOType always reports an empty string and ignores any value assigned to it.
        /// </summary>
        public override string BOType
        {
            get => string.Empty;
            set {}
        }

        public override void LoadByID(int iID)
        {
            this.DataSet.Tables[TABLE_NAME].Clear();

            string strSqlCommand = "SELECT * FROM event_presenter WHERE event_presenter_id = " + iID;

            this.Fill(strSqlCommand);
        }

        public void LoadByName(int iExpressionEvaluatorID, string strName)
        {
            this.DataSet.Tables[TABLE_NAME].Clear();

            // The name goes through EscapeString and is then put between quotes, while the integer
            // ID is appended as it is.
            string strSqlCommand = "" +
                    "SELECT * " +
                    "  FROM event_presenter " +
                    " WHERE gate_event_expression_evaluator_id = " + iExpressionEvaluatorID +
                    "   AND presenter_name = '" + Privitix.DAO.DAOBase.EscapeString(strName) + "'";

            this.Fill(strSqlCommand);
        }

        public void Clear(int iExpressionEvaluatorID)
        {
            this.ExecuteNonQuery("DELETE FROM event_presenter WHERE gate_event_expression_evaluator_id = " + iExpressionEvaluatorID);
        }
    }
}
