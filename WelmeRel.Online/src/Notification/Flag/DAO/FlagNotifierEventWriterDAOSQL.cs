/*
 * Writes rows of flag_notifier_event, each linking a flag notifier operation to a gate event.
 */
using System.Data;
using System.Data.Common;

using Privitix.DAO;

namespace WelmeRel.Online.Notification.Flag.DAO
{
    public class FlagNotifierEventWriterDAOSQL : Privitix.DAO.DAOBase
    {
        protected static readonly string EVENT_TABLE = "flag_notifier_event";

        public FlagNotifierEventWriterDAOSQL()
            : base (EVENT_TABLE)
        {
        }

        public void AddEvent(int iOperationID, long iEventID)
        {
            // Clearing first leaves the new row as the only row in the table, so Update inserts
            // just this event.
            DataSet.Tables[EVENT_TABLE].Clear();
            SetInteger("flag_notifier_operation_id", iOperationID);
            SetLong("gate_event_id", iEventID);
            DataSet.Tables[EVENT_TABLE].Rows.Add(BaseDataRow);
            Update();
        }

        /// <summary>
        /// Nothing is written when no event row has this gate_event_id and operation.
        /// </summary>
        public void RemoveEvent(int iOperationID, long iEventID)
        {
            // Loads every row for the event, then picks the one whose operation ID matches; only
            // that row is deleted.
            Fill("SELECT * FROM " + EVENT_TABLE + " WHERE gate_event_id = " + iEventID, EVENT_TABLE);
            DataRow drEvent = FindRow(EVENT_TABLE, delegate(DataRow r) { return GetInteger("flag_notifier_operation_id", r) == iOperationID; });
            if (drEvent != null)
            {
                drEvent.Delete();
                Update();
            }
        }
    }
}
