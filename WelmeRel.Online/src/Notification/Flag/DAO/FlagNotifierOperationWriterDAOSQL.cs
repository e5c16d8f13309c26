/*
 * Inserts and deletes rows of flag_notifier_operation.
 */
using System.Data;
using System.Data.Common;

using Privitix.DAO;

namespace WelmeRel.Online.Notification.Flag.DAO
{
    public class FlagNotifierOperationWriterDAOSQL : Privitix.DAO.DAOBase
    {
        protected static readonly string OPERATION_TABLE = "flag_notifier_operation";

        public FlagNotifierOperationWriterDAOSQL()
            : base(OPERATION_TABLE)
        {
        }

        public FlagNotifierOperationBag AddOperation(string strName)
        {
            // Clears the table so that only the new row is written by Update.
            DataSet.Tables[OPERATION_TABLE].Clear();
            SetString("operation_name", strName);
            DataSet.Tables[OPERATION_TABLE].Rows.Add(BaseDataRow);
            Update();

            // The returned bag is read back from the base row after Update.
            return new FlagNotifierOperationBag(GetInteger("flag_notifier_operation_id"), GetString("operation_name"));
        }

        public void RemoveOperation(int iOperationID)
        {
            Fill("SELECT * FROM " + OPERATION_TABLE + " WHERE flag_notifier_operation_id = " + iOperationID, OPERATION_TABLE);
            // IsBaseEmpty is true when no row has this ID, and then nothing is deleted or written.
            if (!IsBaseEmpty)
            {
                BaseDataRow.Delete();
                Update();
            }
        }
    }
}
