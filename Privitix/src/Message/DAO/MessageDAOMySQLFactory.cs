/*
 * Implements the message DAO factory for MySQL. Each getter creates a new object on every call, so
 * callers never share DAO state through the factory. Most getters return a MySQL-specific
 * subclass, but the SMS message, message queue and provider message getters return the same shared
 * SQL classes that the MSSQL factory returns.
 */
using Privitix.Threading;

namespace Privitix.Message.DAO
{
    /// <summary>
    /// Chosen by MessageDAOFactory.GetDAOFactory when DatabaseType is "MySQL".
    /// </summary>
    public class MessageDAOMySQLFactory : MessageDAOFactory
    {
        public override ProviderReaderDAOSQL GetProviderReaderDAOSQL()
        {
            return new ProviderReaderDAOMySQL();
        }
        
        public override ProviderDAOSQL GetProviderDAOSQL()
        {
            return new ProviderDAOMySQL();
        }

        public override MessageProviderSettingsDAOSQL GetMessageProviderSettingsDAO()
        {
            return new MessageProviderSettingsDAOMySQL();
        }

        public override MessageFieldReaderDAOSQL GetMessageFieldReaderDAO()
        {
            return new MessageFieldReaderDAOMySQL();
        }

        public override MessageNamespaceDAOSQL GetMessageNamespaceDAO(string strName, string strDescription)
        {
            // Passes the namespace name and description straight through to the new DAO.
            return new MessageNamespaceDAOMySQL(strName, strDescription);
        }

        public override MessageFieldDictionaryDAOSQL GetMessageFieldDictionaryDAO()
        {
            return new MessageFieldDictionaryDAOMySQL();
        }

        public override MessageFieldDictionaryCollectionDAOSQL GetMessageFieldDictionaryCollectionDAOSQL()
        {
            return new MessageFieldDictionaryCollectionDAOMySQL();
        }

        public override MessageFieldWriterDAOSQL GetMessageFieldWriterDAO()
        {
            return new MessageFieldWriterDAOMySQL();
        }

        public override Privitix.Message.Sms.DAO.SmsMessageDAOSQL GetSmsMessageDAO()
        {
            return new Privitix.Message.Sms.DAO.SmsMessageDAOSQL();
        }

        public override MessageQueueDAOSQL GetMessageQueueDAO()
        {
            return new MessageQueueDAOSQL();
        }

        public override ProviderMessageDAOSQL GetProviderMessageDAO()
        {
            return new ProviderMessageDAOSQL();
        }

        public override ProviderMessageReaderDAO GetProviderMessageReaderDAOSQL()
        {
            return new ProviderMessageReaderDAOMySQL();
        }

        public override MessageFieldWrapperWriterDAOSQL GetSingleMessageFieldWriterDAO()
        {
            return new MessageFieldWrapperWriterDAOMySQL();
        }
    }
}
