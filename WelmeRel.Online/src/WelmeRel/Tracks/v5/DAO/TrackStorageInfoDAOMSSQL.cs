/*
 * Answers track storage questions on SQL Server: whether a table has rows, which identity value it
 * will hand out next, and how to reseed that identity. Reseeding refuses values below 1 and
 * non-empty tables. It then uses m_IsNewTable to decide whether to lower the value by one before
 * running DBCC CHECKIDENT.
 */
using System;
using Privitix.DAO;

namespace WelmeRel.Tracks.v5.DAO
{
    internal class TrackStorageInfoDAOMSSQL : TrackStorageInfoDAOSQL
    {
        #region implementation of abstract methods

        public override bool IsTableEmpty(string strTableName)
        {
            return Convert.ToInt32(DAO.ExecuteScalar(
                "SELECT CASE WHEN EXISTS(SELECT TOP 1 1 FROM " + DAOBase.EscapeString(strTableName) +
                ") THEN 1 ELSE 0 END;"
                )) == 0;
        }

        public override long GetNextAutoIncrementValue(string strTableName)
        {
            // A table that never generated a value has a null last_value, which COALESCE turns
            // into 0, so with increment 1 the result is 1.
            return Convert.ToInt64(DAO.ExecuteScalar(
                "SELECT COALESCE(CAST(last_value AS BIGINT), 0) + CAST(increment_value AS BIGINT) " +
                "FROM sys.identity_columns WHERE OBJECT_NAME(OBJECT_ID) = '" + DAOBase.EscapeString(strTableName) + "';"));
        }

        public override void SetNextAutoIncrementValue(string strTableName, long lNextAIValue)
        {
            if(lNextAIValue <= 0)
            {
                throw new ArgumentOutOfRangeException("lNextAIValue must be greater than 0.");
            }

            if(!IsTableEmpty(strTableName))
            {
                throw new InvalidOperationException("Can't set AI value for not empty table.");
            }

            // After a reseed, SQL Server gives a table that has already generated values the
            // reseed value plus the increment, so 500 is sent as 499; a never-used identity takes
            // 500 itself.
            if (!m_IsNewTable(strTableName))
            {
                lNextAIValue = lNextAIValue - 1;
            }

            DAO.ExecuteNonQuery("DBCC CHECKIDENT (" +
                DAOBase.EscapeString(strTableName) + ", RESEED, " +
                lNextAIValue + ");");
        }

        #endregion

        private bool m_IsNewTable(string strTableName)
        {
            return Convert.ToInt32(DAO.ExecuteScalar(
                "SELECT CASE WHEN (last_value IS NULL) THEN 1 ELSE 0 END " +
                "FROM sys.identity_columns WHERE OBJECT_NAME(OBJECT_ID) = '" + DAOBase.EscapeString(strTableName) + "'"
                )) > 0;
        }

    }
}
