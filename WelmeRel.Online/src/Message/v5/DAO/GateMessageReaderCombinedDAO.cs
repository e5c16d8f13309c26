/*
 * Presents one reader over two gate-message storages, an old one and v5. Each call either queries
 * both storages and merges the results, or routes by track info or track data ID through
 * TrackStorageInfo to the new or the old DAO. Time-range lookups get their track info IDs only
 * from the new DAO's FindTrackInfoIDs. Results merged from several queries are re-sorted by
 * TrackPoint. Each instance creates the two DAOs from their factories on first use and then reuses
 * them.
 */
using System;
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.DAO;
using Privitix.DAO;
using Privitix.Threading;
using WelmeRel.Online.Message.DAO;
using WelmeRel.Online.Message.v5.DAO;
using WelmeRel.Tracks.v5;
using WelmeRel.Tracks;
namespace WelmeRel.Online.Message.v5.DAO
{
    public class GateMessageReaderCombinedDAO : DAOReaderBase, IGateMessageReaderDAOSQL
    {
        private string m_strSQL;


        #region DAO:s

        private GateMessageReaderBaseDAOSQL m_DaoOld;
        private GateMessageReaderBaseDAOSQL m_DaoNew;
        /// <summary>
        /// Created on first access and kept for the life of this instance. NewDAO below works the
        /// same way.
        /// </summary>
        protected GateMessageReaderBaseDAOSQL OldDAO
        {
            get
            {
                if (m_DaoOld == null)
                {
                    m_DaoOld = GateDAOFactory.GetDAOFactory().GetGateMessageReaderDAO();
                }
                return m_DaoOld;
            }
        }
        protected GateMessageReaderBaseDAOSQL NewDAO
        {
            get
            {
                if (m_DaoNew == null)
                {
                    m_DaoNew = GateMessageDAOFactory.GetDAOFactory().GetGateMessageReaderDAO();
                }
                return m_DaoNew;
            }
        }
        #endregion

        #region Readers

        /// <summary>
        /// Routing test for each call keyed by a track info ID. IsNewTrackData is the test for
        /// calls keyed by a track data ID.
        /// </summary>
        protected bool IsNewTrackInfo(int iTrackInfoID)
        { return TrackStorageInfo.IsNewStorageByInfo(iTrackInfoID); }
        protected bool IsNewTrackData(long lngTrackDataID)
        { return TrackStorageInfo.IsNewStorageByData(lngTrackDataID); }

        /// <summary>
        /// LoadByUser is a fast operation all cases beside we don't know the track data id.
        /// You should avoid using this function and instead use a combination of
        /// FindGateMessage and GetGateMessageByTrackInfo
        /// </summary>
        /// <param name="iUserID">The user id</param>
        /// <returns>Messages sorted on time</returns>
        [Obsolete("Don't use this in production. Only for test purposes!", false)]
        public IEnumerable<GateMessage> LoadByUser(int iUserID)
        {
            List<GateMessage> arrRes = new List<GateMessage>();
            arrRes.AddRange(OldDAO.LoadByUser(iUserID));
            arrRes.AddRange(NewDAO.LoadByUser(iUserID));

            // List.Sort is not stable, so messages with equal TrackPoints may come out in either
            // order.
            arrRes.Sort((a, b) => a.TrackPoint.CompareTo(b.TrackPoint));
            return arrRes;
        }

        public IEnumerable<GateMessage> LoadLatestUniqueRecordsByUser(int iUserID, bool bFilterNotMapped)
        {
            // Nothing is queried until the result is enumerated. Old results come first, then new
            // ones, with no sorting.
            foreach (GateMessage gm in OldDAO.LoadLatestUniqueRecordsByUser(iUserID, bFilterNotMapped))
                yield return gm;
            foreach (GateMessage gm in NewDAO.LoadLatestUniqueRecordsByUser(iUserID, bFilterNotMapped))
                yield return gm;
        }

        public Dictionary<int, IEnumerable<GateMessage>> LoadSimplifiedLatestUniqueRecordsByUserRange(int[] arrUserIDs, bool bFilterNotMapped)
        {
            Dictionary<int, IEnumerable<GateMessage>> resDict1 = OldDAO.LoadSimplifiedLatestUniqueRecordsByUserRange(arrUserIDs, bFilterNotMapped);
            Dictionary<int, IEnumerable<GateMessage>> resDict2 = NewDAO.LoadSimplifiedLatestUniqueRecordsByUserRange(arrUserIDs, bFilterNotMapped);
            Dictionary<int, IEnumerable<GateMessage>> resDict = new Dictionary<int, IEnumerable<GateMessage>>();
            // Every requested user gets an entry, even an empty list. Within each list, old
            // messages come before new ones. A user ID repeated in arrUserIDs makes Dictionary.Add
            // throw ArgumentException.
            foreach(int iUserID in arrUserIDs)
            {
                // Method should never return null Dictionary!
                List<GateMessage> lstColl = new List<GateMessage>();
                if (resDict1.ContainsKey(iUserID) == true)
                    lstColl.AddRange(resDict1[iUserID]);
                if (resDict2.ContainsKey(iUserID) == true)
                    lstColl.AddRange(resDict2[iUserID]);
                resDict.Add(iUserID, lstColl);
            }
            return resDict;
        }

