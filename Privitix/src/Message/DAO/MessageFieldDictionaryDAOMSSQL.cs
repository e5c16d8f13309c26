/*
 * SQL Server variant of the field dictionary DAO, adding nothing.
 */
namespace Privitix.Message.DAO
{
    public class MessageFieldDictionaryDAOMSSQL : MessageFieldDictionaryDAOSQL
    {
        public MessageFieldDictionaryDAOMSSQL()
        { }
    }
}
