/*
 * Declares the reads offered for gate message data: whole or latest-unique sets per user or per
 * set of users, paged queries by user or by track info within a UTC window with validity, variable
 * and post-processor filters, single lookups by time or by track point, and batch lookups by IDs.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Online.Message.DAO
{
    public interface IGateMessageReaderDAOSQL
    {
        [Obsolete("Don't use this in production. Only for test purposes!")]
        IEnumerable<GateMessage> LoadByUser(int iUserID);
        IEnumerable<GateMessage> LoadLatestUniqueRecordsByUser(int iUserID, bool bFilterNotMapped);
        Dictionary<int, IEnumerable<GateMessage>> LoadSimplifiedLatestUniqueRecordsByUserRange(int[] arrUserIDs, bool bFilterNotMapped);
        IEnumerable<GateMessage> GetGateMessageByUserLatestTrackInfo(int iUserID, long lStartIndex, int iCount);
        GateMessage FindGateMessage(int iUserID, DateTime time, int iPostProcessorID);
        IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID, long lStartIndex, int iCount, DateTime dtUtcStart, DateTime dtUtcStop, bool bValid, IEnumerable<string> arrVariables, int iPostProcessorID);
        /// <summary>
        /// Unlike the track-info query, this one also takes a sort direction flag.
        /// </summary>
        IEnumerable<GateMessage> GetGateMessageByUser(int iUserID, long lStartIndex, int iCount, DateTime dtUtcStart, DateTime dtUtcStop, bool bValid, IEnumerable<string> arrVariables, int iPostProcessorID,bool bAscending);
        GateMessage LoadByTrackDataID(long lngTrackPointID, bool bIncludeEmptyMessage);
        /// <summary>
        /// As its message says, the newer track storage has no gate message ID; GetByTrackDataIDs
        /// looks up by track data IDs.
        /// </summary>
        [Obsolete("The new track storage does not have gate message id.")]
        IEnumerable<GateMessage> GetByIDs(IEnumerable<long> arrIDs);
        IEnumerable<GateMessage> GetByTrackDataIDs(IEnumerable<long> lstIDs);
    }
}
