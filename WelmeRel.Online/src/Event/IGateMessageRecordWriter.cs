/*
 * Contract for a sink that accepts one GateMessageRecord per call.
 */
using WelmeRel.Online.Message;

namespace WelmeRel.Online.Event
{
    public interface IGateMessageRecordWriter
    {
        void AddRecord(GateMessageRecord record);
    }
}
