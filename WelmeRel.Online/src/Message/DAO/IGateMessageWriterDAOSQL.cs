/*
 * Writer DAO contract that holds device, user, track point and track recorder context. It collects
 * GateMessageRecords through add, remove and add-or-replace, exposes the collected records and a
 * read-only TrackVersion, and offers Update and Reset.
 */
using System.Collections.Generic;

namespace WelmeRel.Online.Message.DAO
{
    public interface IGateMessageWriterDAOSQL
    {
        int DeviceID { get; set; }
        int UserID { get; set; }
        long TrackPointId { get; set; }
        WelmeRel.Tracks.TrackRecorder TrackRecorder { get; set; }
        void AddRecord(GateMessageRecord newRecord);
        void RemoveRecord(GateMessageRecord record);
        void AddOrReplaceRecord(GateMessageRecord newRecord);
        IEnumerable<GateMessageRecord> GateMessageRecords { get; }
        void Update();
        void Reset();
        WelmeRel.Online.Track.DAO.TrackVersion TrackVersion { get; }
    }
}
