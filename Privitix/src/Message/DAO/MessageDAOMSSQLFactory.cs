/*
 * Implements the message DAO factory for Microsoft SQL Server. Each getter creates a new object on
 * every call, so callers never share DAO state through the factory. Most getters return an
 * MSSQL-specific subclass, but the SMS message, message queue and provider message getters return
 * the same shared SQL classes that the MySQL factory returns.
 */
using Privitix.Threading;

namespace Privitix.Message.DAO
{
    /// <summary>
    /// Chosen by MessageDAOFactory.GetDAOFactory when DatabaseType is "MSSQL".
    /// </summary>
    public class MessageDAOMSSQLFactory : MessageDAOFactory
    {
        public override ProviderReaderDAOSQL GetProviderReaderDAOSQL()
        {
            return new ProviderReaderDAOMSSQL();
        }

        public override ProviderDAOSQL GetProviderDAOSQL()
        {
            return new ProviderDAOMSSQL();
        }

        public override MessageProviderSettingsDAOSQL GetMessageProviderSettingsDAO()
        {
            return new MessageProviderSettingsDAOMSSQL();
        }

        public override MessageFieldReaderDAOSQL GetMessageFieldReaderDAO()
        {
            return new MessageFieldReaderDAOMSSQL();
        }

        public override MessageNamespaceDAOSQL GetMessageNamespaceDAO(string strName, string strDescription)
        {
            // Passes the namespace name and description straight through to the new DAO.
            return new MessageNamespaceDAOMSSQL(strName, strDescription);
        }

        public override MessageFieldDictionaryDAOSQL GetMessageFieldDictionaryDAO()
        {
            return new MessageFieldDictionaryDAOMSSQL();
        }

        public override MessageFieldDictionaryCollectionDAOSQL GetMessageFieldDictionaryCollectionDAOSQL()
        {
            return new MessageFieldDictionaryCollectionDAOMSSQL();
        }

        public override MessageFieldWriterDAOSQL GetMessageFieldWriterDAO()
        {
            return new MessageFieldWriterDAOMSSQL();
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
            return new ProviderMessageReaderDAOMSSQL();
        }

        public override MessageFieldWrapperWriterDAOSQL GetSingleMessageFieldWriterDAO()
        {
            return new MessageFieldWrapperWriterDAOMSSQL();
        }
    }
}
