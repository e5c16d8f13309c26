/*
 * MySQL version of the storage queries. It checks emptiness with EXISTS, reads the next value from
 * the auto_increment column in information_schema for the current database, and sets it with ALTER
 * TABLE. Setting is allowed only on an empty table and with a value of at least 1.
 */
using Privitix.DAO;
using System;

namespace WelmeRel.Tracks.v5.DAO
{
    internal class TrackStorageInfoDAOMySQL : TrackStorageInfoDAOSQL
    {
        #region implementation of abstract methods

        public override bool IsTableEmpty(string strTableName)
        {
            // EXISTS yields 1 when a row exists and 0 otherwise.
            return Convert.ToInt32(DAO.ExecuteScalar(
                "SELECT EXISTS(SELECT 1 FROM " + DAOBase.EscapeString(strTableName) + ");")) == 0;
        }

        public override long GetNextAutoIncrementValue(string strTableName)
        {
            return Convert.ToInt64(DAO.ExecuteScalar(
                "SELECT auto_increment FROM information_schema.tables WHERE table_schema = DATABASE() " +
                "and table_name = '" + DAOBase.EscapeString(strTableName) + "';"));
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

            // The counter only moves up: with next value 800, a request for 500 returns without
            // change, while a request for 900 is applied.
            if(lNextAIValue < GetNextAutoIncrementValue(strTableName))
            {
                return;
            }

            DAO.ExecuteNonQuery("ALTER TABLE " +
                DAOBase.EscapeString(strTableName) + " AUTO_INCREMENT = " +
                lNextAIValue + ";");
        }
        #endregion
    }
}
