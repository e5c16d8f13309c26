/*
 * Data access contract that reads the GateMessages belonging to one track info ID.
 */
using System.Collections.Generic;

namespace WelmeRel.Online.Message.DAO
{
    public interface IGateMessageReaderDAO
    {
        IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID);
    }
}
