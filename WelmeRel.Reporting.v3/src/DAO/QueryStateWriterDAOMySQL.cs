/*
 * MySQL version of old-checkpoint pruning: a trailing LIMIT caps the rows deleted per call, and
 * unlike the day-window queries, dtOlderThan keeps its time part.
 */
using System;

using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
    public class QueryStateWriterDAOMySQL : QueryStateWriterDAO
    {
        public override int ClearCheckpoints(int iApplicationID, DateTime dtOlderThan, int iCount)
        {
            return ExecuteNonQuery(@"DELETE FROM " + TABLE_QUERY_STATE + @"
                                 WHERE application_id = " + iApplicationID + @" AND checkpoint_date < " + DAOBase.BuildDateTimeString(dtOlderThan) + @"
                                 LIMIT " + iCount);
        }
    }
}
