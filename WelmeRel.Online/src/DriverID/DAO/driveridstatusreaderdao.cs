/*
 * Reads every driver_id_status row as a DriverIDStatusBag holding the parent and child user IDs.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Privitix.DAO;

namespace WelmeRel.Online.DriverID.DAO
{
    internal abstract class DriverIDStatusReaderDAO : DAOReaderBase
    {
        string m_strSqlCommand;

        private const string TABLE = "driver_id_status";

        public IEnumerable<DriverIDStatusBag> GetAll()
        {
            // The command text is stored before Execute runs because the base gets it through
            // GetSqlCommand. As this is an iterator, that happens only once enumeration starts.
            m_strSqlCommand = "SELECT * FROM " + TABLE;
            foreach (IDataReader row in this.Execute())
            {
                yield return m_toBag(row);
            }
        }

        static DriverIDStatusBag m_toBag(IDataReader row)
        {
            // Only the two user ID columns are mapped. Other columns in the row are not read.
            int iParentUserID = GetInteger(row, "parent_user_id");
            int iChildUserID = GetInteger(row, "child_user_id");
            return new DriverIDStatusBag(
                iParentUserID,
                iChildUserID
                );
        }

        protected override string GetSqlCommand()
        {
            return m_strSqlCommand;
        }
    }
}
