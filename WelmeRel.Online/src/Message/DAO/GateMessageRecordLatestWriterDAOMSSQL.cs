/*
 * SQL Server variant; it keeps the inherited delete unchanged.
 */
namespace WelmeRel.Online.Message.DAO
{
    public class GateMessageRecordLatestWriterDAOMSSQL : GateMessageRecordLatestWriterDAO
    {
    }
}
