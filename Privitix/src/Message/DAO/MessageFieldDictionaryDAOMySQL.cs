/*
 * MySQL variant of the field dictionary DAO, adding nothing.
 */
namespace Privitix.Message.DAO
{
    public class MessageFieldDictionaryDAOMySQL : MessageFieldDictionaryDAOSQL
    {
        public MessageFieldDictionaryDAOMySQL()
        { }
    }
}
