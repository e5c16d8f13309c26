/*
 * Business-object front for quota totals. It installs QuotaHistoryReaderSQLDAO as its data access
 * object and passes each GetSentCount call on to it.
 */
using System;
using Privitix.DAO;
using WelmeRel.Online.MessageLimitations.DAO;

namespace WelmeRel.Online.MessageLimitations
{
    public class QuotaHistoryReader : BOReaderBase
    {
        /// <summary>
        /// CTOR
        /// </summary>
        public QuotaHistoryReader()
        {
            this.DaoBaseObject = new QuotaHistoryReaderSQLDAO();
        }

        public int GetSentCount(int iAppID, SpamBlockMessageType type, DateTime dtSince)
        {
            // The enum name, for example "Email", is the text compared with the message_type
            // column.
            return DAO.GetSentCount(iAppID, type.ToString(), dtSince);
        }

        /// <summary>
        /// Data access object
        /// </summary>
        QuotaHistoryReaderSQLDAO DAO
        {
            get { return (QuotaHistoryReaderSQLDAO)DaoBaseObject; }
        }
    }
}