        public IEnumerable<GateMessage> GetGateMessageByUserLatestTrackInfo(int iUserID, long lStartIndex, int iCount)
        {
            List<GateMessage> arrRes = new List<GateMessage>();
            // Both DAOs get the same start and count, so with iCount 10 the merged list can hold
            // up to 20 messages.
            arrRes.AddRange(this.NewDAO.GetGateMessageByUserLatestTrackInfo(iUserID, lStartIndex, iCount));
            arrRes.AddRange(this.OldDAO.GetGateMessageByUserLatestTrackInfo(iUserID, lStartIndex, iCount));
            arrRes.Sort(delegate(GateMessage a, GateMessage b) { return a.TrackPoint.CompareTo(b.TrackPoint); });
            return arrRes;
        }

        public GateMessage FindGateMessage(int iUserID, DateTime dtTime, int iPostProcessorID)
        {
            GateMessage res = null;

            // Start and end are both dtTime, so only track infos covering that instant are found.
            int[] arrTrackInfoIDs = m_FindTrackInfoIDs(iUserID, dtTime, dtTime);
            // Tries the IDs from last to first and stops at the first non-null message. For [4, 7,
            // 9] it tries 9, then 7, then 4, and returns null when all three fail.
            for (int i = arrTrackInfoIDs.Length - 1; i >= 0; i--)
            {
                GateMessageReaderBaseDAOSQL dao = IsNewTrackInfo(arrTrackInfoIDs[i]) ? NewDAO : OldDAO;
                GateMessage msg = dao.FindGateMessage(new int[] { arrTrackInfoIDs[i] }, dtTime, iPostProcessorID);
                res = msg;
                if (msg != null)
                    break;
            }
            return res;
        }
        private int[] m_FindTrackInfoIDs(int iUserID, DateTime dtUtcStart, DateTime dtUtcEnd)
        {
            // Track info IDs for both storages come from the new DAO alone.
            return this.NewDAO.FindTrackInfoIDs(iUserID, dtUtcStart, dtUtcEnd);
        }

        public IEnumerable<GateMessage> GetGateMessageByTrackInfo(
            int iTrackInfoID,
            long lStartIndex,
            int iCount,
            DateTime dtUtcStart,
            DateTime dtUtcStop,
            bool bValid,
            IEnumerable<string> arrVariables,
            int iPostProcessorID)
        {
            // A single track info lives in one storage, so exactly one DAO is asked.
            GateMessageReaderBaseDAOSQL dao = IsNewTrackInfo(iTrackInfoID) ? NewDAO : OldDAO;
            return dao.GetGateMessageByTrackInfo(iTrackInfoID, lStartIndex, iCount, dtUtcStart, dtUtcStop, bValid, arrVariables, iPostProcessorID);
        }

        /// <summary>
        /// This method get everything in the timespan
        /// </summary>
        public IEnumerable<GateMessage> GetGateMessageByUser(
            int iUserID,
            long lStartIndex,
            int iCount,
            DateTime dtUtcStart,
            DateTime dtUtcStop,
            bool bValid,
            IEnumerable<string> arrVariables,
            int iPostProcessorID,
            bool bAscending)
        {
            List<GateMessage> res = new List<GateMessage>();

            // Start with finding any track infos that contain messages
            // in the search range.
            int[] arrTrackInfoIDs = m_FindTrackInfoIDs(iUserID, dtUtcStart, dtUtcStop);
            foreach (int iTrackInfoID in arrTrackInfoIDs)
            {
                // Kolla om det är gamla eller nya.
                GateMessageReaderBaseDAOSQL dao = IsNewTrackInfo(iTrackInfoID) ? NewDAO : OldDAO;

                // Each track info is queried separately with the same start index and count, so
                // the merged list can hold more than iCount messages.
                res.AddRange(dao.GetGateMessageByUser(new int[] {iTrackInfoID}, lStartIndex, iCount, dtUtcStart, dtUtcStop,
                    bValid, arrVariables, iPostProcessorID, bAscending));
            }

            // The direction of the final sort follows bAscending, because messages from different
            // track infos arrive grouped by track info.
            if (bAscending)
                res.Sort(delegate(GateMessage a, GateMessage b) { return a.TrackPoint.CompareTo(b.TrackPoint); });
            else
                res.Sort(delegate(GateMessage a, GateMessage b) { return b.TrackPoint.CompareTo(a.TrackPoint); });

            return res;
        }

        public GateMessage LoadByTrackDataID(long lngTrackPointID, bool bIncludeEmptyMessage)
        {
            // Avgör om det är gamla eller nya MessageRecords
            GateMessageReaderBaseDAOSQL dao = IsNewTrackData(lngTrackPointID) ? NewDAO : OldDAO;

            return dao.LoadByTrackDataID(lngTrackPointID, bIncludeEmptyMessage);
        }

        [Obsolete("The new track storage does not have gate message id.")]
        public IEnumerable<GateMessage> GetByIDs(IEnumerable<long> arrIDs)
        {
            // Only the old storage is queried.
            return OldDAO.GetByIDs(arrIDs);
        }
        public IEnumerable<GateMessage> GetByTrackDataIDs(IEnumerable<long> lstIDs)
        {
            List<GateMessage> lstRes = new List<GateMessage>();

            // One query per ID, each routed separately, so 3 IDs make 3 calls. Null results are
            // skipped before the final sort.
            foreach (long lngTrackDataID in lstIDs)
            {
                IEnumerable<GateMessage> lst = null;

                // Avgör om det är gamla eller nya MessageRecords
                GateMessageReaderBaseDAOSQL dao = IsNewTrackData(lngTrackDataID) ? NewDAO : OldDAO;

                lst = dao.GetByTrackDataIDs(new long[] { lngTrackDataID });

                if (lst != null)
                    lstRes.AddRange(lst);
            }

            lstRes.Sort(delegate(GateMessage a, GateMessage b) { return a.TrackPoint.CompareTo(b.TrackPoint); });

            return lstRes;
        }

        #endregion
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
