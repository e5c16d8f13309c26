/*
 * SQL Server version of old-checkpoint pruning: DELETE TOP caps the rows removed per call, and
 * dtOlderThan keeps its time part.
 */
using System;

using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
    public class QueryStateWriterDAOMSSQL : QueryStateWriterDAO
    {
        public override int ClearCheckpoints(int iApplicationID, DateTime dtOlderThan, int iCount)
        {
            return ExecuteNonQuery("DELETE TOP(" + iCount + ") FROM " + TABLE_QUERY_STATE + @"
                                 WHERE application_id = " + iApplicationID + @" AND checkpoint_date < " + DAOBase.BuildDateTimeString(dtOlderThan));
        }
    }
}
