/*
 * MySQL collection of field dictionary rows, reporting MessageFieldDictionaryDAOMySQL as its item
 * type through GetItemType.
 */
using System;

namespace Privitix.Message.DAO
{
    public class MessageFieldDictionaryCollectionDAOMySQL : MessageFieldDictionaryCollectionDAOSQL
    {
        public MessageFieldDictionaryCollectionDAOMySQL()
        { }

        protected override Type GetItemType()
        {
            return typeof(MessageFieldDictionaryDAOMySQL);
        }
    }
}
