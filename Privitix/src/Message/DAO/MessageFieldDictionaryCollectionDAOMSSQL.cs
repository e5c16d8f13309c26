/*
 * SQL Server collection of field dictionary rows, reporting MessageFieldDictionaryDAOMSSQL as its
 * item type through GetItemType.
 */
using System;

namespace Privitix.Message.DAO
{
    public class MessageFieldDictionaryCollectionDAOMSSQL : MessageFieldDictionaryCollectionDAOSQL
    {
        public MessageFieldDictionaryCollectionDAOMSSQL()
        { }

        protected override Type GetItemType()
        {
            return typeof(MessageFieldDictionaryDAOMSSQL);
        }
    }
}
