/*
 * Reads GateMessages: either one message for a user at a given time, or sequences for a track info
 * or a user inside a UTC start and stop window, filtered by validity.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.Online.Message
{
    public interface IGateMessageReader
    {
        GateMessage FindGateMessage(int iUserID, DateTime time);

        /// <summary>
        /// Paged overload with a start index, a count and a variable list, marked Obsolete. The
        /// overload without paging or a variable list covers the same track info query.
        /// </summary>
        [Obsolete("2017-01-25 by Dana K")]
        IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID, long lStartIndex, int iCount, DateTime utcStart, DateTime utcStop, bool bValid, IEnumerable<string> arrVariables);

        IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID, DateTime utcStart, DateTime utcStop, bool bValid);

        /// <summary>
        /// Paged overload with a variable list and a sort direction, marked Obsolete. The overload
        /// without these arguments covers the same per-user query.
        /// </summary>
        [Obsolete("2017-01-25 by Dana K")]
        IEnumerable<GateMessage> GetGateMessageByUser(int iUserID, long lStartIndex, int iCount, DateTime utcStart, DateTime utcStop, bool bValid, IEnumerable<string> arrVariables, bool bAscending);

        IEnumerable<GateMessage> GetGateMessageByUser(int iUserID, DateTime utcStart, DateTime utcStop, bool bValid);
    }
}
