using System;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message.DAO;
using WelmeRel.Online.Message.v6.DAO;
using WelmeRel.Online.Track.DAO;
using NLog;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// Collects records so they can be stored in bulk against already saved track data, always
    /// through the V6 storage access.
    /// </summary>
    public class GateMessageRecordBatchWriter : BOList
	{
        public GateMessageRecordBatchWriter()
        {
            SetDaoObject(new GateMessageRecordBatchWriterDAOV6());
        }

        private GateMessageRecordBatchWriterDAOV6 m_DAO
        {
            get { return (GateMessageRecordBatchWriterDAOV6)DaoBaseObject; }
        }
        
        /// <summary>
        /// trackDataID must be the key of a track point that is already saved.
        /// </summary>
        public void Add(long trackDataID, GateMessageRecord record)
        {
            m_DAO.Add(trackDataID, record);
        }

        /// <summary>
        /// The rows are records, not BOItems, so the list cannot be indexed (as in its DAO).
        /// </summary>
        protected override Type GetItemType()
        {
            throw new NotSupportedException();
        }
    } //end class GateMessageRecordBatchWriter 
} //end namespace
